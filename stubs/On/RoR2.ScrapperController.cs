// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the ScrapperController hook events.
namespace On.RoR2 { public static partial class ScrapperController {
  public delegate void orig_BeginScrapping_UniquePickup(global::RoR2.ScrapperController self, global::RoR2.UniquePickup pickupToTake);
  public delegate void hook_BeginScrapping_UniquePickup(orig_BeginScrapping_UniquePickup orig, global::RoR2.ScrapperController self, global::RoR2.UniquePickup pickupToTake);
  public static event hook_BeginScrapping_UniquePickup BeginScrapping_UniquePickup { add => StandIn.Hooks.Add(ref beginScrapping, value); remove => StandIn.Hooks.Remove(ref beginScrapping, value); }
  internal static hook_BeginScrapping_UniquePickup[] beginScrapping = [];
} }
