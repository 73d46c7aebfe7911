// Stand-in for Risk of Rain 2 (RoR2.UI), not the game: per-player event systems and cursor openers, the pause screen, and the HUD's item inventory icons.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI {
public partial class MPEventSystem : MonoBehaviour {
  internal static readonly List<MPEventSystem> instances = [];
  public LocalUser localUser { get; set; }
  public int cursorOpenerCount { get; set; }
  public bool isCursorVisible => cursorOpenerCount > 0;
  HUD hud;
  void OnEnable() => instances.Add(this);
  void OnDisable() => instances.Remove(this);
  void LateUpdate(){
    On.RoR2.UI.MPEventSystem.orig_LateUpdate f=s=>s.LateUpdateCore();
    foreach(var h in On.RoR2.UI.MPEventSystem.lateUpdate){var next=f;var hook=h;f=s=>hook(next,s);}
    f(this);
  }
  // The first player's event system owns the mouse and the keyboard: Escape toggles the pause screen, open cursors unlock and show the cursor.
  void LateUpdateCore(){
    var rig=localUser?.cameraRigController;
    // A bare HUD is made here for the user's camera rig, once per event system. In the game the
    // HUD is a prefab with its full interface.
    if(rig&&!hud){hud=new GameObject("HUD").AddComponent<HUD>();hud.cameraRigController=rig;}
    if(instances.Count==0||instances[0]!=this)return;
    if(localUser!=null&&Input.GetKeyDown(KeyCode.Escape)){
      if(localUser.pauseScreenController)Destroy(localUser.pauseScreenController.gameObject);
      else{var screen=PauseScreenController.InstantiatePauseScreen(false);localUser.pauseScreenController=screen?screen.GetComponent<PauseScreenController>():null;}
    }
    Cursor.lockState=isCursorVisible?CursorLockMode.None:CursorLockMode.Locked;Cursor.visible=isCursorVisible;
  }
}
public partial class MPEventSystemProvider : MonoBehaviour {
  public MPEventSystem eventSystem;
  public bool fallBackToMainEventSystem = true;
  public MPEventSystem resolvedEventSystem => eventSystem ? eventSystem : fallBackToMainEventSystem && MPEventSystem.instances.Count > 0 ? MPEventSystem.instances[0] : null;
}
public partial class MPEventSystemLocator : MonoBehaviour {
  public MPEventSystem eventSystem { get { var p=GetComponentInParent<MPEventSystemProvider>(); return p ? p.resolvedEventSystem : null; } }
}
public partial class CursorOpener : MonoBehaviour {
  MPEventSystem opened;
  void OnEnable(){var locator=GetComponent<MPEventSystemLocator>();opened=locator?locator.eventSystem:null;if(opened)opened.cursorOpenerCount++;}
  void OnDisable(){if(opened)opened.cursorOpenerCount--;opened=null;}
}
public partial class PauseScreenController : MonoBehaviour {
  public static readonly List<PauseScreenController> instancesList = [];
  void OnEnable() => instancesList.Add(this);
  void OnDisable() => instancesList.Remove(this);
  public static GameObject InstantiatePauseScreen(bool minimallyPause){
    // The screen is an empty object that holds only the controller. The game's pause screen is
    // built from a prefab with its menu.
    On.RoR2.UI.PauseScreenController.orig_InstantiatePauseScreen f=m=>{var screen=new GameObject(m?"MinimalPauseScreen":"PauseScreen");screen.AddComponent<PauseScreenController>();return screen;};
    foreach(var h in On.RoR2.UI.PauseScreenController.instantiatePauseScreen){var next=f;var hook=h;f=m=>hook(next,m);}
    return f(minimallyPause);
  }
}
public partial class TooltipProvider : MonoBehaviour {
  public string titleToken = "", bodyToken = "";
  public Color titleColor = Color.clear;
}
public partial class DifficultyBarController : MonoBehaviour { }
public partial class ItemIcon : MonoBehaviour {
  public RawImage image;
  public Image glowImage;
  public TooltipProvider tooltipProvider;
  public ItemIndex itemIndex { get; private set; } = ItemIndex.None;
  public int itemCount { get; private set; }
  void Awake(){
    On.RoR2.UI.ItemIcon.orig_Awake f=s=>s.AwakeCore();
    foreach(var h in On.RoR2.UI.ItemIcon.awake){var next=f;var hook=h;f=s=>hook(next,s);}
    f(this);
  }
  void AwakeCore(){
    if(!image)image=GetComponent<RawImage>()??gameObject.AddComponent<RawImage>();
    if(!tooltipProvider)tooltipProvider=GetComponent<TooltipProvider>()??gameObject.AddComponent<TooltipProvider>();
    if(!glowImage){var glow=new GameObject("GlowImage");glow.transform.SetParent(transform,false);glowImage=glow.AddComponent<Image>();}
  }
  /// <summary>
  /// itemCount is kept but never drawn, while the game's ItemIcon also shows it as stack text.
  /// </summary>
  public void SetItemIndex(ItemIndex newItemIndex,int newItemCount){
    itemIndex=newItemIndex;itemCount=newItemCount;var def=ItemCatalog.GetItemDef(itemIndex);if(!def)return;var color=ColorCatalog.TierColor(def.tier);
    image.texture=def.pickupIconTexture;image.uvRect=new Rect(0,0,1,1);glowImage.color=new Color(color.r,color.g,color.b,.75f);
    tooltipProvider.titleToken=def.nameToken;tooltipProvider.bodyToken=def.pickupToken;tooltipProvider.titleColor=color;
  }
}
public partial class ItemInventoryDisplay : MonoBehaviour {
  Inventory inventory;
  readonly List<ItemIcon> itemIcons = [];
  public void SetSubscribedInventory(Inventory newInventory){
    if(inventory==newInventory)return;if(inventory)inventory.onInventoryChanged-=OnInventoryChanged;
    inventory=newInventory;if(inventory)inventory.onInventoryChanged+=OnInventoryChanged;OnInventoryChanged();
  }
  void OnInventoryChanged(){
    var shown=new List<ItemIndex>();
    if(inventory)foreach(var i in inventory.itemAcquisitionOrder){var def=ItemCatalog.GetItemDef(i);if(def&&!def.hidden&&inventory.GetItemCountPermanent(i)>0)shown.Add(i);}
    while(itemIcons.Count>shown.Count){var last=itemIcons[itemIcons.Count-1];itemIcons.RemoveAt(itemIcons.Count-1);if(last)Destroy(last.gameObject);}
    while(itemIcons.Count<shown.Count){var icon=new GameObject("ItemIcon");icon.transform.SetParent(transform,false);itemIcons.Add(icon.AddComponent<ItemIcon>());}
    for(int i=0;i<shown.Count;i++)itemIcons[i].SetItemIndex(shown[i],inventory.GetItemCountPermanent(shown[i]));
  }
  void OnDestroy()=>SetSubscribedInventory(null);
}
public partial class HUD : MonoBehaviour {
  public CameraRigController cameraRigController;
  public ItemInventoryDisplay itemInventoryDisplay;
  void Awake(){var display=new GameObject("ItemInventoryDisplay");display.transform.SetParent(transform,false);itemInventoryDisplay=display.AddComponent<ItemInventoryDisplay>();}
  void Update(){
    if(!cameraRigController){Destroy(gameObject);return;}
    var body=cameraRigController.targetBody;
    itemInventoryDisplay.SetSubscribedInventory(body&&body.master?body.master.inventory:null);
  }
}
}
