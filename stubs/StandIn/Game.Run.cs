// Stand-in for Risk of Rain 2's run and stage flow, not Risk of Rain 2: StandIn.Game.StartRun, NextStage, EndRun, SpawnMonster and the players.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Networking;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn {
public static partial class Game {
    static GameObject playerBody;
    public static IReadOnlyList<PlayerCharacterMasterController> Players => PlayerCharacterMasterController.instances;

    // The server starts a run: the Run object, the players (user, local user, master), onRunStartGlobal, then the first stage with the players' bodies.
    public static Run StartRun(int players = 1) {
        if (Run.instance) EndRun();
        if (!NetworkManager.singleton) { var manager = new GameObject("NetworkManager"); Object.DontDestroyOnLoad(manager); manager.AddComponent<NetworkManagerSystem>(); }
        if (!NetworkServer.active || NetworkManager.singleton.client == null) NetworkManager.singleton.StartHost();
        var go = new GameObject("Run"); Object.DontDestroyOnLoad(go);
        var run = go.AddComponent<Run>(); run.participatingPlayerCount = players; NetworkServer.Spawn(go);
        var host = NetworkServer.links.FirstOrDefault(c => c.connectionId == 0);
        for (int i = 0; i < players; i++) AddPlayer(host, i);
        run.Begin((ulong)new System.Random().Next() << 20 ^ (ulong)DateTime.Now.Ticks);
        int order = Enumerable.Range(0, SceneCatalog.sceneDefCount).Select(i => SceneCatalog.GetSceneDef((SceneIndex)i)).Where(d => d && d.sceneType == SceneType.Stage).Select(d => d.stageOrder).DefaultIfEmpty(0).Min();
        var starts = Enumerable.Range(0, SceneCatalog.sceneDefCount).Select(i => SceneCatalog.GetSceneDef((SceneIndex)i)).Where(d => d && d.sceneType == SceneType.Stage && d.stageOrder == order).ToList();
        BeginStage(starts.Count > 0 ? starts[run.nextStageRng.RangeInt(0, starts.Count)] : null);
        Frame();
        return run;
    }
    // The booked Run.nextStageScene, else one of the current stage's destinations; the old scene's objects go, the players respawn (their bodies start on the next frame).
    public static SceneDef NextStage() {
        var run = Run.instance ?? throw new InvalidOperationException("No run.");
        if (!run.nextStageScene) run.PickNextStageSceneFromCurrentSceneDestinations();
        var scene = run.nextStageScene ?? throw new InvalidOperationException("The stage has no destination.");
        run.NetworkinSceneTransition = true; run.stageClearCount++; run.nextStageScene = null;
        run.GenerateStageRNG();
        BeginStage(scene);
        return scene;
    }
    public static void EndRun() {
        foreach (var p in PlayerCharacterMasterController.instances.ToArray()) { if (p.networkUser) Object.DestroyImmediate(p.networkUser.gameObject); Object.DestroyImmediate(p.gameObject); }
        foreach (var rig in CameraRigController.readOnlyInstancesList.ToArray()) Object.DestroyImmediate(rig.gameObject);
        foreach (var es in Object.FindObjectsOfType<MPEventSystem>()) Object.DestroyImmediate(es.gameObject);
        if (Run.instance) Object.DestroyImmediate(Run.instance.gameObject);
        SceneManager.LoadStandIn("title");
        SceneCatalog.mostRecentSceneDef = null;
    }
    // A master from the asset table (a key or its file name, e.g. "LemurianMaster") with its body at position.
    public static CharacterMaster SpawnMonster(string masterName, Vector3 position, TeamIndex team = TeamIndex.Monster) {
        var prefab = Addressables.Assets.Where(a => a.Key == masterName || a.Key.EndsWith("/" + masterName + ".prefab")).Select(a => a.Value as GameObject).FirstOrDefault(g => g && g.GetComponent<CharacterMaster>())
            ?? throw new ArgumentException("No master prefab " + masterName);
        var go = Object.Instantiate(prefab, position, Quaternion.identity);
        var master = go.GetComponent<CharacterMaster>(); master.teamIndex = team; NetworkServer.Spawn(go);
        master.SpawnBody(position, Quaternion.identity);
        return master;
    }

