/*
 * Keeps money in three balances: the wallet, the debit account and an off-shore account saved to
 * disk, with deposits into off-shore priced at a rate that rises as the balance grows. BankRules
 * holds the pure arithmetic. BankStore holds one hashed, generation-numbered file per owner.
 * ArcadeBank holds the live per-master state. Wallet and debit moves apply at once. Off-shore
 * moves charge their cost up front and wait as a BankPending, which Tick resends until Acknowledge
 * commits it on 202 or refunds it otherwise. Transaction ids and generations make a resent save
 * succeed without applying it twice.
 */
namespace EntertainmentPack;

using System; using System.Collections.Generic; using System.Globalization; using System.IO; using System.Security.Cryptography; using System.Text;

public readonly struct BankBalances {
    public readonly uint Wallet, Debit, Offshore;
    public BankBalances(uint wallet,uint debit,uint offshore){Wallet=wallet;Debit=debit;Offshore=offshore;}
}
public static class BankRules {
    public static uint WalletDepositAmount(uint wallet,uint debit)=>Math.Min(wallet,uint.MaxValue-debit);
    /// <summary>
    /// The per-unit price starts at 100 and grows by a tenth, rounded up, for each full hundred
    /// already held: a balance of 250 gives 100, then 110, then 121. A result above uint.MaxValue
    /// acts as an out-of-range marker.
    /// </summary>
    public static ulong Rate(uint balance){ulong r=100;uint tiers=balance/100;for(uint i=0;i<tiers&&r<=uint.MaxValue;i++)r=(r*11+9)/10;return Math.Min(uint.MaxValue+1UL,r);}
    /// <summary>
    /// Prices each unit at the rate of the hundred-block it lands in. For balance 250 and amount
    /// 80: 50 units at 121 cost 6050, then the rate becomes 134 and 30 units add 4020, for 10070.
    /// ulong.MaxValue means the result is unpayable.
    /// </summary>
    public static ulong Quote(uint balance,uint amount){
        if(amount>uint.MaxValue-balance)return ulong.MaxValue;
        ulong rate=Rate(balance),cost=0;uint level=balance,remaining=amount;
        while(remaining>0){if(rate>uint.MaxValue)return ulong.MaxValue;
            uint portion=Math.Min(remaining,100-level%100);cost=checked(cost+(ulong)portion*rate);
            if(cost>uint.MaxValue)return ulong.MaxValue;remaining-=portion;level+=portion;
            if(remaining>0)rate=(rate*11+9)/10;}
        return cost;
    }
    /// <summary>
    /// Off-shore deposits debit the quoted cost but credit only the amount, while the other
    /// directions move one-for-one. A zero amount or any failure leaves next equal to old.
    /// </summary>
    public static bool Transfer(BankBalances old,BankTransfer direction,uint amount,out BankBalances next){
        next=old;if(amount==0)return false;uint w=old.Wallet,d=old.Debit,o=old.Offshore;bool ok;
        switch(direction){
        case BankTransfer.WalletToDebit:ok=Move(ref w,ref d,amount,amount);break;
        case BankTransfer.DebitToWallet:ok=Move(ref d,ref w,amount,amount);break;
        case BankTransfer.OffshoreToDebit:ok=Move(ref o,ref d,amount,amount);break;
        case BankTransfer.WalletToOffshore:case BankTransfer.DebitToOffshore:ulong cost=Quote(o,amount);if(cost>uint.MaxValue)return false;ok=direction==BankTransfer.WalletToOffshore?Move(ref w,ref o,(uint)cost,amount):Move(ref d,ref o,(uint)cost,amount);break;
        default:return false;}
        if(ok)next=new BankBalances(w,d,o);return ok;
    }
    /// <summary>
    /// Binary search for the largest amount Transfer accepts, in about 32 steps, assuming
    /// acceptance is monotonic in the amount; it returns 0 when nothing fits.
    /// </summary>
    public static uint Maximum(BankBalances balances,BankTransfer direction){
        ulong low=0,high=uint.MaxValue;
        while(low<high){ulong middle=(low+high+1)/2;if(Transfer(balances,direction,(uint)middle,out _))low=middle;else high=middle-1;}
        return (uint)low;
    }
    /// <summary>
    /// Changes neither balance when the source is short or the destination would overflow.
    /// </summary>
    internal static bool Move(ref uint from,ref uint to,uint cost,uint received){
        if(from<cost||received>uint.MaxValue-to)return false;
        from-=cost;to+=received;return true;
    }
}
public static class DroneShopRules {
    /// <summary>
    /// Returns empty unless 0 is available and there are at least three other distinct drones.
    /// Otherwise slot 0 is always drone 0, followed by three random distinct others, so available
    /// {0,2,5,7,9} yields 0 plus three of the four.
    /// </summary>
    public static int[] Stock(int[] available,Random random){
        var pool=new List<int>();foreach(int drone in available)if(drone!=0&&!pool.Contains(drone))pool.Add(drone);
        if(Array.IndexOf(available,0)<0||pool.Count<3)return Array.Empty<int>();
        var stock=new List<int>{0};
        while(pool.Count>0&&stock.Count<4){int pick=random.Next(pool.Count);stock.Add(pool[pick]);pool.RemoveAt(pick);}
        return stock.ToArray();
    }
    /// <summary>
    /// Multiplies by 1.5 and rounds up in 64-bit arithmetic, so 25 becomes 38.
    /// </summary>
    public static uint Price(uint normal)=>(uint)Math.Min(uint.MaxValue,(normal*3UL+1)/2);
}
public readonly struct BankSave {
    public readonly uint Balance; public readonly string Transaction; public readonly ulong Generation;
    public BankSave(uint balance,string transaction,ulong generation=0){Balance=balance;Transaction=transaction;Generation=generation;}
}
public sealed class BankStore {
    readonly string directory;
    public BankStore(string directory){this.directory=directory;}
    static string Hash(string value){using(var sha=SHA256.Create())return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value))).Replace("-","").ToLowerInvariant();}
    /// <summary>
    /// Each owner's file is named by the lowercase SHA-256 hex of the owner string; an empty owner
    /// throws instead of sharing one file.
    /// </summary>
    string PathFor(string owner){if(string.IsNullOrEmpty(owner))throw new InvalidDataException("Missing account identity.");return Path.Combine(directory,Hash(owner)+".account");}
    public uint Load(string owner)=>LoadRecord(owner).Balance;
    public BankSave LoadRecord(string owner){
        // A missing file reads as a zero balance with no transaction and generation 0.
        string path=PathFor(owner);if(!File.Exists(path))return new BankSave(0,"",0);
        string[] lines=File.ReadAllLines(path);
        bool v1=lines.Length==4&&lines[0]=="AURELIONITE-1",v2=lines.Length==5&&lines[0]=="AURELIONITE-2",v3=lines.Length==6&&lines[0]=="AURELIONITE-3";
        // Format 1, 2 and 3 files have 4, 5 and 6 lines. The owner line must equal the Base64 of
        // the owner, and the last line must equal the hash of all earlier lines joined by
        // newlines. Any mismatch throws, which leaves the file unchanged.
        if(!v1&&!v2&&!v3||lines[1]!=Convert.ToBase64String(Encoding.UTF8.GetBytes(owner))||!uint.TryParse(lines[2],NumberStyles.None,CultureInfo.InvariantCulture,out uint balance)||lines[lines.Length-1]!=Hash(string.Join("\n",lines,0,lines.Length-1)))
            throw new InvalidDataException("Bank account data is invalid; original save retained.");
        ulong generation=0;
        if(v3&&!ulong.TryParse(lines[3],NumberStyles.None,CultureInfo.InvariantCulture,out generation))throw new InvalidDataException("Invalid bank revision.");
        // Only format 3 stores a generation, and format 1 has no transaction line.
        return new BankSave(balance,v3?lines[4]:v2?lines[3]:"",generation);
    }
    /// <summary>
    /// Compare-and-swap write. A transaction already on file reports success only if the stored
    /// balance and generation match, so a repeated send does not write twice. Otherwise the stored
    /// balance and generation must equal what the caller expected, and the save bumps the
    /// generation. The Guid "N" check accepts only 32 hex digits.
    /// </summary>
    public bool Apply(string owner,uint expected,uint balance,string transaction,ulong generation){
        if(generation==ulong.MaxValue||!Guid.TryParseExact(transaction,"N",out _))return false;
        var saved=LoadRecord(owner);
        if(saved.Transaction==transaction)return saved.Balance==balance&&saved.Generation==generation+1;
        if(saved.Balance!=expected||saved.Generation!=generation)return false;
        Save(owner,balance,transaction,generation+1);return true;
    }
    /// <summary>
    /// Writes and flushes a staging file, then swaps it in with File.Replace, keeping a .backup, or
    /// moves it into place on first save; the finally block removes any leftover staging file.
    /// </summary>
    public void Save(string owner,uint balance,string transaction="",ulong generation=0){
        string path=PathFor(owner);Directory.CreateDirectory(directory);
        string body=string.Join("\n","AURELIONITE-3",Convert.ToBase64String(Encoding.UTF8.GetBytes(owner)),balance.ToString(CultureInfo.InvariantCulture),generation.ToString(CultureInfo.InvariantCulture),transaction);
        string staging=path+".staging";
        try{
            using(var stream=new FileStream(staging,FileMode.Create,FileAccess.Write,FileShare.None)){byte[] bytes=Encoding.UTF8.GetBytes(body+"\n"+Hash(body)+"\n");stream.Write(bytes,0,bytes.Length);stream.Flush(true);}
            if(File.Exists(path)){File.Replace(staging,path,path+".backup");return;}
            File.Move(staging,path);
        }
        finally{if(File.Exists(staging))File.Delete(staging);}
    }
}

