/*
 * Runs one server-side errand per stage. Start spawns one or more modified lemurian-based actors
 * near a player, choosing one of three kinds (hunt one, defend one, hunt a group) and an optional
 * corrupted variant. Tick, when called, checks win and loss, sends attacker waves and turns nearby
 * enemies onto the defended actor. Static fields hold the errand, and a change of scene handle
 * wipes them. Load must finish before Build, which makes the prefabs and spawn card Start uses.
 * Install hooks damage so group-hunt actors fall only to player hits.
 */
using BepInEx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorraRo;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using EntityStates;

namespace EntertainmentPack
{
    /// <summary>Server-authoritative Bonzi errands: hunt Bonzi or defend it against waves.</summary>
    static class BonziErrands
    {
        /// <summary>
        /// Handle of the scene the static state belongs to; -1 means no scene has been seen yet, so
        /// the first EnsureScene always resets.
        /// </summary>
        static int scene = -1;
        /// <summary>
        /// 0 hunts a single actor, 1 defends one, 2 hunts a group; rolled in Start.
        /// </summary>
        static int kind;
        /// <summary>
        /// 0 none, 1 running, 2 succeeded, 3 failed, as Description reads it.
        /// </summary>
        static int state;
        static bool corrupt;
        /// <summary>
        /// Fixed-time deadline of the running errand.
        /// </summary>
        static float until;
        /// <summary>
        /// Next attacker wave time, used only when defending.
        /// </summary>
        static float spawnAt;
        /// <summary>
        /// Next enemy retargeting time, used only when defending.
        /// </summary>
        static float attentionAt;
        static float endedAt;
        static GameObject nativeMaster;
        static GameObject runner;
        static CharacterSpawnCard card;
        static CharacterSpawnCard nativeCard;
        /// <summary>
        /// Masters of spawned errand actors; the wave masters go in attackers, and Cleanup destroys
        /// both lists.
        /// </summary>
        static readonly List<CharacterMaster> bonzis = new List<CharacterMaster>();
        static readonly List<CharacterMaster> attackers = new List<CharacterMaster>();
        /// <summary>
        /// Master ids snapshotted at Start, so Finish rewards the players present when the errand
        /// began.
        /// </summary>
        static NetworkInstanceId[] players = Array.Empty<NetworkInstanceId>();
        /// <summary>
        /// Decides per scene handle whether an errand may start; TryStart, Rollback and Clear keep
        /// it in step with state.
        /// </summary>
        static readonly BuddyStageLedger ledger = new BuddyStageLedger();

        /// <summary>
        /// Examples: a corrupted group hunt with four living actors reads "CORRUPTED HUNT BONZI — 4
        /// LEFT"; a defend errand reads "DEFEND BONZI" with no count.
        /// </summary>
        internal static string Description => state == 1 ? (corrupt ? "CORRUPTED " : "") + (kind == 1 ? "DEFEND BONZI" : "HUNT BONZI") + (kind == 2 ? " — " + bonzis.Count(m => m && m.GetBody() && m.GetBody().healthComponent.alive) + " LEFT" : "") : state == 2 ? "ERRAND COMPLETE" : state == 3 ? "ERRAND FAILED" : "NO ERRAND STARTED";
        /// <summary>
        /// Clamped at 0 past the deadline, and 0 whenever no errand runs.
        /// </summary>
        internal static float Remaining => state == 1 ? Mathf.Max(0, until - Time.fixedTime) : 0;
        /// <summary>
        /// Needs a run, a stage, the ledger's approval for this scene handle and a scene def of
        /// Stage type.
        /// </summary>
        internal static bool Available => Run.instance && Stage.instance && ledger.Available(SceneManager.GetActiveScene().handle) && SceneCatalog.mostRecentSceneDef && SceneCatalog.mostRecentSceneDef.sceneType == SceneType.Stage;