    // A player: NetworkUser (with a LocalUser, its event system, camera and Rewired player, when local) and a master with inventory.
    internal static CharacterMaster AddPlayer(NetworkConnection connection, int index, bool local = true) {
        var userObject = new GameObject("NetworkUser"); Object.DontDestroyOnLoad(userObject);
        var user = userObject.AddComponent<NetworkUser>(); user.userName = "Player" + (index + 1);
        NetworkServer.AddPlayerForConnection(connection, userObject, 0);
        if (local) {
            var localUser = new LocalUser { id = index, userProfile = new UserProfile { fileName = "Player" + (index + 1), name = user.userName }, inputPlayer = new Rewired.Player { id = index } };
            var events = new GameObject("MPEventSystem Player" + (index + 1)); Object.DontDestroyOnLoad(events);
            localUser.eventSystem = events.AddComponent<MPEventSystem>(); localUser.eventSystem.localUser = localUser;
            user.SetLocalUser(localUser);
            var rigObject = new GameObject("CameraRig"); Object.DontDestroyOnLoad(rigObject);
            var camera = new GameObject("SceneCamera") { tag = "MainCamera" }; camera.transform.SetParent(rigObject.transform, false);
            var rig = rigObject.AddComponent<CameraRigController>(); rig.sceneCam = camera.AddComponent<Camera>(); rig.localUserViewer = localUser;
        }
        var masterObject = new GameObject("PlayerMaster"); Object.DontDestroyOnLoad(masterObject);
        var master = masterObject.AddComponent<CharacterMaster>(); master.teamIndex = TeamIndex.Player; master.destroyOnBodyDeath = false; master.bodyPrefab = PlayerBody();
        masterObject.AddComponent<Inventory>();
        masterObject.AddComponent<PlayerCharacterMasterController>().networkUser = user;
        NetworkServer.Spawn(masterObject);
        return master;
    }
    // A new scene for the stage: the catalog's current scene, the next pick, the Stage with its events, and the players' bodies on the ground.
    static void BeginStage(SceneDef scene) {
        var run = Run.instance;
        // The scene loads at once, within this call, where the game changes scene through its
        // network manager over later frames.
        SceneManager.LoadStandIn(scene ? scene.cachedName : "stage");
        SceneCatalog.mostRecentSceneDef = scene;
        run.NetworkinSceneTransition = false;
        run.PickNextStageSceneFromCurrentSceneDestinations();
        var go = new GameObject("Stage"); var stage = go.AddComponent<Stage>(); stage.sceneDef = scene; NetworkServer.Spawn(go);
        stage.Begin(() => {
            int i = 0;
            // Bodies stand in a row on the x axis two units apart (0, 2 and 4 for three players),
            // where the game places players at the stage's spawn points.
            foreach (var player in PlayerCharacterMasterController.instances) if (player.master) player.master.Respawn(new Vector3(2 * i++, 0, 0), Quaternion.identity);
        });
    }
    // The survivor: the parts a player body has, under the inactive prefab holder, with four skills.
    static GameObject PlayerBody() {
        if (playerBody) return playerBody;
        var body = GameObject.NewPrefab("CommandoBody"); body.AddComponent<NetworkIdentity>();
        var stats = body.AddComponent<CharacterBody>(); stats.baseNameToken = "COMMANDO_BODY_NAME"; stats.baseMaxHealth = 110; stats.levelMaxHealth = 33; stats.baseRegen = 1; stats.levelRegen = .2f;
        var health = body.AddComponent<HealthComponent>();
        body.AddComponent<TeamComponent>(); body.AddComponent<CharacterMotor>(); body.AddComponent<InputBankTest>(); body.AddComponent<Interactor>(); body.AddComponent<EquipmentSlot>();
        var locator = body.AddComponent<SkillLocator>();
        GenericSkill Skill(string name, float recharge, int stock) {
            var def = ScriptableObject.CreateInstance<SkillDef>(); def.name = def.skillName = "Commando" + name; def.skillNameToken = "COMMANDO_" + name.ToUpperInvariant() + "_NAME";
            // Each of the four skills activates Idle, so using one starts no attack, unlike
            // Commando's own firing states in the game.
            def.baseRechargeInterval = recharge; def.baseMaxStock = stock; def.activationState = new(typeof(Idle)); def.activationStateMachineName = "Weapon";
            var skill = body.AddComponent<GenericSkill>(); skill.skillName = name; skill.SetBaseSkill(def); return skill;
        }
        locator.primary = Skill("Primary", 0, 1); locator.secondary = Skill("Secondary", 3, 1); locator.utility = Skill("Utility", 4, 1); locator.special = Skill("Special", 9, 1);
        foreach (var (name, state) in new[] { ("Body", typeof(GenericCharacterMain)), ("Weapon", typeof(Idle)) }) { var m = body.AddComponent<EntityStateMachine>(); m.customName = name; m.initialStateType = m.mainStateType = new(state); }
        var group = body.AddComponent<HurtBoxGroup>(); var hurt = new GameObject("HurtBox"); hurt.transform.SetParent(body.transform, false); hurt.transform.localPosition = Vector3.up;
        var box = hurt.AddComponent<HurtBox>(); box.healthComponent = health; box.hurtBoxGroup = group; group.hurtBoxes = new[] { box }; group.mainHurtBox = box;
        return playerBody = body;
    }
}
}
