// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the CharacterMaster hook events.
namespace On.RoR2 { public static partial class CharacterMaster {
  public delegate void orig_OnBodyDeath(global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
  public delegate void hook_OnBodyDeath(orig_OnBodyDeath orig, global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
  public static event hook_OnBodyDeath OnBodyDeath { add => StandIn.Hooks.Add(ref onBodyDeath, value); remove => StandIn.Hooks.Remove(ref onBodyDeath, value); }
  internal static hook_OnBodyDeath[] onBodyDeath = [];
} }
