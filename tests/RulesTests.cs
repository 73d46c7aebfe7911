/*
 * Pins the pure rule classes to exact numbers with no game running: shop and travel prices, the
 * combat ledger, bank quotes, transfers and the versioned account file, browser addresses and
 * history, pink recipe rolls, Bonzi parts and their file, and the terminal's command and dialogue
 * rules. Each case builds plain values, calls a rule and compares the result. The only state the
 * classes share is the static page registry behind BrowserPages, which the history case extends
 * with pages of its own. The file-backed cases each write to a new temporary folder named by a
 * fresh GUID.
 */
using System;
using System.IO;
using System.Linq;
using EntertainmentPack;
using Xunit;

// The pure rules the jobs rest on: prices, the bank and its .account file, pages and history, recipes, Bonzi parts and
// the .buddy file, the terminal's command rules and the dialogue deck.
public class PriceRulesTests
{
    [Fact]
    public void ScaleRoundsHalfAwayKeepsOneAndCaps()
    {
        // 25 × 1.5 = 37.5 is expected as 38.
        Assert.Equal(38u, ShopRules.Scale(25, 1.5));
        // 3 × 0.2 = 0.6 must come out as 1, while a zero base stays 0 whatever the factor.
        Assert.Equal(1u, ShopRules.Scale(3, .2));
        Assert.Equal(0u, ShopRules.Scale(0, 5));
        // Doubling uint.MaxValue must saturate at the maximum instead of wrapping.
        Assert.Equal(uint.MaxValue, ShopRules.Scale(uint.MaxValue, 2));
    }

    [Fact]
    public void TravelNeedsEveryConditionAndTheFullPrice()
    {
        // With every flag but the sixth set, paying exactly the 125 price books. Paying 124 does
        // not. Setting the sixth flag refuses even with 500 paid.
        Assert.True(TravelRules.Book(true, true, true, true, true, false, 125, 125));
        Assert.False(TravelRules.Book(true, true, true, true, true, false, 124, 125));
        Assert.False(TravelRules.Book(true, true, true, true, true, true, 500, 125));
    }

    [Fact]
    public void CombatLedgerIgnoresBadHitsFoldsExtraSourcesAndSortsTheTop()
    {
        var ledger = new CombatLedger();
        // NaN, negative and zero hits are all dropped, so Dealt stays 0.
        ledger.Hit(double.NaN, "a"); ledger.Hit(-5, "a"); ledger.Hit(0, "a");
        Assert.Equal(0, ledger.Dealt);
        // Seventy sources deal 1 to 70 in turn. The first 63 keep their names, and every later
        // one, s63 to s69, is folded into "Other sources".
        for (int i = 0; i < 70; i++) ledger.Hit(1 + i, "s" + i.ToString("D2"));
        Assert.Equal(64, ledger.Sources.Count);
        // The folded bucket holds 64 + 65 + … + 70 = 469, so 63 named entries plus the bucket make
        // 64.
        Assert.Equal(Enumerable.Range(64, 7).Sum(), ledger.Sources["Other sources"]);
        var top = ledger.Top();
        Assert.Equal(12, top.Length);
        // Top returns twelve rows by damage. The 469 bucket outranks every named source, followed
        // by s62 with 63.
        Assert.Equal("Other sources", top[0].Name);
        Assert.Equal("s62", top[1].Name);
    }
}

public class BankRulesTests
{
    [Fact]
    public void OffshoreDepositsArePricedPerHundred()
    {
        // Expected values: Rate(250) = 121 and Quote(50, 100) = 10500. The latter matches the
        // wallet charge in the transfer case below.
        Assert.Equal(121ul, BankRules.Rate(250));
        Assert.Equal(10500ul, BankRules.Quote(50, 100));
        // A quote too large for the result saturates at ulong.MaxValue.
        Assert.Equal(ulong.MaxValue, BankRules.Quote(uint.MaxValue, 1));
    }

