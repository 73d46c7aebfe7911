// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the HealthComponent hook events.
using UnityEngine;
namespace On.RoR2 { public static partial class HealthComponent {
  public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
  public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
  public static event hook_TakeDamage TakeDamage { add => StandIn.Hooks.Add(ref takeDamage, value); remove => StandIn.Hooks.Remove(ref takeDamage, value); }
  internal static hook_TakeDamage[] takeDamage = [];
  public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
  public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
  public static event hook_TakeDamageProcess TakeDamageProcess { add => StandIn.Hooks.Add(ref takeDamageProcess, value); remove => StandIn.Hooks.Remove(ref takeDamageProcess, value); }
  internal static hook_TakeDamageProcess[] takeDamageProcess = [];
  public delegate float orig_Heal(global::RoR2.HealthComponent self, float amount, global::RoR2.ProcChainMask procChainMask, bool nonRegen);
  public delegate float hook_Heal(orig_Heal orig, global::RoR2.HealthComponent self, float amount, global::RoR2.ProcChainMask procChainMask, bool nonRegen);
  public static event hook_Heal Heal { add => StandIn.Hooks.Add(ref heal, value); remove => StandIn.Hooks.Remove(ref heal, value); }
  internal static hook_Heal[] heal = [];
  public delegate void orig_AddBarrier(global::RoR2.HealthComponent self, float value);
  public delegate void hook_AddBarrier(orig_AddBarrier orig, global::RoR2.HealthComponent self, float value);
  public static event hook_AddBarrier AddBarrier { add => StandIn.Hooks.Add(ref addBarrier, value); remove => StandIn.Hooks.Remove(ref addBarrier, value); }
  internal static hook_AddBarrier[] addBarrier = [];
  public delegate void orig_RechargeShield(global::RoR2.HealthComponent self, float value);
  public delegate void hook_RechargeShield(orig_RechargeShield orig, global::RoR2.HealthComponent self, float value);
  public static event hook_RechargeShield RechargeShield { add => StandIn.Hooks.Add(ref rechargeShield, value); remove => StandIn.Hooks.Remove(ref rechargeShield, value); }
  internal static hook_RechargeShield[] rechargeShield = [];
  public delegate void orig_RechargeShieldFull(global::RoR2.HealthComponent self);
  public delegate void hook_RechargeShieldFull(orig_RechargeShieldFull orig, global::RoR2.HealthComponent self);
  public static event hook_RechargeShieldFull RechargeShieldFull { add => StandIn.Hooks.Add(ref rechargeShieldFull, value); remove => StandIn.Hooks.Remove(ref rechargeShieldFull, value); }
  internal static hook_RechargeShieldFull[] rechargeShieldFull = [];
  public delegate void orig_ServerFixedUpdate(global::RoR2.HealthComponent self, float deltaTime);
  public delegate void hook_ServerFixedUpdate(orig_ServerFixedUpdate orig, global::RoR2.HealthComponent self, float deltaTime);
  public static event hook_ServerFixedUpdate ServerFixedUpdate { add => StandIn.Hooks.Add(ref serverFixedUpdate, value); remove => StandIn.Hooks.Remove(ref serverFixedUpdate, value); }
  internal static hook_ServerFixedUpdate[] serverFixedUpdate = [];
  public delegate void orig_Suicide(global::RoR2.HealthComponent self, GameObject killerOverride, GameObject inflictorOverride, global::RoR2.DamageTypeCombo damageType);
  public delegate void hook_Suicide(orig_Suicide orig, global::RoR2.HealthComponent self, GameObject killerOverride, GameObject inflictorOverride, global::RoR2.DamageTypeCombo damageType);
  public static event hook_Suicide Suicide { add => StandIn.Hooks.Add(ref suicide, value); remove => StandIn.Hooks.Remove(ref suicide, value); }
  internal static hook_Suicide[] suicide = [];
} }
