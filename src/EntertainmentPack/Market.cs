namespace EntertainmentPack;

using RoR2; using UnityEngine; using UnityEngine.SceneManagement;
using System; using System.Collections.Generic;

/// <summary>
/// A class, so a trade marks the market's own row completed. Buying means the player sells one
/// owned copy to a buyer, who pays Price into debit without passing uint.MaxValue; otherwise the
/// player buys and debit must cover Price.
/// </summary>
public sealed class MarketListing {
    public readonly int Item; public readonly MarketRarity Rarity; public readonly uint Price; public bool Completed{get;private set;}
    public MarketListing(int item,MarketRarity rarity,uint price,bool completed){Item=item;Rarity=rarity;Price=price;Completed=completed;}
    public bool CanTrade(bool buying,uint debit,int owned)=>!Completed&&(buying?owned>=1&&Price<=uint.MaxValue-debit:debit>=Price);
    public bool TryTrade(bool buying,uint debit,int owned,out uint newDebit){newDebit=debit;if(!CanTrade(buying,debit,owned))return false;newDebit=buying?debit+Price:debit-Price;Completed=true;return true;}
}
public static class MarketRules {
    /// <summary>
    /// The market sells only white and green items; legendary and yellow ones are only bought.
    /// </summary>
    public static bool CanSellToPlayer(MarketRarity rarity)=>rarity==MarketRarity.White||rarity==MarketRarity.Green;
    /// <summary>
    /// No rarity and a blank query match everything; the query is a case-insensitive part of the name.
    /// </summary>
    public static bool Matches(MarketListing listing,MarketRarity? rarity,string query,string itemName)=>(rarity==null||listing.Rarity==rarity)&&(string.IsNullOrWhiteSpace(query)||itemName.IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0);
}

/// <summary>
/// Per-player stock kept on the master like ArcadeBank. Crafting, CraftVariants and CraftRolls
/// share one index, and the rolls stay unslotted until bought.
/// </summary>
internal sealed class ArcadeMarket:MonoBehaviour{
    internal uint Revision=1;
    internal MarketListing[] Buying=Array.Empty<MarketListing>(),Selling=Array.Empty<MarketListing>(),Crafting=Array.Empty<MarketListing>();
    internal int[] CraftVariants=Array.Empty<int>();
    internal PinkRoll[] CraftRolls=Array.Empty<PinkRoll>();
    int scene=-1;
    /// <summary>
    /// One normal chest: the Portable Computer's price, and the basis the server scales Clippy's from.
    /// </summary>
    internal uint ChestPrice=>RunDifficulty.NormalChestCost;
    internal static ArcadeMarket For(ArcadeActor actor)=>For(actor.Body.master);
    internal static ArcadeMarket For(CharacterMaster master){var market=master.GetComponent<ArcadeMarket>();if(!market)market=master.gameObject.AddComponent<ArcadeMarket>();market.Ensure();return market;}
    /// <summary>
    /// Chest prices an item of each rarity is worth: a small chest, a large chest, a legendary
    /// chest, and a yellow between the last two.
    /// </summary>
    static readonly double[] multipliers={1,2,16,4};
    static MarketRarity? Rarity(ItemTier tier)=>tier==ItemTier.Tier1?MarketRarity.White:tier==ItemTier.Tier2?MarketRarity.Green:tier==ItemTier.Tier3?MarketRarity.Legendary:tier==ItemTier.Boss?MarketRarity.Yellow:(MarketRarity?)null;
    /// <summary>
    /// Runs once per active scene handle and bumps Revision, so clicks against the last stage's
    /// rows are refused. Buyers want up to 20 distinct visible items of the four rarities, the
    /// seller offers up to 5 it may sell, and Ukeletsy up to 4 pink offers on items with pink art,
    /// priced as Bonzi's builder prices a budget. The seed mixes the tick count with the instance id.
    /// </summary>
    void Ensure(){int active=SceneManager.GetActiveScene().handle;if(scene==active)return;scene=active;Revision++;var random=new System.Random(Environment.TickCount^GetInstanceID());uint chest=ChestPrice;
        var items=new List<ItemDef>();var art=new List<int>();for(int i=0;i<ItemCatalog.itemCount;i++){var def=ItemCatalog.GetItemDef((ItemIndex)i);if(!def)continue;if(!def.hidden&&!def.ContainsTag(ItemTag.WorldUnique)&&Rarity(def.tier)!=null)items.Add(def);if(HandcraftedIcons.Available(def))art.Add(i);}
        MarketListing[] Draw(int count,Func<MarketRarity,bool> sold){var pool=items.FindAll(d=>sold(Rarity(d.tier).Value));var rows=new List<MarketListing>();while(pool.Count>0&&rows.Count<count){int pick=random.Next(pool.Count);var rarity=Rarity(pool[pick].tier).Value;rows.Add(new MarketListing((int)pool[pick].itemIndex,rarity,ShopRules.Scale(chest,multipliers[(int)rarity]),false));pool.RemoveAt(pick);}return rows.ToArray();}
        Buying=Draw(20,r=>true);Selling=Draw(5,MarketRules.CanSellToPlayer);
        var crafting=new List<MarketListing>();var rolls=new List<PinkRoll>();
        // Offer throws after 32 signature collisions; that offer is left out.
        for(int n=0;n<4&&art.Count>0;n++)try{var roll=PinkItems.Offer(art[random.Next(art.Count)],random.Next(10),new[]{5,10,20}[random.Next(3)]);crafting.Add(new MarketListing(roll.BaseItem,MarketRarity.Legendary,ShopRules.Scale(chest,roll.BudgetCSV*.5),false));rolls.Add(roll);}catch(InvalidOperationException e){Debug.LogWarning("Ukeletsy offer: "+e.Message);}
        Crafting=crafting.ToArray();CraftRolls=rolls.ToArray();CraftVariants=Array.ConvertAll(CraftRolls,r=>r.Finish);}
}