        internal static IEnumerator Load()
        {
            // Each load is polled by yielding until done; if either failed, the throw comes before
            // the static fields are set.
            var master = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Lemurian/LemurianMaster.prefab"); while (!master.IsDone) yield return null;
            var nativeCard = Addressables.LoadAssetAsync<CharacterSpawnCard>("RoR2/Base/Lemurian/cscLemurian.asset"); while (!nativeCard.IsDone) yield return null;
            if (master.Status != AsyncOperationStatus.Succeeded || nativeCard.Status != AsyncOperationStatus.Succeeded)
                throw new InvalidOperationException("Bonzi errand native assets unavailable");
            // Build clones this master; Tick spawns wave attackers from the untouched nativeCard.
            BonziErrands.nativeMaster = master.Result;
            BonziErrands.nativeCard = nativeCard.Result;
        }

        internal static void Build(ContentPack pack)
        {
            // The clone loses every AI and skill driver, and its state machines idle, so the
            // master gives no inputs; BonziErrandActor drives the body instead.
            runner = PrefabAPI.InstantiateClone(nativeMaster, "TalvazaBonziMaster");
            foreach (var old in runner.GetComponents<BaseAI>()) UnityEngine.Object.DestroyImmediate(old);
            foreach (var old in runner.GetComponents<AISkillDriver>()) UnityEngine.Object.DestroyImmediate(old);
            foreach (var sm in runner.GetComponents<EntityStateMachine>()) { sm.initialStateType = new SerializableEntityStateType(typeof(Idle)); sm.mainStateType = sm.initialStateType; }
            var master = runner.GetComponent<CharacterMaster>();
            // Cloning the body keeps these edits off the stock body prefab.
            var body = PrefabAPI.InstantiateClone(master.bodyPrefab, "TalvazaBonziBody");
            master.bodyPrefab = body;
            // The Body machine starts straight in its main state rather than any spawn state.
            foreach (var sm in body.GetComponents<EntityStateMachine>()) if (sm.customName == "Body") sm.initialStateType = sm.mainStateType;
            var stats = body.GetComponent<CharacterBody>();
            // No regen and no damage; health and speed come later from Configure.
            stats.baseNameToken = "TALVAZA_ERRAND_BONZI"; stats.baseRegen = stats.levelRegen = stats.baseDamage = 0;
            var drops = body.GetComponent<DeathRewards>(); if (drops) UnityEngine.Object.DestroyImmediate(drops);
            // Both clones are added to the content pack so the game registers them.
            body.AddComponent<BonziErrandActor>(); pack.masterPrefabs.Add(new[] { runner }); pack.bodyPrefabs.Add(new[] { body });
            // A copy of the stock card that spawns the new master; nativeCard itself is left
            // unchanged.
            card = UnityEngine.Object.Instantiate(nativeCard);
            card.prefab = runner;
            LanguageAPI.Add("TALVAZA_ERRAND_BONZI", "BonziBUDDY");
            // The HUD object survives scene loads.
            BuddyArt.Build(); var hud = new GameObject("Bonzi errand HUD"); UnityEngine.Object.DontDestroyOnLoad(hud); hud.AddComponent<BuddyHud>();
        }

