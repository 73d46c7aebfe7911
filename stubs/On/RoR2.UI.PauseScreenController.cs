// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the PauseScreenController hook events.
namespace On.RoR2.UI { public static partial class PauseScreenController {
  public delegate global::UnityEngine.GameObject orig_InstantiatePauseScreen(bool minimallyPause);
  public delegate global::UnityEngine.GameObject hook_InstantiatePauseScreen(orig_InstantiatePauseScreen orig, bool minimallyPause);
  public static event hook_InstantiatePauseScreen InstantiatePauseScreen { add => StandIn.Hooks.Add(ref instantiatePauseScreen, value); remove => StandIn.Hooks.Remove(ref instantiatePauseScreen, value); }
  internal static hook_InstantiatePauseScreen[] instantiatePauseScreen = [];
} }
