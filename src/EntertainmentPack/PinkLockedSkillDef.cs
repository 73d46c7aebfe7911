/*
 * Jams skills for a set time. A skill definition that never reports ready or executable is built
 * once into the content pack. A per-body component lays it over a skill slot as a contextual
 * override and lifts it later. Build must run before Lock, because Lock reads the static
 * Definition.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Skills;
using RoR2.ContentManagement;
using R2API;
using UnityEngine;
namespace EntertainmentPack
{
    public sealed class PinkLockedSkillDef:SkillDef
    {   internal static PinkLockedSkillDef Definition;
        public override bool CanExecute(GenericSkill slot) { return false; }
        public override bool IsReady(GenericSkill slot) { return false; }
        internal static void Build(ContentPack pack)
        { Definition=ScriptableObject.CreateInstance<PinkLockedSkillDef>(); Definition.name=Definition.skillName="TalvazaPinkLockedSkill";
          Definition.skillNameToken="TALVAZA_JAMMED"; Definition.skillDescriptionToken="TALVAZA_JAMMED_DESC";
          Definition.icon=Plugin.Icon; Definition.activationState=new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
          Definition.activationStateMachineName="Weapon"; Definition.baseMaxStock=1; Definition.requiredStock=1;
          // Registers English text for the name and description tokens set above.
          LanguageAPI.Add(Definition.skillNameToken,"JAMMED"); LanguageAPI.Add(Definition.skillDescriptionToken,"Temporarily locked by a Pink item drawback.");
          pack.skillDefs.Add(new SkillDef[] { Definition }); }
    }
    public sealed class PinkSkillLock:MonoBehaviour
    {   readonly Dictionary<GenericSkill,float> until=new Dictionary<GenericSkill,float>();
        internal void Lock(GenericSkill slot,float seconds)
        {   if (!until.ContainsKey(slot))
                slot.SetSkillOverride(this,PinkLockedSkillDef.Definition,GenericSkill.SkillOverridePriority.Contextual);
            // Locking a slot that is already locked does not add the override again, and the later
            // end time wins. A 3s lock at time 10 followed by a 1s lock at time 11 ends at 13.
            float current; until[slot]=Mathf.Max(until.TryGetValue(slot,out current)?current:0,Time.fixedTime+seconds); }
        void FixedUpdate()
        {   CharacterBody body=GetComponent<CharacterBody>();
            // Iterates a copy because Release removes entries. A destroyed slot, an elapsed timer,
            // a missing or dead body, or a disabled inventory each release the lock.
            foreach (KeyValuePair<GenericSkill,float> pair in until.ToArray())
                if (!pair.Key || Time.fixedTime>=pair.Value || !body || !body.healthComponent.alive ||
                    (body.inventory && body.inventory.inventoryDisabled)) Release(pair.Key);
        }
        void Release(GenericSkill slot) { if (slot) slot.UnsetSkillOverride(this,PinkLockedSkillDef.Definition,GenericSkill.SkillOverridePriority.Contextual); until.Remove(slot); }
        /// <summary>
        /// Lifts every override when the component turns off, so no slot keeps one without a timer.
        /// </summary>
        void OnDisable() { foreach (GenericSkill slot in until.Keys.ToArray()) Release(slot); }
    }
}
