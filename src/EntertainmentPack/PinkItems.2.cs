/*
 * Turns gameplay events into recipe triggers and keeps the per-recipe state those triggers need,
 * plus two network helpers for skill recharges. A caller builds a PinkEvent, passes it with a
 * PinkRecipe to that recipe's PinkRecipeState.Observe, and on a true result calls Activate with
 * its chance roll. Observe only checks Ready and never sets it, so the cooldown starts only
 * through Activate. PinkRateBudget caps how much of a quantity can be spent over time.
 * PinkBodyObserver watches a body's skill slots on the owning client and reports full recharges,
 * which the server can match against PinkRechargeLedger.
 */
using BepInEx;
using HG;
using HG.BlendableTypes;
using R2API;
using RoR2;
using RoR2.Navigation;
using RoR2.Orbs;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace EntertainmentPack;
/// <summary>
/// Immutable snapshot of one event; the health, shield and enemyHealth arguments default to 1 and
/// grounded to true when a caller omits them.
/// </summary>
public readonly struct PinkEvent(PinkEventKind kind, float now, float delta = 0f, float distance = 0f, float magnitude = 0f, float health = 1f, float shield = 1f, float enemyHealth = 1f, int enemy = 0, int quantity = 1, PinkSkill skill = PinkSkill.Any, bool critical = false, bool elite = false, bool inCombat = false, bool sprinting = false, bool moving = false, bool grounded = true, bool hasStatus = false)
{
    public readonly PinkEventKind Kind = kind; public readonly float Now = now, Delta = delta, Distance = distance, Magnitude = magnitude, Health = health, Shield = shield, EnemyHealth = enemyHealth;
    public readonly int Enemy = enemy, Quantity = quantity; public readonly PinkSkill Skill = skill; public readonly bool Critical = critical, Elite = elite, InCombat = inCombat, Sprinting = sprinting, Moving = moving, Grounded = grounded, HasStatus = hasStatus;
}
public sealed class PinkRecipeState
{
    /// <summary>
    /// LastEvent starts at -1000 so the first hit always counts as outside the window and resets
    /// the streak; a negative Pending means no delayed trigger is scheduled.
    /// </summary>
    public float Ready, Until, Progress, SinceHurt, PreviousHealth, PreviousShield, LastEvent = -1000, Pending = -1, Airborne;
    public bool WasGrounded = true, Sampled;
    public int Counter, LastEnemy;
    /// <summary>
    /// Maps enemy id to the time of its last hit; only DifferentEnemyHits uses it, and it is
    /// cleared whenever a streak resets or fires.
    /// </summary>
    public readonly Dictionary<int, float> Enemies = [];
    /// <summary>
    /// A Passive trigger or a failed roll never activates. Success sets both the cooldown end and the
    /// effect end from the same moment.
    /// </summary>
    public bool Activate(PinkRecipe rule, float now, bool rolled) { if (rule.Trigger == PinkTrigger.Passive || !rolled || now < Ready) return false; Ready = now + rule.Cooldown; Until = now + rule.Duration; return true; }
    /// <summary>
    /// Updates the trigger state for one event and returns true when the condition holds and the
    /// cooldown has passed; counters are consumed only on that true result.
    /// </summary>
    public bool Observe(PinkRecipe r, PinkEvent e)
    {
        // SinceHurt resets on any hurt event, grows only on in-combat ticks, and drops to zero on
        // a tick out of combat.
        bool ok = false; if (e.Kind == PinkEventKind.Hurt) SinceHurt = 0; if (e.Kind == PinkEventKind.Tick) SinceHurt = e.InCombat ? SinceHurt + e.Delta : 0;
        // The stage, teleporter and boss triggers are delayed: the event only schedules Pending,
        // and a later tick fires it. With TriggerValue 2 and a stage event at time 10, the first
        // tick with Now of at least 12 fires.
        if ((e.Kind == PinkEventKind.Stage && r.Trigger == PinkTrigger.StageEnter) || (e.Kind == PinkEventKind.Teleporter && r.Trigger == PinkTrigger.TeleporterStart) || (e.Kind == PinkEventKind.BossDefeated && r.Trigger == PinkTrigger.TeleporterBossKill)) Pending = e.Now + r.TriggerValue;
        switch (r.Trigger)
        {
            case PinkTrigger.Hit: ok = e.Kind == PinkEventKind.Hit; break;
            case PinkTrigger.CriticalHit: ok = e.Kind == PinkEventKind.Hit && e.Critical; break;
            // A gap longer than Window resets the streak, and so does a change of enemy for
            // SameEnemyHits. With TriggerCount 3 and Window 4, hits at 0, 1 and 2 fire on the
            // third; a hit at 7 restarts at 1. DifferentEnemyHits counts distinct enemies hit
            // within the window and tracks at most 32 at once.
            case PinkTrigger.HitStreak: case PinkTrigger.SameEnemyHits: case PinkTrigger.DifferentEnemyHits: if (e.Kind == PinkEventKind.Hit) { if (e.Now - LastEvent > r.Window || (r.Trigger == PinkTrigger.SameEnemyHits && LastEnemy != e.Enemy)) { Counter = 0; Enemies.Clear(); } LastEvent = e.Now; LastEnemy = e.Enemy; if (r.Trigger == PinkTrigger.DifferentEnemyHits) { List<int> old = []; foreach (var item in Enemies) if (e.Now - item.Value > r.Window) old.Add(item.Key); foreach (var enemy in old) Enemies.Remove(enemy); if (Enemies.Count < 32 || Enemies.ContainsKey(e.Enemy)) Enemies[e.Enemy] = e.Now; Counter = Enemies.Count; } else Counter = Math.Min(r.TriggerCount, Counter + 1); ok = Counter >= r.TriggerCount; } break;
            case PinkTrigger.Kill: if (e.Kind == PinkEventKind.Kill) { Counter = Math.Min(r.TriggerCount, Counter + 1); ok = Counter >= r.TriggerCount; } break;
            case PinkTrigger.EliteKill: ok = e.Kind == PinkEventKind.Kill && e.Elite; break;
            case PinkTrigger.AssistKill: ok = e.Kind == PinkEventKind.Assist && e.Magnitude >= r.TriggerValue; break;
            case PinkTrigger.AboveHealthHit: ok = e.Kind == PinkEventKind.Hit && e.EnemyHealth > r.TriggerValue; break;
            case PinkTrigger.BelowHealthHit: ok = e.Kind == PinkEventKind.Hit && e.EnemyHealth < r.TriggerValue; break;
            case PinkTrigger.StatusHit: ok = e.Kind == PinkEventKind.Hit && e.HasStatus; break;
            // Progress is capped at twice TriggerValue, and a firing subtracts one TriggerValue.
            // With TriggerValue 10 and Progress 13, the leftover 3 carries over. At most one extra
            // firing can be banked while on cooldown.
            case PinkTrigger.Travel: if (e.Kind == PinkEventKind.Tick) { Progress = Math.Min(r.TriggerValue * 2, Progress + e.Distance); ok = Progress >= r.TriggerValue; } break;
            case PinkTrigger.Sprint: if (e.Kind == PinkEventKind.Tick) { Progress = e.Moving && e.Sprinting ? Progress + e.Delta : 0; ok = Progress >= r.TriggerValue; } break;
            case PinkTrigger.Stationary: if (e.Kind == PinkEventKind.Tick) { Progress = e.InCombat && !e.Moving ? Progress + e.Delta : 0; ok = Progress >= r.TriggerValue; } break;
            // Airtime builds on airborne ticks. It fires only on the first grounded tick after
            // being airborne for at least TriggerValue, and is reset on every grounded tick.
            case PinkTrigger.Landing: if (e.Kind == PinkEventKind.Tick) { if (!e.Grounded) Airborne += e.Delta; else { ok = !WasGrounded && Airborne >= r.TriggerValue; Airborne = 0; } WasGrounded = e.Grounded; } break;
            case PinkTrigger.Skill: case PinkTrigger.SkillRecharge: if (e.Kind == (r.Trigger == PinkTrigger.Skill ? PinkEventKind.Skill : PinkEventKind.SkillRecharge) && (r.Skill == PinkSkill.Any || r.Skill == e.Skill)) { Counter = Math.Min(r.TriggerCount, Counter + 1); ok = Counter >= r.TriggerCount; } break;
            case PinkTrigger.Equipment: if (e.Kind == PinkEventKind.Equipment) { Counter = Math.Min(r.TriggerCount, Counter + 1); ok = Counter >= r.TriggerCount; } break;
            case PinkTrigger.Hurt: ok = e.Kind == PinkEventKind.Hurt && e.Magnitude >= r.TriggerValue; break;
            // These three detect a crossing between the previous tick and this one; Sampled stops
            // the very first tick from comparing against the default zeros.
            case PinkTrigger.ShieldBreak: ok = e.Kind == PinkEventKind.Tick && Sampled && PreviousShield > 0 && e.Shield <= 0; break;
            case PinkTrigger.LowHealth: ok = e.Kind == PinkEventKind.Tick && Sampled && PreviousHealth >= r.TriggerValue && e.Health < r.TriggerValue; break;
            case PinkTrigger.RecoverHealth: ok = e.Kind == PinkEventKind.Tick && Sampled && PreviousHealth <= r.TriggerValue && e.Health > r.TriggerValue; break;
            case PinkTrigger.HealingReceived: if (e.Kind == PinkEventKind.Heal) { Progress = Math.Min(r.TriggerValue * 2, Progress + e.Magnitude); ok = Progress >= r.TriggerValue; } break;
            case PinkTrigger.AvoidDamage: ok = e.Kind == PinkEventKind.Tick && e.InCombat && SinceHurt >= r.TriggerValue; break;
            // Each event adds its quantity, with a minimum of 1, so a zero or negative quantity
            // still counts once.
            case PinkTrigger.Purchase: case PinkTrigger.ItemPickup: if (e.Kind == (r.Trigger == PinkTrigger.Purchase ? PinkEventKind.Purchase : PinkEventKind.ItemPickup)) { Counter = Math.Min(r.TriggerCount, Counter + Math.Max(1, e.Quantity)); ok = Counter >= r.TriggerCount; } break;
            case PinkTrigger.ShrineSuccess: ok = e.Kind == PinkEventKind.ShrineSuccess; break;
            // Fires on any tick at or after the scheduled time, so a trigger held back by cooldown
            // stays pending and fires once Ready passes.
            case PinkTrigger.StageEnter: case PinkTrigger.TeleporterStart: case PinkTrigger.TeleporterBossKill: ok = e.Kind == PinkEventKind.Tick && Pending >= 0 && e.Now >= Pending; break;
            case PinkTrigger.CombatInterval: if (e.Kind == PinkEventKind.Tick) { Progress = e.InCombat ? Progress + e.Delta : 0; ok = Progress >= r.TriggerValue; } break;
        }
        // The sample is stored after the switch so the crossing checks above compare against the
        // previous tick, not the current one.
        if (e.Kind == PinkEventKind.Tick) { PreviousHealth = e.Health; PreviousShield = e.Shield; Sampled = true; }
        // When the condition holds during cooldown, counters and progress are left intact, so the
        // trigger fires on the first qualifying event after Ready.
        if (!ok || e.Now < Ready) return false;
        // Count-based triggers start over from zero after firing.
        if (r.Trigger == PinkTrigger.HitStreak || r.Trigger == PinkTrigger.SameEnemyHits || r.Trigger == PinkTrigger.DifferentEnemyHits || r.Trigger == PinkTrigger.Kill || r.Trigger == PinkTrigger.Skill || r.Trigger == PinkTrigger.SkillRecharge || r.Trigger == PinkTrigger.Equipment || r.Trigger == PinkTrigger.Purchase || r.Trigger == PinkTrigger.ItemPickup) { Counter = 0; Enemies.Clear(); }
        if (r.Trigger == PinkTrigger.Travel || r.Trigger == PinkTrigger.Sprint || r.Trigger == PinkTrigger.Stationary || r.Trigger == PinkTrigger.HealingReceived || r.Trigger == PinkTrigger.CombatInterval) Progress = Math.Max(0, Progress - r.TriggerValue); if (r.Trigger == PinkTrigger.AvoidDamage) SinceHurt = 0;
        if (Pending >= 0 && e.Now >= Pending) Pending = -1;
        return true;
    }
}
public sealed class PinkRecipe
{
    /// <summary>
    /// All fields are value types, so the MemberwiseClone in Clone yields a fully independent copy.
    /// </summary>
    public PinkTrigger Trigger; public PinkEffect Effect; public PinkNegative Negative; public float Amount, Duration, Cooldown, Range, Threshold, TriggerValue, Secondary, Delay, Spread; public int Equipment = -1; public float Chance = 1;
    public int Targets = 1, Count = 1, TriggerCount = 1, Limit = 3; public float Window = 4; public byte Variant; public PinkTarget Target; public PinkSkill Skill; public PinkStatus Status;
    public PinkRecipe Clone() => (PinkRecipe)MemberwiseClone();
}
public sealed class PinkRoll
{
    /// <summary>
    /// Plain data record; Slot starts at -1 and Recipes starts empty rather than null.
    /// </summary>
    public int Slot = -1; public uint Id; public string Name = ""; public int BudgetCSV, BaseItem, Finish; public bool ReviveSpent, Crafted; public PinkFamily Family; public byte Variant;
    public float Value, Extra, Chance, Cooldown, Range, Threshold, Duration, Interval, Secondary, RepeatChance; public int Targets, Stacks; public PinkRecipe[] Recipes = [];
}
/// <summary>
/// Token bucket: tokens refill at rate per second up to rate times burstSeconds, with burstSeconds
/// floored at 1.
/// </summary>
public sealed class PinkRateBudget
{
    float last, tokens; bool initialized;
    /// <summary>
    /// Returns how much of requested is granted. The bucket starts full on the first call. With
    /// rate 5 and burstSeconds 2 the capacity is 10, so a request of 12 gets 10, and a second later
    /// 5 more is available. Time going backwards adds no tokens.
    /// </summary>
    public float Spend(float now, float requested, float rate, float burstSeconds)
    {
        if (float.IsNaN(requested) || float.IsInfinity(requested) || requested <= 0 || rate <= 0) return 0;
        float burst = rate * Math.Max(1, burstSeconds);
        if (!initialized) { initialized = true; tokens = burst; last = now; }
        tokens = Math.Min(burst, tokens + Math.Max(0, now - last) * rate); last = now;
        float spent = Math.Min(tokens, requested); tokens -= spent; return spent;
    }
}
/// <summary>
/// Tracks server-seen activations per body and skill slot so that each activation can back at most
/// one accepted recharge report.
/// </summary>
public sealed class PinkRechargeLedger
{
    sealed class Entry { internal uint Activations, Used, Sequence; }
    readonly Dictionary<(uint, int), Entry> entries = [];
    public void Activated(uint body, int slot)
    {
        if (slot is < 1 or > 4) return;
        // Beyond 4096 tracked pairs new ones are ignored, and Accept then rejects their reports.
        if (!entries.TryGetValue((body, slot), out var entry)) { if (entries.Count >= 4096) return; entries[(body, slot)] = entry = new(); }
        entry.Activations++;
    }
    public bool Accept(uint body, int slot, uint sequence)
    {
        // Accepts only a nonzero sequence above the last accepted one, and only if a new
        // activation happened since. With Activations 2, Used 1 and last Sequence 4, sequence 5 is
        // accepted and Used becomes 2; sequence 6 is rejected until another activation.
        if (sequence == 0 || !entries.TryGetValue((body, slot), out var entry) || sequence <= entry.Sequence || entry.Used == entry.Activations) return false;
        entry.Sequence = sequence; entry.Used = entry.Activations; return true;
    }
    public void Clear() => entries.Clear();
}
public sealed class PinkBodyObserver : MonoBehaviour
{
    /// <summary>
    /// Stock snapshot per slot, in primary, secondary, utility, special order.
    /// </summary>
    CharacterBody body; int[] stocks = [];
    void OnEnable()
    {
        body = GetComponent<CharacterBody>();
        // Subscriptions made here are removed in OnDisable, so re-enabling does not double them.
        if (body) { body.onSkillActivatedServer += Activated; body.onSkillActivatedAuthority += AuthorityActivated; }
    }
    void Activated(GenericSkill skill) { if (NetworkServer.active) PinkItems.RecipeSkillActivated(body, skill); }
    void AuthorityActivated(GenericSkill skill)
    {
        // Only the owning non-server client tracks stock, and only for skills that consume stock
        // and recharge slower than 0.05 seconds.
        if (NetworkServer.active || !body || !body.hasAuthority || !skill.skillDef || skill.skillDef.stockToConsume <= 0 || skill.CalculateFinalRechargeInterval() <= .05f) return;
        // Lowers the cached stock below max, so a skill used and refilled between 0.1-second polls
        // still shows a rise to full.
        var slots = SlotArray(); if (stocks.Length != slots.Length) Refresh(); int index = Array.IndexOf(slots, skill); if (index >= 0) stocks[index] = Mathf.Min(stocks[index], Mathf.Max(0, skill.maxStock - 1));
    }
    /// <summary>
    /// Array order defines the slot number: index i is sent as PinkSkill i + 1.
    /// </summary>
    GenericSkill[] SlotArray() { var loc = body.skillLocator; return loc ? [loc.primary, loc.secondary, loc.utility, loc.special] : []; }
    internal void Refresh() { var slots = SlotArray(); stocks = slots.Select(s => s ? s.stock : 0).ToArray(); }
    float next; uint sequence;
    void FixedUpdate()
    {
        // Polls every 0.1 seconds of fixed time, and only where the body has authority on a
        // non-server instance.
        if (NetworkServer.active || !body || !body.hasAuthority || Time.fixedTime < next) return; next = Time.fixedTime + .1f; var slots = SlotArray();
        // When the slot count changes, the stocks are re-read and this poll is skipped, so no
        // recharge is reported from stale data.
        if (stocks.Length != slots.Length) { Refresh(); return; }
        for (int i = 0; i < slots.Length; i++)
        {
            // Reports a recharge only when the stock goes from below max to full. The sequence
            // increases with each report and wraps unchecked.
            var skill = slots[i]; if (skill && skill.CalculateFinalRechargeInterval() > .05f && stocks[i] < skill.maxStock && skill.stock >= skill.maxStock) PinkItems.SendRecharge(body, (PinkSkill)(i + 1), unchecked(++sequence));
            stocks[i] = skill ? skill.stock : 0;
        }
    }
    void OnDisable() { if (body) { body.onSkillActivatedServer -= Activated; body.onSkillActivatedAuthority -= AuthorityActivated; } }
}
