// Stand-in for Risk of Rain 2 (RoR2), not the game: RoR2Application.onLoad, LayerIndex and the damage enums.
using System;

namespace RoR2 {
public partial class RoR2Application {
  public static event Action onLoad;
  internal static void Loaded()=>onLoad?.Invoke();
  internal static void Reset()=>onLoad=null;
}
public partial struct LayerIndex {
  public readonly int intVal;
  LayerIndex(int intVal){this.intVal=intVal;}
  /// <summary>
  /// The layers are fixed numbers here; the game looks each layer up by name.
  /// </summary>
  public int mask => intVal >= 0 ? 1 << intVal : 0;
  public static readonly LayerIndex world = new(11), entityPrecise = new(15);
}
public enum DamageColorIndex : byte { Default, Bleed, Heal, CritHeal, Item, Poison, WeakPoint, DeathMark, Count }
[Flags] public enum DamageType : uint {
  Generic = 0, NonLethal = 1, BypassArmor = 1 << 1, ResetCooldownsOnKill = 1 << 2, SlowOnHit = 1 << 3, WeakPointHit = 1 << 4, Shock5s = 1 << 5, BypassOneShotProtection = 1 << 6,
  IgniteOnHit = 1 << 7, BleedOnHit = 1 << 8, BypassBlock = 1 << 9, DoT = 1 << 10, AOE = 1 << 11, FallDamage = 1 << 12, Silent = 1 << 13, VoidDeath = 1 << 14
}
}
