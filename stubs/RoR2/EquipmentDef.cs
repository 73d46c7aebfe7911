// Stand-in for Risk of Rain 2 (RoR2), not the game: equipment and buff definitions and their catalogs.
using UnityEngine;

namespace RoR2 {
public enum EquipmentIndex { None = -1 }
public partial class EquipmentDef : ScriptableObject {
  public EquipmentIndex equipmentIndex { get; internal set; } = EquipmentIndex.None;
  public string nameToken, pickupToken, descriptionToken, loreToken;
  public GameObject pickupModelPrefab;
  public Sprite pickupIconSprite;
  public Texture pickupIconTexture => pickupIconSprite ? pickupIconSprite.texture : null;
  public float cooldown;
  public bool canDrop, appearsInSinglePlayer = true, appearsInMultiPlayer = true, canBeRandomlyTriggered = true, enigmaCompatible;
  public ColorCatalog.ColorIndex colorIndex = ColorCatalog.ColorIndex.Equipment;
  public BuffDef passiveBuffDef;
  public static void AttemptGrant(ref PickupDef.GrantContext context){
    var def=PickupCatalog.GetPickupDef(context.pickupIndex);var inventory=context.body?context.body.inventory:null;
    if(def==null||def.equipmentIndex==EquipmentIndex.None||!inventory)return;
    inventory.SetEquipmentIndex(def.equipmentIndex);context.shouldDestroy=context.shouldNotify=true;
  }
}
public static partial class EquipmentCatalog {
  static EquipmentDef[] equipmentDefs = [];
  public static int equipmentCount => equipmentDefs.Length;
  public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => (uint)equipmentIndex < (uint)equipmentDefs.Length ? equipmentDefs[(int)equipmentIndex] : null;
  /// <summary>
  /// Only indices are assigned in this stub, while the game's catalog also builds name lookups and
  /// the lists used for random and Enigma triggering.
  /// </summary>
  internal static void SetEquipmentDefs(EquipmentDef[] defs){foreach(var d in equipmentDefs)if(d)d.equipmentIndex=EquipmentIndex.None;equipmentDefs=defs;for(int i=0;i<defs.Length;i++)defs[i].equipmentIndex=(EquipmentIndex)i;}
}
public enum BuffIndex { None = -1 }
public partial class BuffDef : ScriptableObject {
  public BuffIndex buffIndex { get; internal set; } = BuffIndex.None;
  public Sprite iconSprite;
  public Color buffColor = Color.white;
  public bool canStack, isDebuff, isHidden;
}
public static partial class BuffCatalog {
  static BuffDef[] buffDefs = [];
  public static int buffCount => buffDefs.Length;
  public static BuffDef GetBuffDef(BuffIndex buffIndex) => (uint)buffIndex < (uint)buffDefs.Length ? buffDefs[(int)buffIndex] : null;
  internal static void SetBuffDefs(BuffDef[] defs){foreach(var d in buffDefs)if(d)d.buffIndex=BuffIndex.None;buffDefs=defs;for(int i=0;i<defs.Length;i++)defs[i].buffIndex=(BuffIndex)i;}
}
}
