// Stand-in for Risk of Rain 2, not Risk of Rain 2: RoR2.Orbs (OrbManager delivering orbs after their travel time, HealOrb, LightningOrb).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Orbs {
public partial class Orb {
    public Vector3 origin;
    public HurtBox target;
    public float duration, arrivalTime;
    protected float distanceToTarget => target ? Vector3.Distance(origin, target.transform.position) : 0;
    public virtual void Begin() { }
    public virtual void OnArrival() { }
}
public partial class OrbManager : MonoBehaviour {
    static OrbManager current;
    public static OrbManager instance { get { if (!current) { var go = new GameObject("OrbManager"); DontDestroyOnLoad(go); current = go.AddComponent<OrbManager>(); } return current; } }
    readonly List<Orb> travelling = new();
    public void AddOrb(Orb orb) { if (orb == null) return; orb.Begin(); orb.arrivalTime = Time.fixedTime + Mathf.Max(0, orb.duration); travelling.Add(orb); }
    void FixedUpdate() {
        foreach (var orb in travelling.Where(o => o.arrivalTime <= Time.fixedTime + 1e-4f).ToList()) { travelling.Remove(orb); orb.OnArrival(); }
    }
}
public partial class HealOrb : Orb {
    public float healValue, overrideDuration = .3f;
    public override void Begin() => duration = overrideDuration > 0 ? overrideDuration : distanceToTarget / 30;
    public override void OnArrival() { if (target && target.healthComponent) target.healthComponent.Heal(healValue, default); }
}
public partial class LightningOrb : Orb {
    public enum LightningType { Ukulele, Tesla, BFG, CrocoDisease, HuntressGlaive, Loader, RazorWire, LunarSecondary, MageLightning, Count }
    public LightningType lightningType;
    public GameObject attacker, inflictor;
    public float damageValue, procCoefficient = 1, range = 20, damageCoefficientPerBounce = 1, speed = 100;
    public bool isCrit, canBounceOnSameTarget;
    public int bouncesRemaining, targetsToFindPerBounce = 1;
    public List<HealthComponent> bouncedObjects;
    public TeamIndex teamIndex;
    public ProcChainMask procChainMask;
    public DamageColorIndex damageColorIndex;
    public DamageTypeCombo damageType;
    /// <summary>
    /// Only the travel time is set here; the game's LightningOrb also spawns a visual effect chosen
    /// by lightning type, which this stub never does.
    /// </summary>
    public override void Begin() => duration = lightningType == LightningType.Ukulele ? .1f : distanceToTarget / speed;
    public override void OnArrival() {
        if (!target) return;
        var victim = target.healthComponent; var point = target.transform.position;
        if (victim) victim.TakeDamage(new DamageInfo { damage = damageValue, attacker = attacker, inflictor = inflictor, crit = isCrit, procChainMask = procChainMask, procCoefficient = procCoefficient, position = point, damageColorIndex = damageColorIndex, damageType = damageType });
        if (bouncesRemaining <= 0) return;
        if (!canBounceOnSameTarget && victim) (bouncedObjects ??= new()).Add(victim);
        for (int i = 0; i < targetsToFindPerBounce; i++) {
            var next = PickNextTarget(point); if (!next) break;
            var orb = (LightningOrb)MemberwiseClone();
            orb.origin = point; orb.target = next; orb.bouncesRemaining--; orb.damageValue *= damageCoefficientPerBounce;
            OrbManager.instance.AddOrb(orb);
        }
    }
    public HurtBox PickNextTarget(Vector3 position) {
        var search = new BullseyeSearch { searchOrigin = position, searchDirection = Vector3.zero, teamMaskFilter = TeamMask.GetEnemyTeams(teamIndex), filterByLoS = false, sortMode = BullseyeSearch.SortMode.Distance, maxDistanceFilter = range };
        search.RefreshCandidates();
        return search.GetResults().FirstOrDefault(h => h && (bouncedObjects == null || canBounceOnSameTarget || !bouncedObjects.Contains(h.healthComponent)));
    }
}
}
