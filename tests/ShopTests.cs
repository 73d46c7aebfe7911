/*
 * Drives the browser's shops as a player would, through simulated clicks, typing and frames, and
 * then checks inventory, equipment, screen text and the bank's debit after each step. The helpers
 * find visible labels, type into the search field, resolve item names and read debit from the
 * master's ArcadeBank. Fund turns the run's gold into debit through the bank page and returns
 * home. Most tests first show that a purchase does nothing before funding, then fund 1000 and
 * check that debit drops by exactly the market's price.
 */
using System;
using System.Linq;
using EntertainmentPack;
using RoR2;
using StandIn;
using TorraRo;
using UnityEngine;
using Xunit;

// J10, J11, J12, J15 and J17: the shops of the browser as a player uses them, paying with debit moved in at the bank.
public class ShopTests
{
    /// <summary>
    /// Returns the nth unclipped text equal to the given string, or null when there are fewer
    /// matches, so a non-null result is how the tests assert that a label is on screen.
    /// </summary>
    static Drawn.Text At(string text, int nth = 0) => Game.Screen.Texts.Where(t => !t.Clipped && t.Value == text).ElementAtOrDefault(nth);
    /// <summary>
    /// The search box is taken to be the first empty text lower than y 280; a frame passes between
    /// clicking it and typing, and two frames pass after Return before the results are read.
    /// </summary>
    static void Search(string query) { var field = Game.Screen.Texts.First(t => t.Value == "" && t.Rect.y > 280); Game.Click(field.Center.x, field.Center.y); Game.Frame(); Game.Type(query); Game.Key(KeyCode.Return); Game.Frame(2); }
    /// <summary>
    /// The display name from the language table is used as the search query.
    /// </summary>
    static string Name(int item) => Language.GetString(ItemCatalog.GetItemDef((ItemIndex)item).nameToken);
    /// <summary>
    /// Debit lives on the master's ArcadeBank component, not on the body.
    /// </summary>
    static uint Debit(CharacterBody body) => body.master.GetComponent<ArcadeBank>().Debit;
    // The run's gold goes into debit on the bank's page: MAX, then DEPOSIT; then back home.
    static void Fund(CharacterBody body, uint gold) { body.master.money = gold; Game.Frame(30); Host.Click("HOME"); Host.Click("Aurelionite Bank"); Host.Click("DEBIT"); Host.Click("MAX"); Host.Click("DEPOSIT", 1); Host.Click("HOME"); Assert.Equal(gold, Debit(body)); }

    [Fact]
    public void EbayzaarSellsTheComputerAndItemsByCategoryAndBuysBySearch()
    {
        // Walks up to the stage's shrine and interacts: the Portable Computer is for sale here.
        var body = Host.Run(); var inventory = body.inventory;
        Host.WalkToShrine(body);
        // The market is fetched before buying so that its prices can give the expected debit after
        // each step.
        var market = ArcadeMarket.For(body.master);
        Host.Click("ebayzaar"); Host.Click("BUY AN ITEM", 1);
        Host.Click("BUY 1"); // no debit yet: the computer's button is off
        Assert.Equal(EquipmentIndex.None, inventory.currentEquipmentIndex);
        Fund(body, 1000);
        Host.Click("ebayzaar"); Host.Click("BUY AN ITEM", 1); Host.Click("BUY 1");
        Assert.Equal(PortableComputer.Definition.equipmentIndex, inventory.currentEquipmentIndex);
        Assert.NotNull(At("EQUIPPED"));
        Assert.Equal(1000 - market.ChestPrice, Debit(body)); // paid once, though the taken pickup is still whole until the frame ends
        // The rarity tab's label is the enum name in upper case followed by " ITEMS", and every
        // owned row must then begin with that same rarity.
        var offer = market.Selling[0]; var rarity = offer.Rarity.ToString().ToUpperInvariant();
        Host.Click(rarity + " ITEMS");
        Assert.All(Game.Screen.Texts.Where(t => t.Value.Contains(" | OWNED ")), t => Assert.StartsWith(rarity + " | ", t.Value));
        Host.Click("BUY 1");
        Assert.Equal(1, inventory.GetItemCountPermanent((ItemIndex)offer.Item));
        Assert.Equal(1000 - market.ChestPrice - offer.Price, Debit(body));
        Assert.NotNull(At("SOLD OUT"));
        // The item to sell must differ from the one just bought; if it were the same, one copy
        // would remain after selling and the count checked below would be 1, not 0.
        var wanted = market.Buying.First(b => b.Item != offer.Item); inventory.GiveItemPermanent((ItemIndex)wanted.Item, 1);
        Host.Click("ALL ITEMS"); Host.Click("SELL YOUR ITEMS", 1); Search(Name(wanted.Item));
        // The search should leave a single owned row, in the form "RARITY | OWNED 1".
        Assert.Equal(new[] { wanted.Rarity.ToString().ToUpperInvariant() + " | OWNED 1" }, Game.Screen.Texts.Where(t => t.Value.Contains(" | OWNED ")).Select(t => t.Value));
        Host.Click("SELL 1");
        Assert.Equal(0, inventory.GetItemCountPermanent((ItemIndex)wanted.Item));
        // After buying the computer and one offer and then selling the wanted item, debit is 1000
        // - ChestPrice - offer.Price + wanted.Price.
        Assert.Equal(1000 - market.ChestPrice - offer.Price + wanted.Price, Debit(body));
        Assert.NotNull(At("FULFILLED"));
    }

