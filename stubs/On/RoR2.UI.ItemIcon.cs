// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the ItemIcon hook events.
namespace On.RoR2.UI { public static partial class ItemIcon {
  public delegate void orig_Awake(global::RoR2.UI.ItemIcon self);
  public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.ItemIcon self);
  public static event hook_Awake Awake { add => StandIn.Hooks.Add(ref awake, value); remove => StandIn.Hooks.Remove(ref awake, value); }
  internal static hook_Awake[] awake = [];
} }
