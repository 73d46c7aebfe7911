/*
 * Checks MarketListing trading and MarketRules filtering in isolation, then the stock that
 * ArcadeMarket rolls for a master in a live run: sizes, rarities, excluded items, chest price and
 * reuse until the next stage.
 */
using System.Linq;
using EntertainmentPack;
using RoR2;
using StandIn;
using Xunit;

// The market's trading rules and its per-stage stock (issue 5).
public class MarketTests
{
    [Fact]
    public void ListingsTradeOnceWithinDebitAndOwnership()
    {
        var row = new MarketListing(3, MarketRarity.Green, 50, false);
        // True sells to the market, which needs the item owned and adds the price to debit, while
        // false buys, which needs debit at least the price and subtracts it.
        Assert.False(row.TryTrade(true, 10, 0, out uint debit));
        // Adding 50 here would overflow a uint, so the sale is refused.
        Assert.False(row.TryTrade(true, uint.MaxValue - 49, 1, out debit));
        Assert.False(row.TryTrade(false, 49, 0, out debit));
        Assert.Equal(49u, debit);
        // 80 less the price of 50 leaves 30, and a completed listing refuses any further trade.
        Assert.True(row.TryTrade(false, 80, 0, out debit));
        Assert.Equal((30u, true), (debit, row.Completed));
        Assert.False(row.CanTrade(false, 500, 0));
        Assert.True(new MarketListing(3, MarketRarity.Green, 50, false).TryTrade(true, 10, 1, out debit));
        Assert.Equal(60u, debit);
        // A null rarity and a blank search match anything, and the search matches the given name
        // regardless of case.
        Assert.True(MarketRules.Matches(row, null, " ", "Paul's Goat Hoof"));
        Assert.True(MarketRules.Matches(row, MarketRarity.Green, "GOAT", "Paul's Goat Hoof"));
        Assert.False(MarketRules.Matches(row, MarketRarity.White, "", "Paul's Goat Hoof"));
        Assert.False(MarketRules.CanSellToPlayer(MarketRarity.Legendary));
    }

    [Fact]
    public void StockIsRolledOncePerStageWithinItsLimits()
    {
        var master = Host.Run().master;
        var market = ArcadeMarket.For(master);
        uint revision = market.Revision;
        Assert.InRange(market.Buying.Length, 1, 20);
        Assert.InRange(market.Selling.Length, 1, 5);
        Assert.All(market.Selling, row => Assert.True(MarketRules.CanSellToPlayer(row.Rarity)));
        Assert.InRange(market.Crafting.Length, 1, 4);
        Assert.All(market.Crafting, row => Assert.Equal(MarketRarity.Legendary, row.Rarity));
        Assert.Equal(market.Crafting.Length, market.CraftRolls.Length);
        Assert.Equal(market.Crafting.Length, market.CraftVariants.Length);
        // Each crafting roll starts with Slot -1.
        Assert.All(market.CraftRolls, roll => Assert.Equal(-1, roll.Slot));
        Assert.All(market.CraftVariants, variant => Assert.InRange(variant, 0, 9));
        // Buying never offers the ClippyItem or any EP_PinkSlot_ item.
        Assert.DoesNotContain(market.Buying, row => row.Item == (int)ClippyItem.Definition.itemIndex || ItemCatalog.GetItemDef((ItemIndex)row.Item).name.StartsWith("EP_PinkSlot_"));
        Assert.Equal(RunDifficulty.NormalChestCost, market.ChestPrice);
        // The same master gets the same market object with an unchanged Revision until the next
        // stage rolls a new one.
        Assert.Same(market, ArcadeMarket.For(master));
        Assert.Equal(revision, market.Revision);
        Game.NextStage(); Game.Frame();
        Assert.Equal(revision + 1, ArcadeMarket.For(master).Revision);
    }
}
