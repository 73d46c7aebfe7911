/*
 * Carries one body's Pink stat totals and drawback penalties across the network. It is keyed by
 * run, owner and body ids plus a sequence number. Valid bounds every float before use. Serialize
 * and Deserialize must keep the same field order, which puts Rooted between Armor and Damage.
 */
using System;
using UnityEngine.Networking;
namespace EntertainmentPack
{
    public sealed class PinkRuntimeMessage:MessageBase
    {
        public NetworkInstanceId Run,Owner,Body;
        public uint Sequence;
        public float Attack,Movement,Crit,CritDamage,Armor,Damage;
        public float HealthPenalty,HealingPenalty,RegenPenalty,GoldPenalty; public bool Rooted;
        /// <summary>
        /// Signed values are capped at 10000 in magnitude. Attack must stay above -0.99999 and
        /// Damage at or above it. CritDamage must be finite and non-negative, and each penalty must
        /// lie in 0..1.
        /// </summary>
        public bool Valid()
        { return Signed(Attack) && Attack > -0.99999f && Signed(Movement) && Signed(Crit) && Finite(CritDamage) &&
                Signed(Armor) && Signed(Damage) && Damage >= -0.99999f && Unit(HealthPenalty) && Unit(HealingPenalty) &&
                Unit(RegenPenalty) && Unit(GoldPenalty); }
        /// <summary>
        /// Finite already rejects negatives, so Unit allows only 0 through 1.
        /// </summary>
        static bool Unit(float n) { return Finite(n) && n <= 1f; }
        static bool Signed(float n) { return !float.IsNaN(n) && !float.IsInfinity(n) && Math.Abs(n) <= 10000; }
        static bool Finite(float n) { return !float.IsNaN(n) && !float.IsInfinity(n) && n >= 0; }
        public override void Serialize(NetworkWriter w)
        { w.Write(Run);w.Write(Owner);w.Write(Body);w.Write(Sequence);w.Write(Attack);w.Write(Movement);
          w.Write(Crit);w.Write(CritDamage);w.Write(Armor);w.Write(Rooted);w.Write(Damage);
          w.Write(HealthPenalty);w.Write(HealingPenalty);w.Write(RegenPenalty);w.Write(GoldPenalty); }
        public override void Deserialize(NetworkReader r)
        { Run=r.ReadNetworkId();Owner=r.ReadNetworkId();Body=r.ReadNetworkId();Sequence=r.ReadUInt32();
          Attack=r.ReadSingle();Movement=r.ReadSingle();Crit=r.ReadSingle();CritDamage=r.ReadSingle();
          Armor=r.ReadSingle();Rooted=r.ReadBoolean();Damage=r.ReadSingle();HealthPenalty=r.ReadSingle();
          HealingPenalty=r.ReadSingle();RegenPenalty=r.ReadSingle();GoldPenalty=r.ReadSingle(); }
    }
}
