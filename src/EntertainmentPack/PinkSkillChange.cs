/*
 * Defines two network messages about skill slots, both carrying run and body ids and a sequence
 * number. One describes a timed change with charge and fraction flags, an amount, a count, a
 * penalty code and a duration. The other names a single slot that was recharged. Valid bounds the
 * fields before use.
 */
using UnityEngine.Networking;
namespace EntertainmentPack
{
    /// <summary>
    /// Slot values start at 1; Any (0) means every skill.
    /// </summary>
    public enum PinkSkill:byte { Any=0,Primary,Secondary,Utility,Special }
    public sealed class PinkSkillChange:MessageBase
    {   public NetworkInstanceId Run,Body; public uint Sequence;
        public PinkSkill Slot; public bool Charge,Fraction; public byte Penalty;
        public float Duration; public int Count; public float Amount;
        /// <summary>
        /// Amount is capped at 1 only when Fraction is set and Charge is not; otherwise the cap is
        /// 100. Count must be 1..8, Penalty 0..3 and Duration 0..120, and Sequence must be
        /// non-zero.
        /// </summary>
        public bool Valid()
        {   return (byte)Slot<=4 && Count>=1 && Count<=8 && !float.IsNaN(Amount) && !float.IsInfinity(Amount) &&
                Amount>=0 && Amount<=((Fraction && !Charge)?1:100) && Sequence!=0 && Penalty<=3 &&
                !float.IsNaN(Duration) && !float.IsInfinity(Duration) && Duration>=0 && Duration<=120;
        }
        /// <summary>
        /// Count goes over the wire as one byte, which the limit of 8 in Valid fits.
        /// </summary>
        public override void Serialize(NetworkWriter w) { w.Write(Run);w.Write(Body);w.Write(Sequence);w.Write((byte)Slot);w.Write(Charge);w.Write(Fraction);w.Write((byte)Count);w.Write(Amount);w.Write(Penalty);w.Write(Duration); }
        public override void Deserialize(NetworkReader r) { Run=r.ReadNetworkId();Body=r.ReadNetworkId();Sequence=r.ReadUInt32();Slot=(PinkSkill)r.ReadByte();Charge=r.ReadBoolean();Fraction=r.ReadBoolean();Count=r.ReadByte();Amount=r.ReadSingle();Penalty=r.ReadByte();Duration=r.ReadSingle(); }
    }
    public sealed class PinkRechargeNotice:MessageBase
    {   public NetworkInstanceId Run,Body; public PinkSkill Slot; public uint Sequence;
        /// <summary>
        /// Unlike PinkSkillChange, this rejects Any (0), so a notice always names one slot.
        /// </summary>
        public bool Valid() { return (byte)Slot>=1 && (byte)Slot<=4 && Sequence!=0; }
        public override void Serialize(NetworkWriter w) { w.Write(Run);w.Write(Body);w.Write((byte)Slot);w.Write(Sequence); }
        public override void Deserialize(NetworkReader r) { Run=r.ReadNetworkId();Body=r.ReadNetworkId();Slot=(PinkSkill)r.ReadByte();Sequence=r.ReadUInt32(); }
    }
}
