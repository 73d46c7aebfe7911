// Stand-in for Risk of Rain 2, not Risk of Rain 2: the stage's exit (TeleporterInteraction, HoldoutZoneController, BossGroup, CombatSquad, SceneExitController).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class TeleporterInteraction : MonoBehaviour, IInteractable {
    public enum ActivationState { Idle, Charging, Charged, Finished }
    public static TeleporterInteraction instance { get; private set; }
    public static event Action<TeleporterInteraction> onTeleporterBeginChargingGlobal;
    public ActivationState activationState { get; private set; }
    internal GameObject bossMasterPrefab;
    public BossGroup bossGroup => GetComponent<BossGroup>();
    public HoldoutZoneController holdoutZoneController => GetComponent<HoldoutZoneController>();
    public SceneExitController sceneExitController => GetComponent<SceneExitController>();
    void OnEnable() { instance = this; if (holdoutZoneController) holdoutZoneController.enabled = activationState == ActivationState.Charging; }
    void OnDisable() { if (instance == this) instance = null; }
    public string GetContextString(Interactor activator) => Language.GetString(activationState == ActivationState.Idle ? "TELEPORTER_BEGIN_CONTEXT" : "TELEPORTER_END_CONTEXT");
    public Interactability GetInteractability(Interactor activator) => activationState == ActivationState.Idle || activationState == ActivationState.Charged ? Interactability.Available : Interactability.Disabled;
    // The first use starts the charge and brings the boss; once charged and the boss is beaten, the next use leaves the stage.
    public void OnInteractionBegin(Interactor activator) {
        if (!NetworkServer.active) return;
        if (activationState == ActivationState.Idle) {
            activationState = ActivationState.Charging;
            if (holdoutZoneController) holdoutZoneController.enabled = true;
            // The boss here is a single summon of bossMasterPrefab placed 15 units along z from
            // the teleporter, and no boss comes without that prefab or a BossGroup. The game's
            // teleporter spawns its boss through a combat director instead.
            var boss = bossMasterPrefab && bossGroup ? new MasterSummon { masterPrefab = bossMasterPrefab, position = transform.position + new Vector3(0, 0, 15), teamIndexOverride = TeamIndex.Monster, ignoreTeamMemberLimit = true }.Perform() : null;
            if (boss) { if (boss.GetBody()) boss.GetBody().isBoss = true; bossGroup.combatSquad.AddMember(boss); }
            onTeleporterBeginChargingGlobal?.Invoke(this);
        } else if (activationState == ActivationState.Charged) {
            activationState = ActivationState.Finished;
            if (sceneExitController) sceneExitController.Begin();
        }
    }
    void FixedUpdate() {
        if (!NetworkServer.active || activationState != ActivationState.Charging || !holdoutZoneController || holdoutZoneController.charge < 1 || bossGroup && bossGroup.combatSquad.memberCount > 0) return;
        activationState = ActivationState.Charged; holdoutZoneController.enabled = false;
    }
}
public partial class HoldoutZoneController : MonoBehaviour {
    public float baseRadius = 60, baseChargeDuration = 90;
    public float charge { get; internal set; }
    /// <summary>
    /// The radius never changes from baseRadius, while the game's HoldoutZoneController lets
    /// calcRadius handlers change it.
    /// </summary>
    public float currentRadius => baseRadius;
    // Charges while living players stand in the zone, faster the larger their share.
    void FixedUpdate() {
        if (!NetworkServer.active || charge >= 1) return;
        int alive = 0, inside = 0;
        foreach (var player in PlayerCharacterMasterController.instances) {
            var body = player && player.master ? player.master.GetBody() : null;
            if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
            alive++; if (IsBodyInChargingRadius(this, transform.position, currentRadius * currentRadius, body)) inside++;
        }
        if (inside > 0) charge = Mathf.Min(1, charge + Time.fixedDeltaTime / baseChargeDuration * inside / alive);
    }
    static bool IsBodyInChargingRadius(HoldoutZoneController chargingComponent, Vector3 origin, float chargingRadiusSqr, CharacterBody characterBody) {
        On.RoR2.HoldoutZoneController.orig_IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody f = (z, o, r, b) => b && (b.corePosition - o).sqrMagnitude <= r;
        foreach (var h in On.RoR2.HoldoutZoneController.isBodyInChargingRadius) { var next = f; var hook = h; f = (z, o, r, b) => hook(next, z, o, r, b); }
        return f(chargingComponent, origin, chargingRadiusSqr, characterBody);
    }
}
public partial class CombatSquad : MonoBehaviour {
    readonly List<CharacterMaster> members = new();
    public event Action onDefeatedServer;
    public bool defeatedServer { get; private set; }
    public int memberCount => members.Count;
    public IReadOnlyList<CharacterMaster> readOnlyMembersList => members;
    public void AddMember(CharacterMaster memberMaster) { if (memberMaster && !members.Contains(memberMaster)) { members.Add(memberMaster); defeatedServer = false; } }
    // A member is lost once its master is gone or its body is dead and not coming back; the last loss defeats the squad.
    void FixedUpdate() {
        if (!NetworkServer.active || members.Count == 0) return;
        members.RemoveAll(m => !m || m.lostBodyToDeath && !(m.GetBody() && m.GetBody().healthComponent.alive));
        if (members.Count == 0 && !defeatedServer) { defeatedServer = true; onDefeatedServer?.Invoke(); }
    }
}
public partial class BossGroup : MonoBehaviour {
    public static event Action<BossGroup> onBossGroupDefeatedServer;
    public CombatSquad combatSquad => GetComponent<CombatSquad>() ?? gameObject.AddComponent<CombatSquad>();
    void Awake() => combatSquad.onDefeatedServer += () => onBossGroupDefeatedServer?.Invoke(this);
}
public partial class SceneExitController : MonoBehaviour {
    public SceneDef destinationScene;
    public bool useRunNextStageScene;
    public bool isRunning { get; private set; }
    public void Begin() {
        On.RoR2.SceneExitController.orig_Begin f = s => s.BeginCore();
        foreach (var h in On.RoR2.SceneExitController.begin) { var next = f; var hook = h; f = s => hook(next, s); }
        f(this);
    }
    // Leaves for the destination, or for the run's next stage when told to or when it has none.
    void BeginCore() {
        var run = Run.instance;
        if (!NetworkServer.active || isRunning || !run) return;
        if (!useRunNextStageScene && destinationScene) run.nextStageScene = destinationScene;
        if (!run.nextStageScene) run.PickNextStageSceneFromCurrentSceneDestinations();
        if (!run.nextStageScene) return;
        // The next stage loads at once through StandIn.Game.NextStage. The game's
        // SceneExitController first runs its exit states, such as the teleport-out, before
        // loading.
        isRunning = true; StandIn.Game.NextStage();
    }
}
}
