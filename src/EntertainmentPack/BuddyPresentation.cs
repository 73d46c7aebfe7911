/*
 * Builds and caches the text shown for crafting parts: a short label and a longer detail line.
 * Each string is stored in a static dictionary keyed by part Id, so later lookups skip the recipe
 * work. Detail text comes from recipe templates rebuilt through BuddyRules and worded by
 * PinkRecipes. Labels come from the item catalog for icons and from the part's own Label
 * otherwise. Cached entries are never refreshed, so Clear is the only way to drop stale text.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EntertainmentPack;

internal static class BuddyPresentation
{
	internal static void Clear()
	{
		labels.Clear();
		details.Clear();
	}

	internal static string Detail(BuddyPart part)
	{
		// A cache hit returns the earlier text even if the part's fields have changed since.
		if (details.TryGetValue(part.Id, out var text)) return text;
		if (part.Kind == BuddyPartKind.Icon) text = "Pink icon. Zero CSV.";
		else if (part.Kind == BuddyPartKind.Trigger) text = PinkRecipes.TriggerText(BuddyRules.TriggerPreview(part)).ToLowerInvariant() + ".";
		else
		{
			var recipe = BuddyRules.Template(part);
			text = part.Kind == BuddyPartKind.Negative ? PinkRecipes.NegativeText(recipe).ToLowerInvariant() : PinkRecipes.EffectText(recipe, false).ToLowerInvariant();
			// Duration is shown only for stat effects and negatives.
			if (recipe.Duration > 0 && (PinkRecipes.Stat(recipe.Effect) || part.Kind == BuddyPartKind.Negative)) text += "; duration " + recipe.Duration.ToString("0.##", CultureInfo.InvariantCulture) + "s";
			if (recipe.Target == PinkTarget.NearestAlly) text += "; targets the nearest ally"; else if (recipe.Target == PinkTarget.NearbyAllies) text += "; targets up to " + recipe.Targets + " nearby allies";
			// Chance is a fraction, so 0.25 prints as "25% chance".
			if (recipe.Chance < 1) text += "; " + (recipe.Chance * 100).ToString("0.#", CultureInfo.InvariantCulture) + "% chance";
			if (recipe.Cooldown > 0) text += "; " + recipe.Cooldown.ToString("0.#", CultureInfo.InvariantCulture) + "s cooldown";
		}
		// The assignment both stores the text in the cache and returns it.
		return details[part.Id] = text;
	}

	internal static string Label(BuddyPart part)
	{
		if (labels.TryGetValue(part.Id, out var label)) return label;
		if (part.Kind == BuddyPartKind.Icon)
		{
			var item = ItemCatalog.GetItemDef((ItemIndex)part.Icon);
			// Finish is stored zero-based and shown one-based, so Finish 0 reads "FINISH 1". When
			// the catalog lookup yields no item, the generic name is used.
			label = (item ? Language.GetString(item.nameToken) : "Pink icon") + " / FINISH " + (part.Finish + 1);
		}
		else
		{
			// Splits camel case at each lower-to-upper boundary, so "UseEquipment" becomes "Use
			// Equipment".
			label = System.Text.RegularExpressions.Regex.Replace(part.Label, "([a-z])([A-Z])", "$1 $2");
			if (part.Kind == BuddyPartKind.Effect && part.Mechanic == (int)PinkEffect.UseEquipment)
			{
				var recipe = BuddyRules.Template(part);
				// Names the equipment whose index matches the one rolled into the template.
				label = "Activate " + (PinkRecipes.EquipmentOptions.FirstOrDefault(e => e.Index == recipe.Equipment).Name ?? "equipment");
			}
		}
		return labels[part.Id] = label;
	}

	private static readonly Dictionary<string, string> labels = [];
	private static readonly Dictionary<string, string> details = [];
}
