// Stand-in for Risk of Rain 2, not Risk of Rain 2: CharacterMaster (money, body spawning, death and extra lives).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class CharacterMaster : NetworkBehaviour {
    static readonly List<CharacterMaster> instances = new();
    public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instances.AsReadOnly();
    static readonly MethodBase giveMoney = typeof(CharacterMaster).GetMethod(nameof(GiveMoney), new[] { typeof(uint) });
    public GameObject bodyPrefab;
    public bool cannotRevive, destroyOnBodyDeath = true;
    public bool seekerSelfRevive { get; set; }
    public uint money { get; set; }
    public uint voidCoins { get; set; }
    public TeamIndex teamIndex { get; set; } = TeamIndex.Neutral;
    public Vector3 deathFootPosition { get; private set; }
    public bool lostBodyToDeath { get; private set; }
    GameObject bodyInstanceObject;
    float respawnAt;
    Inventory inv;
    public Inventory inventory => inv ? inv : inv = GetComponent<Inventory>();
    public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
    void OnEnable() => instances.Add(this);
    void OnDisable() => instances.Remove(this);
    void OnDestroy() { if (bodyInstanceObject) Destroy(bodyInstanceObject); }

    public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
    public CharacterBody SpawnBody(Vector3 position, Quaternion rotation) {
        if (bodyInstanceObject || !bodyPrefab) return GetBody();
        var go = Instantiate(bodyPrefab, position, rotation);
        if (!go.activeSelf) go.SetActive(true);
        var body = go.GetComponent<CharacterBody>();
        body.master = this; bodyInstanceObject = go; lostBodyToDeath = false;
        if (body.teamComponent) body.teamComponent.teamIndex = teamIndex;
        if (!go.GetComponent<NetworkIdentity>()) go.AddComponent<NetworkIdentity>();
        // A player's body belongs to its user's connection; a remote owner is told its ids.
        var owner = playerCharacterMasterController && playerCharacterMasterController.networkUser ? playerCharacterMasterController.networkUser.connectionToClient : null;
        NetworkServer.SpawnWithClientAuthority(go, owner);
        body.RecalculateStats();
        if (NetworkServer.active && owner != null && owner.connectionId != 0) StandIn.Game.SendPlayer(this);
        return body;
    }
    public void DestroyBody() { if (bodyInstanceObject) { Destroy(bodyInstanceObject); bodyInstanceObject = null; } }
    public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation) { DestroyBody(); return SpawnBody(footPosition, rotation); }

    public void GiveMoney(uint amount) {
        amount = StandIn.EntryFilters.Apply(giveMoney, this, amount);
        money = (uint)Math.Min(uint.MaxValue, (ulong)money + amount);
    }

    public void OnBodyDamaged(DamageReport damageReport) {
        foreach (var ai in GetComponents<CharacterAI.BaseAI>()) ai.OnBodyDamaged(damageReport);
    }
    public void OnBodyDeath(CharacterBody body) {
        On.RoR2.CharacterMaster.orig_OnBodyDeath f = (s, b) => s.OnBodyDeathCore(b);
        foreach (var h in On.RoR2.CharacterMaster.onBodyDeath) { var next = f; var hook = h; f = (s, b) => hook(next, s, b); }
        f(this, body);
    }
    void OnBodyDeathCore(CharacterBody body) {
        if (!NetworkServer.active) return;
        lostBodyToDeath = true;
        if (body) deathFootPosition = body.footPosition;
        var lifeBuff = DLC2Content.Buffs.ExtraLifeBuff;
        // Only the extra-life buff and the two extra-life items can revive in this stub.
        if (!cannotRevive && body && body.HasUnmanagedBuff(lifeBuff)) { body.RemoveUnmanagedBuff(lifeBuff, 1); respawnAt = Time.fixedTime + 2; return; }
        foreach (var life in new[] { RoR2Content.Items.ExtraLife, DLC1Content.Items.ExtraLifeVoid })
            if (!cannotRevive && inventory && life && inventory.GetItemCountPermanent(life) > 0) { inventory.RemoveItemPermanent(life); respawnAt = Time.fixedTime + 2; return; }
        if (destroyOnBodyDeath) Destroy(gameObject);
        else if (playerCharacterMasterController && Run.instance && PlayerCharacterMasterController.instances.All(p => !p.master || p.master.respawnAt == 0 && !(p.master.GetBody() && p.master.GetBody().healthComponent.alive)))
            Run.instance.isGameOverServer = true;
    }
    void FixedUpdate() {
        if (respawnAt <= 0 || Time.fixedTime < respawnAt || !NetworkServer.active) return;
        respawnAt = 0;
        Respawn(deathFootPosition, Quaternion.identity);
    }
}
}
