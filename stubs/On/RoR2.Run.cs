// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the Run hook events.
namespace On.RoR2 { public static partial class Run {
  public delegate void orig_PickNextStageScene(global::RoR2.Run self, global::RoR2.WeightedSelection<global::RoR2.SceneDef> choices);
  public delegate void hook_PickNextStageScene(orig_PickNextStageScene orig, global::RoR2.Run self, global::RoR2.WeightedSelection<global::RoR2.SceneDef> choices);
  public static event hook_PickNextStageScene PickNextStageScene { add => StandIn.Hooks.Add(ref pickNextStageScene, value); remove => StandIn.Hooks.Remove(ref pickNextStageScene, value); }
  internal static hook_PickNextStageScene[] pickNextStageScene = [];
} }
