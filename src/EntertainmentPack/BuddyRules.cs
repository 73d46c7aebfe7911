/*
 * Defines the crafting part record and the rules that turn a chosen set of parts into a crafted
 * PinkRoll. Build checks the parts and their pairings and sums their CSV into a budget. It then
 * rebuilds each effect or negative from its seed with Template and applies trigger defaults with
 * Trigger. Finally, Fit tunes amount, cooldown or chance until each recipe's cost lands inside its
 * share of the budget. Owned, RewardCompatible and RewardKinds serve listing and reward choice,
 * and Compatible is the pairing rule shared by Build and reward filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EntertainmentPack;

public sealed class BuddyPart
{
	public string Id = "";
	public BuddyPartKind Kind;
	public int Mechanic;
	public int Seed, CSV, Icon, Finish;
	public bool Permanent;

	public bool Valid()
	{
		// Id must be a 32-hex-digit Guid. The sign of CSV must match the kind: icons 0, negatives
		// below zero (down to -50), triggers and effects above zero (up to 100). Effects may never
		// use Revive, and negatives need a mechanic above zero.
		return Guid.TryParseExact(Id, "N", out _) && (int)Kind is >= 0 and <= 3 && CSV is >= -50 and <= 100 && Finish is >= 0 and < 10 && Icon is >= -1 and < 100000 &&
			(Kind == BuddyPartKind.Icon ? CSV == 0 : Kind == BuddyPartKind.Negative ? CSV < 0 : CSV > 0) &&
			(Kind != BuddyPartKind.Trigger || Mechanic >= 0 && Mechanic < PinkRecipes.Triggers.Length) &&
			(Kind != BuddyPartKind.Effect || Mechanic is >= 0 and <= (int)PinkEffect.UseEquipment and not (int)PinkEffect.Revive) &&
			(Kind != BuddyPartKind.Negative || Mechanic is > 0 and <= (int)PinkNegative.ReducedRewards);
	}

	public string Label => Kind == BuddyPartKind.Icon ? "PINK ICON " + Icon + " / " + (Finish + 1) : Kind == BuddyPartKind.Trigger ? ((PinkTrigger)Mechanic).ToString() : Kind == BuddyPartKind.Negative ? ((PinkNegative)Mechanic).ToString() : ((PinkEffect)Mechanic).ToString();
}

public static class BuddyRules
{
	public const int MaxParts = 256;
	/// <summary>
	/// Returns three kind codes in random order. Codes 0 and 1 always appear. The third is 3 when
	/// the first roll gives 2 (one in three); otherwise it is 0 or 1 with equal odds.
	/// </summary>
	public static int[] RewardKinds(Random random)
	{
		var kinds = new[] { 0, 1, random.Next(3) == 2 ? 3 : random.Next(2) };
		// Fisher–Yates shuffle of the three codes.
		for (var i = kinds.Length - 1; i > 0; i--) { var j = random.Next(i + 1); (kinds[i], kinds[j]) = (kinds[j], kinds[i]); }
		return kinds;
	}

	public static BuddyPart[] Owned(IEnumerable<BuddyPart> parts, int category = 0)
	{
		// Category 0 means every non-icon part, 1 triggers, 2 effects, 3 negatives; icons are
		// excluded from every category. Sorting ends with an ordinal Id compare, so equal parts
		// keep a fixed order.
		return parts.Where(p => p.Kind != BuddyPartKind.Icon && (category == 0 || category == 1 && p.Kind == BuddyPartKind.Trigger || category == 2 && p.Kind == BuddyPartKind.Effect || category == 3 && p.Kind == BuddyPartKind.Negative))
			.OrderBy(p => (int)p.Kind).ThenBy(p => p.Mechanic).ThenBy(p => p.CSV).ThenBy(p => p.Id, StringComparer.Ordinal).ToArray();
	}

	public static PinkRecipe TriggerPreview(BuddyPart part)
	{
		// A fresh recipe carrying only trigger defaults, used to word trigger descriptions.
		var r = new PinkRecipe(); Trigger(r, (PinkTrigger)part.Mechanic); return r;
	}

	/// <summary>
	/// Passive and Hit cost 3, other hit triggers cost 2, and all remaining triggers cost 1.
	/// </summary>
	public static int TriggerCSV(PinkTrigger trigger) => trigger == PinkTrigger.Passive || trigger == PinkTrigger.Hit ? 3 : PinkRecipes.HitTrigger(trigger) ? 2 : 1;

	public static uint CraftCSV(IEnumerable<BuddyPart> parts)
	{
		var sum = parts.Sum(p => p.CSV);
		// A net sum outside 1..200 yields 0, which Build treats as no budget. For example, an
		// effect of 2 plus a negative of -5 gives -3, which becomes 0.
		return sum is > 0 and <= 200 ? (uint)sum : 0;
	}

	public static bool Compatible(PinkEffect effect, PinkTrigger trigger)
	{
		// RepeatHit needs a hit trigger. Opener and Revive need Passive. SpreadStatus needs
		// StatusHit. Any other effect takes any non-passive trigger, and takes Passive only if it
		// is one of the three stat effects listed.
		return effect switch
		{
			PinkEffect.RepeatHit => PinkRecipes.HitTrigger(trigger),
			PinkEffect.Opener or PinkEffect.Revive => trigger == PinkTrigger.Passive,
			PinkEffect.SpreadStatus => trigger == PinkTrigger.StatusHit,
			_ => trigger != PinkTrigger.Passive || effect is PinkEffect.AttackSpeed or PinkEffect.MovementSpeed or PinkEffect.CriticalChance
		};
	}

	public static bool RewardCompatible(BuddyPartKind kind, int mechanic, IEnumerable<BuddyPart> owned)
	{
		if (kind == BuddyPartKind.Trigger)
		{
			var trigger = (PinkTrigger)mechanic;
			// A trigger reward is useful if it is Hit, pairs with an owned effect, or is
			// non-passive while some negative is owned.
			return trigger == PinkTrigger.Hit || owned.Any(p => p.Kind == BuddyPartKind.Effect && Compatible((PinkEffect)p.Mechanic, trigger) || p.Kind == BuddyPartKind.Negative && trigger != PinkTrigger.Passive);
		}
		// Effect and negative rewards need an owned trigger to pair with: any non-passive trigger
		// for negatives, or one passing Compatible for effects.
		return owned.Any(p => p.Kind == BuddyPartKind.Trigger && (kind == BuddyPartKind.Negative ? p.Mechanic != (int)PinkTrigger.Passive : Compatible((PinkEffect)mechanic, (PinkTrigger)p.Mechanic)));
	}

	public static PinkRecipe Template(BuddyPart part)
	{
		if (part.Kind == BuddyPartKind.Negative)
		{
			var negative = PinkRecipes.BuilderNegative(part.Seed);
			negative.Negative = (PinkNegative)part.Mechanic;
			// The negative's amount is clamped to its cap after its mechanic is overwritten.
			negative.Amount = Math.Min(negative.Amount, PinkRecipes.Cap(negative));
			return negative;
		}
		// Rolls with the part's effect forced and takes the first non-negative recipe with that
		// effect. Clone keeps the later Trigger and Fit changes off the rolled roll.
		return PinkRecipes.RollWithEffect(1, 0, 0, 20, part.Seed, (PinkEffect)part.Mechanic).Recipes.First(r => r.Negative == PinkNegative.None && (int)r.Effect == part.Mechanic).Clone();
	}

	private static void Trigger(PinkRecipe r, PinkTrigger t)
	{
		// Build calls this after Template, so a negative recipe already has its Negative set and
		// is forced to target Self. Hit triggers start at a 25% chance; other triggers start at
		// 100%. Cooldown starts at 5s, or 0 for Passive.
		r.Trigger = t; if (t == PinkTrigger.Passive || r.Negative != PinkNegative.None) r.Target = PinkTarget.Self; r.TriggerCount = 3; r.Window = 4; r.Chance = PinkRecipes.HitTrigger(t) ? .25f : 1; r.Cooldown = t == PinkTrigger.Passive ? 0 : 5;
		r.TriggerValue = t switch { PinkTrigger.AboveHealthHit => .75f, PinkTrigger.BelowHealthHit => .35f, PinkTrigger.AssistKill => .1f, PinkTrigger.Travel => 20, PinkTrigger.Sprint => 3, PinkTrigger.Stationary => 2, PinkTrigger.Landing => .5f, PinkTrigger.Hurt => 5, PinkTrigger.LowHealth => .3f, PinkTrigger.RecoverHealth => .7f, PinkTrigger.HealingReceived => .1f, PinkTrigger.AvoidDamage => 5, PinkTrigger.StageEnter => 2, PinkTrigger.CombatInterval => 5, _ => 0 };
	}

	private static bool Fit(PinkRecipe r, float target)
	{
		// Up to 64 passes adjust the recipe until its absolute cost is at most target. For
		// non-negatives, the cost must also be at least 75% of target. Returns false when no
		// adjustment is left or the cost is not finite.
		for (var i = 0; i < 64; i++)
		{
			if (r.Effect == PinkEffect.UseEquipment && r.Negative == PinkNegative.None)
			{
				var rate = PinkRecipes.TriggerRate(r) * r.Chance; if (rate <= 0) return false;
				// Derives the cooldown from Secondary and the effective trigger rate, clamped to
				// 0..600. For example, Secondary 10, target 4 and rate 0.5 give 2*10/4 - 2 = 3s.
				var wanted = Math.Min(600, Math.Max(0, 2 * r.Secondary / target - 1 / rate));
				r.Cooldown = PinkRecipes.Nice(wanted);
				// If rounding landed below the wanted value, the cooldown is bumped up one step:
				// 0.5s under 10s, 5s under 100s, 50s otherwise.
				if (r.Cooldown < wanted) r.Cooldown = Math.Min(600, r.Cooldown + (r.Cooldown < 10 ? .5f : r.Cooldown < 100 ? 5 : 50));
			}
			else if (!PinkRecipes.Discrete(r.Effect) || r.Negative != PinkNegative.None)
			{
				// Treats cost as linear in Amount: the cost at 0 is the fixed part, and the cost
				// at 1 minus that is the unit. It then solves for the amount that fits target. For
				// example, fixed 1, unit 0.5 and target 4 give Amount 6.
				var old = r.Amount; r.Amount = 0; var fixedCost = Math.Abs(PinkRecipes.Cost(r)); r.Amount = 1; var unit = Math.Abs(PinkRecipes.Cost(r)) - fixedCost;
				// With no positive unit cost, the previous amount is restored instead.
				r.Amount = unit > 0 ? Math.Max(0, Math.Min(PinkRecipes.Cap(r), (target - fixedCost) / unit)) : old; PinkRecipes.Round(r);
			}
			var cost = Math.Abs(PinkRecipes.Cost(r));
			// Negatives skip the 75% floor, so any positive cost within target is accepted.
			if (cost > 0 && cost <= target + .001f && (r.Negative != PinkNegative.None || cost >= target * .75f)) return true;
			if (float.IsNaN(cost) || float.IsInfinity(cost)) return false;
			if (cost < target * .75f)
			{
				// A passive recipe has no cooldown or chance to raise, so any positive cost within
				// target is accepted.
				if (r.Trigger == PinkTrigger.Passive) return cost > 0 && cost <= target;
				// Under budget: cut the cooldown by 1s, then raise the chance by 0.1, and give up
				// once both are exhausted.
				if (r.Cooldown > .01f) r.Cooldown = Math.Max(0, r.Cooldown - 1);
				else if (r.Chance < 1) r.Chance = Math.Min(1, r.Chance + .1f);
				else return false;
			}
			else if (PinkRecipes.Discrete(r.Effect) && r.Negative == PinkNegative.None)
			{
				// A discrete effect over budget is made rarer by adding 1s of cooldown, capped at
				// 60s (600s for equipment). Revive cannot be tuned and fails.
				if (r.Effect == PinkEffect.Revive) return false; r.Cooldown = Math.Min(r.Effect == PinkEffect.UseEquipment ? 600 : 60, r.Cooldown + 1);
			}
			else
			{
				// A continuous amount over budget shrinks by 20% per pass, and the result is
				// accepted as soon as it fits.
				r.Amount = Math.Min(PinkRecipes.Cap(r), r.Amount * .8f); PinkRecipes.Round(r); if (Math.Abs(PinkRecipes.Cost(r)) <= target && Math.Abs(PinkRecipes.Cost(r)) > 0) return true;
			}
		}
		return false;
	}

	public static PinkRoll Build(BuddyPart icon, BuddyPart e1, BuddyPart t1, BuddyPart e2, BuddyPart t2, BuddyPart negative, BuddyPart nt)
	{
		var parts = new[] { icon, e1, t1, e2, t2, negative, nt }.Where(p => p != null).Select(p => p!).ToArray();
		// The same Id may appear more than once only if every copy is Permanent. Each effect needs
		// a trigger, and a negative needs its own trigger.
		if (parts.Any(p => !p.Valid()) || parts.GroupBy(p => p.Id).Any(g => g.Count() > 1 && g.Any(p => !p.Permanent)) || e1.Kind != BuddyPartKind.Effect || t1.Kind != BuddyPartKind.Trigger || e2 != null && (e2.Kind != BuddyPartKind.Effect || t2 == null || t2.Kind != BuddyPartKind.Trigger) || negative != null && (negative.Kind != BuddyPartKind.Negative || nt == null || nt.Kind != BuddyPartKind.Trigger) || icon != null && icon.Kind != BuddyPartKind.Icon) return null!;
		// A second trigger without a second effect, or a negative trigger without a negative, is
		// rejected.
		if (e2 == null && t2 != null || negative == null && nt != null) return null!;
		// The budget is the net sum, so a negative's CSV lowers it.
		var budget = CraftCSV(parts); if (budget == 0) return null!;
		var rules = new List<PinkRecipe>();
		foreach (var pair in new[] { (e1, t1), (e2, t2) })
		{
			if (pair.Item1 == null) continue;
			if (!Compatible((PinkEffect)pair.Item1.Mechanic, (PinkTrigger)pair.Item2.Mechanic)) return null!;
			// Each pair's target is its own effect plus trigger CSV, divided by 1.1 when two pairs
			// are crafted. For example, 6 + 3 gives 9 alone, or about 8.18 with a second pair.
			var r = Template(pair.Item1); Trigger(r, (PinkTrigger)pair.Item2.Mechanic); if (!Fit(r, (pair.Item1.CSV + pair.Item2.CSV) / (e2 != null ? 1.1f : 1))) return null!; rules.Add(r);
		}
		if (negative != null)
		{
			// A negative must use a non-passive trigger. Its target is the magnitude of its own
			// CSV, and the trigger's CSV is not added.
			var n = Template(negative); Trigger(n, (PinkTrigger)nt.Mechanic); if (n.Trigger == PinkTrigger.Passive || !Fit(n, -negative.CSV)) return null!; rules.Add(n);
		}
		// Without an icon, BaseItem is -1 and Finish is 0.
		var roll = new PinkRoll { Id = 1, Crafted = true, BaseItem = icon?.Icon ?? -1, Finish = icon?.Finish ?? 0, BudgetCSV = (int)budget, Name = "Bonzi's Custom Build", Recipes = rules.ToArray() };
		return PinkRecipes.Valid(roll) ? roll : null!;
	}
}
