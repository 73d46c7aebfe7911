/*
 * Keeps each player's chosen cursor and toolbar projectile profiles on the server and mirrors them
 * to clients, along with the retro desktop drawing helpers, input-focus handling and toolbar shop
 * built on them. The server changes a choice through Select, which broadcasts a
 * DigitalSelectionMessage holding the choice plus the owner's cursor and toolbar ownership masks.
 * Tick rebroadcasts every selection once a second and keeps the client handler registered, and
 * Receive applies those messages on pure clients. ToolbarIcons.Build registers the nine toolbar
 * profiles that the "toolbar.classic" defaults and ToolbarCatalog lookups depend on, and
 * ToolbarCatalog.Command turns shop commands into purchases or slot equips.
 */
using EntertainmentPack;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Linq;
using System;

namespace TorraRo;

public static class DigitalProjectiles
{
    /// <summary>
    /// Network message type shared by Send, the handler registered in Tick and its removal in
    /// Shutdown; all three must use the same value.
    /// </summary>
    const short MessageId = 29129;
    static readonly Dictionary<string,DigitalProjectileProfile> profiles = new();
    /// <summary>
    /// Per master, one profile id for each weapon kind index 0 to 6, so every array has exactly
    /// seven entries; the kind-to-id layout of the default arrays in Select and Receive must stay
    /// identical.
    /// </summary>
    static readonly Dictionary<NetworkInstanceId,string[]> selected = new();
    /// <summary>
    /// The run seen last by Tick or Receive; a change of run clears all selections and ownership
    /// masks so that nothing carries over between runs.
    /// </summary>
    static NetworkClient client; static float nextSync; static Run run;
    public static bool IsToolbar(DigitalWeaponKind kind)=>kind==DigitalWeaponKind.Toolbar||kind==DigitalWeaponKind.SecondaryToolbar||kind==DigitalWeaponKind.BrowserToolbar;
    public static void Register(DigitalProjectileProfile profile)
    {
        // IDs longer than 128 characters are rejected here because Deserialize throws on them,
        // which keeps every registered ID sendable. Registering an existing ID replaces that
        // profile.
        if(profile==null||string.IsNullOrWhiteSpace(profile.Id)||profile.Id.Length>128)throw new ArgumentException("A projectile profile requires a short ID");
        profiles[profile.Id]=profile;
    }
    public static bool Select(CharacterMaster player,DigitalWeaponKind kind,string id)
    {
        // Works only on the server. The profile's Kind has to be Toolbar for any of the three
        // toolbar kinds and Cursor for every other kind, so a toolbar profile can never go into a
        // cursor slot.
        if(!NetworkServer.active||(int)kind>6||!player||!profiles.TryGetValue(id,out var profile)||profile.Kind!=(IsToolbar(kind)?DigitalWeaponKind.Toolbar:DigitalWeaponKind.Cursor))return false;
        // The first selection for a player creates the full seven-entry default array, so the
        // slots that were not chosen still hold their classic ids.
        if(!selected.TryGetValue(player.netId,out var choices))selected[player.netId]=choices=new[]{"cursor.classic","toolbar.classic","cursor.classic","cursor.classic","cursor.classic","toolbar.classic","toolbar.classic"};
        choices[(int)kind]=id;Send(player.netId,kind,id);return true;
    }
    /// <summary>
    /// With no stored choices it falls back to the classic id for that kind's family. It returns
    /// null when that id was never registered, for example before ToolbarIcons.Build has run.
    /// </summary>
    public static DigitalProjectileProfile Get(CharacterMaster player,DigitalWeaponKind kind)
        => (int)kind>6?null:profiles.TryGetValue(selected.TryGetValue(player.netId,out var choices)?choices[(int)kind]:IsToolbar(kind)?"toolbar.classic":"cursor.classic",out var profile)?profile:null;
    public static System.Collections.Generic.IEnumerable<DigitalProjectileProfile> Profiles => profiles.Values;
    public static void ClearRun() { selected.Clear(); CursorCatalog.Clear(); ToolbarCatalog.Clear(); }
    /// <summary>
    /// Without a live run nothing is sent. Each message carries both ownership masks, so a
    /// selection change also keeps clients' ownership up to date.
    /// </summary>
    static void Send(NetworkInstanceId master,DigitalWeaponKind kind,string id)
    {
        if(Run.instance)NetworkServer.SendToAll(MessageId,new DigitalSelectionMessage{Run=Run.instance.netId,Master=master,Kind=(byte)kind,Profile=id,Owned=CursorCatalog.Mask(master),ToolbarOwned=ToolbarCatalog.Mask(master)});
    }
    internal static void Tick()
    {
        // Catches run changes on the server, where Receive never applies anything.
        if(run!=Run.instance){run=Run.instance;selected.Clear();CursorCatalog.Clear();ToolbarCatalog.Clear();}
        var current=NetworkManager.singleton?NetworkManager.singleton.client:null;
        // NetworkManager can swap its client, so the handler is moved to the current client and
        // taken off the old one, which prevents duplicate registrations.
        if(current!=client){client?.UnregisterHandler(MessageId);client=current;client?.RegisterHandler(MessageId,Receive);}
        if(NetworkServer.active&&Run.instance&&Time.unscaledTime>=nextSync)
        {
            nextSync=Time.unscaledTime+1f;
            // Sends seven messages per player each second, using unscaled time so that pause or
            // slow motion does not stall the sync. This lets clients that missed an earlier
            // broadcast catch up.
            foreach(var pair in selected)for(int i=0;i<=6;i++)Send(pair.Key,(DigitalWeaponKind)(byte)i,pair.Value[i]);
        }
    }
    static void Receive(NetworkMessage message)
    {
        if(run!=Run.instance){run=Run.instance;selected.Clear();CursorCatalog.Clear();ToolbarCatalog.Clear();}
        var data=message.ReadMessage<DigitalSelectionMessage>();
        // A host skips its own broadcasts, because NetworkServer.active is true there and its
        // state is already authoritative. Messages from another run, bad kinds, unknown profiles
        // or a family mismatch are dropped using the same rule as Select.
        if(NetworkServer.active||!Run.instance||data.Run!=Run.instance.netId||data.Kind>6||!profiles.TryGetValue(data.Profile,out var profile)||profile.Kind!=(IsToolbar((DigitalWeaponKind)data.Kind)?DigitalWeaponKind.Toolbar:DigitalWeaponKind.Cursor))return;
        if(!selected.TryGetValue(data.Master,out var choices))selected[data.Master]=choices=new[]{"cursor.classic","toolbar.classic","cursor.classic","cursor.classic","cursor.classic","toolbar.classic","toolbar.classic"};
        choices[data.Kind]=data.Profile;
        // The masks are applied only after the message passed validation, so a rejected profile
        // also leaves ownership unchanged.
        CursorCatalog.Receive(data.Master,data.Owned);
        ToolbarCatalog.Receive(data.Master,data.ToolbarOwned);
    }
    /// <summary>
    /// Selections are cleared here, but the catalogs' ownership masks are not cleared; ClearRun
    /// resets all three.
    /// </summary>
    internal static void Shutdown(){client?.UnregisterHandler(MessageId);client=null;selected.Clear();}
}

