// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the DeathRewards hook events.
namespace On.RoR2 { public static partial class DeathRewards {
  public delegate void orig_OnKilledServer(global::RoR2.DeathRewards self, global::RoR2.DamageReport damageReport);
  public delegate void hook_OnKilledServer(orig_OnKilledServer orig, global::RoR2.DeathRewards self, global::RoR2.DamageReport damageReport);
  public static event hook_OnKilledServer OnKilledServer { add => StandIn.Hooks.Add(ref onKilledServer, value); remove => StandIn.Hooks.Remove(ref onKilledServer, value); }
  internal static hook_OnKilledServer[] onKilledServer = [];
} }
