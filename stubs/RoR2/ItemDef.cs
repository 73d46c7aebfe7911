// Stand-in for Risk of Rain 2 (RoR2), not the game: item definitions, tags, tiers and the item catalog.
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2 {
public enum ItemIndex { None = -1 }
public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1, VoidTier2, VoidTier3, VoidBoss, AssignedAtRuntime }
public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, AIBlacklist, WorldUnique, Scrap, CannotSteal, CannotDuplicate, InteractableRelated, IgnoreForDropList, CannotTransform, RebirthBlacklist, DevotionBlacklist, CommandArtifactBlacklist, CannotMagnify, IgnoreSafekeep }
public partial class ItemDef : ScriptableObject {
  public ItemIndex itemIndex { get; internal set; } = ItemIndex.None;
  public string nameToken, pickupToken, descriptionToken, loreToken;
  public ItemTier deprecatedTier;
  /// <summary>
  /// In this stub the tier only mirrors deprecatedTier, while the game reads the tier from an
  /// assigned ItemTierDef first and falls back to deprecatedTier.
  /// </summary>
  public ItemTier tier { get => deprecatedTier; set => deprecatedTier = value; }
  public ItemTag[] tags = [];
  public bool hidden, canRemove = true;
  public Sprite pickupIconSprite;
  public Texture pickupIconTexture => pickupIconSprite ? pickupIconSprite.texture : null;
  public GameObject pickupModelPrefab;
  public AssetReferenceGameObject pickupModelReference;
  public bool ContainsTag(ItemTag tag) => tag == ItemTag.Any || Array.IndexOf(tags, tag) >= 0;
  public static void AttemptGrant(ref PickupDef.GrantContext context){
    var def=PickupCatalog.GetPickupDef(context.pickupIndex);var inventory=context.body?context.body.inventory:null;
    if(def==null||def.itemIndex==ItemIndex.None||!inventory)return;
    inventory.GiveItemPermanent(def.itemIndex,1);context.shouldDestroy=context.shouldNotify=true;
  }
}
public static partial class ItemCatalog {
  static ItemDef[] itemDefs = [];
  public static int itemCount => itemDefs.Length;
  public static ItemDef GetItemDef(ItemIndex itemIndex) => (uint)itemIndex < (uint)itemDefs.Length ? itemDefs[(int)itemIndex] : null;
  internal static void SetItemDefs(ItemDef[] defs){foreach(var d in itemDefs)if(d)d.itemIndex=ItemIndex.None;itemDefs=defs;for(int i=0;i<defs.Length;i++)defs[i].itemIndex=(ItemIndex)i;}
}
}
