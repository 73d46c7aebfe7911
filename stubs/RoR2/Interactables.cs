// Stand-in for Risk of Rain 2, not Risk of Rain 2: interactables (IInteractable, PurchaseInteraction, ShrineChanceBehavior, ScrapperController, GenericPickupController, PickupDisplay, SummonMasterBehavior) and the world markers (GenericDisplayNameProvider, EntityLocator, Highlight, ModelPanelParameters).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2 {
public enum Interactability { Disabled, ConditionsNotMet, Available }
public interface IInteractable {
    string GetContextString(Interactor activator);
    Interactability GetInteractability(Interactor activator);
    void OnInteractionBegin(Interactor activator);
}
public enum CostTypeIndex { None, Money, PercentHealth, LunarCoin, WhiteItem, GreenItem, RedItem, Equipment, VolatileBattery, LunarItemOrEquipment, BossItem, Count }
public partial class PurchaseInteraction : MonoBehaviour, IInteractable {
    public string displayNameToken, contextToken;
    public CostTypeIndex costType;
    public int cost;
    public bool available = true;
    public UnityEvent<Interactor> onPurchase = new();
    public string GetContextString(Interactor activator) => Language.GetString(contextToken);
    // Money is the one cost the stand-in's game charges; a free cost type always affords.
    public bool CanBeAffordedByInteractor(Interactor activator) {
        var master = activator && activator.GetComponent<CharacterBody>() is { } body ? body.master : null;
        return costType == CostTypeIndex.None || costType == CostTypeIndex.Money && master && master.money >= cost;
    }
    public Interactability GetInteractability(Interactor activator) => !available ? Interactability.Disabled : CanBeAffordedByInteractor(activator) ? Interactability.Available : Interactability.ConditionsNotMet;
    public void OnInteractionBegin(Interactor activator) {
        On.RoR2.PurchaseInteraction.orig_OnInteractionBegin f = (s, a) => s.Purchase(a);
        foreach (var h in On.RoR2.PurchaseInteraction.onInteractionBegin) { var next = f; var hook = h; f = (s, a) => hook(next, s, a); }
        f(this, activator);
    }
    void Purchase(Interactor activator) {
        if (!NetworkServer.active || !available || !CanBeAffordedByInteractor(activator)) return;
        if (costType == CostTypeIndex.Money) activator.GetComponent<CharacterBody>().master.money -= (uint)cost;
        onPurchase?.Invoke(activator);
    }
}
public partial class ShrineChanceBehavior : MonoBehaviour {
    public static event Action<bool, Interactor> onShrineChancePurchaseGlobal;
    public float failureChance = .45f;
    public int maxPurchaseCount = 2;
    int successfulPurchaseCount;
    public void AddShrineStack(Interactor activator) {
        if (!NetworkServer.active || successfulPurchaseCount >= maxPurchaseCount) return;
        bool failed = (Run.instance ? Run.instance.treasureRng.nextNormalizedFloat : UnityEngine.Random.value) < failureChance;
        // A success only counts toward the purchase limit in this stub, while the game also drops
        // a rolled item on success and raises the shrine's cost after every purchase.
        if (!failed) successfulPurchaseCount++;
        onShrineChancePurchaseGlobal?.Invoke(failed, activator);
    }
}
public partial class ScrapperController : MonoBehaviour {
    Interactor interactor;
    public void AssignPotentialInteractor(Interactor potentialInteractor) => interactor = potentialInteractor;
    public void BeginScrapping(UniquePickup pickupToTake) {
        On.RoR2.ScrapperController.orig_BeginScrapping_UniquePickup f = (s, p) => s.Scrap(p);
        foreach (var h in On.RoR2.ScrapperController.beginScrapping) { var next = f; var hook = h; f = (s, p) => hook(next, s, p); }
        f(this, pickupToTake);
    }
    // Takes one of the item from the interactor and drops scrap of its tier.
    void Scrap(UniquePickup pickup) {
        var def = PickupCatalog.GetPickupDef(pickup.pickupIndex); var body = interactor ? interactor.GetComponent<CharacterBody>() : null; var inventory = body ? body.inventory : null;
        var scrap = def == null ? null : def.itemTier == ItemTier.Tier1 ? RoR2Content.Items.ScrapWhite : def.itemTier == ItemTier.Tier2 ? RoR2Content.Items.ScrapGreen : def.itemTier == ItemTier.Tier3 ? RoR2Content.Items.ScrapRed : null;
        if (!NetworkServer.active || !scrap || !inventory || inventory.GetItemCountPermanent(def.itemIndex) < 1) return;
        inventory.RemoveItemPermanent(def.itemIndex, 1);
        CreateItemTakenOrb(body.corePosition, gameObject, def.itemIndex);
        var drop = new GenericPickupController.CreatePickupInfo { pickup = new UniquePickup(PickupCatalog.FindPickupIndex(scrap.itemIndex)), position = transform.position + Vector3.up * 2 };
        GenericPickupController.CreatePickup(ref drop);
        var machine = GetComponent<EntityStateMachine>();
        if (machine) machine.SetNextState(new EntityStates.Scrapper.WaitToBeginScrapping());
    }
    // The item's flight into the scrapper is only a visual in the game.
    public static void CreateItemTakenOrb(Vector3 effectOrigin, GameObject targetObject, ItemIndex itemIndex) { }
}
public partial class GenericPickupController : MonoBehaviour, IInteractable {
    public partial struct CreatePickupInfo { public UniquePickup pickup; public Vector3 position; public Quaternion? rotation; }
    public UniquePickup pickup;
    bool consumed;
    public static GenericPickupController CreatePickup(ref CreatePickupInfo createPickupInfo) {
        if (!NetworkServer.active || !createPickupInfo.pickup.isValid) return null;
        var go = new GameObject("GenericPickup");
        go.transform.position = createPickupInfo.position; go.transform.rotation = createPickupInfo.rotation ?? Quaternion.identity;
        var controller = go.AddComponent<GenericPickupController>(); controller.pickup = createPickupInfo.pickup;
        go.AddComponent<PickupDisplay>().SetPickup(ref createPickupInfo.pickup, false);
        go.AddComponent<NetworkIdentity>(); NetworkServer.Spawn(go);
        return controller;
    }
    public string GetContextString(Interactor activator) => Language.GetString("ITEM_PICKUP_CONTEXT");
    public Interactability GetInteractability(Interactor activator) => consumed ? Interactability.Disabled : Interactability.Available;
    // Grants through the pickup's own grant; an equipment taken in exchange for another leaves the old one here.
    public void OnInteractionBegin(Interactor activator) {
        var body = activator ? activator.GetComponent<CharacterBody>() : null; var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
        if (!NetworkServer.active || consumed || !body || def?.attemptGrant == null) return;
        var old = def.equipmentIndex != EquipmentIndex.None && body.inventory ? body.inventory.currentEquipmentIndex : EquipmentIndex.None;
        var context = new PickupDef.GrantContext { body = body, pickupIndex = pickup.pickupIndex };
        def.attemptGrant(ref context);
        if (!context.shouldDestroy) return;
        // A consumed pickup keeps its pickup until the deferred destroy at the frame's end, as in the engine.
        if (old == EquipmentIndex.None) { consumed = true; NetworkServer.Destroy(gameObject); return; }
        pickup = new UniquePickup(PickupCatalog.FindPickupIndex(old));
        var display = GetComponent<PickupDisplay>(); if (display) display.SetPickup(ref pickup, false);
    }
}
public partial class PickupDisplay : MonoBehaviour {
    UniquePickup pickup;
    public bool hidden { get; private set; }
    public PickupIndex GetPickupIndex() => pickup.pickupIndex;
    /// <summary>
    /// This only stores the pickup and the hidden flag, while the game's display also builds the
    /// pickup's model and visuals.
    /// </summary>
    public void SetPickup(ref UniquePickup newPickup, bool newHidden) { pickup = newPickup; hidden = newHidden; }
}
public partial class SummonMasterBehavior : MonoBehaviour {
    public GameObject masterPrefab;
}
public partial class GenericDisplayNameProvider : MonoBehaviour {
    public string displayToken;
    public string GetDisplayName() => Language.GetString(displayToken);
}
public partial class EntityLocator : MonoBehaviour {
    public GameObject entity;
}
public partial class Highlight : MonoBehaviour {
    public enum HighlightColor { interactive, teleporter, pickup, unavailable }
    public Renderer targetRenderer;
    public HighlightColor highlightColor;
    public float strength = 1;
}
public partial class ModelPanelParameters : MonoBehaviour {
    public Transform focusPointTransform, cameraPositionTransform;
    public float minDistance = 1, maxDistance = 10;
}
}
