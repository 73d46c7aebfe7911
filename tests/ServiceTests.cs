using System;
using System.IO;
using System.Linq;
using EntertainmentPack;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

// J13, J14, J16, J18, J19: Bonzi Online and its errands, the bank, MapQuest V and Riskipedia, run from the Portable
// Computer with clicks and keys on the drawn page.
public class ServiceTests : IDisposable
{
    // Each test starts and leaves the profile's Bonzi and bank folders empty, so no other test sees its files.
    public ServiceTests() => Dispose();
    /// <summary>
    /// Deletes each folder recursively; folders that don't exist are skipped.
    /// </summary>
    public void Dispose() { foreach (var store in new[] { "Bonzi", "Bank" }) { string folder = Path.Combine(Application.persistentDataPath, "MicroGamer", store); if (Directory.Exists(folder)) Directory.Delete(folder, true); } }
    /// <summary>
    /// Returns the nth unclipped text starting with the prefix, or null when fewer are drawn.
    /// </summary>
    static Drawn.Text At(string text, int nth = 0) => Game.Screen.Texts.Where(t => !t.Clipped && t.Value.StartsWith(text)).ElementAtOrDefault(nth);
    /// <summary>
    /// Clicks the text's centre and waits two frames. A missing text throws with its prefix, so the
    /// failure names what was not drawn.
    /// </summary>
    static void Press(string text, int nth = 0) { var t = At(text, nth) ?? throw new Exception("Not drawn: " + text); Game.Click(t.Center.x, t.Center.y); Game.Frame(2); }
    /// <summary>
    /// Joins every visible text with " | ", so regex and Contains checks can span neighbouring
    /// fields.
    /// </summary>
    static string Page => string.Join(" | ", Game.Screen.Texts.Where(t => !t.Clipped).Select(t => t.Value));
    // The player opens the Portable Computer and the site's home tile; a second later its snapshot is drawn.
    static void Open(CharacterBody body, string site) { body.inventory.SetEquipmentIndex(PortableComputer.Definition.equipmentIndex); Host.Press(6); Press(site); Game.Frame(70); }
    /// <summary>
    /// Open sets the Portable Computer as equipment and presses button 6 before clicking the site
    /// tile. Run starts a fresh host run first.
    /// </summary>
    static CharacterBody Run(string site, int players = 1) { var body = Host.Run(players); Open(body, site); return body; }
    // The title bar's ">" moves the whole wallet to debit.
    static void Deposit(CharacterBody body, uint gold) { body.master.money = gold; Game.Frame(30); Press(">"); }
    /// <summary>
    /// BypassArmor keeps the damage as given, so the combat totals can be checked exactly.
    /// </summary>
    static void Hit(CharacterBody attacker, CharacterBody victim, float damage) => victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker.gameObject, damage = damage, position = victim.corePosition, damageType = DamageType.BypassArmor });

    [Fact]
    public void BonziOnlineRedeemsACoinBuildsAPinkItemAndKeepsCorruptedAssetsInTheBuddyFile()
    {
        // The redeemed assets are random: a player whose first trigger and effect don't build together starts over.
        CharacterBody body; NetworkUser user;
        // Repeats until the first entry of each of the two owned lists builds, since the clicks
        // below pick those first entries.
        do
        {
            // Dispose wipes the buddy file, so each attempt starts from zero assets.
            Dispose(); body = Run("Bonzi Online"); user = Game.Players[0].networkUser;
            var actor = ComputerTerminals.Local;
            Assert.Contains(actor.ShopKeeper, new[] { 1, 2 });
            // Shop keeper 1 must show one of the BonziLines texts.
            if (actor.ShopKeeper == 1) Assert.Contains(Enumerable.Range(0, BonziLines.Count), i => At(BonziLines.At(i).Text) != null);
            Assert.NotNull(At("COLLECTION READY"));
            Assert.NotNull(At("OWNED ASSETS / 0"));
            // The reward plus 70 frames supply the coin that the redeem button spends for three
            // assets.
            BuddyNetwork.Reward(new[] { body.master.netId }, true); Game.Frame(70);
            Press("REDEEM CORRUPTED COIN / 3 ASSETS"); Game.Frame(70);
            Assert.NotNull(At("PERMANENT COMPONENT SAVED"));
            Assert.NotNull(At("OWNED ASSETS / 3"));
            var saved = File.ReadAllLines(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "MicroGamer", "Bonzi"), "*.buddy").Single());
            Assert.Equal("BONZI-1", saved[0]);
            // The saved file starts with the BONZI-1 header, and its third line holds the three
            // parts separated by ';'.
            Assert.Equal(3, saved[2].Split(';').Length);
        }
        while (BuddyRules.Build(null, BuddyRules.Owned(BuddyNetwork.Book(body.master).Parts, 2)[0], BuddyRules.Owned(BuddyNetwork.Book(body.master).Parts, 1)[0], null, null, null, null) == null);
        Press("TRIGGER / CORRUPTED /"); Press("EFFECT / CORRUPTED /");
        // The price is the number after '$' in the cost line.
        var price = uint.Parse(Game.Screen.Texts.First(t => t.Value.Contains(" CSV / COST $")).Value.Split('$')[1]);
        // Not enough debit: the build is refused and nothing changes hands.
        Press("BUILD PINK ITEM");
        Assert.DoesNotContain(body.inventory.itemAcquisitionOrder, i => PinkCatalog.Roll(i) != null);
        // Depositing price + 5 leaves exactly 5 in debit only if the build charged the shown
        // price.
        Deposit(body, price + 5); Press("BUILD PINK ITEM"); Game.Frame(30);
        Assert.NotNull(At("CUSTOM PINK ITEM BUILT"));
        Assert.Equal(5u, body.master.GetComponent<ArcadeBank>().Debit);
        Assert.Single(body.inventory.itemAcquisitionOrder, i => PinkCatalog.Roll(i) != null);
        // Two lunar coins, so one is left after the errand's charge.
        user.lunarCoins = 2; Game.Frame(30);
        Press("START ERRAND / 1 LUNAR COIN");
        Assert.Equal(1u, user.lunarCoins);
        Assert.Matches(@"(HUNT|DEFEND) BONZI.* / \d+S — CLOSE DESKTOP TO PARTICIPATE", Page);
        // The next run reads the file back: the corrupted assets are still owned.
        body = Host.Run(); Open(body, "Bonzi Online");
        // A fresh run loads the same buddy file, so the three parts show again.
        Assert.NotNull(At("COLLECTION READY"));
        Assert.NotNull(At("OWNED ASSETS / 3"));
        Assert.NotNull(At("TRIGGER / CORRUPTED /"));
    }

    [Fact]
    public void BonziErrandsPayEveryParticipantOnSuccessFailOnTheTimerAndComeOncePerStage()
    {
        // Two players, so the payout check also covers a participant who didn't start the errand.
        var body = Run("Bonzi Online", 2);
        var masters = Game.Players.Select(p => p.master).ToArray(); var user = Game.Players[0].networkUser;
        bool hunted = false, escaped = false, defended = false, checkedStage = false;
        // The errand kind varies per stage. Up to 40 stages are tried until a killed hunt, an
        // escaped hunt and a successful defence have all been seen.
        for (int stage = 0; stage < 40 && !(hunted && escaped && defended); stage++)
        {
            if (stage > 0) { Game.NextStage(); Game.Frame(600); body = masters[0].GetBody(); Open(body, "Bonzi Online"); }
            user.lunarCoins = 1; Game.Frame(30);
            // Coins and corrupted coins are summed per player before the start, and the payout is
            // checked against this sum.
            var coins = masters.Select(m => BuddyNetwork.Book(m).Coins + BuddyNetwork.Book(m).Corrupted).ToArray();
            Press("START ERRAND / 1 LUNAR COIN");
            Assert.Equal(0u, user.lunarCoins);
            string errand = BonziErrands.Description; bool defend = errand.Contains("DEFEND");
            // An errand whose outcome is already covered is left running, with its coin already
            // spent.
            if (defend ? defended : hunted && escaped) continue;
            // Escape closes the desktop, after which the errand line carries its seconds counter.
            Game.Key(KeyCode.Escape); Game.Frame(3);
            Assert.Matches(@" — \d+S$", At(errand.Split(" — ")[0]).Value);
            // A defence is expected to succeed because every monster is shot. Only the first hunt
            // is a kill; a later hunt lets Bonzi escape.
            bool win = defend || !hunted;
            if (!defend && !hunted) { foreach (var bonzi in UnityEngine.Object.FindObjectsOfType<BonziErrandActor>()) Hit(body, bonzi.GetComponent<CharacterBody>(), 1e7f); Game.Frame(2); hunted = true; }
            // The defenders shoot down each wave of Lemurians until the timer runs out; the hunted Bonzi is left to flee.
            else for (int second = 0; second < 130 && BonziErrands.Description == errand; second++)
                {
                    // Each pass waits 60 frames, up to 130 passes, until the description changes
                    // to the result.
                    if (defend) foreach (var master in CharacterMaster.readOnlyInstancesList.ToArray()) if (master.GetBody() is { } monster && monster.teamComponent.teamIndex == TeamIndex.Monster && monster.healthComponent.alive) Hit(body, monster, 1e7f);
                    Game.Frame(60);
                }
            if (defend) defended = true; else if (!win) escaped = true;
            Assert.Equal(win ? "ERRAND COMPLETE" : "ERRAND FAILED", BonziErrands.Description);
            // On success every participant gains exactly one coin; on failure none does.
            Assert.Equal(coins.Select(c => c + (win ? 1 : 0)), masters.Select(m => BuddyNetwork.Book(m).Coins + BuddyNetwork.Book(m).Corrupted));
            if (checkedStage) continue;
            // A second errand on the same stage is refused and keeps the lunar coin.
            checkedStage = true; Game.Frame(600); Open(body, "Bonzi Online"); user.lunarCoins = 1; Game.Frame(30);
            // After 600 frames the site is reopened on the same stage, and the coin count drawn
            // there must match the book.
            Assert.NotNull(At("COINS " + BuddyNetwork.Book(masters[0]).Coins));
            Press("START ERRAND / 1 LUNAR COIN");
            Assert.Equal(1u, user.lunarCoins);
            Assert.Equal(win ? "ERRAND COMPLETE" : "ERRAND FAILED", BonziErrands.Description);
        }
        Assert.True(hunted && escaped && defended);
    }

    /// <summary>
    /// Clicks the input box below the nth "AMOUNT TO RECEIVE" label, where 0 is the deposit side
    /// and 1 the withdraw side, as used below. Then it clears up to ten characters and types the
    /// digits.
    /// </summary>
    static void Amount(int side, string digits) { var label = At("AMOUNT TO RECEIVE", side); Game.Click(label.Rect.x + 60, label.Rect.yMax + 34); Game.Frame(); for (int i = 0; i < 10; i++) Game.Key(KeyCode.Backspace); Game.Type(digits); Game.Frame(); }

    [Fact]
    public void TheBankMovesWalletDebitAndOffshoreWithQuotesAndKeepsOffshoreInTheAccountFile()
    {
        var body = Run("Aurelionite Bank"); var master = body.master;
        master.money = 10000; Game.Frame(30);
        Press("OPEN ACCOUNT");
        // An empty amount can't be sent.
        Amount(0, "");
        // With an empty amount, the DEPOSIT click below must leave the 10000 gold untouched.
        Assert.NotNull(At("ENTER AN AMOUNT"));
        Press("DEPOSIT", 1);
        Assert.Equal(10000u, master.money);
        Amount(0, "5000"); Press("DEPOSIT", 1);
        Amount(1, "1000"); Press("WITHDRAW", 1);
        // 10000 − 5000 + 1000 leaves 6000 gold, and debit holds 5000 − 1000 = 4000.
        Assert.Equal((6000u, 4000u), (master.money, master.GetComponent<ArcadeBank>().Debit));
        Assert.NotNull(At("TRANSFER COMPLETE"));
        Press("OFF-SHORE"); Press("DEBIT", 3);
        // Each off-shore dollar costs 100 of debit.
        Assert.NotNull(At("NEXT $1 COSTS $100"));
        Amount(0, "4000000000");
        Assert.NotNull(At("TRANSFER LIMIT EXCEEDED"));
        Amount(0, "30");
        // 30 off-shore at 100 each costs 3000, leaving 1000 debit. Withdrawing 10 then gives 1010
        // debit and 20 off-shore.
        Assert.NotNull(At("PAY $3000 / RECEIVE $30"));
        Press("DEPOSIT", 1); Game.Frame(5);
        Amount(1, "10"); Press("WITHDRAW", 1); Game.Frame(5);
        Assert.Equal((1010u, 20u), (master.GetComponent<ArcadeBank>().Debit, master.GetComponent<ArcadeBank>().Offshore));
        // Only off-shore is kept on disk, in the single account file under its header.
        Assert.Equal("AURELIONITE-3", File.ReadLines(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "MicroGamer", "Bank"), "*.account").Single()).First());
        // A new run starts with an empty debit and the saved off-shore balance.
        body = Host.Run(); Open(body, "Aurelionite Bank");
        // The first "$" text is debit, back to 0; the second is the saved off-shore 20.
        Assert.Equal("$0", At("$", 0).Value);
        Assert.Equal("$20", At("$", 1).Value);
    }

    [Fact]
    public void OffshoreRefundsWhenTheAccountChangedElsewhereAndStaysOffWhenTheFileIsDamaged()
    {
        var body = Run("Aurelionite Bank"); var bank = body.master.GetComponent<ArcadeBank>();
        string folder = Path.Combine(Application.persistentDataPath, "MicroGamer", "Bank"); var store = new BankStore(folder);
        // Debit 2000 is in place and an off-shore deposit of 10 is staged.
        Deposit(body, 2000); Press("OFF-SHORE"); Press("DEBIT", 3); Amount(0, "10");
        // Another session saved the account after this one loaded it: the save is refused and the debit comes back.
        store.Save("Player1", 50); Press("DEPOSIT", 1); Game.Frame(5);
        // The whole transfer is rolled back: debit is 2000 again, off-shore 0, and the file keeps
        // the other session's 50.
        Assert.NotNull(At("OFF-SHORE SAVE FAILED; TRANSFER CANCELLED"));
        Assert.Equal((2000u, 0u, 50u), (bank.Debit, bank.Offshore, store.Load("Player1")));
        // A damaged file is left alone and turns off-shore off for the run.
        var file = Directory.GetFiles(folder, "*.account").Single(); File.AppendAllText(file, "tampered\n");
        // The appended line is enough for the next run to refuse the file, and the final check
        // shows it was not rewritten.
        body = Host.Run(); Open(body, "Aurelionite Bank"); Press("OFF-SHORE");
        Assert.NotNull(At("OFF-SHORE SAVE UNAVAILABLE"));
        Assert.False(body.master.GetComponent<ArcadeBank>().OffshoreReady);
        Assert.EndsWith("tampered\n", File.ReadAllText(file));
    }

    [Fact]
    public void MapQuestBooksTheNextStageForDebit()
    {
        var body = Run("MapQuest V");
        var route = At("BOOK / $").Value; uint cost = uint.Parse(route.Split('$')[1]);
        // The stage name is the text drawn just before the BOOK tile.
        string stage = Game.Screen.Texts[Game.Screen.Texts.IndexOf(At("BOOK / $")) - 1].Value;
        // A click on BOOK without the debit books nothing.
        Press("BOOK / $");
        Assert.NotNull(At("DEPARTURE: YOUR NEXT NORMAL STAGE EXIT"));
        // cost + 7 leaves exactly 7 in debit after the booking.
        Deposit(body, cost + 7); Press("BOOK / $"); Game.Frame(2);
        Assert.NotNull(At("BOOKED: " + stage.ToUpperInvariant()));
        Assert.Equal(7u, body.master.GetComponent<ArcadeBank>().Debit);
        Game.Key(KeyCode.Escape); Game.Frame(2);
        // Starting the exit sends the run to the booked stage, whose name token must match.
        TeleporterInteraction.instance.sceneExitController.Begin(); Game.Frame(2);
        Assert.Equal(stage, Language.GetString(SceneCatalog.mostRecentSceneDef.nameToken));
    }

    [Fact]
    public void RiskipediaReportsTheRunsDamageHealingAndKills()
    {
        var body = Host.Run(2); var ally = Game.Players[1].master.GetBody();
        var lemurian = Game.SpawnMonster("LemurianMaster", body.corePosition + new Vector3(0, 0, 30)).GetBody();
        // Dealt to the Lemurian so far is 40, and taken is 30.
        Hit(body, lemurian, 40); Hit(lemurian, body, 30);
        // A hit on an ally is no damage dealt.
        Hit(body, ally, 25);
        // Healing 12 is recorded. The 5000 hit that follows brings dealt to 5,040 and is the one
        // kill.
        body.healthComponent.Heal(12, default);
        Hit(body, lemurian, 5000);
        Open(body, "Riskipedia");
        Assert.Contains("DAMAGE DEALT | 5,040 | DAMAGE TAKEN | 30 | HEALING RECEIVED | 12 | KILLS | 1 | PINK ACTIVATIONS | 0", Page);
        Assert.NotNull(At("Attacks & equipment"));
        // The second "5,040" is the source row under Attacks & equipment, matching the total.
        Assert.NotNull(At("5,040", 1));
    }
}