        /// <summary>
        /// Returns false off the server, when unavailable, when the ledger refuses, or when nothing
        /// spawns; the owner's feet are the spawn centre.
        /// </summary>
        internal static bool Start(CharacterBody owner)
        {
            EnsureScene(); if (!NetworkServer.active || !Available) return false;
            kind = UnityEngine.Random.Range(0, 3); corrupt = BuddyStageLedger.Corrupted(UnityEngine.Random.value);
            if (!ledger.TryStart(scene)) return false;
            players = NetworkUser.readOnlyInstancesList.Where(u => u && u.master).Select(u => u.master.netId).ToArray();
            foreach (var user in NetworkUser.readOnlyInstancesList) if (user && user.master) BuddyNetwork.Book(user.master);
            // Group hunts spawn 6 actors, or 12 when corrupted; other kinds spawn one.
            int count = kind == 2 ? (corrupt ? 12 : 6) : 1;
            // Square root of the coefficient, floored at 1. Coefficient 4 gives 2, so a defended
            // actor gets 4500 HP (3375 corrupted) and a hunted one 4000 (16000 corrupted).
            float difficulty = Mathf.Sqrt(Mathf.Max(1, Run.instance.difficultyCoefficient));
            for (int i = 0; i < count; i++)
            {
                // Each actor lands roughly 20 to 50 units from the owner.
                var request = new DirectorSpawnRequest(card, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, position = owner.footPosition, minDistance = 20, maxDistance = 50 }, Run.instance.spawnRng);
                // The defended actor joins the player team so enemies treat it as a target.
                request.teamIndexOverride = kind == 1 ? TeamIndex.Player : TeamIndex.Monster;
                var spawned = DirectorCore.instance.TrySpawnObject(request); var sm = spawned ? spawned.GetComponent<CharacterMaster>() : null; var body = sm ? sm.GetBody() : null;
                // A failed spawn is skipped; a master without a body is destroyed so it is not
                // left behind.
                if (!body) { if (sm) NetworkServer.Destroy(sm.gameObject); continue; }
                // Group-hunt actors get 1 HP, and the Damage hook makes any player hit lethal
                // anyway.
                float hp = kind == 2 ? 1 : (kind == 1 ? 2250 * difficulty * (corrupt ? .75f : 1) : 2000 * difficulty * (corrupt ? 4 : 1));
                // Speed is 0 when defending, otherwise 8, or 13 when corrupted.
                body.GetComponent<BonziErrandActor>().Configure((byte)kind, corrupt, hp, kind == 1 ? 0 : (corrupt ? 13 : 8));
                bonzis.Add(sm);
            }
            // If nothing spawned, the ledger slot is handed back and the errand never starts.
            if (bonzis.Count == 0) { ledger.Rollback(scene); return false; }
            // Defend lasts 75 s (120 corrupted), hunts 90 s (65 corrupted); the first wave is due
            // 3 s after start.
            state = 1; until = Time.fixedTime + (kind == 1 ? (corrupt ? 120 : 75) : (corrupt ? 65 : 90)); spawnAt = Time.fixedTime + 3; return true;
        }

