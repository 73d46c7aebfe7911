// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the Inventory hook events.
namespace On.RoR2 { public static partial class Inventory {
  public delegate int orig_GetItemCountEffective_ItemIndex(global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex);
  public delegate int hook_GetItemCountEffective_ItemIndex(orig_GetItemCountEffective_ItemIndex orig, global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex);
  public static event hook_GetItemCountEffective_ItemIndex GetItemCountEffective_ItemIndex { add => StandIn.Hooks.Add(ref getItemCountEffective, value); remove => StandIn.Hooks.Remove(ref getItemCountEffective, value); }
  internal static hook_GetItemCountEffective_ItemIndex[] getItemCountEffective = [];
  public delegate void orig_GiveItemPermanent_ItemIndex_int(global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, int count);
  public delegate void hook_GiveItemPermanent_ItemIndex_int(orig_GiveItemPermanent_ItemIndex_int orig, global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, int count);
  public static event hook_GiveItemPermanent_ItemIndex_int GiveItemPermanent_ItemIndex_int { add => StandIn.Hooks.Add(ref giveItemPermanent, value); remove => StandIn.Hooks.Remove(ref giveItemPermanent, value); }
  internal static hook_GiveItemPermanent_ItemIndex_int[] giveItemPermanent = [];
  public delegate void orig_GiveItemTemp(global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, float countToAdd);
  public delegate void hook_GiveItemTemp(orig_GiveItemTemp orig, global::RoR2.Inventory self, global::RoR2.ItemIndex itemIndex, float countToAdd);
  public static event hook_GiveItemTemp GiveItemTemp { add => StandIn.Hooks.Add(ref giveItemTemp, value); remove => StandIn.Hooks.Remove(ref giveItemTemp, value); }
  internal static hook_GiveItemTemp[] giveItemTemp = [];
} }
