// Stand-in for Risk of Rain 2, not Risk of Rain 2: GenericSkill (stock, recharge, overrides) and SkillLocator.
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2 {
public partial class GenericSkill : MonoBehaviour {
    public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }
    public string skillName;
    public SkillDef baseSkill;
    public SkillDef skillDef { get; private set; }
    public int stock, bonusStockFromBody;
    public float rechargeStopwatch, cooldownScale = 1, flatCooldownReduction;
    readonly List<(object source, SkillDef def, SkillOverridePriority priority)> overrides = new();
    CharacterBody b;
    public CharacterBody characterBody => b ? b : b = GetComponentInParent<CharacterBody>();
    public int maxStock => skillDef ? Mathf.Max(0, skillDef.baseMaxStock + bonusStockFromBody) : 0;
    public float baseRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0;
    public float finalRechargeInterval => CalculateFinalRechargeInterval();
    public float cooldownRemaining => stock >= maxStock ? 0 : finalRechargeInterval - rechargeStopwatch;
    public string skillNameToken => skillDef ? skillDef.skillNameToken : "";
    public float CalculateFinalRechargeInterval() => Mathf.Min(baseRechargeInterval, Mathf.Max(.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction));

    void Awake() { if (!skillDef && baseSkill) SetSkill(baseSkill, true); }
    void FixedUpdate() => RunRecharge(Time.fixedDeltaTime);
    void SetSkill(SkillDef def, bool restock) { skillDef = def; stock = restock || def && def.fullRestockOnAssign ? maxStock : Mathf.Min(stock, maxStock); if (stock >= maxStock) rechargeStopwatch = 0; }
    void Refresh() {
        var def = baseSkill; var best = SkillOverridePriority.Default; bool any = false;
        foreach (var o in overrides) if (!any || o.priority >= best) { def = o.def; best = o.priority; any = true; }
        if (def != skillDef) SetSkill(def, false);
    }
    public void SetBaseSkill(SkillDef def) { baseSkill = def; if (overrides.Count == 0) SetSkill(def, true); }
    public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority) {
        if (overrides.Contains((source, skillDef, priority))) return;
        overrides.Add((source, skillDef, priority)); Refresh();
    }
    public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority) { if (overrides.Remove((source, skillDef, priority))) Refresh(); }

    public void RunRecharge(float dt) {
        if (stock >= maxStock) return;
        // The stopwatch always runs in this stub, while the game holds it as long as the skill's
        // own state is still active when its SkillDef begins the cooldown on skill end.
        rechargeStopwatch += dt;
        float interval = finalRechargeInterval;
        while (stock < maxStock && rechargeStopwatch >= interval) { stock = Mathf.Min(maxStock, stock + Mathf.Max(1, skillDef.rechargeStock)); rechargeStopwatch -= interval; if (interval <= 0) break; }
        if (stock >= maxStock) rechargeStopwatch = 0;
    }
    public void DeductStock(int count) { stock = Mathf.Max(0, stock - count); }
    public void AddOneStock() { stock = Mathf.Min(maxStock, stock + 1); if (stock >= maxStock) rechargeStopwatch = 0; }
    public void Reset() { stock = maxStock; rechargeStopwatch = 0; }
    public bool IsReady() => skillDef && skillDef.IsReady(this);
    public bool CanExecute() {
        On.RoR2.GenericSkill.orig_CanExecute f = s => s.skillDef && s.skillDef.CanExecute(s);
        foreach (var h in On.RoR2.GenericSkill.canExecute) { var next = f; var hook = h; f = s => hook(next, s); }
        return f(this);
    }
    public bool ExecuteIfReady() {
        On.RoR2.GenericSkill.orig_ExecuteIfReady f = s => { if (!s.CanExecute()) return false; s.OnExecute(); return true; };
        foreach (var h in On.RoR2.GenericSkill.executeIfReady) { var next = f; var hook = h; f = s => hook(next, s); }
        return f(this);
    }
    public void OnExecute() {
        DeductStock(skillDef.stockToConsume);
        var state = skillDef.activationState.Instantiate(); var machine = characterBody ? EntityStateMachine.FindByCustomName(characterBody.gameObject, skillDef.activationStateMachineName) : null;
        // The state is always queued with SetNextState here, while the game's SkillDef.OnExecute
        // sets it as an interrupt state by the skill's interrupt priority and can also cancel
        // sprinting and reset the recharge timer, which this stub skips.
        if (state != null && machine) { if (state is EntityStates.BaseSkillState skillState) skillState.activatorSkillSlot = this; machine.SetNextState(state); }
        if (characterBody) characterBody.OnSkillActivated(this);
    }
}
public partial class SkillLocator : MonoBehaviour {
    public GenericSkill primary, secondary, utility, special;
}
}