public sealed class DigitalSelectionMessage:MessageBase
{
    public NetworkInstanceId Run,Master;public byte Kind;public string Profile="";public uint Owned,ToolbarOwned;
    /// <summary>
    /// Deserialize reads the fields in this exact order, so any field added here must be added at
    /// the same position there.
    /// </summary>
    public override void Serialize(NetworkWriter writer){writer.Write(Run);writer.Write(Master);writer.Write(Kind);writer.Write(Profile);writer.Write(Owned);writer.Write(ToolbarOwned);}
    /// <summary>
    /// The length check happens after the whole message is read, and the thrown exception keeps an
    /// oversized ID from reaching Receive.
    /// </summary>
    public override void Deserialize(NetworkReader reader){Run=reader.ReadNetworkId();Master=reader.ReadNetworkId();Kind=reader.ReadByte();Profile=reader.ReadString();Owned=reader.ReadUInt32();ToolbarOwned=reader.ReadUInt32();if(Profile.Length>128)throw new InvalidOperationException("Projectile profile ID too long");}
}

public static class DesktopUI
{
    public static void DrawSprite(Rect rect,Sprite sprite)
    {
        if(!sprite)return;
        // Scales uniformly to fit the rect and centers the result. For example, a 32×32 sprite in
        // a 64×48 rect gets scale min(2, 1.5) = 1.5 and is drawn at 48×48, centered horizontally.
        // The texture coordinates are the sprite's sub-rectangle divided by the texture size, so
        // atlas sprites draw only their own region.
        var sourceRect=sprite.rect;var texture=sprite.texture;float scale=Mathf.Min(rect.width/sourceRect.width,rect.height/sourceRect.height);
        GUI.DrawTextureWithTexCoords(new Rect(rect.center.x-sourceRect.width*scale/2,rect.center.y-sourceRect.height*scale/2,sourceRect.width*scale,sourceRect.height*scale),texture,new Rect(sourceRect.x/texture.width,sourceRect.y/texture.height,sourceRect.width/texture.width,sourceRect.height/texture.height));
    }
    public static void Label(Rect rect,string text,int size=16,Color?color=null,TextAnchor anchor=TextAnchor.MiddleCenter) { var style=new GUIStyle(GUI.skin.label){fontSize=size,alignment=anchor,wordWrap=true};style.normal.textColor=color??Color.white;MenuFont.Draw(rect,text,style); }
    public static void Fill(Rect rect,Color color) { var old=GUI.color;GUI.color=color;GUI.DrawTexture(rect,Texture2D.whiteTexture);GUI.color=old; }
    /// <summary>
    /// Three layered fills make a bevel: white everywhere, black shifted 2px toward the
    /// bottom-right, then gray inset on all sides, which leaves a white top-left edge and a black
    /// bottom-right edge.
    /// </summary>
    public static void Panel(Rect rect){ Fill(rect,Color.white);Fill(new Rect(rect.x+2,rect.y+2,rect.width-2,rect.height-2),Color.black);Fill(new Rect(rect.x+2,rect.y+2,rect.width-4,rect.height-4),new Color(.75f,.75f,.75f)); }
    /// <summary>
    /// The hit test uses the caller's pointer rather than the event's mouse position. A left press
    /// inside the rect is consumed, so other controls in the same event will not react to it.
    /// </summary>
    public static bool Button(Rect rect,string caption,Vector2 pointer,bool enabled=true)
    { Panel(rect);Label(rect,caption,14,enabled?Color.black:Color.gray);if(!enabled||Event.current.type!=EventType.MouseDown||Event.current.button!=0||!rect.Contains(pointer))return false;Event.current.Use();return true; }
    public static void DrawCursor(CharacterMaster owner,Vector2 pointer,Texture2D fallback)
    {
        // The owner is not used; the fallback is always drawn at a fixed 24×30 with its top-left
        // at the pointer.
        GUI.DrawTexture(new Rect(pointer.x,pointer.y,24,30),fallback,ScaleMode.ScaleToFit,true);
    }
    public static Texture2D Cursor
    {
        // Every read allocates a new texture, so callers should cache it. Rows are flipped because
        // texture row 0 is the bottom; a pixel value of 0 is transparent, 1 is black and anything
        // else is white.
        get{ var texture=new Texture2D(24,30,TextureFormat.RGBA32,false){filterMode=FilterMode.Point};
            for(int y=0;y<texture.height;y++)for(int x=0;x<texture.width;x++){int p=DesktopCursor.Pixel(x,y);texture.SetPixel(x,texture.height-1-y,p==0?Color.clear:p==1?Color.black:Color.white);}
            texture.Apply();return texture;}
    }
}

