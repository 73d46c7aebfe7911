// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the SceneExitController hook events.
namespace On.RoR2 { public static partial class SceneExitController {
  public delegate void orig_Begin(global::RoR2.SceneExitController self);
  public delegate void hook_Begin(orig_Begin orig, global::RoR2.SceneExitController self);
  public static event hook_Begin Begin { add => StandIn.Hooks.Add(ref begin, value); remove => StandIn.Hooks.Remove(ref begin, value); }
  internal static hook_Begin[] begin = [];
} }
