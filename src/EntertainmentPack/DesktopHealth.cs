/*
 * Wraps twelve game methods with MonoMod On-hooks so a protected or locked body cannot use skills
 * or equipment, take damage, die by Suicide, heal its shield or gain barrier. Install and Dispose
 * add and remove the same twelve handlers and must be called as a pair. Ability checks go through
 * AbilitiesLocked, while health checks use DesktopProtection.Protects. Movement is frozen only by
 * the Locked buff. After each server health tick, the component's held values are pinned again. A
 * portable terminal in its Browser phase also keeps its body out of holdout-zone charging.
 */
using RoR2;
using EntityStates;
using UnityEngine;

namespace EntertainmentPack;

internal static class DesktopHealth
{
    internal static void Install()
    {
        On.RoR2.HoldoutZoneController.IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody += Charging;
        On.RoR2.GenericSkill.ExecuteIfReady += Skill;
        On.RoR2.GenericSkill.CanExecute += CanSkill;
        On.EntityStates.BaseSkillState.IsKeyDownAuthority += HeldSkill;
        On.RoR2.EquipmentSlot.ExecuteIfReady += Equipment;
        On.RoR2.CharacterMotor.UpdateVelocity += Freeze;
        On.RoR2.HealthComponent.TakeDamageProcess += Damage;
        On.RoR2.HealthComponent.Suicide += Suicide;
        On.RoR2.HealthComponent.ServerFixedUpdate += Tick;
        On.RoR2.HealthComponent.RechargeShield += Shield;
        On.RoR2.HealthComponent.RechargeShieldFull += FullShield;
        On.RoR2.HealthComponent.AddBarrier += Barrier;
    }

    internal static void Dispose()
    {
        On.RoR2.HoldoutZoneController.IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody -= Charging;
        On.RoR2.GenericSkill.ExecuteIfReady -= Skill;
        On.RoR2.GenericSkill.CanExecute -= CanSkill;
        On.EntityStates.BaseSkillState.IsKeyDownAuthority -= HeldSkill;
        On.RoR2.EquipmentSlot.ExecuteIfReady -= Equipment;
        On.RoR2.CharacterMotor.UpdateVelocity -= Freeze;
        On.RoR2.HealthComponent.TakeDamageProcess -= Damage;
        On.RoR2.HealthComponent.Suicide -= Suicide;
        On.RoR2.HealthComponent.ServerFixedUpdate -= Tick;
        On.RoR2.HealthComponent.RechargeShield -= Shield;
        On.RoR2.HealthComponent.RechargeShieldFull -= FullShield;
        On.RoR2.HealthComponent.AddBarrier -= Barrier;
    }

    /// <summary>
    /// A body is locked if it carries the Locked buff, is actively protected, or is the body of the
    /// local terminal. A missing or destroyed body is never locked. Locked is tested before HasBuff
    /// so the buff check only runs once a buff definition is assigned.
    /// </summary>
    private static bool AbilitiesLocked(CharacterBody body)
    {
        if (!body) return false;
        if (DesktopProtection.Locked && body.HasBuff(DesktopProtection.Locked)) return true;
        if (DesktopProtection.Protects(body)) return true;
        return ComputerTerminals.Local && ComputerTerminals.Local.Body == body;
    }

    private static bool Charging(On.RoR2.HoldoutZoneController.orig_IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody orig,
        HoldoutZoneController zone, Vector3 center, float radiusSquared, CharacterBody body)
    {
        // Resolve gets null when there is no body. While a portable terminal is in its Browser
        // phase, its body counts as outside every zone; in every other case the game's own radius
        // test decides.
        var terminal = ComputerTerminals.Resolve(body ? body.gameObject : null);
        if (terminal && terminal.TerminalPortable && terminal.Phase == ArcadePhase.Browser) return false;
        return orig(zone, center, radiusSquared, body);
    }

    private static bool Skill(On.RoR2.GenericSkill.orig_ExecuteIfReady orig, GenericSkill skill)
    {
        // The && short-circuits, so the original ExecuteIfReady is not reached at all while locked
        // and the call reports false.
        return !AbilitiesLocked(skill.characterBody) && orig(skill);
    }

    private static bool CanSkill(On.RoR2.GenericSkill.orig_CanExecute orig, GenericSkill skill)
    {
        // CanExecute is blocked as well, so code that only asks whether a skill is usable also
        // sees it as unavailable.
        return !AbilitiesLocked(skill.characterBody) && orig(skill);
    }

    private static bool HeldSkill(On.EntityStates.BaseSkillState.orig_IsKeyDownAuthority orig, BaseSkillState skill)
    {
        // The body comes from the state's outer state machine. If that object has no
        // CharacterBody, AbilitiesLocked treats it as unlocked and the real key state is reported.
        var body = skill.outer.GetComponent<CharacterBody>();
        return !AbilitiesLocked(body) && orig(skill);
    }

    private static bool Equipment(On.RoR2.EquipmentSlot.orig_ExecuteIfReady orig, EquipmentSlot slot)
    {
        return !AbilitiesLocked(slot.GetComponent<CharacterBody>()) && orig(slot);
    }

    /// <summary>
    /// Only the Locked buff freezes movement. Velocity, move direction and root motion are all
    /// zeroed and the original update is skipped, so no motion is added this step.
    /// </summary>
    private static void Freeze(On.RoR2.CharacterMotor.orig_UpdateVelocity orig, CharacterMotor motor, ref Vector3 velocity, float delta)
    {
        var body = motor.GetComponent<CharacterBody>();
        if (body && body.HasBuff(DesktopProtection.Locked))
        {
            velocity = Vector3.zero; motor.moveDirection = Vector3.zero; motor.rootMotion = Vector3.zero;
            return;
        }
        orig(motor, ref velocity, delta);
    }

    private static void Damage(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo info)
    {
        // The damage is marked rejected and the original is skipped, so nothing in the damage
        // process runs for a protected body.
        if (DesktopProtection.Protects(self.body)) { info.rejected = true; return; }
        orig(self, info);
    }

    private static void Suicide(On.RoR2.HealthComponent.orig_Suicide orig, HealthComponent self, GameObject attacker, GameObject inflictor, DamageTypeCombo damage)
    {
        if (!DesktopProtection.Protects(self.body)) orig(self, attacker, inflictor, damage);
    }

    private static void Tick(On.RoR2.HealthComponent.orig_ServerFixedUpdate orig, HealthComponent self, float delta)
    {
        // The component is fetched before the tick. The finally block re-applies Hold even if the
        // original throws, undoing any health, shield or barrier change the tick made.
        var protection = self.body ? self.body.GetComponent<DesktopProtection>() : null;
        try { orig(self, delta); } finally
        {
            if (protection && protection.Active) protection.Hold();
        }
    }

    private static void FullShield(On.RoR2.HealthComponent.orig_RechargeShieldFull orig, HealthComponent self)
    {
        // Shield and barrier gains are dropped while protected; Hold would otherwise have to cut
        // them back on the next pin.
        if (!DesktopProtection.Protects(self.body)) orig(self);
    }

    private static void Shield(On.RoR2.HealthComponent.orig_RechargeShield orig, HealthComponent self, float amount)
    {
        if (!DesktopProtection.Protects(self.body)) orig(self, amount);
    }

    private static void Barrier(On.RoR2.HealthComponent.orig_AddBarrier orig, HealthComponent self, float amount)
    {
        if (!DesktopProtection.Protects(self.body)) orig(self, amount);
    }
}