public sealed class DesktopInputScope:System.IDisposable
{
    readonly InputFocus focus;
    public DesktopInputScope(LocalUser user)
    {
        focus=new GameObject("Talvaza input scope").AddComponent<InputFocus>();
        focus.Begin(user);
    }
    /// <summary>
    /// Only marks the focus as closing; LateUpdate destroys it once the held inputs are released.
    /// </summary>
    public void Dispose(){ if(focus)focus.Closing=true; }
}
internal sealed class InputFocus:MonoBehaviour
{
    /// <summary>
    /// All live focuses; OwnCursor checks it so that a user who has an open focus keeps the cursor
    /// unlocked and hidden.
    /// </summary>
    static readonly System.Collections.Generic.HashSet<InputFocus> active=new();
    internal bool Closing;LocalUser user;GameObject gate;bool visible;CursorLockMode locked;
    internal static void OwnCursor(RoR2.UI.MPEventSystem events)
    {
        foreach(var focus in active)if(focus&&!focus.Closing&&events.localUser==focus.user){Cursor.lockState=0;Cursor.visible=false;return;}
    }
    internal void Begin(LocalUser owner)
    {
        active.Add(this);user=owner;visible=Cursor.visible;locked=Cursor.lockState;
        // The gate starts inactive so its components get their event system configured before they
        // become enabled, and it uses only this user's event system with no fallback to the main
        // one.
        gate=new GameObject("Native player UI focus");gate.SetActive(false);gate.transform.SetParent(transform,false);
        var events=gate.AddComponent<RoR2.UI.MPEventSystemProvider>();events.fallBackToMainEventSystem=false;events.eventSystem=user.eventSystem;
        gate.AddComponent<RoR2.UI.MPEventSystemLocator>();gate.AddComponent<RoR2.UI.CursorOpener>();
        // The object survives scene loads; LateUpdate's body check and OnDestroy handle its end.
        gate.SetActive(true);DontDestroyOnLoad(gameObject);
    }
    void LateUpdate()
    {
        // Close once the controlling body is gone, but wait until its presses are released.
        if(!user.cachedBody || !user.cachedBody.healthComponent.alive)Closing=true;
        if(Closing)
        {
            // While any of these player buttons, either mouse button or Escape is still held,
            // destruction waits, so the release does not fall through to the game.
            for(int button=4;button<=10;button++)if(user.inputPlayer.GetButton(button))return;
            if(Input.GetMouseButton(0)||Input.GetMouseButton(1)||Input.GetKey(KeyCode.Escape))return;
            Destroy(gameObject);
            return;
        }
        // Reapplied every frame because other systems may relock or show the cursor.
        Cursor.lockState=0;Cursor.visible=false;
    }
    /// <summary>
    /// Restores the cursor state captured in Begin, even when the focus ends because the body died.
    /// </summary>
    void OnDestroy(){active.Remove(this);if(gate)gate.SetActive(false);Cursor.lockState=locked;Cursor.visible=visible;}
}

