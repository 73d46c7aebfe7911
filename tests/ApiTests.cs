/*
 * Tests drive the plug-in's public API the way another mod would, each one starting with Host.Run,
 * which returns the local player's body in a live run. The results are then checked through the
 * simulated screen, the host's network link, the inventory, the cursor state or the recorded
 * sounds. Screen interaction goes through Click and Choose, which find drawn text on Game.Screen,
 * click its centre and advance frames so the UI reacts. Tests that replace the catalogs'
 * SlotAvailable hooks or create a GameObject undo that in finally blocks, so later tests start
 * from the same state.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using EntertainmentPack;
using RoR2;
using StandIn;
using TorraRo;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// J29: what another mod calls, with the plug-in started in a run.
public class ApiTests
{
    /// <summary>
    /// Takes the first unclipped text whose value starts with the prefix, so short prefixes such as
    /// "X" or "&gt;" match whichever such label comes first. First throws if nothing matches, and
    /// one frame lets the click be handled.
    /// </summary>
    static void Click(string text) { var t = Game.Screen.Texts.First(t => !t.Clipped && t.Value.StartsWith(text)); Game.Click(t.Center.x, t.Center.y); Game.Frame(); }
    /// <summary>
    /// The damage amount only has to be large enough for the health comparisons in the tests to see
    /// a drop.
    /// </summary>
    static void Hit(CharacterBody body) => body.healthComponent.TakeDamage(new DamageInfo { damage = 30, position = body.corePosition });

    [Fact]
    public void TalvazaOpensTheBrowserProtectsAndBuildsTheModel()
    {
        var body = Host.Run();
        // Steps the EnsureAssets enumerator to its end synchronously, so every loading step has
        // run before the browser is opened.
        for (var load = Talvaza.EnsureAssets(); load.MoveNext();) { }
        Assert.False(Talvaza.IsBrowsing(body));
        Assert.True(Talvaza.OpenBrowser(body)); Game.Frame();
        Assert.True(Talvaza.IsBrowsing(body));
        Assert.NotNull(Game.Screen.Find("TALVAZA - TORRARO"));
        Click("X"); Game.Frame();
        Assert.False(Talvaza.IsBrowsing(body));
        float health = body.healthComponent.health;
        // With protection on, a hit followed by a frame leaves health unchanged; the same hit
        // after turning protection off must lower it.
        Talvaza.SetUtilityProtection(body, true); Hit(body); Game.Frame();
        Assert.Equal(health, body.healthComponent.health);
        Talvaza.SetUtilityProtection(body, false); Hit(body);
        Assert.True(body.healthComponent.health < health);
        var model = Talvaza.CreateComputerModel(body.transform);
        Assert.Same(body.transform, model.transform.parent);
        Assert.True(model.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
        Assert.NotNull(model.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
    }

    [Fact]
    public void ASelectedProfileIsKeptAndBroadcast()
    {
        var master = Host.Run().master;
        var profile = new DigitalProjectileProfile("cursor.api-test", DigitalWeaponKind.Cursor, null);
        DigitalProjectiles.Register(profile);
        Assert.Contains(profile, DigitalProjectiles.Profiles);
        // Before any selection the secondary cursor reports "cursor.classic". A cursor profile is
        // rejected for the Toolbar kind but accepted for SecondaryCursor, and the toolbar keeps
        // its default.
        Assert.Equal("cursor.classic", DigitalProjectiles.Get(master, DigitalWeaponKind.SecondaryCursor).Id);
        Assert.False(DigitalProjectiles.Select(master, DigitalWeaponKind.Toolbar, profile.Id));
        Assert.True(DigitalProjectiles.Select(master, DigitalWeaponKind.SecondaryCursor, profile.Id));
        Assert.Same(profile, DigitalProjectiles.Get(master, DigitalWeaponKind.SecondaryCursor));
        Assert.Equal("toolbar.classic", DigitalProjectiles.Get(master, DigitalWeaponKind.Toolbar).Id);
        // What went out on the host's own link, as the clients read it.
        var link = (ConcurrentQueue<byte[]>)typeof(NetworkConnection).GetField("incoming", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(NetworkManager.singleton.client.connection);
        // Keeps only messages whose leading UInt16 is 29129. Deserialize then reads the rest from
        // the same reader, and Last takes the newest selection.
        var sent = link.Select(b => new NetworkReader(b)).Where(r => r.ReadUInt16() == 29129).Select(r => { var m = new DigitalSelectionMessage(); m.Deserialize(r); return m; }).Last();
        Assert.Equal((Run.instance.netId, master.netId, (byte)DigitalWeaponKind.SecondaryCursor, profile.Id, 1u), (sent.Run, sent.Master, sent.Kind, sent.Profile, sent.Owned));
    }

    // The button labelled choice on the Desktop Depot card called name.
    static void Choose(string name, string choice)
    {
        // Finds the card by its title, then the first text starting with choice that lies from 80
        // px left of the title to its right edge and within 200 px below its top. Thirty frames
        // follow so the purchase or assignment settles.
        var card = Game.Screen.Find(name).Rect;
        var button = Game.Screen.Texts.First(t => t.Value.StartsWith(choice) && t.Rect.x > card.x - 80 && t.Rect.x < card.xMax && t.Rect.y > card.y && t.Rect.y < card.y + 200);
        Game.Click(button.Center.x, button.Center.y); Game.Frame(30);
    }

    [Fact]
    public void CatalogsFollowTheSlotsAnotherModGrants()
    {
        var body = Host.Run(); var master = body.master; master.money = 100;
        // Without the hooks no slot is granted, so neither catalog is reachable even with money.
        Assert.False(CursorCatalog.Accessible(body) || ToolbarCatalog.Accessible(body));
        CursorCatalog.SlotAvailable = (b, slot) => slot == 1; ToolbarCatalog.SlotAvailable = (b, slot) => slot == 2;
        try
        {
            Assert.True(Talvaza.OpenBrowser(body)); Game.Frame(30);
            Click(">"); Game.Frame(30); Click("Desktop Depot"); Click("BROWSE CURSORS"); Game.Frame();
            Choose("FLAMING POINTER", "$"); Choose("FLAMING POINTER", "M1"); Choose("FLAMING POINTER", "M2");
            Assert.True(CursorCatalog.Owns(master, 3));
            // 1u | 1u << 3 is 9: bit 0 for the default plus bit 3 for the bought pointer.
            Assert.Equal(1u | 1u << 3, CursorCatalog.Mask(master.netId));
            // Only the M2 choice takes effect: the primary cursor stays classic while the
            // secondary gets profile 3.
            Assert.Equal("cursor.classic", DigitalProjectiles.Get(master, DigitalWeaponKind.Cursor).Id);
            Assert.Same(CursorCatalog.Profile(3), DigitalProjectiles.Get(master, DigitalWeaponKind.SecondaryCursor));
            Assert.Null(CursorCatalog.Profile(7));
            Click("ICONS"); Game.Frame();
            Choose("MINESWEEPER", "$"); Choose("MINESWEEPER", "M2"); Choose("MINESWEEPER", "UTILITY");
            // 1 | 1 << 2 is 5, and of the three toolbar kinds only BrowserToolbar moves to index
            // 2.
            Assert.Equal(1u | 1u << 2, ToolbarCatalog.Mask(master.netId));
            Assert.Equal((0, 0, 2), (ToolbarCatalog.Index(master, DigitalWeaponKind.Toolbar), ToolbarCatalog.Index(master, DigitalWeaponKind.SecondaryToolbar), ToolbarCatalog.Index(master, DigitalWeaponKind.BrowserToolbar)));
        }
        finally { CursorCatalog.SlotAvailable = null; ToolbarCatalog.SlotAvailable = null; }
    }

    [Fact]
    public void DamageItemsCountZeroInsideEveryOpenScope()
    {
        var body = Host.Run(); var inventory = body.inventory;
        inventory.GiveItemPermanent(RoR2Content.Items.Crowbar, 2); inventory.GiveItemPermanent(RoR2Content.Items.Hoof);
        // While either scope is open the Crowbar counts 0 and the Hoof still 1. Disposing only the
        // inner scope keeps 0, and the count returns to 2 only once the outer scope is disposed
        // too.
        var outer = new ItemAttackScope(body); var inner = new ItemAttackScope(body);
        Assert.Equal((0, 1), (inventory.GetItemCountEffective(RoR2Content.Items.Crowbar), inventory.GetItemCountEffective(RoR2Content.Items.Hoof)));
        inner.Dispose();
        Assert.Equal(0, inventory.GetItemCountEffective(RoR2Content.Items.Crowbar));
        outer.Dispose();
        Assert.Equal(2, inventory.GetItemCountEffective(RoR2Content.Items.Crowbar));
    }

    [Fact]
    public void AnInputScopeHoldsTheCursorUntilItsButtonsAreReleased()
    {
        Host.Run(); var user = Game.Players[0].networkUser.localUser; Game.Frame();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // An open scope adds one cursor opener, unlocks the cursor and leaves it hidden.
        var scope = new DesktopInputScope(user); Game.Frame();
        Assert.Equal((1, CursorLockMode.None, false), (user.eventSystem.cursorOpenerCount, Cursor.lockState, Cursor.visible));
        // Disposing while Mouse0 is held keeps the opener for at least three frames; after release
        // two frames are enough to drop it and relock the cursor.
        Game.Hold(KeyCode.Mouse0, true); scope.Dispose(); Game.Frame(3);
        Assert.Equal(1, user.eventSystem.cursorOpenerCount);
        Game.Hold(KeyCode.Mouse0, false); Game.Frame(2);
        Assert.Equal((0, CursorLockMode.Locked), (user.eventSystem.cursorOpenerCount, Cursor.lockState));
    }

    /// <summary>
    /// Draws through DesktopUI every OnGUI pass; Clicks counts the frames in which Button reported
    /// a press inside its rect.
    /// </summary>
    sealed class Window : MonoBehaviour
    {
        internal Sprite Icon; internal int Clicks;
        void OnGUI()
        {
            DesktopUI.Panel(new Rect(100, 100, 300, 200)); DesktopUI.DrawSprite(new Rect(120, 120, 64, 48), Icon);
            DesktopUI.Label(new Rect(100, 240, 300, 30), "HELLO");
            if (DesktopUI.Button(new Rect(100, 350, 200, 40), "OK", Event.current.mousePosition)) Clicks++;
        }
    }

    [Fact]
    public void DesktopUIDrawsFitsAndClicks()
    {
        Host.Run();
        var window = new GameObject("API window").AddComponent<Window>();
        try
        {
            window.Icon = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(.5f, .5f), 32);
            Game.Frame();
            // Panel draws a white 300x200 fill, a black one inset 2 px at the top-left
            // (102,102,298,198), then grey inset 2 px on every side: 300 - 4 = 296 and 200 - 4 =
            // 196.
            Assert.Equal(new[] { (new Rect(100, 100, 300, 200), Color.white), (new Rect(102, 102, 298, 198), Color.black), (new Rect(102, 102, 296, 196), new Color(.75f, .75f, .75f)) }, Game.Screen.Fills.Take(3).Select(f => (f.Rect, f.Color)));
            // The 32x32 sprite is fitted into the 64x48 rect at its largest square, 48x48,
            // centred: x = 120 + (64 - 48) / 2 = 128.
            Assert.Equal(new Rect(128, 120, 48, 48), Game.Screen.Textures.Single(t => t.Texture == window.Icon.texture).Rect);
            Assert.NotNull(Game.Screen.Find("HELLO"));
            // (150,200) lies in the panel but above the button's y range of 350 to 390, so no
            // click counts; (200,370) is inside the button.
            Game.Click(150, 200); Game.Frame();
            Assert.Equal(0, window.Clicks);
            Game.Click(200, 370); Game.Frame();
            Assert.Equal(1, window.Clicks);
            var cursor = DesktopUI.Cursor;
            // The arrow's rows run top-down: clear outside, a black outline and a white fill.
            Assert.All(Enumerable.Range(0, 24 * 30), i => Assert.Equal(new[] { Color.clear, Color.black, Color.white }[DesktopCursor.Pixel(i % 24, i / 24)], cursor.GetPixel(i % 24, 29 - i / 24)));
        }
        finally { UnityEngine.Object.DestroyImmediate(window.gameObject); }
    }

    [Fact]
    public void Windows98AssetsGiveCroppedIconsAndThrottledClicks()
    {
        Host.Run(); Game.Frame(3); SoundTests.Listen();
        var refresh = Windows98Assets.Icon("refresh");
        // The icon is cropped to 13x12 and cached, so a second request returns the same sprite.
        Assert.Equal(new Rect(0, 0, 13, 12), refresh.rect);
        Assert.Same(refresh, Windows98Assets.Icon("refresh"));
        // Two WI_MENUC requests in one frame yield one play, WI_MENUP adds a second, and an
        // unknown name plays nothing, giving two identical entries.
        Windows98Assets.Sound("WI_MENUC"); Windows98Assets.Sound("WI_MENUC"); Windows98Assets.Sound("WI_MENUP"); Windows98Assets.Sound("NO_SUCH_SOUND");
        Assert.Equal(new[] { (1, 400), (1, 400) }, SoundTests.Played());
        // After three more frames the same sound is allowed again.
        Game.Frame(3); Windows98Assets.Sound("WI_MENUC");
        Assert.Single(SoundTests.Played());
    }

    [Fact]
    public void BonziSoundsPlayNearTheCameraOnFourChannels()
    {
        var body = Host.Run(); Game.Frame(7); SoundTests.Listen();
        // A point 80 units ahead is out of range and plays nothing.
        BonziSounds.PlayWorld(body.corePosition + Vector3.forward * 80);
        Assert.Empty(SoundTests.Played());
        // Five calls in one frame give only four plays, so a fifth request beyond the four
        // channels is dropped; seven frames later one plays again.
        for (int i = 0; i < 5; i++) BonziSounds.PlayWorld(body.corePosition);
        Assert.Equal(Enumerable.Repeat((1, 800), 4), SoundTests.Played());
        Game.Frame(7); BonziSounds.PlayWorld(body.corePosition);
        Assert.Single(SoundTests.Played());
    }
}
