// Stand-in for Risk of Rain 2, not Risk of Rain 2: damage records, GlobalEventManager, DeathRewards, DotController and teams.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial struct DamageTypeCombo {
    public DamageType damageType;
    public DamageTypeCombo(DamageType damageType) { this.damageType = damageType; }
    public static implicit operator DamageTypeCombo(DamageType damageType) => new(damageType);
    public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) => new(a.damageType | b.damageType);
    public static DamageTypeCombo operator &(DamageTypeCombo a, DamageTypeCombo b) => new(a.damageType & b.damageType);
    public static DamageTypeCombo Generic => new(DamageType.Generic);
}
public partial struct ProcChainMask { public uint mask; }
public partial class DamageInfo {
    public GameObject attacker, inflictor;
    public float damage, procCoefficient = 1;
    public bool crit, rejected;
    public Vector3 position, force;
    public DamageTypeCombo damageType;
    public DamageColorIndex damageColorIndex;
    public DotController.DotIndex dotIndex = DotController.DotIndex.None;
    public ProcChainMask procChainMask;
}
public partial class DamageReport {
    public DamageInfo damageInfo;
    public HealthComponent victim;
    public CharacterBody victimBody, attackerBody;
    public CharacterMaster victimMaster, attackerMaster;
    public GameObject attacker;
    public TeamIndex victimTeamIndex = TeamIndex.None;
    public float damageDealt, combinedHealthBeforeDamage;
    public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage) {
        this.damageInfo = damageInfo; this.victim = victim; this.damageDealt = damageDealt; this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
        attacker = damageInfo.attacker;
        victimBody = victim ? victim.body : null;
        victimMaster = victimBody ? victimBody.master : null;
        if (victimBody && victimBody.teamComponent) victimTeamIndex = victimBody.teamComponent.teamIndex;
        attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
        attackerMaster = attackerBody ? attackerBody.master : null;
    }
}
public partial class GlobalEventManager : MonoBehaviour {
    static GlobalEventManager current;
    public static GlobalEventManager instance { get { if (!current) { var go = new GameObject("GlobalEventManager"); DontDestroyOnLoad(go); current = go.AddComponent<GlobalEventManager>(); } return current; } }
    public static event Action<DamageReport> onServerDamageDealt, onCharacterDeathGlobal;
    internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
    internal void OnCharacterDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) {
        // The core does nothing in this stub, so only the hooks run. In the game, on-hit item
        // effects are applied here.
        On.RoR2.GlobalEventManager.orig_OnHitEnemy f = (s, d, v) => { };
        foreach (var h in On.RoR2.GlobalEventManager.onHitEnemy) { var next = f; var hook = h; f = (s, d, v) => hook(next, s, d, v); }
        f(this, damageInfo, victim);
    }
}
public partial class DeathRewards : MonoBehaviour, IOnKilledServerReceiver {
    public uint goldReward, expReward;
    public void OnKilledServer(DamageReport damageReport) {
        // This stub gives out only gold, split across the attacker's team, and ignores expReward.
        // The game also gives experience.
        On.RoR2.DeathRewards.orig_OnKilledServer f = (s, r) => { if (r.attackerBody && r.attackerBody.teamComponent) TeamManager.instance.GiveTeamMoney(r.attackerBody.teamComponent.teamIndex, s.goldReward); };
        foreach (var h in On.RoR2.DeathRewards.onKilledServer) { var next = f; var hook = h; f = (s, r) => hook(next, s, r); }
        f(this, damageReport);
    }
}
public partial class DotController : NetworkBehaviour {
    /// <summary>
    /// This stub has only two damage-over-time kinds, while the game has many.
    /// </summary>
    public enum DotIndex { None = -1, Bleed, Burn }
}
public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }
public partial struct TeamMask {
    public byte a;
    public bool HasTeam(TeamIndex team) => team >= 0 && (a & 1 << (int)team) != 0;
    public void AddTeam(TeamIndex team) { if (team >= 0) a |= (byte)(1 << (int)team); }
    public static TeamMask all => new() { a = (1 << (int)TeamIndex.Count) - 1 };
    public static TeamMask GetEnemyTeams(TeamIndex team) { var m = default(TeamMask); for (var t = TeamIndex.Neutral; t < TeamIndex.Count; t++) if (TeamManager.IsTeamEnemy(team, t)) m.AddTeam(t); return m; }
}
public partial class TeamComponent : MonoBehaviour {
    static readonly List<TeamComponent>[] members = { new(), new(), new(), new(), new() };
    TeamIndex team = TeamIndex.None;
    public TeamIndex teamIndex { get => team; set { if (team == value) return; Leave(); team = value; if (isActiveAndEnabled) Join(); } }
    CharacterBody b;
    public CharacterBody body => b ? b : b = GetComponent<CharacterBody>();
    void Join() { if (team >= 0 && team < TeamIndex.Count && !members[(int)team].Contains(this)) members[(int)team].Add(this); }
    void Leave() { if (team >= 0 && team < TeamIndex.Count) members[(int)team].Remove(this); }
    void OnEnable() => Join();
    void OnDisable() => Leave();
    public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count ? members[(int)teamIndex].AsReadOnly() : new List<TeamComponent>().AsReadOnly();
}
public partial class TeamManager : MonoBehaviour {
    static TeamManager current;
    public static TeamManager instance { get { if (!current) { var go = new GameObject("TeamManager"); DontDestroyOnLoad(go); current = go.AddComponent<TeamManager>(); } return current; } }
    public static bool IsTeamEnemy(TeamIndex teamA, TeamIndex teamB) => teamA != teamB;
    public void GiveTeamMoney(TeamIndex teamIndex, uint money) {
        var team = TeamComponent.GetTeamMembers(teamIndex);
        if (team.Count == 0 || money == 0) return;
        uint share = (uint)Mathf.CeilToInt(money / (float)team.Count);
        foreach (var member in new List<TeamComponent>(team)) if (member && member.body && member.body.master) member.body.master.GiveMoney(share);
    }
}
}
