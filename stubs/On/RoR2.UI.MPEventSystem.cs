// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the MPEventSystem hook events.
namespace On.RoR2.UI { public static partial class MPEventSystem {
  public delegate void orig_LateUpdate(global::RoR2.UI.MPEventSystem self);
  public delegate void hook_LateUpdate(orig_LateUpdate orig, global::RoR2.UI.MPEventSystem self);
  public static event hook_LateUpdate LateUpdate { add => StandIn.Hooks.Add(ref lateUpdate, value); remove => StandIn.Hooks.Remove(ref lateUpdate, value); }
  internal static hook_LateUpdate[] lateUpdate = [];
} }
