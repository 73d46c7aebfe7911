/*
 * Freezes a CharacterBody's combat state on the server. Begin snapshots health, shield, barrier
 * and god mode, grants the Locked buff, deactivates hurtboxes and disables the inventory. The
 * state lasts until every source key has been released through End, or until the component is
 * disabled. Hold runs each server FixedUpdate and after every HealthComponent tick. It pins the
 * values to the snapshot, letting them fall only when maxima or the live barrier shrink.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntertainmentPack;

// Workstation authority owns exactly one combat-body lease. Authored locks also own
// theirs, preventing an early release from reviving a still-locked workstation.
internal sealed class DesktopProtection : MonoBehaviour
{
    internal bool Active { get; private set; }

    /// <summary>
    /// A missing body or component, or one that is not Active, counts as unprotected.
    /// </summary>
    internal static bool Protects(CharacterBody body)
    {
        if (!body) return false;
        var protection = body.GetComponent<DesktopProtection>();
        return protection is not null && protection.Active;
    }

    internal static void Begin(CharacterBody body, int source = 0)
    {
        // Clients return here, so on a client no component is added and no state changes.
        if (!NetworkServer.active) return;
        var protection = body.GetComponent<DesktopProtection>();
        if (!protection) protection = body.gameObject.AddComponent<DesktopProtection>();
        // A repeated source is ignored. A new source on an already active component only joins the
        // set, keeping the first snapshot. Example: Begin(b,0) then Begin(b,5) gives sources
        // {0,5}; End(b,0) leaves the body protected until End(b,5).
        if (!protection.sources.Add(source) || protection.Active) return;
        protection.body = body; protection.health = body.healthComponent;
        protection.previousGodMode = protection.health.godMode;
        protection.restoreHealth = protection.heldHealth = protection.health.health;
        protection.restoreShield = protection.heldShield = protection.health.shield;
        protection.heldBarrier = protection.health.barrier;
        protection.hurtboxes = body.GetComponentInChildren<HurtBoxGroup>();
        protection.Active = true;
        body.AddBuff(Locked); protection.health.godMode = true;
        // The deactivator is a counter shared with other users, so it is incremented here and
        // decremented once in ReleaseAll.
        if (protection.hurtboxes) ++protection.hurtboxes.hurtBoxesDeactivatorCounter;
        protection.disabledInventory = body.inventory;
        if (protection.disabledInventory)
        {
            protection.disabledInventory.AddInventoryDisabler();
            // Disabling the inventory can lower max health and shield. Recalculating stats and
            // calling Hold at once clamps the held values to the new maxima.
            body.RecalculateStats(); protection.Hold();
        }
    }

    internal static void End(CharacterBody body, int source = 0)
    {
        if (body) body.GetComponent<DesktopProtection>()?.Release(source);
    }

    internal void Hold()
    {
        if (!Active || !health) return;
        health.godMode = true;
        // Held values only ever decrease. Example: held health 300 with fullHealth dropping to 250
        // gives 250, which is written back. Barrier follows its natural decay but can never rise.
        heldHealth = Mathf.Min(heldHealth, health.fullHealth);
        heldShield = Mathf.Min(heldShield, health.fullShield);
        heldBarrier = Mathf.Min(heldBarrier, health.barrier);
        // Values are written through the Network setters, and only when they differ from the held
        // value.
        if (health.health != heldHealth) health.Networkhealth = heldHealth;
        if (health.shield != heldShield) health.Networkshield = heldShield;
        if (health.barrier != heldBarrier) health.Networkbarrier = heldBarrier;
    }

    private void FixedUpdate()
    {
        if (NetworkServer.active) Hold();
    }

    private readonly HashSet<int> sources = new();

    private void Release(int source)
    {
        // An unknown source is ignored, and everything is released only when the last source
        // leaves the set.
        if (!sources.Remove(source) || sources.Count != 0) return;
        ReleaseAll();
    }

    private void ReleaseAll()
    {
        // The set is cleared even when inactive, so OnDisable leaves no stale sources behind.
        sources.Clear();
        if (!Active) return;
        // Hold runs first so the final clamps apply before restoring.
        Hold();
        bool alive = health && health.alive;
        if (disabledInventory)
        {
            disabledInventory.RemoveInventoryDisabler();
            disabledInventory = null;
            if (body && alive) body.RecalculateStats();
        }
        if (health && alive)
        {
            // Health and shield return to their values at Begin, capped by current maxima. Barrier
            // stays at the held value rather than returning to its starting value.
            health.Networkhealth = Mathf.Min(restoreHealth, health.fullHealth);
            health.Networkshield = Mathf.Min(restoreShield, health.fullShield);
            health.Networkbarrier = Mathf.Min(heldBarrier, health.barrier);
        }
        Active = false;
        if (body) body.RemoveBuff(Locked);
        if (health) health.godMode = previousGodMode;
        if (hurtboxes) --hurtboxes.hurtBoxesDeactivatorCounter;
        hurtboxes = null;
    }

    /// <summary>
    /// Disabling or destroying the component releases every source at once, whatever its count.
    /// </summary>
    private void OnDisable()
    {
        ReleaseAll();
    }

    private HealthComponent health;
    private HurtBoxGroup hurtboxes;
    private bool previousGodMode;
    private float heldHealth, heldShield, heldBarrier;
    private float restoreHealth, restoreShield;
    private CharacterBody body;
    private Inventory disabledInventory;

    /// <summary>
    /// Buff granted while protection is active; DesktopHealth uses it to lock abilities and freeze
    /// movement.
    /// </summary>
    internal static BuffDef Locked;
}
