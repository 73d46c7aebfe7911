// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the HoldoutZoneController hook events.
namespace On.RoR2 { public static partial class HoldoutZoneController {
  public delegate bool orig_IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody(global::RoR2.HoldoutZoneController chargingComponent, global::UnityEngine.Vector3 origin, float chargingRadiusSqr, global::RoR2.CharacterBody characterBody);
  public delegate bool hook_IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody(orig_IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody orig, global::RoR2.HoldoutZoneController chargingComponent, global::UnityEngine.Vector3 origin, float chargingRadiusSqr, global::RoR2.CharacterBody characterBody);
  public static event hook_IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody { add => StandIn.Hooks.Add(ref isBodyInChargingRadius, value); remove => StandIn.Hooks.Remove(ref isBodyInChargingRadius, value); }
  internal static hook_IsBodyInChargingRadius_HoldoutZoneController_Vector3_float_CharacterBody[] isBodyInChargingRadius = [];
} }