/// <summary>
/// SendAt starts at 0 so the first Tick sends at once, and Id uses the "N" form that
/// BankStore.Apply requires.
/// </summary>
internal sealed class BankPending { internal BankTransfer Direction; internal uint Amount,Before,After,Cost; internal ulong Generation; internal string Id=Guid.NewGuid().ToString("N");internal float SendAt; }
public sealed class FinanceMessage:UnityEngine.Networking.MessageBase{public UnityEngine.Networking.NetworkInstanceId BodyId;public uint Round,Revision,Amount,Before;public string Transaction="";public bool Success;public ulong Generation;public byte Operation;
/// <summary>
/// Field order must match Deserialize.
/// </summary>
public override void Serialize(UnityEngine.Networking.NetworkWriter writer){writer.Write(BodyId);writer.Write(Round);writer.Write(Revision);writer.Write(Operation);writer.Write(Amount);writer.Write(Before);writer.Write(Transaction);writer.Write(Success);writer.Write(Generation);}
public override void Deserialize(UnityEngine.Networking.NetworkReader reader){BodyId=reader.ReadNetworkId();Round=reader.ReadUInt32();Revision=reader.ReadUInt32();Operation=reader.ReadByte();Amount=reader.ReadUInt32();Before=reader.ReadUInt32();Transaction=reader.ReadString();Success=reader.ReadBoolean();Generation=reader.ReadUInt64();}}