    [Fact]
    public void UkeletsySellsAHandcraftedPinkItemFoundByTierAndSearch()
    {
        var body = Host.Browse(); Fund(body, 1000);
        var market = ArcadeMarket.For(body.master); var roll = market.CraftRolls[0]; var price = market.Crafting[0].Price;
        // BudgetCSV picks the tab: 20 gives HIGH-QUALITY, 10 gives CRAFTED, and any other value
        // gives AMATEUR.
        var tier = roll.BudgetCSV == 20 ? "HIGH-QUALITY" : roll.BudgetCSV == 10 ? "CRAFTED" : "AMATEUR";
        Host.Click("Ukeletsy"); Host.Click(tier); Search(Name(roll.BaseItem));
        // A roll's name is visible exactly when it shares both budget and base item with the first
        // roll, so the tier tab and the search together filter on both.
        foreach (var other in market.CraftRolls) Assert.Equal(other.BudgetCSV == roll.BudgetCSV && other.BaseItem == roll.BaseItem, At(other.Name.ToUpperInvariant()) != null);
        Host.Click("BUY", 1);
        // Assert.Single fails unless exactly one pink item is recorded, and it returns that item
        // so its Id can be compared with the roll's.
        Assert.Equal(roll.Id, Assert.Single(PinkItems.For(body.master).Items).Id);
        Assert.Equal(1, body.inventory.GetItemCountPermanent(PinkCatalog.Definition(roll).itemIndex));
        Assert.Equal(1000 - price, Debit(body));
        Host.Click("SOLD OUT"); // a second click on the sold card buys nothing
        Assert.Equal(1000 - price, Debit(body));
        Assert.Single(PinkItems.For(body.master).Items);
    }

    [Fact]
    public void ClippyIsBoughtAbsorbsThePinkItemsListsThemAndHasAPortrait()
    {
        var body = Host.Browse(); var inventory = body.inventory; var clippy = ClippyItem.Definition.itemIndex;
        Host.Click("Clippy's Desk"); Host.Click("GET CLIPPY"); // no debit yet
        // Before funding, GET CLIPPY grants nothing.
        Assert.Equal(0, inventory.GetItemCountPermanent(clippy));
        Fund(body, 1000);
        var roll = ArcadeMarket.For(body.master).CraftRolls[0];
        Host.Click("Ukeletsy"); Host.Click("BUY", 1);
        var pink = PinkCatalog.Definition(roll).itemIndex;
        Assert.Equal(1, inventory.GetItemCountPermanent(pink));
        Host.Click("HOME"); Host.Click("Clippy's Desk"); Host.Click("GET CLIPPY");
        // Getting Clippy takes the pink item out of the inventory, yet the master's pink record
        // still lists it, and the Clippy count then reads 2.
        Assert.Equal(0, inventory.GetItemCountPermanent(pink));
        Assert.Equal(2, inventory.GetItemCountPermanent(clippy));
        Assert.Equal(roll.Id, Assert.Single(PinkItems.For(body.master).Items).Id);
        foreach (var text in new[] { "CLIPPY INSTALLED", "MY PINK FILES (1)", roll.Name }) Assert.NotNull(At(text));
        var portrait = (Texture2D)Assert.Single(Game.Screen.Textures, p => !p.Clipped && p.Texture.width == 256).Texture;
        // The 256-wide portrait must have at least 100 pixels with nonzero alpha, so a fully
        // transparent texture fails.
        Assert.True(portrait.GetPixels32().Count(c => c.a > 0) >= 100);
    }

