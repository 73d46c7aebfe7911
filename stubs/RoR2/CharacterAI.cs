// Stand-in for Risk of Rain 2, not Risk of Rain 2: RoR2.CharacterAI (BaseAI: targets by search and by damage, chases with its skill drivers) and SkillSlot.
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }
}
namespace RoR2.CharacterAI {
public partial class BaseAI : MonoBehaviour {
    public partial class Target {
        GameObject target;
        /// <summary>
        /// The owner argument is ignored in this stub.
        /// </summary>
        public Target(BaseAI owner) { }
        public GameObject gameObject { get => target ? target : null; set { target = value; characterBody = value ? value.GetComponent<CharacterBody>() : null; healthComponent = characterBody ? characterBody.healthComponent : null; } }
        public CharacterBody characterBody { get; private set; }
        public HealthComponent healthComponent { get; private set; }
        public void Reset() => gameObject = null;
    }
    public float enemyAttentionDuration = 5, enemyAttention;
    public AISkillDriver[] skillDrivers = new AISkillDriver[0];
    public Target currentEnemy;
    public CharacterMaster master { get; private set; }
    public CharacterBody body { get; private set; }
    float targetRefreshTimer;
    TeamIndex team => body && body.teamComponent ? body.teamComponent.teamIndex : master ? master.teamIndex : TeamIndex.None;
    void Awake() { master = GetComponent<CharacterMaster>(); currentEnemy = new Target(this); skillDrivers = GetComponents<AISkillDriver>(); }
    void FixedUpdate() {
        body = master ? master.GetBody() : null;
        if (!NetworkServer.active || !body) return;
        float dt = Time.fixedDeltaTime; enemyAttention -= dt;
        if ((targetRefreshTimer -= dt) <= 0) { targetRefreshTimer = .5f; UpdateTargets(); }
        Drive();
    }
    public void UpdateTargets() {
        On.RoR2.CharacterAI.BaseAI.orig_UpdateTargets f = s => s.UpdateTargetsCore();
        foreach (var h in On.RoR2.CharacterAI.BaseAI.updateTargets) { var next = f; var hook = h; f = s => hook(next, s); }
        f(this);
    }
    void UpdateTargetsCore() {
        if (!body) return;
        var enemy = currentEnemy.healthComponent;
        if (currentEnemy.gameObject && enemy && enemy.alive && enemyAttention > 0) return;
        var search = new BullseyeSearch { searchOrigin = body.corePosition, searchDirection = Vector3.zero, teamMaskFilter = TeamMask.GetEnemyTeams(team), filterByLoS = false, sortMode = BullseyeSearch.SortMode.Distance };
        search.RefreshCandidates(); search.FilterOutGameObject(body.gameObject);
        var found = search.GetResults().FirstOrDefault();
        currentEnemy.gameObject = found && found.healthComponent ? found.healthComponent.gameObject : null;
    }
    public void OnBodyDamaged(DamageReport damageReport) {
        On.RoR2.CharacterAI.BaseAI.orig_OnBodyDamaged f = (s, r) => s.OnBodyDamagedCore(r);
        foreach (var h in On.RoR2.CharacterAI.BaseAI.onBodyDamaged) { var next = f; var hook = h; f = (s, r) => hook(next, s, r); }
        f(this, damageReport);
    }
    void OnBodyDamagedCore(DamageReport report) {
        var attacker = report?.attackerBody;
        if (!body || !attacker || attacker == body || attacker.teamComponent && !TeamManager.IsTeamEnemy(team, attacker.teamComponent.teamIndex)) return;
        if (!currentEnemy.gameObject || enemyAttention <= 0) { currentEnemy.gameObject = attacker.gameObject; enemyAttention = enemyAttentionDuration; }
    }
    // Picks the first driver whose range holds the enemy, moves as it says and presses its skill; an attack that fires hits the enemy once.
    void Drive() {
        var bank = body.inputBank; var enemy = currentEnemy.characterBody;
        if (enemy && !(enemy.healthComponent && enemy.healthComponent.alive)) { currentEnemy.Reset(); enemy = null; }
        Vector3 to = enemy ? enemy.footPosition - body.footPosition : Vector3.zero; float distance = to.magnitude; to.y = 0;
        // Drivers are chosen by distance alone in this stub; the game's skill drivers also check
        // further conditions, such as whether their skill is ready.
        var driver = enemy ? skillDrivers.FirstOrDefault(d => d && d.enabled && distance >= d.minDistance && distance <= d.maxDistance) : null;
        if (!bank) return;
        var dir = to.normalized;
        bank.moveVector = !driver ? Vector3.zero : driver.movementType == AISkillDriver.MovementType.ChaseMoveTarget ? dir : driver.movementType == AISkillDriver.MovementType.FleeMoveTarget ? -dir
            : driver.movementType == AISkillDriver.MovementType.StrafeMovetarget ? Vector3.Cross(Vector3.up, dir) : Vector3.zero;
        if (enemy) bank.aimDirection = enemy.corePosition - body.corePosition;
        var skills = body.skillLocator; var slot = driver ? driver.skillSlot : SkillSlot.None;
        bank.skill1.PushState(slot == SkillSlot.Primary); bank.skill2.PushState(slot == SkillSlot.Secondary); bank.skill3.PushState(slot == SkillSlot.Utility); bank.skill4.PushState(slot == SkillSlot.Special);
        var skill = !skills ? null : slot == SkillSlot.Primary ? skills.primary : slot == SkillSlot.Secondary ? skills.secondary : slot == SkillSlot.Utility ? skills.utility : slot == SkillSlot.Special ? skills.special : null;
        // In the game the AI only presses buttons, and the skill's own state deals any damage;
        // this stub applies body.damage to the enemy directly.
        if (skill && skill.ExecuteIfReady() && enemy) enemy.healthComponent.TakeDamage(new DamageInfo { attacker = body.gameObject, inflictor = body.gameObject, damage = body.damage, crit = Util.CheckRoll(body.crit, master), position = enemy.corePosition });
    }
}
public partial class AISkillDriver : MonoBehaviour {
    public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
    public string customName;
    public SkillSlot skillSlot = SkillSlot.None;
    public float minDistance, maxDistance = float.PositiveInfinity;
    public MovementType movementType = MovementType.ChaseMoveTarget;
}
}