    [Fact]
    public void TransferMovesOrRefusesWithoutChangingAnything()
    {
        // Balances are wallet, debit and off-shore in that order, as the tuple comparisons below
        // read them.
        var start = new BankBalances(20000, 50, 50);
        Assert.True(BankRules.Transfer(start, BankTransfer.WalletToOffshore, 100, out var next));
        // The wallet pays 20000 − 9500 = 10500, the same as Quote(50, 100), for 100 more
        // off-shore.
        Assert.Equal((9500u, 50u, 150u), (next.Wallet, next.Debit, next.Offshore));
        Assert.True(BankRules.Transfer(start, BankTransfer.OffshoreToDebit, 50, out next));
        Assert.Equal((20000u, 100u, 0u), (next.Wallet, next.Debit, next.Offshore));
        // 51 exceeds the 50 in debit. The refusal still hands back next equal to start.
        Assert.False(BankRules.Transfer(start, BankTransfer.DebitToWallet, 51, out next));
        Assert.Equal(start, next);
        // A zero amount is refused.
        Assert.False(BankRules.Transfer(start, BankTransfer.WalletToDebit, 0, out _));
        Assert.Equal(50u, BankRules.Maximum(start, BankTransfer.DebitToWallet));
        Assert.Equal(0u, BankRules.Maximum(new BankBalances(0, 0, 0), BankTransfer.WalletToDebit));
        // With these arguments the deposit amount stops 10 short of uint.MaxValue.
        Assert.Equal(uint.MaxValue - 10, BankRules.WalletDepositAmount(uint.MaxValue, 10));
    }

    [Fact]
    public void DroneStockStartsWithDroneZeroAndNeedsThreeOthers()
    {
        // From the pool {0, 1, 2, 3, 4, 4}, the stock is drone 0 followed by three distinct
        // non-zero drones.
        var stock = DroneShopRules.Stock(new[] { 0, 1, 2, 3, 4, 4 }, new Random(3));
        Assert.Equal(4, stock.Length);
        Assert.Equal(0, stock[0]);
        Assert.Equal(3, stock.Skip(1).Distinct().Count(d => d != 0));
        // With only two other drones in the pool there is no stock at all.
        Assert.Empty(DroneShopRules.Stock(new[] { 0, 1, 2 }, new Random(3)));
        Assert.Equal(8u, DroneShopRules.Price(5));
    }

    [Fact]
    public void AccountFileKeepsTheBalanceAndAppliesOnce()
    {
        string dir = Path.Combine(Path.GetTempPath(), "bank-" + Guid.NewGuid().ToString("N"));
        var store = new BankStore(dir);
        // A profile with no file loads as 0.
        Assert.Equal(0u, store.Load("Player1"));
        string id = Guid.NewGuid().ToString("N");
        // Repeating a call with the same transaction id still returns true. The saved record shows
        // it took effect only once.
        Assert.True(store.Apply("Player1", 0, 300, id, 0));
        Assert.True(store.Apply("Player1", 0, 300, id, 0));
        // A new id paired with the stale 0 is refused. A malformed id is refused even with the
        // current 300 and generation 1.
        Assert.False(store.Apply("Player1", 0, 500, Guid.NewGuid().ToString("N"), 0));
        Assert.False(store.Apply("Player1", 300, 500, "not-a-guid", 1));
        var saved = new BankStore(dir).LoadRecord("Player1");
        // Read through a fresh store, the record holds the one applied change: balance 300, its id
        // and generation 1.
        Assert.Equal((300u, id, 1ul), (saved.Balance, saved.Transaction, saved.Generation));
        string file = Directory.GetFiles(dir, "*.account").Single();
        var lines = File.ReadAllLines(file);
        // The first line is the format header.
        Assert.Equal("AURELIONITE-3", lines[0]);
        // Editing the third line makes Load throw InvalidDataException instead of returning a
        // balance. An empty profile name throws as well.
        lines[2] = "9999"; File.WriteAllLines(file, lines);
        Assert.Throws<InvalidDataException>(() => store.Load("Player1"));
        Assert.Throws<InvalidDataException>(() => store.Load(""));
    }
}

