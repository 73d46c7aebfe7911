// Stand-in for Risk of Rain 2, not Risk of Rain 2: EntityStates (SerializableEntityStateType, EntityState, BaseSkillState and the states the plug-in names).
using System;
using RoR2;
using UnityEngine;

namespace EntityStates {
public partial struct SerializableEntityStateType {
    public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
    public Type stateType { get; set; }
    internal EntityState Instantiate() => stateType is { } t && typeof(EntityState).IsAssignableFrom(t) ? (EntityState)Activator.CreateInstance(t) : null;
}
public partial class EntityState {
    public EntityStateMachine outer;
    public float fixedAge, age;
    protected GameObject gameObject => outer ? outer.gameObject : null;
    protected Transform transform => outer ? outer.transform : null;
    protected CharacterBody characterBody => outer ? outer.GetComponent<CharacterBody>() : null;
    protected CharacterMotor characterMotor => outer ? outer.GetComponent<CharacterMotor>() : null;
    protected InputBankTest inputBank => outer ? outer.GetComponent<InputBankTest>() : null;
    protected SkillLocator skillLocator => outer ? outer.GetComponent<SkillLocator>() : null;
    protected bool isAuthority => characterBody ? characterBody.hasEffectiveAuthority : UnityEngine.Networking.NetworkServer.active;
    public virtual void OnEnter() { }
    public virtual void OnExit() { }
    public virtual void FixedUpdate() { }
    public virtual void Update() { }
}
public partial class Idle : EntityState { }
// Turns the input bank's move vector into the motor's move direction, like the game's main character state.
public partial class GenericCharacterMain : EntityState {
    /// <summary>
    /// Only the move vector is copied here; the game's GenericCharacterMain also handles jumping,
    /// sprinting and aiming.
    /// </summary>
    public override void FixedUpdate() { var bank = inputBank; var motor = characterMotor; if (bank && motor) motor.moveDirection = bank.moveVector; }
}
public partial class BaseSkillState : EntityState {
    public GenericSkill activatorSkillSlot { get; set; }
    public bool IsKeyDownAuthority() {
        On.EntityStates.BaseSkillState.orig_IsKeyDownAuthority f = s => s.KeyDown();
        foreach (var h in On.EntityStates.BaseSkillState.isKeyDownAuthority) { var next = f; var hook = h; f = s => hook(next, s); }
        return f(this);
    }
    bool KeyDown() {
        var bank = inputBank; var skills = skillLocator; var slot = activatorSkillSlot;
        if (!isAuthority || !bank || !skills || !slot) return false;
        return slot == skills.primary ? bank.skill1.down : slot == skills.secondary ? bank.skill2.down : slot == skills.utility ? bank.skill3.down : slot == skills.special && bank.skill4.down;
    }
}
}
namespace EntityStates.Scrapper {
public partial class WaitToBeginScrapping : EntityState { }
}