    [Fact]
    public void DesktopDepotSellsAndEquipsCursorsAndToolbarsOnceAnotherModGrantsTheSlots()
    {
        var body = Host.Browse(); var master = body.master; Fund(body, 1000);
        Host.Click("Desktop Depot");
        // Until a slot is granted, the Depot does not offer the cursor browser.
        Assert.Null(Game.Screen.Find("BROWSE CURSORS"));
        // Both catalogs grant a slot to this body only, and the finally block resets them to null
        // so later tests see no slot.
        CursorCatalog.SlotAvailable = ToolbarCatalog.SlotAvailable = (b, slot) => b == body;
        try
        {
            Game.Frame(); Host.Click("BROWSE CURSORS");
            Host.Click("M1"); // BUSY is not owned yet: equipping it does nothing
            Assert.Equal("cursor.classic", DigitalProjectiles.Get(master, DigitalWeaponKind.Cursor).Id);
            Host.Click("$" + RunDifficulty.NormalChestCost); Host.Click("M1");
            Assert.True(CursorCatalog.Owns(master, 1));
            Assert.Equal("cursor.busy", DigitalProjectiles.Get(master, DigitalWeaponKind.Cursor).Id);
            // The "M1 *" marker must be at most 200 pixels to the right of the BUSY label, and not
            // to its left.
            Assert.InRange(At("M1 *").Rect.x - At("BUSY").Rect.x, 0, 200);
            Host.Click("ICONS"); Host.Click("$" + RunDifficulty.NormalChestCost); Host.Click("UTILITY");
            Assert.True(ToolbarCatalog.Owns(master, 1));
            Assert.Equal("toolbar.galaxy", DigitalProjectiles.Get(master, DigitalWeaponKind.BrowserToolbar).Id);
            // Two purchases at NormalChestCost each: 1000 - 2 × NormalChestCost.
            Assert.Equal(1000 - 2 * RunDifficulty.NormalChestCost, Debit(body));
        }
        finally { CursorCatalog.SlotAvailable = ToolbarCatalog.SlotAvailable = null; }
    }

    [Fact]
    public void DronesRUsSummonsABoughtDroneAsAnAllyBesideThePlayer()
    {
        var body = Host.Browse();
        Host.Click("DRONES-R-US"); Host.Click("BUY DRONE"); // no debit yet
        // Before funding, no master other than the player's exists.
        Assert.DoesNotContain(CharacterMaster.readOnlyInstancesList, m => m != body.master);
        Fund(body, 1000); Host.Click("DRONES-R-US");
        // The price is read from the terminal after funding, and this is the amount the debit
        // check expects to be taken.
        uint price = ComputerTerminals.Local.DronePrices[0];
        // One frame is allowed for the drone to spawn.
        Host.Click("BUY DRONE"); Game.Frame();
        var drone = Assert.Single(CharacterMaster.readOnlyInstancesList, m => m != body.master);
        Assert.Equal(TeamIndex.Player, drone.teamIndex);
        Assert.Same(body.master, drone.GetComponent<MinionOwnership>().ownerMaster);
        Assert.InRange(Vector3.Distance(drone.GetBody().corePosition, body.corePosition), 0, 5);
        Assert.Equal(1000 - price, Debit(body));
        // The page is scrolled with the mouse at (960, 700) before the delivery text is looked
        // for.
        Game.MouseAt(960, 700); Game.Wheel(10); Game.Frame(2);
        Assert.NotNull(Game.Screen.Find("DRONE DELIVERED"));
    }
}
