// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the ProjectileManager hook events.
namespace On.RoR2.Projectile { public static partial class ProjectileManager {
  public delegate void orig_FireProjectile_FireProjectileInfo(global::RoR2.Projectile.ProjectileManager self, global::RoR2.Projectile.FireProjectileInfo fireProjectileInfo);
  public delegate void hook_FireProjectile_FireProjectileInfo(orig_FireProjectile_FireProjectileInfo orig, global::RoR2.Projectile.ProjectileManager self, global::RoR2.Projectile.FireProjectileInfo fireProjectileInfo);
  public static event hook_FireProjectile_FireProjectileInfo FireProjectile_FireProjectileInfo { add => StandIn.Hooks.Add(ref fireProjectile, value); remove => StandIn.Hooks.Remove(ref fireProjectile, value); }
  internal static hook_FireProjectile_FireProjectileInfo[] fireProjectile = [];
  public delegate global::UnityEngine.GameObject orig_FireProjectileImmediateServer(global::RoR2.Projectile.ProjectileManager self, global::RoR2.Projectile.FireProjectileInfo fireProjectileInfo, global::UnityEngine.Networking.NetworkConnection clientAuthorityOwner, ushort predictionId, double fastForwardTime);
  public delegate global::UnityEngine.GameObject hook_FireProjectileImmediateServer(orig_FireProjectileImmediateServer orig, global::RoR2.Projectile.ProjectileManager self, global::RoR2.Projectile.FireProjectileInfo fireProjectileInfo, global::UnityEngine.Networking.NetworkConnection clientAuthorityOwner, ushort predictionId, double fastForwardTime);
  public static event hook_FireProjectileImmediateServer FireProjectileImmediateServer { add => StandIn.Hooks.Add(ref fireProjectileImmediateServer, value); remove => StandIn.Hooks.Remove(ref fireProjectileImmediateServer, value); }
  internal static hook_FireProjectileImmediateServer[] fireProjectileImmediateServer = [];
} }
