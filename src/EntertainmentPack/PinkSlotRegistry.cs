/*
 * Holds Pink rolls in a fixed table of 1024 slots, with a dictionary from Id to slot for lookup. A
 * roll takes the lowest free slot or arrives with its slot already set. Batches reads rolls back
 * in slot order, in groups of 16. Contiguous counts filled slots from 0 up to the first gap.
 */
using System;
using System.Collections.Generic;
namespace EntertainmentPack
{
    public sealed class PinkSlotRegistry
    {
        public const int Capacity=1024,BatchSize=16;
        readonly PinkRoll[] slots=new PinkRoll[Capacity];
        readonly Dictionary<uint,int> ids=new Dictionary<uint,int>();
        public int Count { get; private set; }
        public int Contiguous { get; private set; }
        public bool Full { get { return Count==Capacity; } }
        public PinkRoll At(int slot) { return slot<0 || slot>=Capacity ? null : slots[slot]; }
        public PinkRoll Find(uint id) { int slot; return ids.TryGetValue(id,out slot)?slots[slot]:null; }
        public bool TryAssign(PinkRoll roll)
        {   int existing; if (ids.TryGetValue(roll.Id,out existing)) return ReferenceEquals(slots[existing],roll);
            if (roll.Id==0 || Full || roll.Slot!=-1) return false;
            int slot=0; while (slots[slot]!=null) ++slot; roll.Slot=slot; return Accept(roll); }
        /// <summary>
        /// Uses the roll's own Slot. A known Id succeeds only at that same slot, and an occupied
        /// slot refuses. Contiguous then skips every filled slot: filling 2 when 0, 1 and 3 are set
        /// moves it from 2 to 4.
        /// </summary>
        public bool Accept(PinkRoll roll)
        {   if (roll.Id==0 || roll.Slot<0 || roll.Slot>=Capacity) return false;
            int existing; if (ids.TryGetValue(roll.Id,out existing)) return existing==roll.Slot;
            if (slots[roll.Slot]!=null) return false;
            slots[roll.Slot]=roll; ids.Add(roll.Id,roll.Slot); ++Count;
            while (Contiguous<Capacity && slots[Contiguous]!=null) ++Contiguous; return true; }
        /// <summary>
        /// Empty slots are skipped, so every batch but the last holds exactly 16. Nothing runs
        /// until the result is enumerated.
        /// </summary>
        public IEnumerable<PinkRoll[]> Batches(int from)
        {   List<PinkRoll> batch=new List<PinkRoll>(BatchSize);
            for (int slot=Math.Max(0,from);slot<Capacity;++slot)
            {   PinkRoll roll=slots[slot]; if (roll==null) continue;
                batch.Add(roll);
                if (batch.Count==BatchSize) { yield return batch.ToArray(); batch.Clear(); } }
            if (batch.Count>0) yield return batch.ToArray(); }
        /// <summary>
        /// Resets the table, the Id map and both counters together so they stay consistent.
        /// </summary>
        public void Clear() { Array.Clear(slots,0,slots.Length); ids.Clear(); Count=Contiguous=0; }
    }
}
