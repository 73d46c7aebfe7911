// Stand-in for Risk of Rain 2, not Risk of Rain 2: Inventory (permanent and temporary item counts, acquisition order, equipment, disablers, change events).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class Inventory : NetworkBehaviour {
    public static event Action<Inventory> onInventoryChangedGlobal;
    public static event Action<Inventory, ItemIndex, int> onServerItemGiven;
    public event Action onInventoryChanged;
    public readonly List<ItemIndex> itemAcquisitionOrder = new();
    readonly Dictionary<ItemIndex, int> permanent = new();
    readonly Dictionary<ItemIndex, float> temporary = new();
    int disablers;
    public bool inventoryDisabled => disablers > 0;
    public void AddInventoryDisabler() { disablers++; Changed(); }
    public void RemoveInventoryDisabler() { if (disablers > 0) disablers--; Changed(); }
    void Changed() { onInventoryChanged?.Invoke(); onInventoryChangedGlobal?.Invoke(this); }

    public int GetItemCountPermanent(ItemIndex itemIndex) => permanent.TryGetValue(itemIndex, out int n) ? n : 0;
    public int GetItemCountPermanent(ItemDef itemDef) => itemDef ? GetItemCountPermanent(itemDef.itemIndex) : 0;
    public int GetItemCountTemp(ItemIndex itemIndex) => temporary.TryGetValue(itemIndex, out float n) ? Mathf.FloorToInt(n + 1e-4f) : 0;
    public int GetItemCountTemp(ItemDef itemDef) => itemDef ? GetItemCountTemp(itemDef.itemIndex) : 0;
    public int GetItemCountEffective(ItemDef itemDef) => itemDef ? GetItemCountEffective(itemDef.itemIndex) : 0;
    public int GetItemCountEffective(ItemIndex itemIndex) {
        On.RoR2.Inventory.orig_GetItemCountEffective_ItemIndex f = (s, i) => s.inventoryDisabled ? 0 : s.GetItemCountPermanent(i) + s.GetItemCountTemp(i);
        foreach (var h in On.RoR2.Inventory.getItemCountEffective) { var next = f; var hook = h; f = (s, i) => hook(next, s, i); }
        return f(this, itemIndex);
    }
    public void GiveItemPermanent(ItemDef itemDef, int count = 1) { if (itemDef) GiveItemPermanent(itemDef.itemIndex, count); }
    public void GiveItemPermanent(ItemIndex itemIndex, int count = 1) {
        On.RoR2.Inventory.orig_GiveItemPermanent_ItemIndex_int f = (s, i, n) => s.GivePermanentCore(i, n);
        foreach (var h in On.RoR2.Inventory.giveItemPermanent) { var next = f; var hook = h; f = (s, i, n) => hook(next, s, i, n); }
        f(this, itemIndex, count);
    }
    void GivePermanentCore(ItemIndex item, int count) {
        if (item == ItemIndex.None || count == 0) return;
        int now = Math.Max(0, GetItemCountPermanent(item) + count);
        if (now > 0) permanent[item] = now; else permanent.Remove(item);
        if (now > 0 && !itemAcquisitionOrder.Contains(item)) itemAcquisitionOrder.Add(item);
        if (now == 0 && GetItemCountTemp(item) == 0) itemAcquisitionOrder.Remove(item);
        Changed();
        if (count > 0 && NetworkServer.active) onServerItemGiven?.Invoke(this, item, count);
    }
    public void RemoveItemPermanent(ItemIndex itemIndex, int count = 1) => GivePermanentCore(itemIndex, -count);
    public void RemoveItemPermanent(ItemDef itemDef, int count = 1) { if (itemDef) RemoveItemPermanent(itemDef.itemIndex, count); }
    public void GiveItemTemp(ItemIndex itemIndex, float countToAdd = 1) {
        On.RoR2.Inventory.orig_GiveItemTemp f = (s, i, n) => s.GiveTempCore(i, n);
        foreach (var h in On.RoR2.Inventory.giveItemTemp) { var next = f; var hook = h; f = (s, i, n) => hook(next, s, i, n); }
        f(this, itemIndex, countToAdd);
    }
    void GiveTempCore(ItemIndex item, float count) {
        if (item == ItemIndex.None || count == 0) return;
        temporary.TryGetValue(item, out float now); now = Mathf.Max(0, now + count);
        if (now > 0) temporary[item] = now; else temporary.Remove(item);
        if (GetItemCountTemp(item) > 0 && !itemAcquisitionOrder.Contains(item)) itemAcquisitionOrder.Add(item);
        if (GetItemCountTemp(item) == 0 && GetItemCountPermanent(item) == 0) itemAcquisitionOrder.Remove(item);
        Changed();
    }

    /// <summary>
    /// This stub has one equipment slot, while the game's inventory keeps an array of equipment
    /// slots with an active slot index.
    /// </summary>
    EquipmentState equipment = EquipmentState.empty;
    public EquipmentIndex currentEquipmentIndex => equipment.equipmentIndex;
    public EquipmentState GetActiveEquipment() => equipment;
    public bool GetEquipmentDisabled() => inventoryDisabled;
    public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex) {
        if (equipment.equipmentIndex == newEquipmentIndex) return;
        equipment = new EquipmentState(newEquipmentIndex, Run.FixedTimeStamp.negativeInfinity, 1);
        Changed();
    }
    public void SetEquipment(EquipmentState equipmentState) { equipment = equipmentState; Changed(); }
    public void DeductActiveEquipmentCooldown(float seconds) {
        if (equipment.equipmentIndex == EquipmentIndex.None) return;
        equipment = new EquipmentState(equipment.equipmentIndex, equipment.chargeFinishTime - seconds, equipment.charges);
    }
}
public partial struct EquipmentState {
    public static readonly EquipmentState empty = new(EquipmentIndex.None, Run.FixedTimeStamp.negativeInfinity, 0);
    public readonly EquipmentIndex equipmentIndex;
    public readonly Run.FixedTimeStamp chargeFinishTime;
    public readonly byte charges;
    public EquipmentDef equipmentDef => EquipmentCatalog.GetEquipmentDef(equipmentIndex);
    public EquipmentState(EquipmentIndex equipmentIndex, Run.FixedTimeStamp chargeFinishTime, byte charges) { this.equipmentIndex = equipmentIndex; this.chargeFinishTime = chargeFinishTime; this.charges = charges; }
}
}
