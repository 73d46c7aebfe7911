// Stand-in for Risk of Rain 2, not Risk of Rain 2: CharacterBody (stats from base and level, items and buffs; buffs with counts; skill events).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class CharacterBody : NetworkBehaviour {
    static readonly List<CharacterBody> instances = new();
    public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instances.AsReadOnly();
    public static event Action<CharacterBody> onBodyStartGlobal;
    public event Action<GenericSkill> onSkillActivatedServer, onSkillActivatedAuthority;
    public string baseNameToken;
    public Texture portraitIcon;
    public bool isChampion;
    public float baseMaxHealth = 100, levelMaxHealth = 30, baseRegen = 1, levelRegen = .2f, baseMaxShield, levelMaxShield, baseMoveSpeed = 7, levelMoveSpeed,
        baseAcceleration = 80, baseDamage = 12, levelDamage = 2.4f, baseAttackSpeed = 1, levelAttackSpeed, baseCrit = 1, levelCrit, baseArmor, levelArmor, sprintingSpeedMultiplier = 1.45f;
    public float damage { get; private set; }
    public float attackSpeed { get; private set; }
    public float moveSpeed { get; private set; }
    public float crit { get; private set; }
    public float critMultiplier { get; private set; }
    public float armor { get; private set; }
    public float maxHealth { get; private set; }
    public float regen { get; private set; }
    public float maxShield { get; private set; }
    public float acceleration { get; private set; }
    public float level { get; internal set; } = 1;
    public CharacterMaster master { get; internal set; }
    public Inventory inventory => master ? master.inventory : null;
    public bool isBoss, isElite, isSprinting;
    public float outOfCombatStopwatch, outOfDangerStopwatch;
    public bool outOfCombat => outOfCombatStopwatch >= 5;
    public bool outOfDanger => outOfDangerStopwatch >= 7;
    public bool hasEffectiveAuthority => hasAuthority;
    T Part<T>(ref T cache) where T : Component => cache ? cache : cache = GetComponentInChildren<T>();
    HealthComponent hc; TeamComponent tc; SkillLocator sl; EquipmentSlot es; CharacterMotor cm; InputBankTest ib; HurtBoxGroup hg;
    public HealthComponent healthComponent => Part(ref hc);
    public TeamComponent teamComponent => Part(ref tc);
    public SkillLocator skillLocator => Part(ref sl);
    public EquipmentSlot equipmentSlot => Part(ref es);
    public CharacterMotor characterMotor => Part(ref cm);
    public InputBankTest inputBank => Part(ref ib);
    public HurtBoxGroup hurtBoxGroup => Part(ref hg);
    public HurtBox mainHurtBox => hurtBoxGroup ? hurtBoxGroup.mainHurtBox : GetComponentInChildren<HurtBox>();
    public Vector3 footPosition => transform.position;
    /// <summary>
    /// The core point is always one unit above the transform in this stub, while the game reads the
    /// body's core transform.
    /// </summary>
    public Vector3 corePosition => transform.position + Vector3.up;
    public Vector3 aimOrigin => corePosition;
    public string GetDisplayName() => Language.GetString(baseNameToken);
    readonly Dictionary<BuffIndex, int> buffs = new();
    readonly List<(BuffIndex buff, float timer)> timedBuffs = new();
    internal bool statsDirty = true;
    Inventory listened;

    void OnEnable() { instances.Add(this); }
    void OnDisable() { instances.Remove(this); Listen(null); }
    void Start() {
        RecalculateStats();
        onBodyStartGlobal?.Invoke(this);
    }
    void Listen(Inventory inv) {
        if (listened == inv) return;
        if (listened) listened.onInventoryChanged -= MarkDirty;
        listened = inv;
        if (inv) inv.onInventoryChanged += MarkDirty;
        statsDirty = true;
    }
    void MarkDirty() => statsDirty = true;
    void FixedUpdate() {
        float dt = Time.fixedDeltaTime;
        Listen(inventory);
        outOfCombatStopwatch += dt; outOfDangerStopwatch += dt;
        for (int i = timedBuffs.Count - 1; i >= 0; i--) {
            var (buff, timer) = timedBuffs[i];
            if ((timer -= dt) > 0) { timedBuffs[i] = (buff, timer); continue; }
            timedBuffs.RemoveAt(i); if (NetworkServer.active) RemoveBuff(buff);
        }
        if (statsDirty) RecalculateStats();
    }
    internal void OnTakeDamage(DamageReport report) { outOfCombatStopwatch = outOfDangerStopwatch = 0; }
    internal void OnDealtDamage() { outOfCombatStopwatch = 0; }

    public void RecalculateStats() {
        On.RoR2.CharacterBody.orig_RecalculateStats f = s => s.RecalculateStatsCore();
        foreach (var h in On.RoR2.CharacterBody.recalculateStats) { var next = f; var hook = h; f = s => hook(next, s); }
        f(this);
    }
    void RecalculateStatsCore() {
        statsDirty = false;
        Listen(inventory);
        float up = level - 1, oldMax = maxHealth, oldShield = maxShield;
        int Items(ItemDef def) => def && inventory ? inventory.GetItemCountEffective(def) : 0;
        // Only these four items change stats in this stub, while in the game many more items and
        // buffs change them.
        int syringe = Items(RoR2Content.Items.Syringe), hoof = Items(RoR2Content.Items.Hoof), glasses = Items(RoR2Content.Items.CritGlasses), knurl = Items(RoR2Content.Items.Knurl);
        maxHealth = baseMaxHealth + levelMaxHealth * up + 40 * knurl;
        maxShield = baseMaxShield + levelMaxShield * up;
        regen = (baseRegen + levelRegen * up) + 1.6f * knurl;
        damage = baseDamage + levelDamage * up;
        attackSpeed = (baseAttackSpeed + levelAttackSpeed * up) * (1 + .15f * syringe);
        float speed = (baseMoveSpeed + levelMoveSpeed * up) * (1 + .14f * hoof);
        if (HasBuff(RoR2Content.Buffs.Slow50)) speed *= .5f;
        if (HasBuff(RoR2Content.Buffs.Slow60)) speed *= .4f;
        if (HasBuff(RoR2Content.Buffs.Slow80)) speed *= .2f;
        if (HasBuff(RoR2Content.Buffs.Entangle)) speed = 0;
        moveSpeed = isSprinting ? speed * sprintingSpeedMultiplier : speed;
        acceleration = baseAcceleration;
        crit = baseCrit + levelCrit * up + 10 * glasses;
        // The crit multiplier is always 2 here, while in the game some items raise it.
        critMultiplier = 2;
        armor = baseArmor + levelArmor * up - (HasBuff(RoR2Content.Buffs.Pulverized) ? 60 : 0);
        var health = healthComponent;
        if (!health || !NetworkServer.active) return;
        if (oldMax <= 0) { if (health.health <= 0) { health.Networkhealth = maxHealth; health.Networkshield = maxShield; } return; }
        if (maxHealth > oldMax) health.Networkhealth = health.health + maxHealth - oldMax;
        if (maxShield > oldShield) health.Networkshield = health.shield + maxShield - oldShield;
        if (health.health > health.fullHealth) health.Networkhealth = health.fullHealth;
        if (health.shield > health.fullShield) health.Networkshield = health.fullShield;
    }

    public bool HasBuff(BuffIndex buff) => GetBuffCount(buff) > 0;
    public bool HasBuff(BuffDef def) => def && HasBuff(def.buffIndex);
    public int GetBuffCount(BuffIndex buff) => buffs.TryGetValue(buff, out int n) ? n : 0;
    public int GetBuffCount(BuffDef def) => def ? GetBuffCount(def.buffIndex) : 0;
    public void SetBuffCount(BuffIndex buff, int count) { if (buff == BuffIndex.None) return; if (count > 0) buffs[buff] = count; else buffs.Remove(buff); statsDirty = true; }
    public void AddBuff(BuffIndex buff) { var def = BuffCatalog.GetBuffDef(buff); SetBuffCount(buff, def && !def.canStack && HasBuff(buff) ? 1 : GetBuffCount(buff) + 1); }
    public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }
    public void RemoveBuff(BuffIndex buff) => SetBuffCount(buff, GetBuffCount(buff) - 1);
    public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }
    public void AddTimedBuff(BuffDef def, float duration) {
        if (!def) return;
        if (!def.canStack) for (int i = 0; i < timedBuffs.Count; i++) if (timedBuffs[i].buff == def.buffIndex) { timedBuffs[i] = (def.buffIndex, Mathf.Max(timedBuffs[i].timer, duration)); return; }
        AddBuff(def); timedBuffs.Add((def.buffIndex, duration));
    }
    public void AddTimedBuff(BuffIndex buff, float duration) => AddTimedBuff(BuffCatalog.GetBuffDef(buff), duration);
    public bool HasUnmanagedBuff(BuffDef def) => HasBuff(def);
    public void AddUnmanagedBuff(BuffDef def, int count) { if (def) SetBuffCount(def.buffIndex, GetBuffCount(def.buffIndex) + count); }
    public void RemoveUnmanagedBuff(BuffDef def, int count) { if (def) SetBuffCount(def.buffIndex, GetBuffCount(def.buffIndex) - count); }

    internal void OnSkillActivated(GenericSkill skill) {
        if (hasEffectiveAuthority) onSkillActivatedAuthority?.Invoke(skill);
        if (NetworkServer.active) onSkillActivatedServer?.Invoke(skill);
        else if (hasEffectiveAuthority) StandIn.Game.Command(this, 1, Array.IndexOf(GetComponents<GenericSkill>(), skill));
    }
}
}
