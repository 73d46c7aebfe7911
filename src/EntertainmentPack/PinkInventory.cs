/*
 * Stores rolled Pink items in a list with a Revision counter that goes up on every change. It
 * moves items between two inventories, or adds one bought from a market listing. Both refuse
 * duplicate Ids and any inventory already holding PinkRules.Capacity items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace EntertainmentPack
{
    public class PinkInventory
    {
        public readonly List<PinkRoll> Items = new List<PinkRoll>();
        public uint Revision;
        /// <summary>
        /// The caller passes the Revision it last saw, and a stale value fails the move. Every
        /// check runs before anything is removed, so a false result leaves both lists and both
        /// revisions unchanged.
        /// </summary>
        public bool TryTransferTo(PinkInventory target,uint id,uint revision)
        {
            if (ReferenceEquals(this,target) || Revision != revision || target.Items.Count >= PinkRules.Capacity ||
                target.Items.Exists(r => r.Id == id)) return false;
            PinkRoll item = Items.Find(r => r.Id == id);
            if (item == null) return false;
            Items.Remove(item);
            ++Revision;
            target.Items.Add(item);
            ++target.Revision;
            return true;
        }
        /// <summary>
        /// balance starts as money, so a refusal before the trade reports the amount unchanged. The
        /// roll is added only after TryTrade succeeds.
        /// </summary>
        public bool TryPurchase(MarketListing offer,PinkRoll roll,uint money,out uint balance)
        {
            balance = money;
            if (Items.Count >= PinkRules.Capacity || Items.Exists(r => r.Id == roll.Id) ||
                !offer.CanTrade(false,money,0)) return false;
            if (!offer.TryTrade(false,money,0,out balance)) return false;
            Items.Add(roll);
            ++Revision;
            return true;
        }
    }
}
