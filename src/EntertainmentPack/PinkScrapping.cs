/*
 * Hooks the scrapper so Pink items earn a buddy coin instead of normal scrap. Non-Pink pickups go
 * to the original method. Pink ones are handled only on the server: one permanent stack is taken
 * from the interacting body, a coin is added and the book's revision bumped, then the taken-item
 * orb plays and the scrapper moves to its wait state. Install and Dispose must be paired.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
namespace EntertainmentPack
{
    static class PinkScrapping
    {   static readonly FieldInfo interactor=typeof(ScrapperController).GetField("interactor",BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
        internal static void Install() { On.RoR2.ScrapperController.BeginScrapping_UniquePickup+=Scrap; }
        internal static void Dispose() { On.RoR2.ScrapperController.BeginScrapping_UniquePickup-=Scrap; }
        static void Scrap(On.RoR2.ScrapperController.orig_BeginScrapping_UniquePickup orig,ScrapperController scrapper,UniquePickup pickup)
        {   PickupDef def=PickupCatalog.GetPickupDef(pickup.pickupIndex); if (def == null || PinkCatalog.Roll(def.itemIndex)==null) { orig(scrapper,pickup); return; }
            // For temporary items or calls off the server, nothing happens and orig is not called.
            if (!NetworkServer.active||pickup.isTempItem) return;
            Interactor worker=interactor.GetValue(scrapper) as Interactor; CharacterBody body=worker?worker.GetComponent<CharacterBody>():null;
            if (!body||!body.master||body.inventory.inventoryDisabled||body.inventory.GetItemCountPermanent(def.itemIndex)<1) return;
            body.inventory.RemoveItemPermanent(def.itemIndex,1);
            BuddyBook book=BuddyNetwork.Book(body.master); book.Coins++; book.Revision++;
            book.Status="PINK SCRAPPED / BUDDY COIN EARNED";
            ScrapperController.CreateItemTakenOrb(body.corePosition,scrapper.gameObject,def.itemIndex);
            EntityStateMachine machine=scrapper.GetComponent<EntityStateMachine>();
            if (machine) machine.SetNextState(new EntityStates.Scrapper.WaitToBeginScrapping());
        }
    }
}
