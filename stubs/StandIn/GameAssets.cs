// Stand-in for Risk of Rain 2's asset bundles, not them: the game's assets the plug-in loads by key, made as inactive prefabs for the Addressables table, and each stage's world (node graph, teleporter).
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Navigation;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace StandIn {
internal static class GameAssets {
    const string Chest = "RoR2/Base/Chest2/Chest2.prefab";
    static readonly Shader shader = new("StandIn/Standard", "_Color", "_MainTex", "_Smoothness");
    static SkillDef attack;
    static bool listening;
    // Called by Game.Start before the content load; builds the table once for as long as its prefabs live.
    internal static void Register() {
        if (Addressables.Assets.TryGetValue(Chest, out var built) && built) return;
        attack = ScriptableObject.CreateInstance<SkillDef>(); attack.skillName = "StandInAttack"; attack.baseRechargeInterval = 1.5f; attack.activationState = new(typeof(Idle));
        var chest = GameObject.NewPrefab("Chest2"); var model = new GameObject("mdlChest2"); model.transform.SetParent(chest.transform, false);
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material(shader) { name = "matChest2" };
        Purchase(chest, 50, "CHEST2"); Add(Chest, chest);
        var lemurian = Character("Lemurian", 80, 12, 7, 20, false, TeamIndex.Monster, 25);
        Add("RoR2/Base/Lemurian/LemurianMaster.prefab", lemurian);
        var card = ScriptableObject.CreateInstance<CharacterSpawnCard>(); card.name = "cscLemurian"; card.prefab = lemurian;
        Add("RoR2/Base/Lemurian/cscLemurian.asset", card);
        Add("RoR2/Base/Beetle/BeetleMaster.prefab", Character("Beetle", 80, 12, 6, 0, false, TeamIndex.Monster, 4));
        foreach (var (name, cost, health, damage) in new[] { ("Drone1", 40, 150f, 6f), ("Drone2", 40, 150f, 0f), ("MissileDrone", 60, 200f, 12f), ("FlameDrone", 100, 300f, 8f), ("EmergencyDrone", 100, 250f, 0f), ("MegaDrone", 350, 600f, 20f) }) {
            var broken = GameObject.NewPrefab(name + "Broken"); Purchase(broken, cost, name.ToUpperInvariant() + "_INTERACTABLE");
            broken.AddComponent<SummonMasterBehavior>().masterPrefab = Character(name, health, damage, 12, 0, true, TeamIndex.Player, damage > 0 ? 40 : 0);
            Add("RoR2/Base/Drones/" + name + "Broken.prefab", broken);
        }
        Projectile("RoR2/Base/Common/MissileProjectile.prefab", 25, 0); Projectile("RoR2/Base/Dagger/DaggerProjectile.prefab", 20, 0);
        Projectile("RoR2/Base/Commando/FMJRamping.prefab", 120, 0); Projectile("RoR2/Base/Mage/MageFireboltBasic.prefab", 80, 3); Projectile("RoR2/Base/BFG/BeamSphere.prefab", 10, 20);
        foreach (var key in new[] { "RoR2/Base/Lightning/LightningStrikeImpact.prefab", "RoR2/Base/ExplodeOnDeath/WilloWispExplosion.prefab" }) {
            var effect = GameObject.NewPrefab(Name(key)); effect.AddComponent<EffectComponent>(); effect.AddComponent<VFXAttributes>(); effect.AddComponent<DestroyOnTimer>().duration = 2; Add(key, effect);
        }
        Add("RoR2/Base/Common/VFX/matGhostEffect.mat", new Material(shader) { name = "matGhostEffect" });
        if (!listening) { listening = true; Stage.onServerStageBegin += Populate; }
    }
    // A stage preview picture under its own key, for a SceneDef's previewTextureReference.
    internal static UnityEngine.AddressableAssets.AssetReferenceTexture Preview(string sceneName) {
        string key = "RoR2/Base/" + sceneName + "/texPreview" + sceneName + ".png";
        // The preview is one flat colour taken from the scene name's hash, not a picture of the
        // stage.
        var texture = new Texture2D(64, 36) { name = "texPreview" + sceneName }; var h = (uint)sceneName.GetHashCode();
        texture.SetPixels32(Enumerable.Repeat(new Color32((byte)h, (byte)(h >> 8), (byte)(h >> 16), 255), 64 * 36).ToArray()); texture.Apply();
        Add(key, texture); return new(key);
    }
    static string Name(string key) => System.IO.Path.GetFileNameWithoutExtension(key);
    static void Add(string key, Object asset) { if (asset is GameObject go) { go.name = Name(key); if (!go.GetComponent<NetworkIdentity>()) go.AddComponent<NetworkIdentity>(); } Addressables.Assets[key] = asset; }
    static void Purchase(GameObject go, int cost, string token) {
        var purchase = go.AddComponent<PurchaseInteraction>(); purchase.costType = CostTypeIndex.Money; purchase.cost = cost; purchase.displayNameToken = token + "_NAME"; purchase.contextToken = token + "_CONTEXT";
        go.AddComponent<GenericDisplayNameProvider>().displayToken = purchase.displayNameToken;
    }
    static void Projectile(string key, float speed, float blastRadius) {
        var go = GameObject.NewPrefab(Name(key)); var controller = go.AddComponent<ProjectileController>(); controller.speed = speed; controller.blastRadius = blastRadius;
        go.AddComponent<ProjectileDamage>(); Add(key, go);
    }
    // A master prefab with AI and drivers (attack in range, else chase) whose body prefab has the parts the game's bodies have.
    static GameObject Character(string name, float health, float damage, float speed, float armor, bool flying, TeamIndex team, float range) {
        var body = GameObject.NewPrefab(name + "Body"); body.AddComponent<NetworkIdentity>();
        var stats = body.AddComponent<CharacterBody>(); stats.baseNameToken = name.ToUpperInvariant() + "_BODY_NAME";
        stats.baseMaxHealth = health; stats.levelMaxHealth = health * .3f; stats.baseDamage = damage; stats.levelDamage = damage * .2f; stats.baseMoveSpeed = speed; stats.baseArmor = armor; stats.baseRegen = stats.levelRegen = 0;
        var life = body.AddComponent<HealthComponent>(); body.AddComponent<TeamComponent>(); body.AddComponent<CharacterMotor>().isFlying = flying; body.AddComponent<InputBankTest>();
        var skill = body.AddComponent<GenericSkill>(); skill.skillName = "Primary"; skill.baseSkill = attack; body.AddComponent<SkillLocator>().primary = skill;
        Machine(body, "Body", typeof(GenericCharacterMain)); Machine(body, "Weapon", typeof(Idle));
        var group = body.AddComponent<HurtBoxGroup>(); var hurt = new GameObject("HurtBox"); hurt.transform.SetParent(body.transform, false); hurt.transform.localPosition = Vector3.up;
        var box = hurt.AddComponent<HurtBox>(); box.healthComponent = life; box.hurtBoxGroup = group; group.hurtBoxes = new[] { box }; group.mainHurtBox = box;
        var rewards = body.AddComponent<DeathRewards>(); rewards.goldReward = (uint)(health / 10); rewards.expReward = (uint)(health / 20);
        var master = GameObject.NewPrefab(name + "Master"); master.AddComponent<NetworkIdentity>();
        var m = master.AddComponent<CharacterMaster>(); m.bodyPrefab = body; m.teamIndex = team;
        master.AddComponent<Inventory>(); master.AddComponent<MinionOwnership>(); Machine(master, "AI", typeof(Idle));
        if (range > 0) { var shoot = master.AddComponent<AISkillDriver>(); shoot.customName = "Attack"; shoot.skillSlot = SkillSlot.Primary; shoot.maxDistance = range; shoot.movementType = AISkillDriver.MovementType.StrafeMovetarget; }
        var chase = master.AddComponent<AISkillDriver>(); chase.customName = "Chase"; chase.minDistance = range; chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
        master.AddComponent<BaseAI>();
        return master;
    }
    static void Machine(GameObject go, string name, System.Type state) { var m = go.AddComponent<EntityStateMachine>(); m.customName = name; m.initialStateType = m.mainStateType = new(state); }
    // Each stage gets a ground node grid and a teleporter whose boss is a beetle.
    static void Populate(Stage stage) {
        var graph = ScriptableObject.CreateInstance<NodeGraph>(); const int n = 11; const float step = 10;
        // Every stage gets the same flat 11 by 11 grid, 10 units apart and centred on the origin
        // (x and z from -50 to 50), in place of a stage's own baked node graph. Each node links
        // both ways to its right and upper neighbour, and the j % n check keeps the last node of a
        // row from linking to the first node of the next, as 10 would to 11.
        for (int x = 0; x < n; x++) for (int z = 0; z < n; z++) graph.AddNode(new Vector3((x - n / 2) * step, 0, (z - n / 2) * step));
        for (int i = 0; i < n * n; i++) foreach (int j in new[] { i + 1, i + n }) if (j < n * n && (j != i + 1 || j % n != 0)) {
            graph.AddLink(new(i), new(j), HullMask.Human | HullMask.Golem); graph.AddLink(new(j), new(i), HullMask.Human | HullMask.Golem);
        }
        new GameObject("SceneInfo").AddComponent<SceneInfo>().groundNodes = graph;
        // The teleporter always stands at (0, 0, 120) with a Beetle as its boss, where the game
        // places it per stage and picks its boss through the director.
        var tp = new GameObject("Teleporter1"); tp.transform.position = new Vector3(0, 0, 120); tp.AddComponent<NetworkIdentity>();
        tp.AddComponent<HoldoutZoneController>().enabled = false; tp.AddComponent<CombatSquad>(); tp.AddComponent<BossGroup>(); tp.AddComponent<SceneExitController>().useRunNextStageScene = true;
        tp.AddComponent<GenericDisplayNameProvider>().displayToken = "TELEPORTER_NAME";
        tp.AddComponent<TeleporterInteraction>().bossMasterPrefab = Addressables.Assets.TryGetValue("RoR2/Base/Beetle/BeetleMaster.prefab", out var boss) ? boss as GameObject : null;
        NetworkServer.Spawn(tp);
    }
}
}
