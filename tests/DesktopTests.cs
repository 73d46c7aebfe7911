using System;
using System.IO;
using System.Linq;
using EntertainmentPack;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

// J4 to J9: the desktop browser opened at the shrine or with the Portable Computer, its closing, the protection while
// browsing, browsing itself and the authored pages, driven as a player does: walking, buttons, clicks and keys.
public class DesktopTests
{
    /// <summary>
    /// Every open or closed check goes through this test of whether text containing TORRARO, from
    /// the window title, is drawn.
    /// </summary>
    static bool Browsing => Game.Screen.Find("TORRARO") != null;

    [Fact]
    public void WalkingToTheShrineAndInteractingOpensTheBrowser()
    {
        var body = Host.Run();
        // Pressing interact before reaching the shrine must leave the browser shut.
        Host.Press(5);
        Assert.False(Browsing);
        var shrine = Host.WalkToShrine(body);
        // WalkToShrine times the walk for the distance less 2 m, so the feet stop roughly two
        // metres short of the shrine.
        Assert.InRange(Vector3.Distance(body.footPosition, shrine.transform.position), 1, 3);
        Assert.Equal("BROWSE TALVAZA", shrine.GetContextString(body.GetComponent<Interactor>()));
        // A new run has nothing in debit, lunar or void, so those header labels must read zero.
        foreach (var part in new[] { "SHRINE OF THE DESKTOP", "GOLD $", "DEBIT $0", "LUNAR 0", "VOID 0", "TALVAZA - TORRARO", "http://home.micro/", "Search Talvaza", "ebayzaar", "MapQuest V" }) Assert.NotNull(Game.Screen.Find(part));
        Assert.True(DesktopProtection.Protects(body));
        Assert.True(body.HasBuff(DesktopProtection.Locked));
        // The local terminal is bound to this body, and the protection checks rely on that
        // binding.
        Assert.Same(body, ComputerTerminals.Local.Body);
    }

    [Fact]
    public void ThePortableComputerOpensTheBrowserAwayFromAnyShrine()
    {
        var body = Host.Browse();
        // No shrine has spawned this early in the run, so only the equipment could have opened the
        // browser.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ComputerShrine>());
        Assert.NotNull(Game.Screen.Find("PORTABLE COMPUTER"));
        Assert.NotNull(Game.Screen.Find("Search Talvaza"));
        Assert.True(DesktopProtection.Protects(body));
        Assert.True(ComputerTerminals.Local.TerminalPortable);
        // A second later it is still open, because no distance check closes a portable terminal.
        Game.Frame(60);
        Assert.True(Browsing);
    }

    [Fact]
    public void TheBrowserClosesByButtonKeyPauseDistanceStageAndDeath()
    {
        var body = Host.Run();
        var shrine = Host.WalkToShrine(body);
        var near = body.transform.position;
        // Waits 30 frames and then requires the window, the protection and the buff all to be
        // gone, with the label naming which closing path failed.
        void Closed(string how) { Game.Frame(30); Assert.False(Browsing, how); Assert.False(DesktopProtection.Protects(body), how); Assert.False(body.HasBuff(DesktopProtection.Locked), how); }
        Assert.True(Browsing);
        // The terminal's Round must advance by exactly one on each close, as checked after the X
        // button.
        uint round = ComputerTerminals.Resolve(body.gameObject).Round;
        Host.Click("X"); Closed("X");
        Assert.Equal(round + 1, ComputerTerminals.Resolve(body.gameObject).Round);
        // The body has not moved, so interact reopens the browser at the same shrine before each
        // next closing path is tried.
        Host.Press(5); Assert.True(Browsing);
        Game.Key(KeyCode.Escape); Closed("Escape");
        // Escape closes the browser without leaving a pause screen behind.
        Assert.Null(Game.Players[0].networkUser.localUser.pauseScreenController);
        Host.Press(5); Assert.True(Browsing);
        // Asking for the pause menu while browsing creates no screen and closes the browser
        // instead.
        Assert.Null(RoR2.UI.PauseScreenController.InstantiatePauseScreen(false)); Closed("pause menu");
        Host.Press(5); Assert.True(Browsing);
        // Movement is frozen while browsing, so the body is carried off (as a push or a teleport would) past 18 m.
        body.transform.position = shrine.transform.position + (near - shrine.transform.position).normalized * 19; Closed("distance");
        // Returning to the saved spot near the shrine lets interact reopen the browser.
        body.transform.position = near; Host.Press(5); Assert.True(Browsing);
        Game.NextStage(); Closed("stage");
        // The next stage gives the master a new body and a new shrine, so both are looked up
        // again.
        body = Game.Players[0].master.GetBody(); Host.WalkToShrine(body); Assert.True(Browsing);
        // Protection rejects every killing blow and pins health, so death while browsing is the body's removal.
        UnityEngine.Object.Destroy(body.gameObject); Game.Frame(30);
        // Removing the body must also clear the local terminal and release the cursor, leaving no
        // opener counted.
        Assert.False(Browsing); Assert.Null(ComputerTerminals.Local); Assert.Equal(0, Game.Players[0].networkUser.localUser.eventSystem.cursorOpenerCount);
    }

