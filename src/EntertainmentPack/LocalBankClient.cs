namespace EntertainmentPack;

using RoR2; using UnityEngine;
using System; using System.Collections.Generic; using System.IO;

/// <summary>
/// The local player's side of the off-shore account. The .account file stays on this machine
/// beside the Bonzi collection, keyed by the local user's profile file.
/// </summary>
internal static class LocalBankClient {
    static BankStore Store=>new(Path.Combine(Application.persistentDataPath,"MicroGamer","Bank"));
    static readonly HashSet<ArcadeActor> loaded=new();
    static string Owner(ArcadeActor actor)=>PlayerSupport.User(actor.Body)?.localUser?.userProfile?.fileName;
    /// <summary>
    /// Sends the stored balance once per session of a local player whose bank is not yet
    /// initialized. A load that throws (no profile, a damaged file) is sent as a failure, which
    /// turns off-shore off for the run.
    /// </summary>
    internal static void Tick(){loaded.RemoveWhere(a=>!a);foreach(var user in NetworkUser.readOnlyLocalPlayersList){var body=user?user.GetCurrentBody():null;var actor=ComputerTerminals.Resolve(body?body.gameObject:null);if(!actor||actor.BankInitialized||!loaded.Add(actor))continue;
        var input=new FinanceMessage{BodyId=actor.SessionId,Operation=200};try{var record=Store.LoadRecord(Owner(actor));input.Success=true;input.Amount=record.Balance;input.Generation=record.Generation;}catch(Exception e){Debug.LogWarning("Off-shore account load: "+e.Message);}
        ArcadeNetwork.BankSync(actor,input);}}
    /// <summary>
    /// Applies operation 201 as a compare-and-swap and answers 202 when stored, 203 otherwise, with
    /// the same transaction id.
    /// </summary>
    internal static void Save(ArcadeActor actor,FinanceMessage input){bool saved=false;try{saved=Store.Apply(Owner(actor),input.Before,input.Amount,input.Transaction,input.Generation);}catch(Exception e){Debug.LogWarning("Off-shore account save: "+e.Message);}
        ArcadeNetwork.BankSync(actor,new FinanceMessage{BodyId=actor.SessionId,Operation=(byte)(saved?202:203),Transaction=input.Transaction});}
    internal static void Clear()=>loaded.Clear();
}
