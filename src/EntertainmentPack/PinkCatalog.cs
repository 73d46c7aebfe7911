/*
 * Pre-creates a fixed pool of 1024 hidden tier-3 item definitions at content load, then rebinds
 * them each run to rolled item data. Build makes the slots and adds them to the content pack.
 * Initialize must run after the item catalog assigns indices, since it maps each ItemIndex back to
 * its slot. Bind gives a slot its name, text, model, icon and pickup colors from a PinkRoll, and
 * Reset returns every slot to the hidden placeholder state. Decorate, called every frame by
 * PinkIconRefresh, repaints icons of slot items and the Clippy item in pink.
 */
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace EntertainmentPack
{
    internal static class PinkCatalog
    {
        /// <summary>
        /// Fixed capacity; Definition indexes this array by roll.Slot, so a slot outside 0 to 1023
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static readonly ItemDef[] definitions = new ItemDef[1024];
        /// <summary>
        /// Empty until Initialize fills it, so IsSlot is false and Roll returns null for every
        /// index before then.
        /// </summary>
        private static readonly Dictionary<ItemIndex, int> indices = new Dictionary<ItemIndex, int>();
        /// <summary>
        /// One overlay per slot, kept so Bind can drop a slot's previous text and Reset can drop
        /// all of it.
        /// </summary>
        private static readonly Dictionary<int, LanguageAPI.LanguageOverlay> textOverlays = new Dictionary<int, LanguageAPI.LanguageOverlay>();
        /// <summary>
        /// Looked up by name with non-public flags; RefreshDisplays invokes it with no arguments.
        /// </summary>
        private static readonly MethodInfo refreshDisplay = typeof(ItemInventoryDisplay).GetMethod("OnInventoryChanged", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        internal static readonly Color Color = new Color(1, .05f, .7f);
        internal static readonly Color DarkColor = new Color(.5f, .015f, .3f);

        internal static void Build(ContentPack pack, Sprite placeholder)
        {
            var tags = new List<ItemTag>{ItemTag.Damage, ItemTag.CannotSteal, ItemTag.OnKillEffect, ItemTag.WorldUnique, ItemTag.InteractableRelated};
            // These tags are resolved by name at runtime, so if the ItemTag enum lacks any of
            // them, Build throws and no slots are registered.
            foreach (var name in new[]{"IgnoreForDropList","CannotDuplicate","CannotTransform","RebirthBlacklist","DevotionBlacklist","CommandArtifactBlacklist","CannotMagnify","IgnoreSafekeep"})
            {
                if (!Enum.TryParse(name, out ItemTag tag)) throw new InvalidOperationException("Missing native pink-item tag: " + name);
                tags.Add(tag);
            }
            for (var slot = 0; slot < definitions.Length; slot++)
            {
                var item = ScriptableObject.CreateInstance<ItemDef>();
                // D4 pads the number, so slot 7 becomes EP_PinkSlot_0007, and all four text tokens
                // derive from it.
                item.name = "EP_PinkSlot_" + slot.ToString("D4");
                item.nameToken = item.name + "_NAME";
                item.pickupToken = item.name + "_PICKUP";
                item.descriptionToken = item.name + "_DESC";
                item.loreToken = item.name + "_LORE";
                typeof(ItemDef).GetField("deprecatedTier", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(item, ItemTier.Tier3);
                item.canRemove = true;
                // Stays hidden until Bind assigns a roll to this slot.
                item.hidden = true;
                item.tags = tags.ToArray();
                item.pickupIconSprite = placeholder;
                definitions[slot] = item;
                ResetText(item);
            }
            // Item indices are not known yet; Initialize reads them once the catalog has assigned
            // them.
            pack.itemDefs.Add(definitions);
        }

        internal static void Initialize()
        {
            indices.Clear();
            // Dictionary.Add throws if two definitions report the same itemIndex, so this needs
            // distinct catalog indices.
            for (var i = 0; i < definitions.Length; i++) if (definitions[i]) indices.Add(definitions[i].itemIndex, i);
            var clippyPickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(ClippyItem.Definition.itemIndex));
            if (clippyPickup != null) { clippyPickup.baseColor = Color; clippyPickup.darkColor = DarkColor; }
        }

        internal static bool IsSlot(ItemIndex index) => indices.ContainsKey(index);
        /// <summary>
        /// Returns null for any item that is not a slot.
        /// </summary>
        internal static PinkRoll Roll(ItemIndex index) => indices.TryGetValue(index, out var slot) ? PinkItems.Registry.At(slot) : null;
        internal static ItemDef Definition(PinkRoll roll) => definitions[roll.Slot];
        private static void ResetText(ItemDef item)
        {
            // Base strings; Bind layers overlays above them, and Reset registers them again.
            LanguageAPI.Add(item.nameToken, "Unassigned Hand-Crafted Item");
            LanguageAPI.Add(item.pickupToken, "Waiting for run item data.");
            LanguageAPI.Add(item.descriptionToken, "Waiting for run item data.");
            LanguageAPI.Add(item.loreToken, "Hand-crafted on Petrichor V.");
        }

        internal static void Bind(PinkRoll roll)
        {
            var item = Definition(roll);
            var baseItem = ItemCatalog.GetItemDef((ItemIndex)roll.BaseItem);
            item.hidden = false;
            // The old overlay is removed first so overlays for one slot do not stack.
            if (textOverlays.TryGetValue(roll.Slot, out var oldOverlay)) oldOverlay.Remove();
            var text = PinkRules.Description(roll);
            textOverlays[roll.Slot] = LanguageAPI.AddOverlay(new Dictionary<string, string>{[item.nameToken] = roll.Name, [item.pickupToken] = text, [item.descriptionToken] = text});
            // If BaseItem resolves to no definition, the slot keeps whatever model it had.
            if (baseItem)
            {
                item.pickupModelPrefab = baseItem.pickupModelPrefab;
                item.pickupModelReference = baseItem.pickupModelReference;
            }
            var pickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(item.itemIndex));
            if (pickup != null)
            {
                pickup.attemptGrant = PinkItems.Grant;
                pickup.baseColor = Color;
                pickup.darkColor = DarkColor;
                pickup.displayPrefab = item.pickupModelPrefab;
                pickup.displayPrefabReference = item.pickupModelReference;
            }
            // A crafted roll with a negative BaseItem has no base item to copy, so it uses the
            // fixed buddy art instead.
            if (roll.Crafted && roll.BaseItem < 0)
            {
                item.pickupIconSprite = BuddyArt.BonziPink;
                item.pickupModelPrefab = BuddyArt.Pickup;
            }
            else if (baseItem) item.pickupIconSprite = HandcraftedIcons.Get(baseItem, roll.Finish) ?? Plugin.Icon;
            // This runs after both icon branches, so the pickup mirrors the final sprite and model.
            // If neither branch applies, the sprite left from Build or Reset is used.
            if (pickup != null) { pickup.iconSprite = item.pickupIconSprite; pickup.iconTexture = item.pickupIconSprite.texture; pickup.displayPrefab = item.pickupModelPrefab; }
        }

        internal static void RefreshDisplays()
        {
            // Forces every live inventory display to rebuild, so rebound names and icons appear at
            // once.
            foreach (var display in UnityEngine.Object.FindObjectsOfType<ItemInventoryDisplay>()) refreshDisplay.Invoke(display, null);
        }

        internal static void Reset()
        {
            // Each overlay is removed before the dictionary is cleared, otherwise its text would
            // stay active.
            foreach (var overlay in textOverlays.Values) overlay.Remove();
            textOverlays.Clear();
            foreach (var item in definitions)
            {
                if (!item) continue;
                item.hidden = true;
                // Reset uses Plugin.Icon, not the placeholder sprite passed to Build.
                item.pickupIconSprite = Plugin.Icon;
                item.pickupModelPrefab = null;
                item.pickupModelReference = null;
                ResetText(item);
                var pickup = PickupCatalog.GetPickupDef(PickupCatalog.FindPickupIndex(item.itemIndex));
                if (pickup != null)
                {
                    pickup.iconSprite = Plugin.Icon;
                    pickup.iconTexture = Plugin.Icon.texture;
                    pickup.displayPrefab = null;
                    pickup.displayPrefabReference = null;
                }
            }
        }

        internal static void Decorate(ItemIcon icon)
        {
            // Only slot items and Clippy get pink styling; all other icons are left untouched.
            if (!IsSlot(icon.itemIndex) && !ClippyItem.IsClippy(icon.itemIndex)) return;
            var item = ItemCatalog.GetItemDef(icon.itemIndex);
            // Copying only when textures differ avoids resetting the image every frame, and the
            // full uvRect shows the whole new texture.
            if (icon.image && item.pickupIconSprite && icon.image.texture != item.pickupIconSprite.texture)
            {
                icon.image.texture = item.pickupIconSprite.texture;
                icon.image.uvRect = new Rect(0, 0, 1, 1);
            }
            if (icon.tooltipProvider) icon.tooltipProvider.titleColor = Color;
            if (icon.glowImage) icon.glowImage.color = DarkColor;
        }
    }

    /// <summary>
    /// Added to an object with an ItemIcon; reapplies Decorate every frame so a rebound slot's icon
    /// and colors update without outside calls.
    /// </summary>
    internal sealed class PinkIconRefresh : MonoBehaviour
    {
        ItemIcon icon;
        void Awake() { icon = GetComponent<ItemIcon>(); }
        void LateUpdate() { if (icon) PinkCatalog.Decorate(icon); }
    }
}
