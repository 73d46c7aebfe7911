/*
 * Keeps a per-player parts collection on the server, mirrors it to each owning client, and steers
 * a body away from living players over the ground node graph. Clients send their saved collection
 * as a load command. Accept checks each command's run, and for most operations also the revision
 * and a rate limit, then changes the BuddyBook, and Publish sends a BuddySnapshot back. A snapshot
 * with SavePending makes the client write its permanent parts to disk and send an acknowledgement
 * that clears the flag. Tick registers handlers, drives periodic loads and publishing, and wipes
 * all state when the run changes.
 */
using BepInEx.Configuration;
using BepInEx;
using MonoMod.Cil;
using RoR2;
using RoR2.Navigation;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace EntertainmentPack {
 /// <summary>
 /// Open-instance delegate to NodeGraph.GetLinkNeedsJump found by reflection; if the method isn't
 /// found it stays null, and the search below then lets jump links through.
 /// </summary>
 internal static class BuddyFleeNavigation{static readonly System.Func<NodeGraph,NodeGraph.LinkIndex,HullMask,bool>needsJump=typeof(NodeGraph).GetMethod("GetLinkNeedsJump",new[]{typeof(NodeGraph.LinkIndex),typeof(HullMask)})?.CreateDelegate(typeof(System.Func<NodeGraph,NodeGraph.LinkIndex,HullMask,bool>))as System.Func<NodeGraph,NodeGraph.LinkIndex,HullMask,bool>;
  /// <summary>
  /// Returns a flat unit direction away from living players, or zero when none are alive. fallback
  /// weights each away vector by inverse squared distance, so the nearest players count most. A
  /// breadth-first search over Human-hull, jump-free links (depth under 6, at most 96 nodes seen)
  /// scores each node by squared distance to the nearest player minus a tenth of its distance from
  /// body. For example, a node 10 units from a player and 5 from body scores 100-0.5=99.5. It keeps
  /// the first hop toward the best node, skipping hops within 1 unit.
  /// </summary>
  internal static Vector3 Away(CharacterBody body){var players=new List<Vector3>();Vector3 fallback=Vector3.zero;foreach(NetworkUser user in NetworkUser.readOnlyInstancesList){var other=user.GetCurrentBody();if(other&&other.healthComponent.alive){players.Add(other.footPosition);Vector3 away=body.footPosition-other.footPosition;away.y=0;fallback+=away.normalized/Mathf.Max(1,away.sqrMagnitude);}}fallback.y=0;fallback.Normalize();if(players.Count==0)return Vector3.zero;float Score(Vector3 point){float nearest=float.MaxValue;foreach(Vector3 player in players)nearest=Mathf.Min(nearest,(point-player).sqrMagnitude);return nearest;}var groundNodes=SceneInfo.instance?SceneInfo.instance.groundNodes:null;if(!groundNodes)return fallback;var start=groundNodes.FindClosestNode(body.footPosition,HullClassification.Human);if(!groundNodes.GetNodePosition(start,out Vector3 startPosition))return fallback;var open=new Queue<Step>();var seen=new HashSet<NodeGraph.NodeIndex>{start};open.Enqueue(new Step(start,startPosition,0));float best=float.MinValue;Vector3 first=body.footPosition+fallback*4;while(open.Count>0){var current=open.Dequeue();if(current.Depth>=6)continue;foreach(var link in groundNodes.GetActiveNodeLinks(current.Node)){if(seen.Count>=96||!groundNodes.IsLinkSuitableForHull(link,HullClassification.Human)||(needsJump?.Invoke(groundNodes,link,HullMask.Human)??false))continue;var neighbor=groundNodes.GetLinkEndNode(link);if(!seen.Add(neighbor)||!groundNodes.GetNodePosition(neighbor,out Vector3 point))continue;var heading=current.Depth==0?point:current.First;float score=Score(point)-Vector3.Distance(body.footPosition,point)*0.1f;if(score>best&&(heading-body.footPosition).sqrMagnitude>1){best=score;first=heading;}open.Enqueue(new Step(neighbor,heading,current.Depth+1));}}Vector3 direction=first-body.footPosition;direction.y=0;return direction.sqrMagnitude>0.01f?direction.normalized:fallback;}
  /// <summary>
  /// First is the position of the first node stepped to from the start, carried unchanged down the
  /// branch so a distant best node still gives the immediate heading.
  /// </summary>
  readonly struct Step{internal readonly NodeGraph.NodeIndex Node;internal readonly Vector3 First;internal readonly int Depth;internal Step(NodeGraph.NodeIndex node,Vector3 first,int depth){Node=node;First=first;Depth=depth;}}
 }

 /// <summary>
 /// Server-side state for one master. Revision starts at 1 and rises on each visible change, and
 /// commands carrying an older revision are dropped. SavePending blocks further commands until the
 /// client confirms the disk write.
 /// </summary>
 internal sealed class BuddyBook {internal readonly List<BuddyPart> Parts=new();internal uint Revision=1;internal float NextAction,NextLoad;internal int Coins,Corrupted;internal bool Initialized,SavePending;internal string Status="CONNECTING COLLECTION...";}

 internal static class BuddyNetwork {
  const short Input=29130,Output=29131;
  /// <summary>
  /// books lives on the server. Views holds the latest snapshot per local master on clients. saved
  /// keeps, per profile file, the permanent parts last written, so an identical snapshot doesn't
  /// rewrite the file.
  /// </summary>
  static readonly Dictionary<NetworkInstanceId,BuddyBook> books=new();internal static readonly Dictionary<NetworkInstanceId,BuddySnapshot> Views=new();static readonly Dictionary<string,string> saved=new();static bool registered;static NetworkClient client;static Run run;static float nextSync,nextLoad;
  static BuddyStore Store => new(Path.Combine(Application.persistentDataPath,"MicroGamer","Bonzi"));
  internal static BuddyBook Book(CharacterMaster master){if(!books.TryGetValue(master.netId,out var book))books[master.netId]=book=new();return book;}
  /// <summary>
  /// The server handler is registered once per hosting session, and the flag resets when hosting
  /// stops. The client handler follows whatever client NetworkManager holds. Every 2 seconds, each
  /// local player with no initialized view resends its saved collection. Every second, the server
  /// publishes to each player with a master.
  /// </summary>
  internal static void Tick(){if(run!=Run.instance){run=Run.instance;books.Clear();Views.Clear();saved.Clear();BuddyPresentation.Clear();BuddyWorldAudio.Clear();nextLoad=0;BonziErrands.Clear();}if(NetworkServer.active&&!registered){NetworkServer.RegisterHandler(Input,Receive);registered=true;}if(!NetworkServer.active)registered=false;var active=NetworkManager.singleton?NetworkManager.singleton.client:null;if(active!=client){client?.UnregisterHandler(Output);client=active;client?.RegisterHandler(Output,Snapshot);}if(!Run.instance)return;BonziErrands.Tick();if(Time.unscaledTime>=nextLoad){nextLoad=Time.unscaledTime+2;foreach(var user in NetworkUser.readOnlyLocalPlayersList)if(user.master&&user.localUser?.userProfile!=null&&(!Views.TryGetValue(user.master.netId,out var view)||!view.Initialized))try{Send(user,new BuddyCommand{Operation=0,Data=BuddyStore.Encode(Store.Load(user.localUser.userProfile.fileName))});}catch(Exception e){Debug.LogWarning("Bonzi collection load: "+e.Message);}}if(NetworkServer.active&&Time.unscaledTime>=nextSync){nextSync=Time.unscaledTime+1;foreach(var user in NetworkUser.readOnlyInstancesList)if(user&&user.master)Publish(user);}}
  internal static void Dispose(){if(registered&&NetworkServer.active)NetworkServer.UnregisterHandler(Input);client?.UnregisterHandler(Output);registered=false;client=null;BonziErrands.Clear();books.Clear();Views.Clear();}
  /// <summary>
  /// Revision is 0 until a snapshot arrives; books never hold 0, so revision-checked operations are
  /// rejected until then.
  /// </summary>
  internal static void Command(ArcadeActor actor,byte operation,string[] choices=null){var user=PlayerSupport.User(actor.Body);if(!user)return;uint revision=Views.TryGetValue(actor.Body.master.netId,out var view)?view.Revision:0;Send(user,new BuddyCommand{Operation=operation,Revision=revision,Choices=choices??Array.Empty<string>()});}
  /// <summary>
  /// On the server the command goes straight to Accept instead of over the network.
  /// </summary>
  static void Send(NetworkUser user,BuddyCommand message){if(!Run.instance||!user.master)return;message.Run=Run.instance.netId;message.Owner=user.master.netId;if(NetworkServer.active)Accept(user,message);else client?.Send(Input,message);}
  /// <summary>
  /// The sender must own the named master through the same connection the message arrived on;
  /// otherwise the command is dropped.
  /// </summary>
  static void Receive(NetworkMessage message){var input=message.ReadMessage<BuddyCommand>();var user=NetworkUser.readOnlyInstancesList.FirstOrDefault(u=>u&&u.master&&u.master.netId==input.Owner&&u.connectionToClient==message.conn);if(user)Accept(user,input);}
  /// <summary>
  /// Loads are limited to one per second and applied only while the book is uninitialized. A decode
  /// failure leaves it uninitialized, so the next periodic load retries.
  /// </summary>
  static void Accept(NetworkUser user,BuddyCommand input){if(!NetworkServer.active||!Run.instance||input.Run!=Run.instance.netId||!user.master)return;var book=Book(user.master);if(input.Operation==0){if(Time.unscaledTime<book.NextLoad)return;book.NextLoad=Time.unscaledTime+1;if(!book.Initialized)try{book.Parts.AddRange(BuddyStore.Decode(input.Data));book.Initialized=true;book.Status="COLLECTION READY";book.Revision++;}catch(Exception){book.Status="COLLECTION SAVE INVALID";}Publish(user);return;}
   // Only the revision that raised SavePending clears it, so an acknowledgement of an older
   // snapshot cannot clear a newer pending save.
   if(input.Operation==5){if(!book.SavePending||input.Revision!=book.Revision)return;book.SavePending=false;book.Status="PERMANENT COMPONENT SAVED";Publish(user);return;}
   // Other operations need a living body at a browser-phase terminal, a loaded book with no
   // pending save, and a matching revision.
   var body=user.GetCurrentBody();var actor=ComputerTerminals.Resolve(body?body.gameObject:null);if(!body||!body.healthComponent.alive||!actor||actor.Phase!=ArcadePhase.Browser||!book.Initialized||book.SavePending||book.Revision!=input.Revision)return;
   if(Time.unscaledTime<book.NextAction)return;book.NextAction=Time.unscaledTime+.15f;
   var bank=ArcadeBank.For(actor);if(bank.Pending!=null)return;
   // Operation 1 takes a lunar coin only if an errand actually starts. Operation 2 spends a
   // corrupted coin before a normal one and draws triggers first, since later compatibility checks
   // use the growing pool. Parts are added only after every draw succeeds, so a failed draw spends
   // nothing. Operation 3 needs seven choices, with slot 0 empty and slots 1 and 2 filled. Its
   // cost scales with half the combined budget and must fit the bank debit. Only non-permanent
   // parts are consumed.
   if(input.Operation==1){if(user.lunarCoins>=1&&BonziErrands.Start(body)){user.DeductLunarCoins(1);book.Status="ERRAND STARTED — CLOSE THE BROWSER TO JOIN";book.Revision++;}}
   else if(input.Operation==2&&book.Parts.Count<=253&&(book.Corrupted>0||book.Coins>0)){bool permanent=book.Corrupted>0;try{var pool=new List<BuddyPart>(book.Parts);var added=new List<BuddyPart>();foreach(int kind in BuddyRules.RewardKinds(new System.Random(Guid.NewGuid().GetHashCode())).OrderBy(k=>k!=0?1:0)){var part=Draw(permanent,kind,pool);pool.Add(part);added.Add(part);}if(permanent)book.Corrupted--;else book.Coins--;book.Parts.AddRange(added);book.SavePending=permanent;book.Revision++;book.Status=permanent?"UNLOCKED 3 CORRUPTED ASSETS":"COLLECTED 3 PINK ASSETS";}catch(Exception e){book.Status="COMPONENT COULD NOT BE GENERATED";Debug.LogWarning("Bonzi builder: "+e.Message);}}
   else if(input.Operation==3&&input.Choices.Length==7&&input.Choices[0].Length==0&&PinkItems.CanPurchase(user.master)){var selected=input.Choices.Where(s=>s.Length>0).ToArray();if(selected.Any(id=>book.Parts.All(p=>p.Id!=id)))return;BuddyPart T(int slot)=>input.Choices[slot].Length==0?null:book.Parts.FirstOrDefault(p=>p.Id==input.Choices[slot]);var firstPart=T(1);var secondPart=T(2);if(firstPart==null||secondPart==null)return;var roll=BuddyRules.Build(null,firstPart,secondPart,T(3),T(4),T(5),T(6));if(roll==null){book.Status="INCOMPATIBLE OR OVER-BUDGET COMPONENTS";Publish(user);return;}uint cost=ShopRules.Scale(RunDifficulty.NormalChestCost,roll.BudgetCSV*.5);if(bank.Debit<cost)return;var ids=new List<int>();for(int i=0;i<ItemCatalog.itemCount;i++)if(HandcraftedIcons.Available(ItemCatalog.GetItemDef((ItemIndex)i)))ids.Add(i);if(ids.Count==0){book.Status="NO ITEM ART AVAILABLE";Publish(user);return;}var random=new System.Random(Guid.NewGuid().GetHashCode());roll.BaseItem=ids[random.Next(ids.Count)];roll.Finish=random.Next(10);roll.Id=PinkItems.NextCraftId();roll.Name=PinkRecipes.Name("ITEM_BONZI_NAME",roll.BaseItem<0?"BonziBUDDY":Language.GetString(ItemCatalog.GetItemDef((ItemIndex)roll.BaseItem).nameToken),roll,(int)roll.Id);if(PinkItems.Purchase(user.master,new MarketListing(Math.Max(0,roll.BaseItem),MarketRarity.Legendary,cost,false),roll,bank.Debit,out uint debited)){bank.Debit=debited;bank.Revision++;book.Parts.RemoveAll(p=>!p.Permanent&&selected.Contains(p.Id));book.Revision++;book.Status="CUSTOM PINK ITEM BUILT";}}
   // Every operation past the gates reaches this point, even one that changed nothing.
   actor.RefreshTerminal();Publish(user);}
  /// <summary>
  /// Effects exclude Revive and negatives use mechanics 1 to 28; it throws when none fit the owned
  /// pool. CSV is the template cost rounded up in magnitude and clamped to 1..50, then negated for
  /// negatives. For example, a cost of 7.2 gives 8 (or -8), 0.3 gives 1 and 120 gives 50.
  /// </summary>
  static BuddyPart Draw(bool permanent,int kind,List<BuddyPart> owned){var random=new System.Random(Guid.NewGuid().GetHashCode());var part=new BuddyPart{Id=Guid.NewGuid().ToString("N"),Seed=random.Next(),Permanent=permanent};if(kind==0){part.Kind=BuddyPartKind.Trigger;var triggers=PinkRecipes.Triggers.Where(t=>BuddyRules.RewardCompatible(BuddyPartKind.Trigger,(byte)t,owned)).ToArray();part.Mechanic=(byte)triggers[random.Next(triggers.Length)];part.CSV=BuddyRules.TriggerCSV((PinkTrigger)(byte)part.Mechanic);}
   else if(kind==1||kind==3){bool negative=kind==3;part.Kind=negative?BuddyPartKind.Negative:BuddyPartKind.Effect;var ids=(negative?Enumerable.Range(1,28):PinkRecipes.Effects.Where(e=>e!=PinkEffect.Revive).Select(e=>(int)(byte)e)).Where(m=>BuddyRules.RewardCompatible(part.Kind,m,owned)).ToArray();if(ids.Length==0)throw new InvalidOperationException("No compatible owned trigger");part.Mechanic=ids[random.Next(ids.Length)];var template=BuddyRules.Template(part);part.CSV=(negative?-1:1)*Math.Max(1,Math.Min(50,(int)Math.Ceiling(Math.Abs(PinkRecipes.Cost(template)))));}
   else throw new InvalidOperationException("Invalid component reward kind");return part;}
  /// <summary>
  /// Participants without a book are skipped. Bumping Revision invalidates commands sent against
  /// the previous snapshot.
  /// </summary>
  internal static void Reward(IEnumerable<NetworkInstanceId> participants,bool corrupted){foreach(var id in participants)if(books.TryGetValue(id,out var book)){if(corrupted)book.Corrupted++;else book.Coins++;book.Revision++;book.Status=corrupted?"CORRUPTED BUDDY COIN EARNED":"BUDDY COIN EARNED";}}
  static void Publish(NetworkUser user){if(!user.master||!Run.instance)return;var book=Book(user.master);var snapshot=new BuddySnapshot{Run=Run.instance.netId,Owner=user.master.netId,Revision=book.Revision,Coins=book.Coins,Corrupted=book.Corrupted,Initialized=book.Initialized,SavePending=book.SavePending,Status=book.Status,Parts=book.Parts.ToArray(),Event=BonziErrands.Description,Seconds=BonziErrands.Remaining,CanStart=BonziErrands.Available};
   // Players local to the server are applied directly; remote players get the snapshot over their
   // connection.
   if(user.localUser!=null)Apply(snapshot);else user.connectionToClient?.Send(Output,snapshot);}
  /// <summary>
  /// A host already applied the snapshot in Publish, so only pure clients apply received ones.
  /// </summary>
  static void Snapshot(NetworkMessage message){var snapshot=message.ReadMessage<BuddySnapshot>();if(!NetworkServer.active)Apply(snapshot);}
  /// <summary>
  /// Only snapshots for the current run owned by a local player are kept. With a save pending,
  /// permanent parts are merged unless that encoding was already written, and the acknowledgement
  /// is sent either way.
  /// </summary>
  static void Apply(BuddySnapshot snapshot){if(!Run.instance||snapshot.Run!=Run.instance.netId)return;var user=NetworkUser.readOnlyLocalPlayersList.FirstOrDefault(u=>u.master&&u.master.netId==snapshot.Owner);if(!user)return;Views[snapshot.Owner]=snapshot;BuddyWorldAudio.Event(snapshot.Event,snapshot.Seconds);if(!snapshot.SavePending||user.localUser?.userProfile==null)return;var file=user.localUser.userProfile.fileName;try{var encoded=BuddyStore.Encode(snapshot.Parts.Where(p=>p.Permanent));if(!saved.TryGetValue(file,out var old)||old!=encoded){Store.Merge(file,snapshot.Parts);saved[file]=encoded;}Send(user,new BuddyCommand{Operation=5,Revision=snapshot.Revision});}catch(Exception e){Debug.LogWarning("Bonzi permanent component save: "+e.Message);}}
 }
}
