/*
 * Runs the cursor weapon shop: a catalog of thirteen cursor ids, a per-master ownership bitmask,
 * server-side handling of buy and equip commands, and icons registered as DigitalProjectiles
 * profiles. A command is an integer from 0 to 63. Its value modulo 16 picks the cursor, and its
 * group picks either buy (group 0) or one of three equip slots. CursorShopRules validates commands
 * and builds their negative encoded form. CursorIcons rasterises most icons into 32×40 textures,
 * takes two from Windows98Assets and reuses DesktopUI.Cursor for the standard pointer.
 */
using System;
using System.Collections.Generic;
using EntertainmentPack;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace TorraRo;
public static class CursorCatalog
{
    /// <summary>
    /// Cursor indices that get a registered profile; index 7 is left out here, in Profile and in
    /// CursorShopRules.Valid.
    /// </summary>
    public static readonly int[] Available = { 0, 1, 2, 3, 4, 5, 6, 8, 9, 10, 11, 12 };
    /// <summary>
    /// Ids, Names and Descriptions are parallel arrays indexed by cursor number; a profile id is
    /// "cursor." followed by the Id.
    /// </summary>
    public static readonly string[] Ids = { "classic", "busy", "drag", "flaming", "sword",
        "lightning", "skull", "galaxy", "rocket", "resize", "ibeam", "refresh", "airbrush" };
    public static readonly string[] Names = { "STANDARD POINTER", "BUSY", "DRAG", "FLAMING POINTER",
        "BLAZING SWORD", "LIGHTNING BOLT", "SPINNING SKUL", "GALAXY POINTER", "PIXEL ROCKET",
        "RESIZE", "I-BEAM", "REFRESH", "AIRBRUSH" };
    public static readonly string[] Descriptions = {
        "50% damage. The original desktop pointer.",
        "Stores hits until two seconds after the last hit. 10% chance to store twice.",
        "Forcefully pulls enemies toward you.",
        "Explodes on impact, igniting nearby enemies.",
        "A slower, piercing sword with a fiery wake.",
        "40% damage. 50m bounces. One guaranteed bounce; 15%/10%/5% extra. Damage halves each bounce.",
        "20% damage. Homing skulls gain up to double speed through repeated hits.",
        "Every hit pulls within 36m. Full strength through 24m, fading outward.",
        "100% damage at quarter rate. Straight rockets at 100–200m/s with impact explosions.",
        "Shifts enemies along a random axis and suspends gravity for half a second.",
        "35% damage. Perfect accuracy, no fall-off, and effectively unlimited range.",
        "5% damage. On hit: 75% chance to heal 1% max HP. Proc coefficient: 0.5.",
        "40% damage. Fires four times faster. Half native item proc coefficient. 10m reach."
    };
    /// <summary>
    /// Ownership bitmask per master network id; bit n set means cursor n is owned.
    /// </summary>
    static readonly Dictionary<NetworkInstanceId, uint> owned =
        new Dictionary<NetworkInstanceId, uint>();
    /// <summary>
    /// Assigned outside this class; given a body and a slot from 0 to 2, it reports whether that
    /// cursor slot can be used. While it is unset, no slot counts as available.
    /// </summary>
    public static Func<CharacterBody, int, bool> SlotAvailable;
    public static bool Accessible(CharacterBody body)
    {
        return SlotAvailable?.Invoke(body, 0) == true || SlotAvailable?.Invoke(body, 1) == true ||
            SlotAvailable?.Invoke(body, 2) == true;
    }
    public static uint Mask(NetworkInstanceId master)
    {
        // A master with no received mask owns only the standard pointer (bit 0).
        return owned.TryGetValue(master, out var value) ? value : 1u;
    }
    internal static void Receive(NetworkInstanceId master, uint mask)
    {
        // 0x1f7f keeps bits 0–6 and 8–12, the same value as CursorShopRules.AllOwned, so other
        // bits and bit 7 are dropped; bit 0 is forced on, so the standard pointer stays owned.
        owned[master] = (mask & 0x1f7fu) | 0x1u;
    }
    internal static void Clear() { owned.Clear(); }
    public static bool Owns(CharacterMaster master, int index)
    {
        // A null master or an index outside the Ids array counts as not owned.
        return master && index >= 0 && index < Ids.Length && (Mask(master.netId) & (1u << index)) != 0u;
    }
    public static DigitalProjectileProfile Profile(int index)
    {
        // Index 7 has an Id but never gets a profile. Other indices are matched by scanning the
        // registered profiles, and the result is null when none matches.
        if (index < 0 || index >= Ids.Length || index == 7) return null;
        foreach (var profile in DigitalProjectiles.Profiles)
            if (profile.Id == "cursor." + Ids[index]) return profile;
        return null;
    }
    internal static void Command(ArcadeActor actor, int command)
    {
        // Commands only take effect on the server, for actors with no pending bank operation and
        // at least one usable cursor slot.
        if (!NetworkServer.active || !CursorShopRules.Valid(command) || actor.BankPending ||
            !Accessible(actor.Body)) return;
        // The cursor is the command modulo 16: command 37 gives index 5, and its slot further down
        // is 37 / 16 − 1 = 1, the secondary cursor.
        var index = command % 16;
        if (Profile(index) == null) return;
        var master = actor.Body.master;
        if (command < 16)
        {
            // A purchase costs one normal chest at the current difficulty, paid from the actor's
            // debit balance. It is refused if the cursor is already owned, if the bank has a
            // pending operation or if the balance is too low.
            var debit = RunDifficulty.NormalChestCost;
            var bank = ArcadeBank.For(actor);
            if (Owns(master, index) || bank.Pending != null || bank.Debit < debit) return;
            bank.Debit -= debit;
            bank.Revision++;
            Receive(master.netId, Mask(master.netId) | (1u << index));
            // Re-selects the scroll cursor with its current profile id, or with the standard
            // pointer when none is selected.
            DigitalProjectiles.Select(master, DigitalWeaponKind.ScrollCursor,
                DigitalProjectiles.Get(master, DigitalWeaponKind.ScrollCursor)?.Id ?? "cursor.classic");
            actor.RefreshTerminal();
            return;
        }
        // Commands 16–31, 32–47 and 48–63 map to slots 0, 1 and 2, which select the primary,
        // secondary and scroll cursor weapons.
        var slot = (command / 16) - 1;
        // Equipping requires ownership and a usable slot, and costs nothing.
        if (!Owns(master, index) || SlotAvailable?.Invoke(actor.Body, slot) != true) return;
        DigitalProjectiles.Select(master, slot == 0 ? DigitalWeaponKind.Cursor : slot == 1 ?
            DigitalWeaponKind.SecondaryCursor : DigitalWeaponKind.ScrollCursor,
            "cursor." + Ids[index]);
    }
}
static class CursorIcons
{
    /// <summary>
    /// Draws the given kind into a 32×40 colour array with the local helpers, then adds a one-pixel
    /// black outline; a kind with no case comes back fully transparent.
    /// </summary>
    internal static Color[] Raster(int kind)
    {
        var pixels = new Color[32 * 40];
        var orange = new Color(1, .7f, .1f);
        var blue = new Color(.25f, .8f, 1);
        var purple = new Color(.7f, .3f, 1);
        // Plots in top-down coordinates: y maps to row 39 − y because texture rows start at the
        // bottom. Points outside x 1–30 and y 1–38 are ignored, which keeps a clear border so the
        // outline pass can read neighbours without leaving the array.
        void P(int x, int y, Color c) { if (x >= 1 && x < 31 && y >= 1 && y < 39) pixels[(39 - y) * 32 + x] = c; }
        void L(int x, int y, int xx, int yy, Color c, int thick = 1)
        {
            // Steps along the longer axis so the line has no gaps. A line from (0,0) to (4,2)
            // takes 5 samples, and each sample stamps a square centred on it: thick 3 covers
            // offsets −1 to 1, and an even thickness behaves like the next odd one.
            var samples = Mathf.Max(Mathf.Abs(xx - x), Mathf.Abs(yy - y));
            for (var i = 0; i <= samples; i++)
            {
                var lx = Mathf.RoundToInt(Mathf.Lerp(x, xx, samples == 0 ? 0 : i / (float)samples));
                var ly = Mathf.RoundToInt(Mathf.Lerp(y, yy, samples == 0 ? 0 : i / (float)samples));
                for (var j = -thick / 2; j <= thick / 2; j++)
                    for (var k = -thick / 2; k <= thick / 2; k++) P(lx + j, ly + k, c);
            }
        }
        void Rect(int x, int y, int ww, int hh, Color c)
        {
            for (var xx = x; xx < x + ww; xx++)
                for (var yy = y; yy < y + hh; yy++) P(xx, yy, c);
        }
        void Circle(int x, int y, int radius, Color c)
        {
            for(var u=-radius;u<=radius;u++)for(var v=-radius;v<=radius;v++)
                if(u*u+v*v<=radius*radius)P(x+u,y+v,c);
        }
        // Copies the 24×30 desktop pointer shape shifted by (3,5): texel 1 becomes black, any
        // other positive texel takes colour c, and zero stays transparent.
        void Clip(Color c)
        {
            for(var yy=0;yy<30;yy++)for(var xx=0;xx<24;xx++)
            {
                var texel = DesktopCursor.Pixel(xx, yy);
                if (texel>0) P(xx+3,yy+5,texel == 1 ? Color.black : c);
            }
        }
        // Even–odd polygon fill: a horizontal ray from each pixel flips the inside flag at every
        // polygon edge it crosses.
        void Fill(Color c, Vector2[] points)
        {
            for (var yy=1;yy<39;yy++)for(var xx=1;xx<31;xx++)
            {
                var inside=false;for(int i=0,j=points.Length-1;i<points.Length;j=i++)
                    if((points[i].y>yy)!=(points[j].y>yy)&&xx<(points[j].x-points[i].x)*(yy-points[i].y)/(points[j].y-points[i].y)+points[i].x)inside=!inside;
                if(inside)P(xx,yy,c);
            }
        }
        switch (kind)
        {
            case 1:
                Rect(6,4,20,3,orange);Rect(6,34,20,3,orange);L(8,8,23,32,Color.white,3);L(23,8,8,32,Color.white,3);
                Rect(12,10,9,3,orange);for(var row=25;row<33;row++)Rect(16-(row-25)/2,row,1+(row-25),1,orange);break;
            case 2:
                Clip(Color.white);for(var x=16;x<30;x+=3){Rect(x,21,2,1,blue);Rect(x,37,2,1,blue);}for(var y=21;y<38;y+=3){P(16,y,blue);P(29,y,blue);}break;
            case 3:
                Fill(new Color(1,.2f,0),new[]{new Vector2(2,27),new Vector2(3,3),new Vector2(9,12),new Vector2(14,2),new Vector2(15,19),new Vector2(23,12),new Vector2(28,33),new Vector2(17,29)});
                Clip(orange);break;
            case 4:
                Fill(new Color(1,.25f,0),new[]{new Vector2(2,27),new Vector2(5,13),new Vector2(9,22),new Vector2(14,4),new Vector2(16,14),new Vector2(24,2),new Vector2(27,14),new Vector2(15,34)});
                L(8,32,25,7,Color.white,3);L(10,30,26,6,orange);L(4,27,15,35,orange,3);L(8,32,4,37,new Color(.5f,.2f,.1f),3);break;
            case 5:
                Fill(orange,new[]{new Vector2(17,3),new Vector2(7,23),new Vector2(15,23),new Vector2(10,37),new Vector2(27,15),new Vector2(19,15),new Vector2(26,3)});
                L(18,5,12,19,Color.white);break;
            case 6:
                Circle(16,16,12,Color.white);Rect(9,23,14,7,Color.white);for(var x=9;x<24;x+=4)Rect(x,28,2,5,Color.white);Circle(11,15,3,purple);Circle(21,15,3,purple);Rect(15,20,3,4,Color.black);break;
            case 7:
                Clip(new Color(.12f,.08f,.4f));
                for(var i=0;i<18;i++)P(6+i*7%14,9+i*11%19,i%2==0?Color.white:purple);
                for(var i=0;i<50;i++){var a=i*Mathf.PI*2/50;P(17+Mathf.RoundToInt(Mathf.Cos(a)*12),20+Mathf.RoundToInt(Mathf.Sin(a)*5),blue);}
                Circle(26,17,3,purple);break;
            case 8:
                L(13,30,8,37,new Color(1,.3f,0),3);L(16,30,13,37,orange,3);L(13,28,23,9,Color.white,5);Circle(20,15,3,blue);L(8,29,10,20,new Color(1,.2f,.1f),3);L(18,31,25,24,new Color(1,.2f,.1f),3);break;
            case 10:L(16,7,16,33,Color.white,3);L(10,6,22,6,Color.white,3);L(10,34,22,34,Color.white,3);break;
            case 9:L(6,33,26,8,Color.white,3);L(6,33,6,22,Color.white,3);L(6,33,17,33,Color.white,3);L(26,8,15,8,Color.white,3);L(26,8,26,19,Color.white,3);break;
        }
        // The outline is written to a copy so that newly blackened pixels do not make it grow
        // further; any transparent pixel with an opaque 8-neighbour in the original turns black.
        var outline = (Color[])pixels.Clone();
        for(var y=1;y<39;y++)for(var x=1;x<31;x++)if(pixels[y*32+x].a==0f){
            var near=false;for(var yy=-1;yy<=1;yy++)for(var xx=-1;xx<=1;xx++)near|=pixels[(y+yy)*32+x+xx].a>0f;
            if(near)outline[y*32+x]=Color.black;
        }
        return outline;
    }
    /// <summary>
    /// Registers one Cursor profile per available kind; refresh and airbrush use Windows98Assets
    /// icons instead of drawn ones.
    /// </summary>
    internal static void Build()
    {
        foreach (var kind in CursorCatalog.Available)
        {
            if (kind == 12)
            {
                DigitalProjectiles.Register(new DigitalProjectileProfile("cursor.airbrush",
                    DigitalWeaponKind.Cursor, Windows98Assets.Icon("airbrush")));
                continue;
            }
            if (kind == 11)
            {
                DigitalProjectiles.Register(new DigitalProjectileProfile("cursor.refresh",
                    DigitalWeaponKind.Cursor, Windows98Assets.Icon("refresh")));
                continue;
            }
            var texture = Draw(kind);
            // The sprite covers the whole texture, pivots at its centre and uses 32 pixels per
            // unit.
            var sprite = Sprite.Create(texture,
                new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f), 32f);
            DigitalProjectiles.Register(new DigitalProjectileProfile("cursor." + CursorCatalog.Ids[kind],
                DigitalWeaponKind.Cursor, sprite));
        }
    }
    static Texture2D Draw(int kind)
    {
        // The standard pointer reuses the shared DesktopUI texture instead of drawing a new one.
        if (kind == 0) return DesktopUI.Cursor;
        // Point filtering and clamping keep the pixel art sharp with no edge bleeding; the texture
        // has no mipmaps.
        var t = new Texture2D(32, 40, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        t.SetPixels(Raster(kind));
        t.Apply();
        return t;
    }
}
public static class CursorShopRules
{
    /// <summary>
    /// Commands use 16 values per group across 4 groups: group 0 buys, and groups 1–3 equip into
    /// slots 0–2. Only the first 13 values in a group name cursors.
    /// </summary>
    public const int Count = 13, Stride = 16, Groups = 4;
    /// <summary>
    /// Bits 0–6 and 8–12 set, meaning every cursor except index 7.
    /// </summary>
    public const uint AllOwned = 8063;
    public static bool Valid(int command)
    {
        // Accepts 0–63 where the value modulo 16 is below 13 and is not 7: 37 is valid, 23 is not.
        return command >= 0 && command < Stride * Groups && command % Stride < Count && command % Stride != 7;
    }
    /// <summary>
    /// Encodes a command as −1260 minus the command number: Buy(3) = −1263, and Equip(1, 5) = −1260
    /// − 32 − 5 = −1297, whose command 37 decodes to index 5 in slot 1.
    /// </summary>
    public static int Buy(int index) => -1260 - index;
    public static int Equip(int slot, int index) => -1260 - (slot + 1) * Stride - index;
}
