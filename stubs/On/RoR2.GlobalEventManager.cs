// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the GlobalEventManager hook events.
using UnityEngine;
namespace On.RoR2 { public static partial class GlobalEventManager {
  public delegate void orig_OnHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim);
  public delegate void hook_OnHitEnemy(orig_OnHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim);
  public static event hook_OnHitEnemy OnHitEnemy { add => StandIn.Hooks.Add(ref onHitEnemy, value); remove => StandIn.Hooks.Remove(ref onHitEnemy, value); }
  internal static hook_OnHitEnemy[] onHitEnemy = [];
} }
