/*
 * Mirrors a per-player server bank and market into replicated fields and applies client requests
 * to them on the server. Requests come in through AcceptFinance, AcceptTerminalClick and
 * AcceptBankSync. Each handler checks that the server is active, the round matches and the
 * revision matches, then changes the ArcadeBank or ArcadeMarket attached to the player's master.
 * It then calls RefreshBank or RefreshMarket to copy that state into fields here, and
 * SetDirtyBit(1) to queue them for sending. WriteTerminal and ReadTerminal serialize those fields
 * in one fixed order that both sides must share. Revision counters let the server reject a request
 * built from an outdated view.
 */
namespace EntertainmentPack;

using RoR2; using RoR2.UI; using RoR2.Networking; using UnityEngine; using UnityEngine.Networking; using UnityEngine.SceneManagement;
using TorraRo;
using System; using System.Collections.Generic; using R2API;
public sealed class ArcadeActor : NetworkBehaviour {
    /// <summary>
    /// Client-visible copies of ArcadeBank state, set by RefreshBank on the server and by ReadBank
    /// on clients.
    /// </summary>
    internal uint Debit; internal uint Offshore; internal uint FinanceRevision;
    internal bool OffshoreReady,ShopFromBrowser,BankInitialized,BankPending;
    internal CharacterBody Body;
    internal ArcadePhase Phase;
    internal uint Round; internal uint Money;internal uint LunarCoins,VoidCoins;
    internal uint NoticeId;internal uint ShopRevision;internal bool Eliminating;
    internal bool IsShop;internal int ShopKeeper;
    internal bool TerminalProxy,TerminalPortable;internal ComputerShrine TerminalSource;internal int TerminalScene;
    internal uint MarketRevision,MarketChestPrice;
    internal string BankStatus="";
    internal int[] DroneStock=Array.Empty<int>();
    internal uint[] DronePrices=Array.Empty<uint>();
    /// <summary>
    /// Copies the bank into the replicated fields, reducing the pending transfer to a flag, and
    /// prices every stocked drone slot again on each call.
    /// </summary>
    void RefreshBank(){var bank=ArcadeBank.For(this);Debit=bank.Debit;Offshore=bank.Offshore;FinanceRevision=bank.Revision;OffshoreReady=bank.OffshoreReady;BankInitialized=bank.Initialized;BankPending=bank.Pending!=null;BankStatus=bank.Error;
        DroneStock=bank.Drones;DronePrices=new uint[DroneStock.Length];for(int i=0;i<DroneStock.Length;i++)DronePrices[i]=DroneStore.Price(DroneStock[i]);}
    /// <summary>
    /// Pending off-shore saves lock the shop only when it is paid from the browser's debit balance,
    /// not from the wallet.
    /// </summary>
    bool ShopBankLocked=>ShopFromBrowser&&ArcadeBank.For(this).Pending!=null;
    uint ShopFunds=>ShopFromBrowser?ArcadeBank.For(this).Debit:Body.master.money;
    void PayShop(uint amount){if(ShopFromBrowser){var bank=ArcadeBank.For(this);bank.Debit-=amount;bank.Revision++;RefreshBank();}else Body.master.money-=amount;}
    /// <summary>
    /// Checks headroom so a credit cannot wrap around; with funds of 4294967000, a payout of 400 is
    /// refused because only 295 fits.
    /// </summary>
    bool CanShopPayout(uint amount)=>amount<=uint.MaxValue-ShopFunds;
    void ShopCredit(uint amount){
        if(ShopFromBrowser){var bank=ArcadeBank.For(this);bank.Debit+=amount;bank.Revision++;RefreshBank();}
        else Body.master.money+=amount;}
    internal void AcceptFinance(uint round,uint revision,byte operation,uint amount){
        // Operation 20 is the only one accepted outside the Browser phase, and every operation
        // must carry the current Round.
        if(!NetworkServer.active||!Body||!Body.master||!Body.healthComponent.alive||Eliminating||(Phase!=ArcadePhase.Browser&&operation!=20)||Round!=round)return;
        bool terminal=TerminalProxy;
        if(terminal&&(Phase!=ArcadePhase.Browser||!ComputerTerminals.ValidSession(this)))return;
        // While a save is in flight, or when the client saw an older revision, nothing is applied;
        // the current state is resent so the client resynchronizes.
        var bank=ArcadeBank.For(this);if(bank.Pending!=null||revision!=bank.Revision){RefreshBank();SetDirtyBit(1);return;}
        // Deposits the whole wallet, capped by the debit headroom; a wallet of 500 against a debit
        // of uint.MaxValue-200 moves 200.
        if(operation==20)bank.Transfer(this,BankTransfer.WalletToDebit,BankRules.WalletDepositAmount(Body.master.money,bank.Debit));
        else if(operation<=4)bank.Transfer(this,(BankTransfer)operation,amount);
        else if(operation>=10&&operation<14){int slot=operation-10;if(slot>=bank.Drones.Length)return;int droneIndex=bank.Drones[slot];uint price=DroneStore.Price(droneIndex);if(bank.Debit<price){bank.Error="INSUFFICIENT DEBIT FUNDS";RefreshBank();SetDirtyBit(1);return;}try{if(!DroneStore.Deliver(this,droneIndex)){bank.Error="DRONE DELIVERY UNAVAILABLE";}else{bank.Debit-=price;bank.Revision++;bank.Error="DRONE DELIVERED";}}catch(Exception exception){bank.Error="DRONE DELIVERY UNAVAILABLE";Debug.LogError("TORRARO drones: "+exception.Message);}}
        else return;
        // Runs after every accepted operation, so a newly queued off-shore save is sent at once,
        // and the wallet copy picks up any change.
        bank.Tick(this);Money=Body.master.money;RefreshBank();SetDirtyBit(1);
    }
    /// <summary>
    /// Marks the actor dirty only when the revision or the debit actually moved, to avoid resending
    /// unchanged state every refresh.
    /// </summary>
    void TickBank(){var bank=ArcadeBank.For(this);bank.Tick(this);if(FinanceRevision!=bank.Revision||Debit!=bank.Debit){RefreshBank();SetDirtyBit(1);}}
    internal void AcceptBankSync(FinanceMessage input){
        if(!NetworkServer.active||!Body||!Body.master)return;var bank=ArcadeBank.For(this);
        // The first 200 message initializes off-shore state once; later 200 messages are ignored
        // because Initialized stays set. A failed load leaves Offshore at 0 and blocks off-shore
        // transfers.
        if(input.Operation==200&&!bank.Initialized){bank.Initialized=true;bank.OffshoreReady=input.Success;bank.Offshore=input.Success?input.Amount:0;bank.Generation=input.Generation;bank.Revision++;if(!input.Success)bank.Error="OFF-SHORE SAVE UNAVAILABLE";}
        else if(input.Operation==202||input.Operation==203)bank.Acknowledge(this,input);
        RefreshBank();Money=Body.master.money;SetDirtyBit(1);
    }
    /// <summary>
    /// Field order must match ReadBank exactly. The drone count is written as a single byte.
    /// </summary>
    void WriteBank(NetworkWriter writer){writer.Write(Debit);writer.Write(Offshore);writer.Write(FinanceRevision);writer.Write(OffshoreReady);writer.Write(BankInitialized);writer.Write(BankPending);writer.Write(BankStatus);writer.Write(ShopFromBrowser);writer.Write((byte)DroneStock.Length);for(int i=0;i<DroneStock.Length;i++){writer.Write(DroneStock[i]);writer.Write(DronePrices[i]);}}
    void ReadBank(NetworkReader reader){Debit=reader.ReadUInt32();Offshore=reader.ReadUInt32();FinanceRevision=reader.ReadUInt32();OffshoreReady=reader.ReadBoolean();BankInitialized=reader.ReadBoolean();BankPending=reader.ReadBoolean();BankStatus=reader.ReadString();ShopFromBrowser=reader.ReadBoolean();int count=reader.ReadByte();DroneStock=new int[count];DronePrices=new uint[count];for(int i=0;i<count;i++){DroneStock[i]=reader.ReadInt32();DronePrices[i]=reader.ReadUInt32();}}
    void ChangePhase(ArcadePhase phase,float duration){Phase=phase;SetDirtyBit(1);}
    void RefreshBrowser(){RefreshBank();RefreshMarket();SetDirtyBit(1);}
    /// <summary>
    /// A missing master or user reports zero for the matching currency instead of failing.
    /// </summary>
    void SyncCurrency(){Money=(uint)(Body.master?Body.master.money:0);var user=PlayerSupport.User(Body);LunarCoins=(uint)(user?user.lunarCoins:0);VoidCoins=(uint)(Body.master?Body.master.voidCoins:0);}
    /// <summary>
    /// Forwards to the terminal handler, passing the market revision as the revision that is
    /// checked.
    /// </summary>
    internal void AcceptClick(uint round,int tile,uint notice=0,uint shopRevision=0,uint marketRevision=0)=>AcceptTerminalClick(round,tile,marketRevision);
    internal void AcceptControl(CursorControl input){ }
    /// <summary>
    /// A terminal proxy is identified by its body's network id, so messages route to the player
    /// instead of to this object.
    /// </summary>
    internal NetworkInstanceId SessionId=>TerminalProxy?Body.netId:netId;
    internal bool InputAuthority=>TerminalProxy?Body&&PlayerSupport.User(Body)!=null&&PlayerSupport.User(Body).localUser!=null:hasAuthority;
    /// <summary>
    /// Incrementing Round makes requests tagged with an earlier round fail the Round check in
    /// AcceptFinance.
    /// </summary>
    internal void OpenTerminalBrowser(){if(!NetworkServer.active||!Body||!Body.healthComponent.alive)return;IsShop=false;RefreshBrowser();SyncCurrency();Round++;ChangePhase(ArcadePhase.Browser,float.PositiveInfinity);}
    internal void RefreshTerminal(){TickBank();SyncCurrency();if(Phase==ArcadePhase.Browser)RefreshBrowser();}
    /// <summary>
    /// Tile codes: -11 closes the session. -1400 to -1463 send toolbar index 0 to 63, so -1405
    /// gives 5. -1260 to -1339 send cursor index 0 to 79. -1250 buys one ClippyItem from debit,
    /// priced by ShopRules.Scale on the normal chest cost with factor 2, and only when no save is
    /// pending and none is owned. Every other tile goes to AcceptMarket.
    /// </summary>
    internal void AcceptTerminalClick(uint round,int tile,uint revision){if(!ComputerTerminals.ValidSession(this)||!ComputerRules.Command(Body.healthComponent.alive,Phase==ArcadePhase.Browser,Round,round,tile))return;if(tile==-11){ComputerTerminals.CloseServer(this);return;}if(tile<=-1400&&tile>-1464){ToolbarCatalog.Command(this,-1400-tile);return;}if(tile<=-1260&&tile>-1340){CursorCatalog.Command(this,-1260-tile);return;}if(tile==-1250){var bank=ArcadeBank.For(this);uint price=ShopRules.Scale(RunDifficulty.NormalChestCost,2);if(bank.Pending==null&&bank.Debit>=price&&Body.inventory.GetItemCountPermanent(ClippyItem.Definition.itemIndex)==0){bank.Debit-=price;bank.Revision++;Body.inventory.GiveItemPermanent(ClippyItem.Definition.itemIndex,1);RefreshBrowser();SetDirtyBit(1);}return;}AcceptMarket(tile,revision);}
    internal void WriteTerminal(NetworkWriter writer){writer.Write(Phase==ArcadePhase.Browser);writer.Write(TerminalPortable);writer.Write(Round);writer.Write(Money);writer.Write(LunarCoins);writer.Write(VoidCoins);WriteBank(writer);WriteMarket(writer);}
    /// <summary>
    /// Only Browser survives the round trip as a boolean; any other server phase reads as Waiting
    /// on clients.
    /// </summary>
    internal void ReadTerminal(NetworkReader reader){Phase=reader.ReadBoolean()?ArcadePhase.Browser:ArcadePhase.Waiting;TerminalPortable=reader.ReadBoolean();Round=reader.ReadUInt32();Money=reader.ReadUInt32();LunarCoins=reader.ReadUInt32();VoidCoins=reader.ReadUInt32();ReadBank(reader);ReadMarket(reader);}
    void RefreshMarket(){var market=ArcadeMarket.For(this);MarketRevision=market.Revision;MarketChestPrice=market.ChestPrice;MarketBuying=market.Buying;MarketSelling=market.Selling;MarketCrafting=market.Crafting;MarketCraftVariants=market.CraftVariants;MarketCraftRolls=market.CraftRolls;}
    /// <summary>
    /// Buy tiles -1000 to -1019, sell tiles -1100 to -1104 and craft tiles -1200 to -1203 map to
    /// listing indexes counted from zero, so -1102 is sell row 2. A buy removes one item from the
    /// inventory and a sell gives one. Crafting changes no inventory here and publishes through
    /// PinkItems. Selling refuses Tier3, Boss and VoidTier3 items. A stale market revision or a
    /// pending save rejects the click.
    /// </summary>
    void AcceptMarket(int tile,uint revision){if(!NetworkServer.active||Phase!=ArcadePhase.Browser||!Body.inventory||!Body.master)return;var market=ArcadeMarket.For(this);if(revision!=market.Revision)return;if(tile==-1251){BuyPortableComputer(market);return;}bool buy=tile<=-1000&&tile>-1020,sell=tile<=-1100&&tile>-1105,craft=tile<=-1200&&tile>-1204;if(!buy&&!sell&&!craft)return;int listingIndex=buy?-1000-tile:craft?-1200-tile:-1100-tile;var rows=buy?market.Buying:craft?market.Crafting:market.Selling;if(listingIndex<0||listingIndex>=rows.Length)return;var listing=rows[listingIndex];var index=(ItemIndex)listing.Item;var itemDef=ItemCatalog.GetItemDef(index);if(!itemDef)return;if(sell&&(!MarketRules.CanSellToPlayer(listing.Rarity)||itemDef.tier==ItemTier.Tier3||itemDef.tier==ItemTier.Boss||itemDef.tier==ItemTier.VoidTier3))return;int owned=Body.inventory.GetItemCountPermanent(index);var bank=ArcadeBank.For(this);if(bank.Pending!=null)return;uint newDebit;if(craft){if(!PinkItems.Purchase(Body.master,listing,market.CraftRolls[listingIndex],bank.Debit,out newDebit))return;}else if(!listing.TryTrade(buy,bank.Debit,owned,out newDebit))return;bank.Debit=newDebit;bank.Revision++;if(buy)Body.inventory.RemoveItemPermanent(index,1);else if(!craft)Body.inventory.GiveItemPermanent(index,1);RefreshBank();RefreshMarket();SetDirtyBit(1);if(craft)PinkItems.Publish(Body.master);}
    /// <summary>
    /// Charges first, then refunds in the finally block if delivery returned false or threw; an
    /// exception still propagates after the refund. Purchase is refused when the computer is
    /// already equipped.
    /// </summary>
    void BuyPortableComputer(ArcadeMarket market){var bank=ArcadeBank.For(this);if(bank.Pending!=null||bank.Debit<market.ChestPrice||!PortableComputer.Definition||Body.inventory.currentEquipmentIndex==PortableComputer.Definition.equipmentIndex)return;uint cost=market.ChestPrice;bank.Debit-=cost;bank.Revision++;bool delivered=false;try{delivered=PortableComputer.Deliver(Body);}finally{if(!delivered){bank.Debit+=cost;bank.Revision++;}RefreshBank();RefreshMarket();SetDirtyBit(1);}}
    /// <summary>
    /// Variants and rolls are written without their own counts. The reader sizes both from the
    /// crafting listing count, so each array must hold exactly one entry per crafting listing.
    /// </summary>
    void WriteMarket(NetworkWriter writer){void Listings(MarketListing[] rows){writer.Write((byte)rows.Length);foreach(var m in rows){writer.Write(m.Item);writer.Write((byte)m.Rarity);writer.Write(m.Price);writer.Write(m.Completed);}}writer.Write(MarketRevision);writer.Write(MarketChestPrice);Listings(MarketBuying);Listings(MarketSelling);Listings(MarketCrafting);foreach(int variant in MarketCraftVariants)writer.Write((byte)variant);foreach(var roll in MarketCraftRolls)PinkItems.WriteRoll(writer,roll);}
    void ReadMarket(NetworkReader reader){MarketListing[] Listings(){int n=reader.ReadByte();var r=new MarketListing[n];for(int i=0;i<n;i++)r[i]=new MarketListing(reader.ReadInt32(),(MarketRarity)reader.ReadByte(),reader.ReadUInt32(),reader.ReadBoolean());return r;}MarketRevision=reader.ReadUInt32();MarketChestPrice=reader.ReadUInt32();MarketBuying=Listings();MarketSelling=Listings();MarketCrafting=Listings();MarketCraftVariants=new int[MarketCrafting.Length];for(int i=0;i<MarketCraftVariants.Length;i++)MarketCraftVariants[i]=reader.ReadByte();MarketCraftRolls=new PinkRoll[MarketCrafting.Length];for(int i=0;i<MarketCraftRolls.Length;i++)MarketCraftRolls[i]=PinkItems.ReadRoll(reader);}
    /// <summary>
    /// Replicated market rows, replaced by RefreshMarket on the server and by ReadMarket on
    /// clients.
    /// </summary>
    internal MarketListing[] MarketBuying=Array.Empty<MarketListing>();
    internal MarketListing[] MarketSelling=Array.Empty<MarketListing>();
    internal MarketListing[] MarketCrafting=Array.Empty<MarketListing>();
    internal int[] MarketCraftVariants=Array.Empty<int>();
    internal PinkRoll[] MarketCraftRolls=Array.Empty<PinkRoll>();
}