public class BrowserRulesTests
{
    [Fact]
    public void AddressesNormalizeAndTheRegistryKeepsTheFirstPage()
    {
        // Normalizing lowercases the host and drops the bare root slash before a query.
        Assert.Equal("http://home.micro?q=1", BrowserPages.Normalize("http://HOME.micro/?q=1"));
        // Any scheme but http, or an address with user info, normalizes to the empty string.
        Assert.Equal("", BrowserPages.Normalize("ftp://home.micro/"));
        Assert.Equal("", BrowserPages.Normalize("http://user@home.micro/"));
        // Lookup normalizes first, so the uppercase scheme still finds home. Every link on home
        // must resolve to a registered page.
        var home = BrowserPages.Find("HTTP://home.micro");
        Assert.NotNull(home);
        Assert.All(home.Links, link => Assert.NotNull(BrowserPages.Find(link.Address)));
        // A second page for the same normalized address is refused and Find still returns the
        // first. An address that doesn't normalize is refused too.
        Assert.False(BrowserPages.Register(new WebPage("http://home.micro/", "x", "x", new string[0], new WebLink[0])));
        Assert.Same(home, BrowserPages.Find("http://home.micro/"));
        Assert.False(BrowserPages.Register(new WebPage("nowhere", "x", "x", new string[0], new WebLink[0])));
    }

    [Fact]
    public void HistoryGoesBackAndForwardAndKeepsSixtyFour()
    {
        var history = new BrowserHistory();
        Assert.Equal("http://home.micro/", history.Address);
        // An unregistered address is not navigated to.
        Assert.False(history.Navigate("http://unknown.micro/"));
        // These 70 pages are added to the shared static registry, not to this history.
        for (int i = 0; i < 70; i++) BrowserPages.Register(new WebPage("http://history.micro/" + i, "p", "p", new string[0], new WebLink[0]));
        Assert.True(history.Navigate("http://history.micro/0"));
        Assert.True(history.Navigate("http://history.micro/1"));
        // Navigating to the current address returns true but adds no entry, so one Back lands on
        // /0.
        Assert.True(history.Navigate("http://history.micro/1"));
        history.Back();
        Assert.Equal("http://history.micro/0", history.Address);
        // A new navigation after Back drops the forward entries.
        Assert.True(history.Navigate("http://history.micro/2"));
        Assert.False(history.CanForward);
        // Entries now run home, /0, /2, then /3 to /69: 70 in all. Only the last 64, /6 to /69,
        // remain, so 63 steps back reach /6.
        for (int i = 3; i < 70; i++) history.Navigate("http://history.micro/" + i);
        int back = 0; while (history.CanBack) { history.Back(); back++; }
        Assert.Equal(63, back);
        Assert.Equal("http://history.micro/6", history.Address);
    }
}

public class RecipeRulesTests
{
    [Fact]
    public void RollsAreDeterministicValidAndPricedToTheirBudget()
    {
        foreach (int budget in new[] { 5, 10, 20 })
            for (int seed = 0; seed < 40; seed++)
            {
                // The same arguments must always give the same Signature.
                var roll = PinkRecipes.Roll(1, 0, seed % 10, budget, seed);
                Assert.True(PinkRecipes.Valid(roll));
                // The priced value must land between 90 % of the budget and the budget itself,
                // allowing a small float margin.
                Assert.InRange(PinkRecipes.Value(roll), budget * .9f, budget * 1.0001f);
                Assert.Equal(PinkRecipes.Signature(roll), PinkRecipes.Signature(PinkRecipes.Roll(1, 0, seed % 10, budget, seed)));
            }
        // RollWithEffect must put the requested effect into at least one recipe.
        Assert.Contains(PinkRecipes.RollWithEffect(1, 0, 0, 20, 7, PinkEffect.Revive).Recipes, r => r.Effect == PinkEffect.Revive);
        // Triggering an equipment waits a quarter to 1.25 times the equipment's own cooldown (Secondary).
        var use = PinkRecipes.RollWithEffect(1, 0, 0, 20, 3, PinkEffect.UseEquipment).Recipes.First(r => r.Effect == PinkEffect.UseEquipment);
        // Both bounds pass through Nice, so the cooldown sits on the displayed grid.
        Assert.InRange(use.Cooldown, PinkRecipes.Nice(.25f * use.Secondary), PinkRecipes.Nice(1.25f * use.Secondary));
    }

