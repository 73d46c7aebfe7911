// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the CharacterBody hook events.
namespace On.RoR2 { public static partial class CharacterBody {
  public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
  public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
  public static event hook_RecalculateStats RecalculateStats { add => StandIn.Hooks.Add(ref recalculateStats, value); remove => StandIn.Hooks.Remove(ref recalculateStats, value); }
  internal static hook_RecalculateStats[] recalculateStats = [];
} }
