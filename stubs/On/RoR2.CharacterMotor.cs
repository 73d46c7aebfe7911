// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the CharacterMotor hook events.
using UnityEngine;
namespace On.RoR2 { public static partial class CharacterMotor {
  public delegate void orig_UpdateVelocity(global::RoR2.CharacterMotor self, ref Vector3 currentVelocity, float deltaTime);
  public delegate void hook_UpdateVelocity(orig_UpdateVelocity orig, global::RoR2.CharacterMotor self, ref Vector3 currentVelocity, float deltaTime);
  public static event hook_UpdateVelocity UpdateVelocity { add => StandIn.Hooks.Add(ref updateVelocity, value); remove => StandIn.Hooks.Remove(ref updateVelocity, value); }
  internal static hook_UpdateVelocity[] updateVelocity = [];
} }