    [Fact]
    public void ValidRefusesBrokenRolls()
    {
        var roll = PinkRecipes.Roll(1, 0, 0, 10, 11);
        // Each edit alone breaks validity: a budget changed from the rolled 10, a duplicated
        // recipe, and a zero chance.
        roll.BudgetCSV = 7;
        Assert.False(PinkRecipes.Valid(roll));
        roll = PinkRecipes.Roll(1, 0, 0, 10, 11);
        roll.Recipes = roll.Recipes.Concat(new[] { roll.Recipes[0].Clone() }).ToArray();
        Assert.False(PinkRecipes.Valid(roll));
        roll = PinkRecipes.Roll(1, 0, 0, 10, 11);
        roll.Recipes[0].Chance = 0;
        Assert.False(PinkRecipes.Valid(roll));
    }

    [Fact]
    public void NumbersSnapToTheShownGridAndRatesFollowCooldowns()
    {
        // Nice snaps values to a grid: 7.3 to 7.5, 23 to 25, and 0.2 down to 0.
        Assert.Equal(7.5f, PinkRecipes.Nice(7.3f));
        Assert.Equal(25f, PinkRecipes.Nice(23f));
        Assert.Equal(0f, PinkRecipes.Nice(.2f));
        var r = new PinkRecipe { Trigger = PinkTrigger.Hit, Cooldown = 2, Duration = 1 };
        // Frequency is the reciprocal of one full cycle: the 2-second cooldown plus the mean wait
        // 1 / TriggerRate, checked to four places.
        Assert.Equal(1 / (2 + 1 / PinkRecipes.TriggerRate(r)), PinkRecipes.Frequency(r), 4);
        Assert.Equal(1f, PinkRecipes.Uptime(new PinkRecipe { Trigger = PinkTrigger.Passive }));
        // Five targets near allies count as a factor of 3, not 5.
        Assert.Equal(3f, PinkRecipes.TargetFactor(new PinkRecipe { Target = PinkTarget.NearbyAllies, Targets = 5 }));
    }
}

public class BuddyRulesTests
{
    /// <summary>
    /// Only Icon parts get icon 0; every other kind gets -1.
    /// </summary>
    static BuddyPart Part(BuddyPartKind kind, int mechanic, int csv, bool permanent = true) => new() { Id = Guid.NewGuid().ToString("N"), Kind = kind, Mechanic = mechanic, CSV = csv, Icon = kind == BuddyPartKind.Icon ? 0 : -1, Permanent = permanent };

    [Fact]
    public void PartsFollowTheirKindRules()
    {
        Assert.True(Part(BuddyPartKind.Effect, (int)PinkEffect.Heal, 5).Valid());
        // Revive can't be an effect part, a negative must carry a negative CSV, and a mechanic
        // past ReducedRewards is out of range.
        Assert.False(Part(BuddyPartKind.Effect, (int)PinkEffect.Revive, 5).Valid());
        Assert.False(Part(BuddyPartKind.Negative, (int)PinkNegative.Damage, 3).Valid());
        Assert.True(Part(BuddyPartKind.Negative, (int)PinkNegative.ReducedRewards, -3).Valid());
        Assert.False(Part(BuddyPartKind.Negative, (int)PinkNegative.ReducedRewards + 1, -3).Valid());
        // A passive trigger fits attack speed but not heal, and a kill can't trigger a repeat hit.
        Assert.True(BuddyRules.Compatible(PinkEffect.AttackSpeed, PinkTrigger.Passive));
        Assert.False(BuddyRules.Compatible(PinkEffect.Heal, PinkTrigger.Passive));
        Assert.False(BuddyRules.Compatible(PinkEffect.RepeatHit, PinkTrigger.Kill));
        // A set holding only a negative part crafts to 0 instead of going below.
        Assert.Equal(0u, BuddyRules.CraftCSV(new[] { Part(BuddyPartKind.Negative, 1, -5) }));
    }