    [Fact]
    public void WhileBrowsingTheBodyIsUntouchableAndCannotActUntilClosed()
    {
        var body = Host.Run(); var health = body.healthComponent;
        // A 40-point shield is set up so that the shield recharge probe has something to check.
        body.baseMaxShield = 40; body.RecalculateStats();
        body.inventory.SetEquipmentIndex(RoR2Content.Equipment.CommandMissile.equipmentIndex);
        // Taking 60 damage first leaves room for Heal and the barrier to show an effect once
        // browsing ends.
        health.TakeDamage(new DamageInfo { damage = 60, position = body.corePosition });
        Host.WalkToShrine(body);
        Assert.True(Browsing);
        var lemurian = Game.SpawnMonster("LemurianMaster", body.footPosition + Vector3.forward * 6);
        var ai = lemurian.GetComponent<RoR2.CharacterAI.BaseAI>();
        float before = health.health;
        // Every probe must come out as can: blocked while browsing, working after close.
        void Acts(bool can)
        {
            Game.Frame(40);
            // The search is for targets on the monster's enemy team, so the body must be absent
            // from it while browsing and present after.
            var search = new BullseyeSearch { searchOrigin = lemurian.GetBody().corePosition, teamMaskFilter = TeamMask.GetEnemyTeams(TeamIndex.Monster), filterByLoS = false };
            search.RefreshCandidates();
            Assert.Equal(can, search.GetResults().Any(h => h.healthComponent == health));
            Assert.Equal(can, ai.currentEnemy.gameObject == body.gameObject);
            float h = health.health;
            health.TakeDamage(new DamageInfo { damage = 10, attacker = lemurian.GetBody().gameObject, position = body.corePosition });
            Assert.Equal(can, health.health < h);
            Assert.Equal(can, health.Heal(5, default) > 0);
            health.AddBarrier(20); Assert.Equal(can, health.barrier > 0);
            health.RechargeShieldFull(); Assert.Equal(can, health.shield == health.fullShield);
            // Buttons 8 and 6 are the secondary skill and the equipment, and a stock of 0
            // afterwards means the press was spent.
            Host.Press(8); Assert.Equal(can, body.skillLocator.secondary.stock == 0);
            Host.Press(6); Assert.Equal(can, body.equipmentSlot.stock == 0);
            // Holds right for 20 frames, and moving more than a metre counts as having moved.
            var at = body.footPosition; body.inputBank.moveVector = Vector3.right; Game.Frame(20); body.inputBank.moveVector = Vector3.zero;
            Assert.Equal(can, Vector3.Distance(at, body.footPosition) > 1);
        }
        Acts(false);
        // Every hit, heal and recharge in the first probe left health exactly where it was.
        Assert.Equal(before, health.health);
        Game.Key(KeyCode.Escape); Game.Frame(5);
        Assert.False(Browsing);
        Acts(true);
    }

