// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the BullseyeSearch hook events.
namespace On.RoR2 { public static partial class BullseyeSearch {
  public delegate System.Collections.Generic.IEnumerable<global::RoR2.HurtBox> orig_GetResults(global::RoR2.BullseyeSearch self);
  public delegate System.Collections.Generic.IEnumerable<global::RoR2.HurtBox> hook_GetResults(orig_GetResults orig, global::RoR2.BullseyeSearch self);
  public static event hook_GetResults GetResults { add => StandIn.Hooks.Add(ref getResults, value); remove => StandIn.Hooks.Remove(ref getResults, value); }
  internal static hook_GetResults[] getResults = [];
} }
