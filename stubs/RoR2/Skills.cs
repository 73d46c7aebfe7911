// Stand-in for Risk of Rain 2 (RoR2.Skills), not the game: skill definitions and the skill catalog.
using UnityEngine;
using EntityStates;

namespace RoR2.Skills {
public partial class SkillDef : ScriptableObject {
  public int skillIndex { get; internal set; } = -1;
  public string skillName, skillNameToken, skillDescriptionToken;
  public Sprite icon;
  public SerializableEntityStateType activationState;
  public string activationStateMachineName;
  public float baseRechargeInterval = 1f;
  public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
  public bool fullRestockOnAssign = true;
  public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
  /// <summary>
  /// Readiness alone allows execution in this stub, whereas the game's SkillDef also checks the
  /// skill's state machine, such as whether it can interrupt the current state.
  /// </summary>
  public virtual bool CanExecute(GenericSkill skillSlot) => IsReady(skillSlot);
}
public static partial class SkillCatalog {
  static SkillDef[] entries = [];
  public static int skillCount => entries.Length;
  public static SkillDef GetSkillDef(int skillDefIndex) => (uint)skillDefIndex < (uint)entries.Length ? entries[skillDefIndex] : null;
  internal static void SetSkillDefs(SkillDef[] defs){entries=defs;for(int i=0;i<defs.Length;i++)defs[i].skillIndex=i;}
}
}
