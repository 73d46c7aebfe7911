// Stand-in for Risk of Rain 2 (RoR2), not the game: the base content's static references, filled by the content load (StandIn.Game.Start).
namespace RoR2 {
public static partial class RoR2Content {
  public static partial class Items { public static ItemDef Crowbar, Syringe, Hoof, CritGlasses, Bear, ChainLightning, Feather, Missile, ExtraLife, Behemoth, Knurl, BeetleGland, ScrapWhite, ScrapGreen, ScrapRed; }
  public static partial class Equipment { public static EquipmentDef CommandMissile, BFG, Fruit, Lightning; }
  public static partial class Buffs { public static BuffDef Bleeding, OnFire, Slow50, Slow60, Slow80, Entangle, Nullified, DeathMark, Pulverized; }
}
public static partial class DLC1Content {
  public static partial class Items { public static ItemDef ExtraLifeVoid; }
  public static partial class Buffs { public static BuffDef Fracture; }
}
public static partial class DLC2Content {
  public static partial class Equipment { public static EquipmentDef HealAndRevive; }
  public static partial class Buffs { public static BuffDef ExtraLifeBuff; }
}
}
