// Stand-in for Risk of Rain 2, not Risk of Rain 2: RoR2.Projectile (ProjectileManager, FireProjectileInfo, ProjectileController that flies to the nearest enemy ahead or explodes, ProjectileDamage) and BlastAttack.
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Projectile {
public partial struct FireProjectileInfo {
    public GameObject projectilePrefab, owner, target;
    public Vector3 position;
    public Quaternion rotation;
    public float damage, force, maxDistance;
    public bool crit, useFuseOverride;
    public DamageTypeCombo? damageTypeOverride;
    public DamageColorIndex damageColorIndex;
    public ProcChainMask procChainMask;
    float fuse;
    public float fuseOverride { get => fuse; set { useFuseOverride = true; fuse = value; } }
}
public partial class ProjectileManager : MonoBehaviour {
    static ProjectileManager current;
    public static ProjectileManager instance { get { if (!current) { var go = new GameObject("ProjectileManager"); DontDestroyOnLoad(go); current = go.AddComponent<ProjectileManager>(); } return current; } }
    /// <summary>
    /// On a client this stub drops the shot, whereas the game sends the request on to the server.
    /// </summary>
    public void FireProjectile(FireProjectileInfo fireProjectileInfo) {
        On.RoR2.Projectile.ProjectileManager.orig_FireProjectile_FireProjectileInfo f = (s, i) => { if (NetworkServer.active) s.FireProjectileImmediateServer(i); };
        foreach (var h in On.RoR2.Projectile.ProjectileManager.fireProjectile) { var next = f; var hook = h; f = (s, i) => hook(next, s, i); }
        f(this, fireProjectileInfo);
    }
    public GameObject FireProjectileImmediateServer(FireProjectileInfo fireProjectileInfo, NetworkConnection clientAuthorityOwner = null, ushort predictionId = 0, double fastForwardTime = 0) {
        On.RoR2.Projectile.ProjectileManager.orig_FireProjectileImmediateServer f = (s, i, c, p, t) => Spawn(i);
        foreach (var h in On.RoR2.Projectile.ProjectileManager.fireProjectileImmediateServer) { var next = f; var hook = h; f = (s, i, c, p, t) => hook(next, s, i, c, p, t); }
        return f(this, fireProjectileInfo, clientAuthorityOwner, predictionId, fastForwardTime);
    }
    static GameObject Spawn(FireProjectileInfo info) {
        if (!info.projectilePrefab) return null;
        var go = Instantiate(info.projectilePrefab, info.position, info.rotation);
        var controller = go.GetComponent<ProjectileController>();
        if (controller) { controller.owner = info.owner; controller.target = info.target; controller.procChainMask = info.procChainMask; if (info.useFuseOverride) controller.lifetime = info.fuseOverride; if (info.maxDistance > 0) controller.maxDistance = info.maxDistance; }
        var damage = go.GetComponent<ProjectileDamage>();
        if (damage) { damage.damage = info.damage; damage.force = info.force; damage.crit = info.crit; damage.damageColorIndex = info.damageColorIndex; if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value; }
        NetworkServer.Spawn(go);
        return go;
    }
}
public partial class ProjectileDamage : MonoBehaviour {
    public float damage, force;
    public bool crit;
    public DamageColorIndex damageColorIndex;
    public DamageTypeCombo damageType;
}
public partial class ProjectileController : MonoBehaviour {
    public GameObject owner;
    public float procCoefficient = 1;
    public ProcChainMask procChainMask;
    internal GameObject target;
    internal float speed = 60, lifetime = 15, maxDistance = 1000, blastRadius;
    float travelled;
    HurtBox aim;
    /// <summary>
    /// In this stub the controller itself steers to a target and deals its hit or blast, while in
    /// the game ProjectileController only carries owner and proc data and flight, homing, impact
    /// and explosion come from separate projectile components.
    /// </summary>
    void FixedUpdate() {
        if (!NetworkServer.active) return;
        float dt = Time.fixedDeltaTime, step = speed * dt; var at = transform.position;
        if (!aim || !aim.healthComponent || !aim.healthComponent.alive) aim = Aim();
        if (aim) {
            var to = aim.transform.position - at;
            if (to.magnitude <= step) { transform.position = aim.transform.position; Detonate(aim); return; }
            transform.rotation = Quaternion.LookRotation(to);
        }
        transform.position = at + transform.forward * step; travelled += step;
        if ((lifetime -= dt) <= 0 || travelled >= maxDistance) Detonate(null);
    }
    HurtBox Aim() {
        var body = target ? target.GetComponent<CharacterBody>() : null;
        if (body && body.healthComponent && body.healthComponent.alive && body.mainHurtBox) return body.mainHurtBox;
        var team = owner && owner.GetComponent<TeamComponent>() ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
        var search = new BullseyeSearch { searchOrigin = transform.position, searchDirection = transform.forward, maxAngleFilter = 30, maxDistanceFilter = maxDistance - travelled, teamMaskFilter = TeamMask.GetEnemyTeams(team), filterByLoS = false, sortMode = BullseyeSearch.SortMode.Distance };
        search.RefreshCandidates();
        return search.GetResults().FirstOrDefault(h => !owner || h.healthComponent.gameObject != owner);
    }
    void Detonate(HurtBox hit) {
        var d = GetComponent<ProjectileDamage>();
        var info = new DamageInfo { attacker = owner, inflictor = gameObject, damage = d ? d.damage : 0, crit = d && d.crit, procCoefficient = procCoefficient, procChainMask = procChainMask, damageType = d ? d.damageType : default, damageColorIndex = d ? d.damageColorIndex : default };
        if (hit && hit.healthComponent) { info.position = hit.transform.position; hit.healthComponent.TakeDamage(info); }
        if (blastRadius > 0) new BlastAttack { attacker = owner, inflictor = gameObject, position = transform.position, radius = blastRadius, baseDamage = info.damage, crit = info.crit, procCoefficient = procCoefficient, damageType = info.damageType, teamIndex = owner && owner.GetComponent<TeamComponent>() ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None }.Fire(hit ? hit.healthComponent : null);
        Destroy(gameObject);
    }
}
}
namespace RoR2 {
public partial class BlastAttack {
    public struct Result { public int hitCount; }
    public GameObject attacker, inflictor;
    public Vector3 position;
    public float radius, baseDamage, procCoefficient = 1;
    public bool crit;
    public TeamIndex teamIndex;
    public DamageTypeCombo damageType;
    public Result Fire() => Fire(null);
    /// <summary>
    /// Every enemy body whose core lies within the radius takes the full baseDamage, unlike the
    /// game's BlastAttack, which gathers hurt boxes by a physics overlap and can lower damage with
    /// a falloff model.
    /// </summary>
    internal Result Fire(HealthComponent skip) {
        int hits = 0;
        foreach (var body in CharacterBody.readOnlyInstancesList.ToArray()) {
            var health = body ? body.healthComponent : null;
            if (!health || health == skip || !health.alive || !body.teamComponent || !TeamManager.IsTeamEnemy(teamIndex, body.teamComponent.teamIndex) || (body.corePosition - position).sqrMagnitude > radius * radius) continue;
            health.TakeDamage(new DamageInfo { attacker = attacker, inflictor = inflictor, position = body.corePosition, damage = baseDamage, crit = crit, procCoefficient = procCoefficient, damageType = damageType }); hits++;
        }
        return new Result { hitCount = hits };
    }
}
}