    [Fact]
    public void BrowsingFollowsClicksKeysAndTheWheel()
    {
        Host.Browse();
        string Address() => Game.Screen.Find("http://").Value;
        Host.Click("Riskipedia"); Assert.Equal("http://riskipedia.micro/", Address());
        Host.Click("<"); Assert.Equal("http://home.micro/", Address());
        // The nth argument picks the second drawn > exactly.
        Host.Click(">", 1); Assert.Equal("http://riskipedia.micro/", Address());
        Host.Click("HOME"); Host.Click("About Talvaza"); Assert.Equal("http://home.micro/about", Address());
        Host.Click("BACK TO TALVAZA"); Assert.Equal("http://home.micro/", Address());
        // FAVORITES opens a list, and choosing an entry navigates and closes that list again.
        Host.Click("FAVORITES"); Assert.NotNull(Game.Screen.Find("AURELIONITE BANK"));
        Host.Click("DRONES-R-US"); Assert.Equal("http://drones-r-us.micro/", Address()); Assert.Null(Game.Screen.Find("AURELIONITE BANK"));
        // This text sits below the visible part of the page until the wheel scrolls it into view
        // with the mouse over the page.
        Assert.Null(Game.Screen.Find("MICRO-NET HOME"));
        Game.MouseAt(1000, 600); Game.Wheel(10); Game.Frame();
        Assert.NotNull(Game.Screen.Find("MICRO-NET HOME"));
        // REFRESH brings the page back to its top, which hides the scrolled-in text again.
        Host.Click("REFRESH"); Assert.Null(Game.Screen.Find("MICRO-NET HOME"));
        Host.Click("HOME");
        // With the mouse over the page, typing goes into the search, and the results shrink to the
        // matching entries.
        Game.MouseAt(1000, 600); Game.Type("bank"); Game.Frame();
        Assert.NotNull(Game.Screen.Find("Aurelionite Bank")); Assert.Null(Game.Screen.Find("ebayzaar"));
        // Return opens the match, while Return with nothing typed stays home and shows the full
        // list again.
        Game.Key(KeyCode.Return); Game.Frame(); Assert.Equal("http://bankofaurelionite.micro/", Address());
        Host.Click("HOME"); Game.MouseAt(1000, 600); Game.Key(KeyCode.Return); Game.Frame(); Assert.Equal("http://home.micro/", Address());
        Assert.NotNull(Game.Screen.Find("ebayzaar"));
    }

    [Fact]
    public void TheShippedDesignAddsItsPageTileAndGames()
    {
        Host.Browse();
        Host.Click("GUESTBOOK");
        Assert.NotNull(Game.Screen.Find("Thanks for visiting! Sign the guestbook."));
        Host.Click("BACK TO TALVAZA"); Assert.NotNull(Game.Screen.Find("Search Talvaza"));
        // The authored game registered under 128 is played directly without the browser.
        var game = AuthoredCatalog.Game(128);
        Assert.Equal("CLICK THE BOX", game.title);
        var round = new AuthoredRound(game);
        // Step gives 0 while time remains, a click at 0 gives 1, and a fresh round stepped to its
        // full seconds gives -1.
        Assert.Equal(0, round.Step(.5f, game.speed, game.seconds, 0, 0));
        Assert.Equal(1, round.Click(0));
        Assert.Equal(-1, new AuthoredRound(game).Step(game.seconds, game.speed, game.seconds, 0, 0));
    }

    // A design compiled into the plug-in the way the shipped one is: an embedded EntertainmentPack.Authored.* resource.
    [Fact]
    public void AnInvalidCompiledDesignIsSkippedWithItsReason()
    {
        using var plugin = Mono.Cecil.AssemblyDefinition.ReadAssembly(typeof(Plugin).Assembly.Location);
        // The only page in this design has a height of 100, which the loader refuses with the
        // reason asserted below.
        plugin.MainModule.Resources.Add(new Mono.Cecil.EmbeddedResource("EntertainmentPack.Authored.short.json", Mono.Cecil.ManifestResourceAttributes.Public,
            System.Text.Encoding.UTF8.GetBytes("{\"schema\":1,\"id\":\"short\",\"name\":\"Short\",\"pages\":[{\"address\":\"http://short.micro/\",\"title\":\"SHORT\",\"height\":100}]}")));
        var image = new MemoryStream(); plugin.Write(image); image.Position = 0;
        // Console output is captured because the loader reports skipped and loaded designs there.
        var log = new StringWriter(); var console = Console.Out; Console.SetOut(log);
        // Running inside the Peer gives the altered plug-in its own statics, so the one started by
        // Host is untouched.
        var peer = new Peer();
        try
        {
            peer.LoadFromStream(image);
            peer.Call("StandIn.Game", "Start", new object[] { new[] { peer.Type("EntertainmentPack.Plugin") } });
            // The bad design is skipped and the shipped Guestbook still loads, so one failure does
            // not stop the rest.
            Assert.Contains("Skipped compiled design EntertainmentPack.Authored.short.json: Pages require a title, valid background and height 360", log.ToString());
            Assert.Contains("Loaded compiled design Guestbook", log.ToString());
            Assert.Null(peer.Call("EntertainmentPack.BrowserPages", "Find", "http://short.micro/"));
            Assert.NotNull(peer.Call("EntertainmentPack.BrowserPages", "Find", "http://guestbook.micro/"));
            peer.Call("StandIn.Game", "Quit");
        }
        finally { Console.SetOut(console); peer.Unload(); }
    }
}