        /// <summary>
        /// On a new scene handle the old errand's masters are destroyed and state drops to 0.
        /// </summary>
        static void EnsureScene() { int current = SceneManager.GetActiveScene().handle; if (current == scene) return; Clear(); scene = current; state = 0; }
        /// <summary>
        /// Checks run in order: game over fails; a hunt with no living actor succeeds; a dead
        /// defended actor fails; then the deadline.
        /// </summary>
        internal static void Tick()
        {
            if (!NetworkServer.active) return; EnsureScene();
            if (state != 1) return;
            if (!Run.instance || Run.instance.isGameOverServer) { Finish(false); return; }
            bool bonziAlive = bonzis.Any(m => m && m.GetBody() && m.GetBody().healthComponent.alive);
            if (kind != 1 && !bonziAlive) { Finish(true); return; }
            if (kind == 1 && !bonziAlive) { Finish(false); return; }
            // At the deadline, defending wins by survival, while an unfinished hunt fails.
            if (Time.fixedTime >= until) { Finish(kind == 1); return; }
            if (kind == 1 && Time.fixedTime >= spawnAt)
            {
                // Waves come every 9 s (4 corrupted), each up to 2 (5) attackers.
                spawnAt = Time.fixedTime + (corrupt ? 4 : 9); var bonzi = bonzis[0].GetBody();
                // The living count is taken again on each pass, so this wave's own spawns count
                // toward the cap of 40.
                for (int i = 0; i < (corrupt ? 5 : 2) && attackers.Count(m => m && m.GetBody() && m.GetBody().healthComponent.alive) < 40; i++)
                {
                    var request = new DirectorSpawnRequest(nativeCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Approximate, position = bonzi.footPosition, minDistance = 15, maxDistance = 30 }, Run.instance.spawnRng);
                    request.teamIndexOverride = TeamIndex.Monster;
                    var spawned = DirectorCore.instance.TrySpawnObject(request);
                    if (spawned) { var master = spawned.GetComponent<CharacterMaster>(); if (master) attackers.Add(master); }
                }
            }
            // Every 0.4 s, each non-player AI within 100 units (squared distance 10000) is given
            // the defended actor as its enemy at full attention.
            if (kind == 1 && Time.fixedTime >= attentionAt)
            {
                attentionAt = Time.fixedTime + .4f; var bonzi = bonzis[0].GetBody();
                foreach (var ai in UnityEngine.Object.FindObjectsOfType<BaseAI>())
                    if (ai && ai.body && ai.body.teamComponent.teamIndex != TeamIndex.Player && (ai.body.corePosition - bonzi.corePosition).sqrMagnitude < 10000)
                    {
                        ai.currentEnemy.gameObject = bonzi.gameObject;
                        ai.enemyAttention = 1;
                    }
            }
        }
        /// <summary>
        /// Sets the result, rewards the snapshotted players only on success, then removes every
        /// spawned master.
        /// </summary>
        static void Finish(bool success) { state = success ? 2 : 3; endedAt = Time.unscaledTime; if (success) BuddyNetwork.Reward(players, corrupt); Cleanup(); }
        /// <summary>
        /// On the server the body and networked master are destroyed; otherwise only a local
        /// destroy runs.
        /// </summary>
        static void Cleanup() { foreach (var master in bonzis.Concat(attackers)) if (master) { if (NetworkServer.active) { master.DestroyBody(); NetworkServer.Destroy(master.gameObject); } else UnityEngine.Object.Destroy(master.gameObject); } bonzis.Clear(); attackers.Clear(); }
        /// <summary>
        /// Also resets the ledger and player snapshot, so the scene starts fresh.
        /// </summary>
        internal static void Clear() { Cleanup(); players = Array.Empty<NetworkInstanceId>(); state = 0; ledger.Clear(); }
        /// <summary>
        /// Install and Dispose must be paired, or the hook is added twice or left behind.
        /// </summary>
        internal static void Install() { On.RoR2.HealthComponent.TakeDamageProcess += Damage; }
        internal static void Dispose() { On.RoR2.HealthComponent.TakeDamageProcess -= Damage; }
        /// <summary>
        /// Changes damage only for group-hunt actors (Mode 2); everything else passes straight to
        /// orig.
        /// </summary>
        static void Damage(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent health, DamageInfo info)
        {
            var actor = health.GetComponent<BonziErrandActor>();
            var attacker = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
            // Hits from no attacker or a non-player team are rejected, and orig is skipped.
            if (actor && actor.Mode == 2 && (!attacker || attacker.teamComponent.teamIndex != TeamIndex.Player)) { info.rejected = true; return; }
            // Player hits become at least ten times full combined health and ignore armor and
            // block; with 1 HP that is at least 10 damage, always a kill.
            if (actor && actor.Mode == 2 && info.damage > 0 && attacker && attacker.teamComponent.teamIndex == TeamIndex.Player) { info.damage = Mathf.Max(info.damage, health.fullCombinedHealth * 10); info.damageType |= DamageType.BypassArmor | DamageType.BypassBlock; }
            orig(health, info);
        }

        internal static void DrawHud()
        {
            // Uses the first local player with a master; the banner hides when its view has no
            // seconds left or the body has the Locked buff.
            if (!Run.instance) return; var local = NetworkUser.readOnlyLocalPlayersList.FirstOrDefault(u => u && u.master);
            if (!local || !BuddyNetwork.Views.TryGetValue(local.master.netId, out var view) || view.Seconds <= 0 || (local.GetCurrentBody() && local.GetCurrentBody().HasBuff(DesktopProtection.Locked))) return;
            var r = new Rect(Screen.width * .32f, Screen.height * .12f, Screen.width * .36f, 56);
            // Seconds round up, so 3.2 shows as "4S".
            DesktopUI.Panel(r); DesktopUI.Label(r, view.Event + " — " + Mathf.CeilToInt(view.Seconds) + "S", 16, Color.black, TextAnchor.MiddleCenter);
        }
    }

    /// <summary>Networked Bonzi that flees or stands still, drawn as an animated sprite with a distance marker.</summary>
    public sealed class BonziErrandActor : NetworkBehaviour
    {
        /// <summary>
        /// Mirrors the errand kind: 1 stands still, others flee; 2 also switches on the damage
        /// hook.
        /// </summary>
        internal byte Mode;
        bool corrupt;
        /// <summary>
        /// Defaults hold until Configure on the server or OnDeserialize on clients.
        /// </summary>
        float hp = 1, speed = 8, turnAt;
        Vector3 direction;
        CharacterBody body;
        SpriteRenderer picture;
        float nextHurt;
        /// <summary>
        /// -1 means no sample yet, so the first Update never counts as a hurt.
        /// </summary>
        float previousHealth = -1;
        /// <summary>
        /// Marks the behaviour dirty so OnSerialize sends mode, corruption, health and speed to
        /// clients.
        /// </summary>
        internal void Configure(byte mode, bool corrupted, float health, float movement) { Mode = mode; corrupt = corrupted; hp = health; speed = movement; Apply(); SetDirtyBit(1); }
        /// <summary>
        /// Per-level growth is zeroed so stats stay fixed; the server also refills health to the
        /// new maximum.
        /// </summary>
        void Apply() { body = GetComponent<CharacterBody>(); body.baseMaxHealth = hp; body.levelMaxHealth = 0; body.baseMoveSpeed = speed; body.levelMoveSpeed = 0; body.RecalculateStats(); if (NetworkServer.active) body.healthComponent.Networkhealth = body.maxHealth; }
        void Start()
        {
            // The stock model's renderers are hidden and the child sprite takes their place.
            Apply(); body.portraitIcon = BuddyArt.BonziPink.texture; foreach (var renderer in GetComponentsInChildren<Renderer>()) renderer.forceRenderingOff = true;
            picture = new GameObject("Animated Bonzi").AddComponent<SpriteRenderer>(); picture.transform.SetParent(transform, false);
        }
        void Update()
        {
            if (!picture || !body) return;
            // Cycles 8 frames at 7 per second and turns the sprite to face the main camera.
            picture.sprite = BuddyArt.Frames[((int)(Time.time * 7)) % 8]; picture.transform.position = body.footPosition; if (Camera.main) picture.transform.rotation = Camera.main.transform.rotation;
            float now = body.healthComponent.health + body.healthComponent.shield;
            // A drop in health plus shield plays a random hurt line, at most once per 7 unscaled
            // seconds.
            if (previousHealth >= 0 && now < previousHealth && Time.unscaledTime >= nextHurt) { nextHurt = Time.unscaledTime + 7; string[] hurt = { "bonzi-hurt-omg", "bonzi-hurt-ouch", "bonzi-hurt-seeyouinhell", "bonzi-hurt-thathurt" }; BonziSounds.Play(hurt[UnityEngine.Random.Range(0, hurt.Length)], transform.position); }
            previousHealth = now;
            if (body.healthComponent.alive) BuddyWorldAudio.Offer(this, corrupt);
            // When corrupted the colour swaps 14 times a second, so cyan and magenta each show 7
            // times.
            picture.color = corrupt ? ((int)(Time.time * 14) % 2 == 0 ? Color.cyan : Color.magenta) : Color.white;
        }
        void FixedUpdate()
        {
            // Movement runs only on the server for a living body.
            if (!NetworkServer.active || !body || !body.healthComponent.alive) return;
            // A defended actor has its input and motor velocity zeroed every tick so it stays put.
            if (Mode == 1) { body.inputBank.moveVector = Vector3.zero; if (body.characterMotor) { body.characterMotor.moveDirection = Vector3.zero; body.characterMotor.velocity = Vector3.zero; } return; }
            // The flee direction is refreshed every 0.3 s.
            if (Time.fixedTime >= turnAt) { turnAt = Time.fixedTime + .3f; direction = BuddyFleeNavigation.Away(body); }
            // A point forward, but down at the terrain level — so ramps count as ground.
            var ahead = body.footPosition + direction * 2;
            // A wall within 1.5 units, or no ground within 8 units below a point 2 units ahead,
            // stops movement; turnAt = 0 forces a new direction next tick.
            if (Physics.Raycast(body.corePosition, direction, 1.5f, (int)LayerIndex.world.mask) ||
                !Physics.Raycast(ahead + Vector3.up * 2, Vector3.down, 8f, (int)LayerIndex.world.mask))
            { direction = Vector3.zero; turnAt = 0; }
            body.inputBank.moveVector = direction; body.inputBank.aimDirection = direction;
        }
        void OnGUI()
        {
            if (!body || !body.healthComponent.alive || !Camera.main || ComputerTerminals.Local) return;
            // Behind the camera (z < 0) the point is mirrored, so the marker sits on the side
            // toward the actor.
            var camera = Camera.main; var point = camera.WorldToScreenPoint(body.corePosition + Vector3.up * 2); if (point.z < 0) { point.x = Screen.width - point.x; point.y = Screen.height - point.y; }
            // Clamped to keep the marker and its label on screen.
            float x = Mathf.Clamp(point.x, 25, Screen.width - 25), y = Mathf.Clamp(Screen.height - point.y, 25, Screen.height - 50);
            // Identity matrix so scaled GUI does not move the marker; finally restores the old
            // one.
            var old = GUI.matrix; GUI.matrix = Matrix4x4.identity;
            try
            {
                DesktopUI.DrawSprite(new Rect(x - 12, y - 16, 24, 24), BuddyArt.BonziPink);
                // Camera distance rounded to whole units; magenta when corrupted, green when
                // defended, else white.
                DesktopUI.Label(new Rect(x - 48, y + 9, 96, 20), Mathf.RoundToInt(Vector3.Distance(camera.transform.position, body.corePosition)) + "m", 11, corrupt ? Color.magenta : (Mode == 1 ? Color.green : Color.white));
            }
            finally
            {
                GUI.matrix = old;
            }
        }
        /// <summary>
        /// Write order must match OnDeserialize's read order.
        /// </summary>
        public override bool OnSerialize(NetworkWriter w, bool initial) { w.Write(Mode); w.Write(corrupt); w.Write(hp); w.Write(speed); return true; }
        public override void OnDeserialize(NetworkReader r, bool initial)
        {
            var incomingMode = r.ReadByte();
            var incomingCorrupt = r.ReadBoolean();
            var incomingHp = r.ReadSingle();
            var incomingSpeed = r.ReadSingle();
            Mode = incomingMode;
            corrupt = incomingCorrupt;
            hp = incomingHp;
            speed = incomingSpeed;
            // Mode above 2, health that is NaN, not positive or above 1e8, and speed that is NaN
            // or outside 0–20 all throw.
            if (Mode > 2 || float.IsNaN(hp) || hp <= 0 || hp > 1e8f || float.IsNaN(speed) || speed < 0 || speed > 20) throw new InvalidOperationException("Invalid Bonzi actor");
            // Before Start has cached the body, the values wait for Start's own Apply.
            if (body) Apply();
        }
    }
}
