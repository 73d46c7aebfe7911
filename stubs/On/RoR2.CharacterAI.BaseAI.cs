// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the BaseAI hook events.
namespace On.RoR2.CharacterAI { public static partial class BaseAI {
  public delegate void orig_UpdateTargets(global::RoR2.CharacterAI.BaseAI self);
  public delegate void hook_UpdateTargets(orig_UpdateTargets orig, global::RoR2.CharacterAI.BaseAI self);
  public static event hook_UpdateTargets UpdateTargets { add => StandIn.Hooks.Add(ref updateTargets, value); remove => StandIn.Hooks.Remove(ref updateTargets, value); }
  internal static hook_UpdateTargets[] updateTargets = [];
  public delegate void orig_OnBodyDamaged(global::RoR2.CharacterAI.BaseAI self, global::RoR2.DamageReport damageReport);
  public delegate void hook_OnBodyDamaged(orig_OnBodyDamaged orig, global::RoR2.CharacterAI.BaseAI self, global::RoR2.DamageReport damageReport);
  public static event hook_OnBodyDamaged OnBodyDamaged { add => StandIn.Hooks.Add(ref onBodyDamaged, value); remove => StandIn.Hooks.Remove(ref onBodyDamaged, value); }
  internal static hook_OnBodyDamaged[] onBodyDamaged = [];
} }