/// <summary>
/// One per player master, created on demand by For.
/// </summary>
internal sealed class ArcadeBank:UnityEngine.MonoBehaviour{
    internal uint Debit,Offshore;
    internal ulong Generation;
    internal bool OffshoreReady,Initialized;
    internal BankPending Pending;
    internal uint Revision=1;
    internal string Error="";
    internal int[] Drones=Array.Empty<int>();
    int scene=-1;
    internal static ArcadeBank For(ArcadeActor actor){var bank=actor.Body.master.GetComponent<ArcadeBank>();if(!bank)bank=actor.Body.master.gameObject.AddComponent<ArcadeBank>();bank.Ensure();return bank;}
    /// <summary>
    /// A new active scene re-rolls the drone stock and bumps Revision, so requests built before the
    /// scene change fail their revision check.
    /// </summary>
    void Ensure(){int active=UnityEngine.SceneManagement.SceneManager.GetActiveScene().handle;if(scene==active)return;scene=active;Revision++;var available=new List<int>();for(int i=0;i<DroneStore.Products.Length;i++)if(DroneStore.Products[i].Master)available.Add(i);
        Drones=DroneShopRules.Stock(available.ToArray(),new Random(Environment.TickCount^GetInstanceID()));}
    /// <summary>
    /// Returns false while a save is pending, so only one off-shore transfer can be in flight.
    /// </summary>
    internal bool Transfer(ArcadeActor actor,BankTransfer direction,uint amount){
        if(Pending!=null)return false;
        bool save=direction==BankTransfer.OffshoreToDebit||direction==BankTransfer.WalletToOffshore||direction==BankTransfer.DebitToOffshore;
        if(save&&!OffshoreReady){Error="OFF-SHORE SAVE UNAVAILABLE";return false;}
        // A failed transfer still bumps Revision, so the error status reaches the client.
        if(!BankRules.Transfer(new BankBalances(actor.Body.master.money,Debit,Offshore),direction,amount,out var next)){Error="TRANSFER COULD NOT BE COMPLETED";Revision++;return false;}
        if(!save){actor.Body.master.money=next.Wallet;Debit=next.Debit;Revision++;Error="TRANSFER COMPLETE";return true;}
        // Only the cost is taken here. The off-shore balance, and the debit credit for
        // withdrawals, change only in Acknowledge after the save is confirmed.
        uint cost=direction==BankTransfer.OffshoreToDebit?0:(uint)BankRules.Quote(Offshore,amount);
        Pending=new BankPending{Direction=direction,Amount=amount,Before=Offshore,After=next.Offshore,Cost=cost,Generation=Generation};
        if(direction==BankTransfer.WalletToOffshore)actor.Body.master.money-=cost;
        if(direction==BankTransfer.DebitToOffshore)Debit-=cost;
        Revision++;Error="SAVING OFF-SHORE TRANSFER...";return true;
    }
    /// <summary>
    /// Resends the save request every 2 unscaled seconds until an acknowledgement clears Pending.
    /// </summary>
    internal void Tick(ArcadeActor actor){var bank=Pending;if(bank==null||UnityEngine.Time.unscaledTime<bank.SendAt)return;bank.SendAt=UnityEngine.Time.unscaledTime+2;ArcadeNetwork.SaveBank(actor,new FinanceMessage{BodyId=actor.SessionId,Operation=201,Before=bank.Before,Amount=bank.After,Transaction=bank.Id,Generation=bank.Generation});}
    /// <summary>
    /// Acknowledgements for any other transaction id are ignored.
    /// </summary>
    internal void Acknowledge(ArcadeActor actor,FinanceMessage input){
        var bank=Pending;if(bank==null||bank.Id!=input.Transaction)return;
        if(input.Operation==202){Offshore=bank.After;Generation=bank.Generation+1;if(bank.Direction==BankTransfer.OffshoreToDebit)Debit+=bank.Amount;Error="TRANSFER COMPLETE";}
        else{if(bank.Direction==BankTransfer.WalletToOffshore)actor.Body.master.money=(uint)Math.Min(uint.MaxValue,(ulong)actor.Body.master.money+bank.Cost);if(bank.Direction==BankTransfer.DebitToOffshore)Debit+=bank.Cost;Error="OFF-SHORE SAVE FAILED; TRANSFER CANCELLED";OffshoreReady=false;}
        Pending=null;Revision++;}
}
