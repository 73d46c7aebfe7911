// Stand-in for Risk of Rain 2, not Risk of Rain 2: HealthComponent (damage through barrier, shield and health, death, heal, barrier decay, regen), each hooked method through its On chain.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class HealthComponent : NetworkBehaviour {
    public float health, shield, barrier;
    public bool godMode;
    public float Networkhealth { get => health; set => health = value; }
    public float Networkshield { get => shield; set => shield = value; }
    public float Networkbarrier { get => barrier; set => barrier = value; }
    CharacterBody b;
    public CharacterBody body => b ? b : b = GetComponent<CharacterBody>();
    public bool alive => health > 0;
    public float fullHealth => body ? body.maxHealth : 0;
    public float fullShield => body ? body.maxShield : 0;
    public float fullCombinedHealth => fullHealth + fullShield;
    public float fullBarrier => fullCombinedHealth;
    public float combinedHealth => health + shield + barrier;
    public float barrierDecayRate => fullBarrier / 30;

    void FixedUpdate() { if (NetworkServer.active) ServerFixedUpdate(Time.fixedDeltaTime); }

    public void TakeDamage(DamageInfo damageInfo) {
        On.RoR2.HealthComponent.orig_TakeDamage f = (s, i) => s.TakeDamageCore(i);
        foreach (var h in On.RoR2.HealthComponent.takeDamage) { var next = f; var hook = h; f = (s, i) => hook(next, s, i); }
        f(this, damageInfo);
    }
    void TakeDamageCore(DamageInfo info) {
        if (!NetworkServer.active || info == null || !alive) return;
        TakeDamageProcess(info);
        if (info.attacker && info.attacker != gameObject) GlobalEventManager.instance.OnHitEnemy(info, gameObject);
    }
    public void TakeDamageProcess(DamageInfo damageInfo) {
        On.RoR2.HealthComponent.orig_TakeDamageProcess f = (s, i) => s.TakeDamageProcessCore(i);
        foreach (var h in On.RoR2.HealthComponent.takeDamageProcess) { var next = f; var hook = h; f = (s, i) => hook(next, s, i); }
        f(this, damageInfo);
    }
    void TakeDamageProcessCore(DamageInfo info) {
        if (!NetworkServer.active || !alive || godMode || info.rejected) return;
        var attackerBody = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
        float amount = info.damage;
        if (info.crit) amount *= attackerBody ? attackerBody.critMultiplier : 2;
        // Only crit and armor change the amount in this stub, while the game's damage process also
        // applies item and buff effects, such as block chance and flat reductions, before the
        // damage is subtracted.
        if ((info.damageType.damageType & DamageType.BypassArmor) == 0 && body) { float a = body.armor; amount *= a >= 0 ? 100 / (100 + a) : 2 - 100 / (100 - a); }
        amount = Mathf.Max(0, amount);
        float before = combinedHealth, rest = amount, take;
        take = Mathf.Min(rest, barrier); barrier -= take; rest -= take;
        take = Mathf.Min(rest, shield); shield -= take; rest -= take;
        health = Mathf.Max(0, health - rest);
        var report = new DamageReport(info, this, amount, before);
        if (body) { body.OnTakeDamage(report); if (body.master) body.master.OnBodyDamaged(report); }
        if (attackerBody) attackerBody.OnDealtDamage();
        GlobalEventManager.ServerDamageDealt(report);
        if (!alive) Die(report);
    }
    void Die(DamageReport report) {
        foreach (var r in GetComponents<IOnKilledServerReceiver>()) r.OnKilledServer(report);
        GlobalEventManager.instance.OnCharacterDeath(report);
        if (body && body.master) body.master.OnBodyDeath(body);
        // The body is destroyed at once in this stub, while in the game the death behavior's death
        // state plays out and removes the body later.
        Destroy(gameObject);
    }
    public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default) {
        On.RoR2.HealthComponent.orig_Suicide f = (s, k, i, d) => s.SuicideCore(k, i, d);
        foreach (var h in On.RoR2.HealthComponent.suicide) { var next = f; var hook = h; f = (s, k, i, d) => hook(next, s, k, i, d); }
        f(this, killerOverride, inflictorOverride, damageType);
    }
    void SuicideCore(GameObject killer, GameObject inflictor, DamageTypeCombo damageType) {
        if (!NetworkServer.active || !alive) return;
        var info = new DamageInfo { damage = combinedHealth, position = transform.position, damageType = damageType, procCoefficient = 0, attacker = killer, inflictor = inflictor };
        float before = combinedHealth;
        health = shield = barrier = 0;
        Die(new DamageReport(info, this, info.damage, before));
    }
    public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false) { if (body && body.characterMotor) body.characterMotor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision); }
    public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true) {
        On.RoR2.HealthComponent.orig_Heal f = (s, a, m, n) => s.HealCore(a);
        foreach (var h in On.RoR2.HealthComponent.heal) { var next = f; var hook = h; f = (s, a, m, n) => hook(next, s, a, m, n); }
        return f(this, amount, procChainMask, nonRegen);
    }
    /// <summary>
    /// This ignores procChainMask and nonRegen and applies no healing modifiers, while the game's
    /// Heal also scales healing by items such as Rejuvenation Rack and turns overheal into barrier
    /// with Aegis.
    /// </summary>
    float HealCore(float amount) {
        if (!NetworkServer.active || !alive || amount <= 0 || health >= fullHealth) return 0;
        float before = health; health = Mathf.Min(health + amount, fullHealth); return health - before;
    }
    public void AddBarrier(float value) {
        On.RoR2.HealthComponent.orig_AddBarrier f = (s, v) => { if (NetworkServer.active && s.alive) s.barrier = Mathf.Max(s.barrier, Mathf.Min(s.barrier + v, s.fullBarrier)); };
        foreach (var h in On.RoR2.HealthComponent.addBarrier) { var next = f; var hook = h; f = (s, v) => hook(next, s, v); }
        f(this, value);
    }
    public void RechargeShield(float value) {
        On.RoR2.HealthComponent.orig_RechargeShield f = (s, v) => { if (NetworkServer.active && s.shield < s.fullShield) s.shield = Mathf.Min(s.shield + v, s.fullShield); };
        foreach (var h in On.RoR2.HealthComponent.rechargeShield) { var next = f; var hook = h; f = (s, v) => hook(next, s, v); }
        f(this, value);
    }
    public void RechargeShieldFull() {
        On.RoR2.HealthComponent.orig_RechargeShieldFull f = s => { if (NetworkServer.active && s.shield < s.fullShield) s.shield = s.fullShield; };
        foreach (var h in On.RoR2.HealthComponent.rechargeShieldFull) { var next = f; var hook = h; f = s => hook(next, s); }
        f(this);
    }
    public void ServerFixedUpdate(float deltaTime) {
        On.RoR2.HealthComponent.orig_ServerFixedUpdate f = (s, d) => s.ServerFixedUpdateCore(d);
        foreach (var h in On.RoR2.HealthComponent.serverFixedUpdate) { var next = f; var hook = h; f = (s, d) => hook(next, s, d); }
        f(this, deltaTime);
    }
    void ServerFixedUpdateCore(float dt) {
        if (!alive || !body) return;
        if (body.regen > 0 && health < fullHealth) Heal(body.regen * dt, default, false);
        if (body.outOfDanger && shield < fullShield) RechargeShield(fullShield * .5f * dt);
        if (barrier > 0) barrier = Mathf.Max(0, barrier - barrierDecayRate * dt);
    }
}
public interface IOnKilledServerReceiver { void OnKilledServer(DamageReport damageReport); }
}
