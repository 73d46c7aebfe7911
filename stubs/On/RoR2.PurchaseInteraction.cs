// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the PurchaseInteraction hook events.
namespace On.RoR2 { public static partial class PurchaseInteraction {
  public delegate void orig_OnInteractionBegin(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
  public delegate void hook_OnInteractionBegin(orig_OnInteractionBegin orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
  public static event hook_OnInteractionBegin OnInteractionBegin { add => StandIn.Hooks.Add(ref onInteractionBegin, value); remove => StandIn.Hooks.Remove(ref onInteractionBegin, value); }
  internal static hook_OnInteractionBegin[] onInteractionBegin = [];
} }