public static class ToolbarCatalog
{
    /// <summary>
    /// Ids, Names and Descriptions are parallel arrays; the position in them is also the ownership
    /// bit and the shop index, so reordering them changes what saved masks and commands mean.
    /// </summary>
    public static readonly string[] Ids=new[]{"classic","galaxy","minesweeper","popup","bonzi","pinball","zip","usb","connection"},Names=new[]{"SYSTEM CLASSIC","GALAXY","MINESWEEPER","POP-UP ADS","BONZI","PINBALL","ZIP FOLDER","USB","CONNECTION WIZ"},
        Descriptions=new[]{"600% piercing close-button shot.","600% hit. Pulls enemies within 36m toward the target; full pull through 24m.","400% hit. Releases six bouncing 75% mines with a three-second countdown.","200% hit. Creates Ukeletsy advertisements that explode for 400% when destroyed.","300% hit at double firing speed. Random debuff for five seconds.","200% damage. Travels at 120–300m/s and bounces to six additional enemies within 300m.","Turns non-boss enemies below 40% HP into a normal Lemurian; otherwise deals 50% damage.","100% damage. Links tagged enemies: damage to one is copied to every other USB-tagged enemy. Lasts until death or leaving the stage.","25% firing speed. On impact, teleport to the location and explode for 600% damage within 30m."};
    static readonly Dictionary<NetworkInstanceId,uint> owned=new();
    public static System.Func<CharacterBody,int,bool> SlotAvailable;
    /// <summary>
    /// True if any of the three toolbar slots is available; with no SlotAvailable hook it is always
    /// false.
    /// </summary>
    public static bool Accessible(CharacterBody body)=>SlotAvailable?.Invoke(body,0)==true||SlotAvailable?.Invoke(body,1)==true||SlotAvailable?.Invoke(body,2)==true;
    /// <summary>
    /// A player with no recorded mask owns only index 0, the classic toolbar.
    /// </summary>
    public static uint Mask(NetworkInstanceId id)=>owned.TryGetValue(id,out var value)?value:1u;
    /// <summary>
    /// Keeps the nine ownership bits and always sets bit 0, so classic stays owned whatever value
    /// arrives.
    /// </summary>
    internal static void Receive(NetworkInstanceId id,uint value)=>owned[id]=(value&511u)|1u;
    internal static void Clear()=>owned.Clear();
    public static bool Owns(CharacterMaster master,int index)=>master&&index>=0&&index<Ids.Length&&(Mask(master.netId)&(1<<index))!=0;
    public static DigitalProjectileProfile Profile(int index)=>index<0||index>=Ids.Length?null:DigitalProjectiles.Profiles.FirstOrDefault(p=>p.Id=="toolbar."+Ids[index]);
    public static Color Accent(int index)=>ToolbarIcons.Accent(index);
    public static Sprite MineNumber(int number)=>ToolbarIcons.Countdown[Mathf.Clamp(number,1,3)-1];
    internal static void Command(ArcadeActor actor,int command)
    {
        // Act only for valid commands on accessible stations, with no bank operation already in flight.
        if(!NetworkServer.active||!ToolbarShopRules.Valid(command)||actor.BankPending||!Accessible(actor.Body))return;
        // Low four bits pick the item. For example, command 37 gives index 37 % 16 = 5 and slot 37
        // / 16 − 1 = 1, the secondary toolbar.
        int index=command%ToolbarShopRules.Stride;
        if(Profile(index)==null)return;
        var master=actor.Body.master;
        if(command<ToolbarShopRules.Stride)
        {
            // Purchases cost the current normal chest price and are refused if the item is already
            // owned, the bank has a pending operation or the balance is too low.
            var bank=ArcadeBank.For(actor);var cost=RunDifficulty.NormalChestCost;
            if(Owns(master,index)||bank.Pending!=null||bank.Debit<cost)return;
            bank.Debit-=cost;bank.Revision++;
            Receive(master.netId,Mask(master.netId)|(1u<<index));
            // Reselects the current toolbar only so that Send broadcasts the new ownership mask to
            // clients.
            DigitalProjectiles.Select(master,DigitalWeaponKind.Toolbar,DigitalProjectiles.Get(master,DigitalWeaponKind.Toolbar)?.Id??"toolbar.classic");
            actor.RefreshTerminal();return;
        }
        // Bands 1 to 3 map to slots 0 to 2; the item must already be owned and the slot currently
        // available.
        int slot=command/ToolbarShopRules.Stride-1;if(!Owns(master,index)||SlotAvailable?.Invoke(actor.Body,slot)!=true)return;
        DigitalProjectiles.Select(master,slot==1?DigitalWeaponKind.SecondaryToolbar:slot==0?DigitalWeaponKind.Toolbar:DigitalWeaponKind.BrowserToolbar,"toolbar."+Ids[index]);
    }
    /// <summary>
    /// Any id not found in Ids, or a missing profile, maps to index 0.
    /// </summary>
    public static int Index(CharacterMaster owner,DigitalWeaponKind slot){var id=DigitalProjectiles.Get(owner,slot)?.Id??"toolbar.classic";int i=System.Array.IndexOf(Ids,id.Replace("toolbar.",""));return i<0?0:i;}
}
internal static class ToolbarIcons
{
    internal static UnityEngine.Sprite[] Countdown=System.Array.Empty<UnityEngine.Sprite>();
    /// <summary>
    /// Indices not listed, including 0 and 5 to 8, share the dark blue accent.
    /// </summary>
    internal static Color Accent(int index)=>index switch{1=>new Color(.5f,.2f,1),2=>new Color(.45f,.45f,.45f),3=>new Color(.15f,.3f,.8f),4=>new Color(.6f,.2f,.85f),_=>new Color(.1f,.1f,.6f)};
    internal static void Build()
    {
        for(int i=0;i<9;i++)
        {
            Sprite sprite;
            if(i==8)sprite=Windows98Assets.Icon("web");
            else if(i==7)sprite=Windows98Assets.Icon("usb");
            else if(i==2){ var t=DiskArt.Get("mine_tile_5");sprite=Sprite.Create(t,new Rect(0,0,t.width,t.height),new Vector2(.5f,.5f),t.width); }
            else if(i==6)sprite=Windows98Assets.Icon("folder");
            // One readable Bonzi face at inventory scale, not the authored four-column sheet.
            else if(i==4){ var face=DiskArt.Get("bonzi_0");sprite=Sprite.Create(face,new Rect(52,0,96,128),new Vector2(.5f,.5f),128); }
            else { var texture=new Texture2D(32,32,TextureFormat.RGBA32,false){name=ToolbarCatalog.Names[i],filterMode=FilterMode.Point,wrapMode=TextureWrapMode.Clamp};
                texture.SetPixels(Raster(i));texture.Apply();sprite=Sprite.Create(texture,new Rect(0,0,32,32),new Vector2(.5f,.5f),32); }
            // Each of the nine sprites becomes a toolbar profile with ID "toolbar." plus its Ids
            // entry; Profile, Index and the classic defaults look profiles up by that form.
            DigitalProjectiles.Register(new DigitalProjectileProfile("toolbar."+ToolbarCatalog.Ids[i],DigitalWeaponKind.Toolbar,sprite,null,null,null));
        }
        // Countdown[0] is the first of the three tiles loaded; MineNumber clamps the number to the
        // range 1 to 3 before indexing.
        Countdown=new Sprite[3];for(int i=0;i<3;i++){var t=DiskArt.Get("mine_tile_"+(14-i));Countdown[i]=Sprite.Create(t,new Rect(0,0,t.width,t.height),new Vector2(.5f,.5f),24);}
    }
    internal static Color[] Raster(int kind)
    {
        var pixels=new Color[32*32];
        // P flips y so that y = 0 is the top row and silently clips anything outside 32×32; Box
        // and Disk draw only through P and therefore clip as well.
        void P(int x,int y,Color color){if(x<0||x>=32||y<0||y>=32)return;pixels[x+(31-y)*32]=color;}
        void Box(int x,int y,int w,int h,Color color){for(int i=x;i<x+w;i++)for(int j=y;j<y+h;j++)P(i,j,color);}
        void Disk(int x,int y,int r,Color color){for(int dx=-r;dx<=r;dx++)for(int dy=-r;dy<=r;dy++)if(dx*dx+dy*dy<=r*r)P(x+dx,y+dy,color);}
        if(kind==7){ // USB-A cable
            Box(14,12,4,16,Color.white);Disk(16,28,3,Color.white);Box(8,12,2,9,Color.white);
            Box(8,19,8,2,Color.white);Box(22,7,2,11,Color.white);Box(17,16,7,2,Color.white);Disk(9,11,3,Color.white);
            Box(20,3,6,6,Color.white);Box(14,5,4,9,Color.white);for(int y=2;y<6;y++)Box(16-(y-2),y,1+2*(y-2),1,Color.white);
        }
        else if(kind==0){Box(2,2,28,28,Color.black);Box(3,3,26,26,Color.gray);Box(3,3,25,2,Color.white);Box(3,3,2,25,Color.white);
            // Two diagonal runs of twelve 2×2 blocks each, from (10,10) and (21,10), cross to form
            // the close-button X.
            Box(5,5,22,22,new Color(.75f,.75f,.75f));for(int i=0;i<12;i++)Box(10+i,10+i,2,2,Color.black);for(int i=0;i<12;i++)Box(21-i,10+i,2,2,Color.black);}
        else if(kind==1)
        {
            Disk(16,16,14,new Color(.05f,.02f,.15f));
            // Three arms 120° apart; each of the 90 steps moves the radius out by 0.14, up to
            // about 12.5, and squashes y by 0.75 into an ellipse, with every seventh dot white.
            for(int arm=0;arm<3;arm++)for(int i=0;i<90;i++){float r=i*.14f,a=i*.075f+arm*Mathf.PI*2/3;Disk(16+Mathf.RoundToInt(Mathf.Cos(a)*r),16+Mathf.RoundToInt(Mathf.Sin(a)*r*.75f),1,i%7==0?Color.white:new Color(.6f,.25f,1));}
            Disk(16,16,3,Color.white);P(5,5,Color.white);P(27,25,Color.white);
        }
        else if(kind==2){Box(2,2,28,28,Color.gray);Disk(16,16,9,Color.black);Box(15,3,2,26,Color.black);Box(3,15,26,2,Color.black);Box(11,10,4,4,Color.white);}
        else if(kind==3){Box(2,5,28,23,Color.black);Box(3,6,26,21,Color.white);Box(4,7,24,5,new Color(0,0,.5f));Box(23,8,4,3,Color.gray);
            Box(6,15,8,8,new Color(1,.2f,.7f));Box(16,15,10,2,Color.black);Box(16,19,8,2,Color.gray);Box(16,23,10,2,new Color(.1f,.5f,.1f));}
        else if(kind==5){Disk(16,16,13,Color.black);Disk(16,16,11,new Color(.55f,.6f,.65f));Disk(12,11,6,Color.white);Disk(21,22,4,new Color(.25f,.28f,.32f));}
        else if(kind==6){Box(2,9,28,20,new Color(1,.75f,.1f));Box(4,5,12,5,new Color(1,.85f,.3f));for(int y=9;y<29;y+=3)Box(17,y,4,2,Color.black);}
        else {Disk(16,18,10,new Color(.5f,.2f,.7f));Disk(16,9,8,new Color(.6f,.35f,.8f));Disk(12,8,3,Color.white);Disk(20,8,3,Color.white);Disk(12,8,1,Color.black);Disk(20,8,1,Color.black);Box(11,15,10,3,new Color(.8f,.65f,.9f));}
        return pixels;
    }
}
public static class ToolbarShopRules
{
    /// <summary>
    /// Stride is larger than Count so every command band has room for each item, and AllOwned has
    /// the nine low bits set.
    /// </summary>
    public const int Count=9,Stride=16;
    public const uint AllOwned=511;
    /// <summary>
    /// Four bands of 16: band 0 is a purchase and bands 1 to 3 are equips into slots 0 to 2, with
    /// offsets of 9 to 15 in each band rejected.
    /// </summary>
    public static bool Valid(int command)=>command>=0&&command<Stride*4&&command%Stride<Count;
    public static int Buy(int index)=>-1400-index;
    /// <summary>
    /// Negates the command layout and offsets it by 1400. For example, Equip(1, 5) = −1400 − 32 − 5
    /// = −1437, and −1400 − (−1437) = 37, the command that Command decodes.
    /// </summary>
    public static int Equip(int slot,int index)=>-1400-(slot+1)*Stride-index;
}
public static class Windows98Assets
{
    static readonly Dictionary<string,Sprite> icons=new();
    public static Sprite Icon(string name)
    {
        if(icons.TryGetValue(name,out var icon))return icon;
        var texture=DiskArt.Get("win98_"+name);
        // "refresh" uses only its 13×12 corner, and pixels-per-unit equal to the rect height makes
        // every icon one unit tall.
        var rect=name=="refresh"?new Rect(0,0,13,12):new Rect(0,0,texture.width,texture.height);
        icon=Sprite.Create(texture,rect,new Vector2(.5f,.5f),rect.height);icons[name]=icon;return icon;
    }
    static Windows98Audio audio;
    public static void Sound(string name)
    {
        if(Application.isBatchMode)return;
        // Batch mode plays nothing. The audio host is created once and kept across scene loads.
        if(!audio){var host=new GameObject("Talvaza Windows sounds");UnityEngine.Object.DontDestroyOnLoad(host);audio=host.AddComponent<Windows98Audio>();}
        audio.Play(name);
    }
}
