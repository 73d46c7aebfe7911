using System;
using UnityEngine.Networking;

namespace EntertainmentPack;

/// <summary>Client-to-server state or rejected-local same-owner confirmation.</summary>
public sealed class PinkMessage : MessageBase
{
	/// <summary>Desired operation.</summary>
	public byte Operation;
	/// <summary>Global run netId.</summary>
	public NetworkInstanceId Run;
	/// <summary>Player netId.</summary>
	public NetworkInstanceId Owner;
	/// <summary>Recipient character for substitute or knowledge requests.</summary>
	public NetworkInstanceId Recipient;
	/// <summary>Client local view revision.</summary>
	public uint Revision;
	/// <summary>Item or recipe definition id.</summary>
	public uint Id;
	/// <summary>Server batch state/result.</summary>
	public PinkRoll[] Items = [];
	/// <summary>Serialize request state.</summary>
	public override void Serialize(NetworkWriter w)
	{
		// The field order must match Deserialize exactly. The count goes out as a ushort, and
		// receivers accept at most 128 entries, so larger batches fail on arrival.
		w.Write(Operation); w.Write(Run); w.Write(Owner); w.Write(Recipient); w.Write(Revision); w.Write(Id); w.Write((ushort)Items.Length);
		foreach(var item in Items) PinkItems.WriteRoll(w, item);
	}
	/// <summary>Deserialize batch entries.</summary>
	public override void Deserialize(NetworkReader r)
	{
		Operation = r.ReadByte(); Run = r.ReadNetworkId(); Owner = r.ReadNetworkId(); Recipient = r.ReadNetworkId(); Revision = r.ReadUInt32(); Id = r.ReadUInt32(); var count = r.ReadUInt16();
		// A count above 128 is rejected before the array is allocated, so a received length cannot
		// force a large allocation.
		if(count > 128) throw new InvalidOperationException("Invalid pink message batch size");
		Items = new PinkRoll[count];
		for(var i = 0; i < count; i++) Items[i] = PinkItems.ReadRoll(r);
	}
}
