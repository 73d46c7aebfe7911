// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the EquipmentSlot hook events.
namespace On.RoR2 { public static partial class EquipmentSlot {
  public delegate bool orig_ExecuteIfReady(global::RoR2.EquipmentSlot self);
  public delegate bool hook_ExecuteIfReady(orig_ExecuteIfReady orig, global::RoR2.EquipmentSlot self);
  public static event hook_ExecuteIfReady ExecuteIfReady { add => StandIn.Hooks.Add(ref executeIfReady, value); remove => StandIn.Hooks.Remove(ref executeIfReady, value); }
  internal static hook_ExecuteIfReady[] executeIfReady = [];
  public delegate bool orig_PerformEquipmentAction(global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
  public delegate bool hook_PerformEquipmentAction(orig_PerformEquipmentAction orig, global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
  public static event hook_PerformEquipmentAction PerformEquipmentAction { add => StandIn.Hooks.Add(ref performEquipmentAction, value); remove => StandIn.Hooks.Remove(ref performEquipmentAction, value); }
  internal static hook_PerformEquipmentAction[] performEquipmentAction = [];
  public delegate void orig_MyFixedUpdate(global::RoR2.EquipmentSlot self, float deltaTime);
  public delegate void hook_MyFixedUpdate(orig_MyFixedUpdate orig, global::RoR2.EquipmentSlot self, float deltaTime);
  public static event hook_MyFixedUpdate MyFixedUpdate { add => StandIn.Hooks.Add(ref myFixedUpdate, value); remove => StandIn.Hooks.Remove(ref myFixedUpdate, value); }
  internal static hook_MyFixedUpdate[] myFixedUpdate = [];
} }
