// Stand-in for Risk of Rain 2, not Risk of Rain 2: spawning (MasterSummon, SpawnCard/CharacterSpawnCard, DirectorCore, DirectorSpawnRequest, DirectorPlacementRule).
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class MasterSummon {
    public partial struct MasterSummonReport { public CharacterMaster summonMasterInstance, leaderMasterInstance; }
    public static event Action<MasterSummonReport> onServerMasterSummonGlobal;
    public GameObject masterPrefab, summonerBodyObject;
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public TeamIndex? teamIndexOverride;
    public bool? useAmbientLevel;
    public bool ignoreTeamMemberLimit;
    // Makes a live master from the prefab with a body at the position, on the summoner's team unless overridden.
    public CharacterMaster Perform() {
        // In this stub, team member limits are never checked and useAmbientLevel is ignored. The
        // game's MasterSummon enforces the limit unless ignoreTeamMemberLimit is set.
        if (!NetworkServer.active || !masterPrefab || !masterPrefab.GetComponent<CharacterMaster>()) return null;
        var summoner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
        var leader = summoner ? summoner.master : null;
        var go = UnityEngine.Object.Instantiate(masterPrefab, position, rotation);
        if (!go.activeSelf) go.SetActive(true);
        var master = go.GetComponent<CharacterMaster>();
        master.teamIndex = teamIndexOverride ?? (summoner && summoner.teamComponent ? summoner.teamComponent.teamIndex : master.teamIndex);
        if (leader) (go.GetComponent<MinionOwnership>() ?? go.AddComponent<MinionOwnership>()).SetOwner(leader);
        if (!go.GetComponent<NetworkIdentity>()) go.AddComponent<NetworkIdentity>();
        NetworkServer.Spawn(go);
        master.SpawnBody(position, rotation);
        onServerMasterSummonGlobal?.Invoke(new MasterSummonReport { summonMasterInstance = master, leaderMasterInstance = leader });
        return master;
    }
}
public partial class SpawnCard : ScriptableObject {
    public GameObject prefab;
    public bool sendOverNetwork = true;
    internal virtual GameObject Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest request) {
        var go = Instantiate(prefab, position, rotation);
        if (sendOverNetwork) NetworkServer.Spawn(go);
        return go;
    }
}
public partial class CharacterSpawnCard : SpawnCard {
    internal override GameObject Spawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest request) {
        var master = new MasterSummon { masterPrefab = prefab, position = position, rotation = rotation, summonerBodyObject = request.summonerBodyObject, teamIndexOverride = request.teamIndexOverride, ignoreTeamMemberLimit = request.ignoreTeamMemberLimit }.Perform();
        return master ? master.gameObject : null;
    }
}
public partial class DirectorPlacementRule {
    public enum PlacementMode { Direct, Approximate, ApproximateSimple, NearestNode, Random }
    public PlacementMode placementMode;
    public Vector3? position;
    public Transform spawnOnTarget;
    public float minDistance, maxDistance;
    public Vector3 targetPosition => spawnOnTarget ? spawnOnTarget.position : position ?? Vector3.zero;
}
public partial class DirectorSpawnRequest {
    public SpawnCard spawnCard;
    public DirectorPlacementRule placementRule;
    public Xoroshiro128Plus rng;
    public TeamIndex? teamIndexOverride;
    public GameObject summonerBodyObject;
    public bool ignoreTeamMemberLimit;
    public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng) { this.spawnCard = spawnCard; this.placementRule = placementRule; this.rng = rng; }
}
public partial class DirectorCore : MonoBehaviour {
    static DirectorCore current;
    public static DirectorCore instance { get { if (!current) { current = new GameObject("DirectorCore").AddComponent<DirectorCore>(); } return current; } }
    // Places the card's prefab at the rule's point, or for Approximate at a random point of the ring between min and max distance on the ground.
    public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest) {
        var request = directorSpawnRequest; var card = request?.spawnCard; var rule = request?.placementRule;
        if (!NetworkServer.active || !card || !card.prefab || rule == null) return null;
        var at = rule.targetPosition;
        // In this stub, every mode except Direct, including NearestNode and Random, uses the same
        // ring pick. The game picks positions from the stage's node graph.
        if (rule.placementMode != DirectorPlacementRule.PlacementMode.Direct) {
            var rng = request.rng ?? new Xoroshiro128Plus((ulong)Environment.TickCount);
            float angle = rng.nextNormalizedFloat * Mathf.PI * 2, distance = Mathf.Lerp(rule.minDistance, Mathf.Max(rule.minDistance, rule.maxDistance), rng.nextNormalizedFloat);
            at += new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * distance;
            if (Physics.Raycast(at + Vector3.up * 50, Vector3.down, out var hit, 200, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) at = hit.point;
        }
        return card.Spawn(at, Quaternion.identity, request);
    }
}
}
