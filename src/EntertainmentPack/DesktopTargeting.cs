using System.Collections.Generic;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace EntertainmentPack;

// The workstation has no mind while protected. Other monsters may ignore it and
// wander freely, while the live CharacterAI target search removes it as an enemy.
internal static class DesktopTargeting
{
    internal static void Install()
    {
        On.RoR2.HealthComponent.Heal += Heal;
        On.RoR2.BullseyeSearch.GetResults += Search;
        On.RoR2.CharacterAI.BaseAI.UpdateTargets += Targets;
        On.RoR2.CharacterAI.BaseAI.OnBodyDamaged += Damaged;
    }

    internal static void Dispose()
    {
        On.RoR2.HealthComponent.Heal -= Heal;
        On.RoR2.BullseyeSearch.GetResults -= Search;
        On.RoR2.CharacterAI.BaseAI.UpdateTargets -= Targets;
        On.RoR2.CharacterAI.BaseAI.OnBodyDamaged -= Damaged;
    }

    // Damage is rejected, but heals and regeneration are separate authored paths.
    // Keep all of them on the same temporary mutex while the workstation is asleep.
    private static float Heal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent self,
        float amount, ProcChainMask mask, bool nonRegen)
    {
        return DesktopProtection.Protects(self.body) ? 0f : orig(self, amount, mask, nonRegen);
    }

    private static System.Collections.Generic.IEnumerable<HurtBox> Search(On.RoR2.BullseyeSearch.orig_GetResults orig,
        BullseyeSearch self)
    {
        // Filtered lazily. Hits that are null or have no health component are passed through
        // unchanged.
        foreach (var result in orig(self))
            if (!result || !result.healthComponent || !DesktopProtection.Protects(result.healthComponent.body))
                yield return result;
    }

    private static void Clear(BaseAI ai)
    {
        // Only a protected current enemy is reset; any other target is left alone.
        BaseAI.Target target = ai.currentEnemy;
        if (target is not null && target.gameObject &&
            DesktopProtection.Protects(target.gameObject.GetComponent<CharacterBody>()))
            target.Reset();
    }

    private static void Targets(On.RoR2.CharacterAI.BaseAI.orig_UpdateTargets orig, BaseAI ai)
    {
        // Cleared before the update so it cannot carry over, and again after in case the update
        // picks it again.
        Clear(ai);
        orig(ai);
        Clear(ai);
    }

    private static void Damaged(On.RoR2.CharacterAI.BaseAI.orig_OnBodyDamaged orig, BaseAI ai, DamageReport report)
    {
        // Cleared after the original, which may make the attacker the current enemy.
        orig(ai, report);
        Clear(ai);
    }
}
