// Stand-in for Risk of Rain 2, not Risk of Rain 2: Util (chance rolls, network object lookup, safe look rotation).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public static partial class Util {
    public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null) => percentChance > 0 && (percentChance >= 100 || Random.Range(0f, 100f) < percentChance);
    public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) => NetworkIdentity.Find(networkInstanceId);
    public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;
    public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) => forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;
}
}
