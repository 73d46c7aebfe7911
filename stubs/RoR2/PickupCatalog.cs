// Stand-in for Risk of Rain 2 (RoR2), not the game: pickups (one per item and equipment) and the colour catalog.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2 {
[Serializable] public partial struct PickupIndex : IEquatable<PickupIndex> {
  public readonly int value;
  public PickupIndex(int value){this.value=value<0?-1:value;}
  public static readonly PickupIndex none = new(-1);
  public bool isValid => (uint)value < (uint)PickupCatalog.pickupCount;
  public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
  public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
  public bool Equals(PickupIndex other) => value == other.value;
  public override bool Equals(object obj) => obj is PickupIndex other && Equals(other);
  public override int GetHashCode() => value;
}
[Serializable] public partial struct UniquePickup {
  public PickupIndex pickupIndex; public bool isTempItem;
  public UniquePickup(PickupIndex pickupIndex){this.pickupIndex=pickupIndex;isTempItem=false;}
  public bool isValid => pickupIndex.isValid;
}
public partial class PickupDef {
  public partial struct GrantContext { public CharacterBody body; public PickupIndex pickupIndex; public bool shouldDestroy, shouldNotify; }
  public delegate void AttemptGrantDelegate(ref GrantContext context);
  public PickupIndex pickupIndex { get; internal set; } = PickupIndex.none;
  public string internalName, nameToken;
  public ItemIndex itemIndex = ItemIndex.None;
  public EquipmentIndex equipmentIndex = EquipmentIndex.None;
  public ItemTier itemTier = ItemTier.NoTier;
  public Color baseColor, darkColor;
  public GameObject displayPrefab;
  public AssetReferenceGameObject displayPrefabReference;
  public Sprite iconSprite;
  public Texture iconTexture;
  public AttemptGrantDelegate attemptGrant;
}
public static partial class PickupCatalog {
  static PickupDef[] entries = [];
  static readonly Dictionary<ItemIndex,PickupIndex> byItem = [];
  static readonly Dictionary<EquipmentIndex,PickupIndex> byEquipment = [];
  public static int pickupCount => entries.Length;
  public static PickupDef GetPickupDef(PickupIndex pickupIndex) => (uint)pickupIndex.value < (uint)entries.Length ? entries[pickupIndex.value] : null;
  public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => byItem.TryGetValue(itemIndex, out var p) ? p : PickupIndex.none;
  public static PickupIndex FindPickupIndex(EquipmentIndex equipmentIndex) => byEquipment.TryGetValue(equipmentIndex, out var p) ? p : PickupIndex.none;
  /// <summary>
  /// Only items and equipment become pickups in this stub, while the game's catalog also holds
  /// other pickups such as artifacts and lunar coins.
  /// </summary>
  internal static void Build(){
    var list=new List<PickupDef>();byItem.Clear();byEquipment.Clear();
    for(int i=0;i<ItemCatalog.itemCount;i++){var d=ItemCatalog.GetItemDef((ItemIndex)i);var c=ColorCatalog.TierColor(d.tier);
      list.Add(new PickupDef{internalName="ItemIndex."+d.name,nameToken=d.nameToken,itemIndex=d.itemIndex,itemTier=d.tier,baseColor=c,darkColor=c*.5f,displayPrefab=d.pickupModelPrefab,displayPrefabReference=d.pickupModelReference,
        iconSprite=d.pickupIconSprite,iconTexture=d.pickupIconTexture,attemptGrant=ItemDef.AttemptGrant});}
    for(int i=0;i<EquipmentCatalog.equipmentCount;i++){var d=EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i);var c=ColorCatalog.GetColor(d.colorIndex);
      list.Add(new PickupDef{internalName="EquipmentIndex."+d.name,nameToken=d.nameToken,equipmentIndex=d.equipmentIndex,baseColor=c,darkColor=c*.5f,displayPrefab=d.pickupModelPrefab,
        iconSprite=d.pickupIconSprite,iconTexture=d.pickupIconTexture,attemptGrant=EquipmentDef.AttemptGrant});}
    for(int i=0;i<list.Count;i++){var d=list[i];d.pickupIndex=new(i);if(d.itemIndex!=ItemIndex.None)byItem[d.itemIndex]=d.pickupIndex;else byEquipment[d.equipmentIndex]=d.pickupIndex;}
    entries=list.ToArray();
  }
  internal static void Reset(){entries=[];byItem.Clear();byEquipment.Clear();}
}
public static partial class ColorCatalog {
  public enum ColorIndex { None, Tier1Item, Tier2Item, Tier3Item, LunarItem, Equipment, BossItem, VoidItem, Unaccessible }
  static readonly Color[] colors = [new(1,1,1),new(1,1,1),new(.47f,.75f,.2f),new(.8f,.25f,.2f),new(.2f,.6f,.9f),new(1,.5f,.1f),new(.9f,.9f,.1f),new(.8f,.3f,.8f),new(.3f,.3f,.3f)];
  public static Color GetColor(ColorIndex colorIndex) => colors[(uint)colorIndex < (uint)colors.Length ? (int)colorIndex : 0];
  internal static Color TierColor(ItemTier tier) => GetColor(tier switch { ItemTier.Tier1 => ColorIndex.Tier1Item, ItemTier.Tier2 => ColorIndex.Tier2Item, ItemTier.Tier3 => ColorIndex.Tier3Item, ItemTier.Lunar => ColorIndex.LunarItem, ItemTier.Boss => ColorIndex.BossItem, ItemTier.VoidTier1 or ItemTier.VoidTier2 or ItemTier.VoidTier3 or ItemTier.VoidBoss => ColorIndex.VoidItem, _ => ColorIndex.Unaccessible });
}
}
