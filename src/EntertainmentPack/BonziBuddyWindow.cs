/*
 * Defines the two Bonzi wire messages: BuddyCommand from client to server and BuddySnapshot back.
 * Deserialization checks sizes and ranges and throws on any violation, so a malformed message
 * never reaches the handler.
 */
using BepInEx.Configuration;
using BepInEx;
using MonoMod.Cil;
using RoR2;
using RoR2.Navigation;
using RoR2.UI;
using System;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace EntertainmentPack {
 /// <summary>
 /// Choices are sent with a one-byte count. Reading rejects more than 7 choices, data over 50000
 /// characters, operations above 5, and choice ids over 32 characters, the length of the hex ids
 /// Draw produces.
 /// </summary>
 public sealed class BuddyCommand:MessageBase{public NetworkInstanceId Run,Owner;public uint Revision;public byte Operation;public string Data="";public string[] Choices=Array.Empty<string>();public override void Serialize(NetworkWriter w){w.Write(Run);w.Write(Owner);w.Write(Revision);w.Write(Operation);w.Write(Data);w.Write((byte)Choices.Length);foreach(var c in Choices)w.Write(c);}public override void Deserialize(NetworkReader r){Run=r.ReadNetworkId();Owner=r.ReadNetworkId();Revision=r.ReadUInt32();Operation=r.ReadByte();Data=r.ReadString();int n=r.ReadByte();if(n>7||Data.Length>50000||Operation>5)throw new InvalidOperationException("Invalid Bonzi input");Choices=new string[n];for(int i=0;i<n;i++){Choices[i]=r.ReadString();if(Choices[i].Length>32)throw new InvalidOperationException("Invalid component ID");}}}
 /// <summary>
 /// Parts are sent with a two-byte count, capped at 256 on read. Status and event lengths,
 /// non-negative coin counts and Seconds (0 to 1000, not NaN) are checked, and each part must pass
 /// Valid.
 /// </summary>
 public sealed class BuddySnapshot:MessageBase{public NetworkInstanceId Run,Owner;public uint Revision;public int Coins,Corrupted;public bool Initialized,SavePending,CanStart;public string Status="",Event="";public float Seconds;public BuddyPart[] Parts=Array.Empty<BuddyPart>();public override void Serialize(NetworkWriter w){w.Write(Run);w.Write(Owner);w.Write(Revision);w.Write(Coins);w.Write(Corrupted);w.Write(Initialized);w.Write(SavePending);w.Write(CanStart);w.Write(Status);w.Write(Event);w.Write(Seconds);w.Write((ushort)Parts.Length);foreach(var p in Parts){w.Write(p.Id);w.Write((byte)p.Kind);w.Write(p.Mechanic);w.Write(p.Seed);w.Write(p.CSV);w.Write(p.Icon);w.Write((byte)p.Finish);w.Write(p.Permanent);}}public override void Deserialize(NetworkReader r){Run=r.ReadNetworkId();Owner=r.ReadNetworkId();Revision=r.ReadUInt32();Coins=r.ReadInt32();Corrupted=r.ReadInt32();Initialized=r.ReadBoolean();SavePending=r.ReadBoolean();CanStart=r.ReadBoolean();Status=r.ReadString();Event=r.ReadString();Seconds=r.ReadSingle();int n=r.ReadUInt16();if(n>256||Status.Length>200||Event.Length>120||Coins<0||Corrupted<0||float.IsNaN(Seconds)||Seconds<0||Seconds>1000)throw new InvalidOperationException("Invalid Bonzi collection");Parts=new BuddyPart[n];for(int i=0;i<n;i++){var p=new BuddyPart{Id=r.ReadString(),Kind=(BuddyPartKind)r.ReadByte(),Mechanic=r.ReadInt32(),Seed=r.ReadInt32(),CSV=r.ReadInt32(),Icon=r.ReadInt32(),Finish=r.ReadByte(),Permanent=r.ReadBoolean()};if(!p.Valid())throw new InvalidOperationException("Invalid Bonzi component");Parts[i]=p;}}}
}