    [Fact]
    public void BuildMakesAValidCraftedRollOrNothing()
    {
        var effect = Part(BuddyPartKind.Effect, (int)PinkEffect.AttackSpeed, 5);
        var trigger = Part(BuddyPartKind.Trigger, (int)PinkTrigger.Kill, 1);
        // Effect CSV 5 plus trigger CSV 1 gives a crafted roll with budget 6 and a single recipe.
        var roll = BuddyRules.Build(null, effect, trigger, null, null, null, null);
        Assert.NotNull(roll);
        Assert.True(roll.Crafted);
        Assert.Equal(6, roll.BudgetCSV);
        Assert.Equal(PinkEffect.AttackSpeed, roll.Recipes.Single().Effect);
        var temporary = Part(BuddyPartKind.Effect, (int)PinkEffect.AttackSpeed, 5, false);
        // Reusing the same temporary parts in two slots yields null. Swapping the effect and
        // trigger slots also yields null.
        Assert.Null(BuddyRules.Build(null, temporary, trigger, temporary, trigger, null, null));
        Assert.Null(BuddyRules.Build(null, trigger, effect, null, null, null, null));
    }

    [Fact]
    public void BuddyFileKeepsPermanentPartsAndRefusesTampering()
    {
        var kept = Part(BuddyPartKind.Effect, (int)PinkEffect.Heal, 5);
        Assert.Equal(kept.Id, BuddyStore.Decode(BuddyStore.Encode(new[] { kept })).Single().Id);
        // Encoding the same id twice produces data that Decode rejects.
        Assert.Throws<InvalidDataException>(() => BuddyStore.Decode(BuddyStore.Encode(new[] { kept, kept })));
        string dir = Path.Combine(Path.GetTempPath(), "buddy-" + Guid.NewGuid().ToString("N"));
        var store = new BuddyStore(dir);
        // Merge drops the non-permanent trigger and keeps an id it already holds, so the later CSV
        // 7 part is ignored.
        store.Merge("Player1", new[] { kept, Part(BuddyPartKind.Trigger, 1, 3, false) });
        var changed = Part(BuddyPartKind.Effect, (int)PinkEffect.Heal, 7); changed.Id = kept.Id;
        store.Merge("Player1", new[] { changed });
        var loaded = store.Load("Player1").Single();
        Assert.Equal((kept.Id, 5, true), (loaded.Id, loaded.CSV, loaded.Permanent));
        string file = Directory.GetFiles(dir, "*.buddy").Single();
        // Changing the BONZI-1 header makes Load throw instead of reading the parts.
        File.WriteAllText(file, File.ReadAllText(file).Replace("BONZI-1", "BONZI-2"));
        Assert.Throws<InvalidDataException>(() => store.Load("Player1"));
    }
}

public class TerminalRulesTests
{
    [Fact]
    public void CommandsNeedAnOpenLiveRoundAndATileInRange()
    {
        // With both flags set and equal round values, tiles -11 and -1463 pass while -1464 and
        // -999 do not, so the accepted tiles are not one contiguous span.
        Assert.True(ComputerRules.Command(true, true, 3, 3, -11));
        Assert.True(ComputerRules.Command(true, true, 3, 3, -1463));
        Assert.False(ComputerRules.Command(true, true, 3, 3, -1464));
        Assert.False(ComputerRules.Command(true, true, 3, 3, -999));
        // Tile -1000 is refused both with unequal round values and with a false first flag.
        Assert.False(ComputerRules.Command(true, true, 3, 2, -1000));
        Assert.False(ComputerRules.Command(false, true, 3, 3, -1000));
        // Keep accepts this five-argument case and refuses the four-argument one with the third
        // flag set. Show refuses equal values 4 and 4.
        Assert.True(ComputerRules.Keep(true, true, false, 99, true));
        Assert.False(ComputerRules.Keep(true, true, true, 18.5f));
        Assert.False(ComputerRules.Show(true, true, 4, 4));
    }

    [Fact]
    public void TheDeckPlaysEveryLineOnceAVisitWithoutRepeatingAtAReshuffle()
    {
        // Each visit draws eight lines.
        var deck = new DialogueDeck(5);
        int last = -1;
        for (int visit = 0; visit < 20; visit++)
        {
            // The eight draws form a permutation of 0 to 7, so every line plays once per visit.
            var lines = Enumerable.Range(0, 8).Select(_ => deck.Next()).ToArray();
            Assert.Equal(Enumerable.Range(0, 8), lines.OrderBy(x => x));
            // The first line after a reshuffle never repeats the previous visit's last line.
            Assert.NotEqual(last, lines[0]);
            last = lines[7];
        }
    }
}
