/*
 * Generates, prices, checks and describes randomized pink-finish item rolls, each a PinkRoll
 * holding one or two beneficial recipes and at most one drawback. Roll and RollWithEffect seed a
 * Random and call Generate, which draws effects and triggers, may add a Drawback, sizes each
 * Amount so the summed Cost fills the budget, applies Round, and keeps the first roll that passes
 * Valid; RequiredRoundedPair and a plain attack-speed roll are the fallbacks. Cost, NegativeCost,
 * Frequency, Uptime and Cap form the pricing model that both generation and Valid depend on, so
 * changing a constant there changes which rolls are accepted. The text methods (TriggerText,
 * EffectText, Brief, Description, ListingDescription, Name) only read a finished roll. The static
 * arrays are the only shared state, and Generate consumes its Random in a fixed order, so adding,
 * removing or reordering any draw changes the result for every seed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EntertainmentPack
{
    public static class PinkRecipes
    {
        /// <summary>
        /// Options for the UseEquipment effect. Generate picks one by index and copies its Index
        /// and Cooldown into a recipe, and the text methods look up its Name. The array is public
        /// and not readonly. While it is empty, Generate leaves UseEquipment out of the eligible
        /// effects, because drawing an index from an empty array would throw.
        /// </summary>
        public static PinkEquipmentOption[] EquipmentOptions =
        {
            new(0, 60, "Equipment"),
        };

        /// <summary>
        /// Every PinkTrigger value, in the ascending order Enum.GetValues returns. The random draws
        /// in Generate and Drawback start at index 1, so the lowest value is never drawn. Valid
        /// uses the array length as the upper bound for a trigger's byte value, which holds only
        /// while the values run from 0 without gaps.
        /// </summary>
        public static readonly PinkTrigger[] Triggers = (PinkTrigger[])Enum.GetValues(typeof(PinkTrigger));

        /// <summary>
        /// The effects Generate may draw from. WalletGold is left out here, and Valid rejects it on
        /// any beneficial recipe anyway.
        /// </summary>
        public static readonly PinkEffect[] Effects = ((PinkEffect[])Enum.GetValues(typeof(PinkEffect)))
            .Where(e => e != PinkEffect.WalletGold)
            .ToArray();
        /// <summary>
        /// Snaps a value to a step that grows with its magnitude: 0.5 below 10, 5 below 100, 50
        /// below 1000 and 100 above that, with halves rounded away from zero. For example, 7.3
        /// gives 7.5, 23 gives 25, 0.2 gives 0 and 1234 gives 1200. Negative values round the same
        /// way as positive ones, because the step is picked from the absolute value.
        /// </summary>
        public static float Nice(float value)
        {
            // NaN and infinities are returned as they are, which leaves Valid's Fl check to reject
            // them later.
            if (float.IsNaN(value) || float.IsInfinity(value)) return value;
            float magnitude = Math.Abs(value);
            float step = magnitude < 10 ? .5f : magnitude < 100 ? 5f : magnitude < 1000 ? 50f : 100f;
            return (float)Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
        }
        /// <summary>
        /// True only for finite numbers. Valid applies it to every float field and to each Cost and
        /// Value it checks.
        /// </summary>
        internal static bool Fl(float x) => !float.IsNaN(x) && !float.IsInfinity(x);

        /// <summary>
        /// Tells Round whether Amount is a fraction, rounded as a percentage, or an absolute
        /// number, rounded directly. For beneficial recipes, the absolute cases are crit points,
        /// armor, armor break, seconds of cooldown reduction (variant 0), flat health for Heal,
        /// HealingOrbs and Barrier (variant 1), the armor zone (BuffZone variant 2) and WalletGold.
        /// For drawbacks, the absolute kinds are armor, enemy armor, skill delay, gold loss, recoil
        /// and attraction, and every other kind is a fraction.
        /// </summary>
        static bool PercentageAmount(PinkRecipe r) => r.Negative == PinkNegative.None
            ? !(r.Effect is PinkEffect.CriticalChance or PinkEffect.Armor or PinkEffect.ArmorBreak
                || (r.Effect is PinkEffect.SkillCooldown or PinkEffect.EquipmentCooldown && r.Variant == 0)
                || (r.Effect is PinkEffect.Heal or PinkEffect.HealingOrbs or PinkEffect.Barrier && r.Variant == 1)
                || (r.Effect == PinkEffect.BuffZone && r.Variant == 2) || r.Effect == PinkEffect.WalletGold)
            : r.Negative is not (PinkNegative.Armor or PinkNegative.EnemyArmor or PinkNegative.SkillDelay or PinkNegative.GoldLoss
                or PinkNegative.Recoil or PinkNegative.AttractEnemies);
        /// <summary>
        /// Snaps every float of a recipe to the grid that Nice gives. Fractions are treated as
        /// percentages, so 0.137 becomes 13.7, then 15, then 0.15. Generate calls this after sizing
        /// every Amount, so a rounded roll's Value can drift from the exact budget; Valid's
        /// tolerance band absorbs small drift and rejects the rest.
        /// </summary>
        public static void Round(PinkRecipe r)
        {
            r.Amount = PercentageAmount(r) ? Nice(r.Amount * 100) / 100 : Nice(r.Amount);
            // Chance is rounded as a percentage and held between 0.5% and 100%, which keeps
            // Valid's Chance > 0 check satisfied. For example, 0.27 becomes 0.25 and 0.004 becomes
            // 0.005.
            r.Chance = Math.Max(.005f, Math.Min(1, Nice(r.Chance * 100) / 100));
            r.Duration = Nice(r.Duration);
            r.Cooldown = Nice(r.Cooldown);
            r.Range = Nice(r.Range);
            r.Window = Nice(r.Window);
            // A positive Delay is kept at 0.5 or more, because Nice would otherwise turn delays
            // below 0.25 into 0. For example, 0.2 becomes 0.5, while a Delay of 0 stays 0.
            r.Delay = Math.Max(r.Delay > 0 ? .5f : 0, Nice(r.Delay));
            r.Spread = Nice(r.Spread);
            // Threshold is rounded as a percentage and capped at 0.95, because Valid requires it
            // to stay below 1 and 0.98 would otherwise round to 1.0.
            r.Threshold = Math.Min(.95f, Nice(r.Threshold * 100) / 100);
            // These triggers hold a health or damage fraction in TriggerValue, so it is rounded as
            // a percentage. The other triggers hold seconds, meters or damage and are rounded
            // directly.
            bool percentageTrigger = r.Trigger is PinkTrigger.AboveHealthHit or PinkTrigger.BelowHealthHit
                or PinkTrigger.AssistKill or PinkTrigger.LowHealth or PinkTrigger.RecoverHealth
                or PinkTrigger.HealingReceived;
            r.TriggerValue = percentageTrigger ? Nice(r.TriggerValue * 100) / 100 : Nice(r.TriggerValue);
            // UseEquipment keeps its original equipment cooldown in Secondary, unrounded. A
            // beneficial Lightning's repeat chance is rounded as a percentage (0.17 becomes 0.15).
            // Every other Secondary is a plain number, such as a force or an orbit speed.
            r.Secondary = r.Effect == PinkEffect.UseEquipment ? r.Secondary
                : r.Effect == PinkEffect.Lightning && r.Negative == PinkNegative.None ? Nice(r.Secondary * 100) / 100
                : Nice(r.Secondary);
            // A beneficial Root folds Amount into Duration. The rooted time becomes the rounded
            // product, at least 0.5 s, and Amount becomes 1, so Cost and the texts, which use
            // Duration times Amount, see about the same product. For example, Duration 2 and
            // Amount 0.8 give Duration 1.5 and Amount 1.
            if (r.Negative == PinkNegative.None && r.Effect == PinkEffect.Root)
            {
                r.Duration = Math.Max(.5f, Nice(r.Duration * r.Amount));
                r.Amount = 1;
            }
        }
        /// <summary>
        /// Builds a drawback from its own seeded Random, so the same seed gives the same drawback.
        /// Generate instead passes its shared Random to Drawback.
        /// </summary>
        public static PinkRecipe BuilderNegative(int seed) => Drawback(new Random(seed));

        /// <summary>
        /// Draws one drawback recipe from the caller's Random. The initializer draws the kind,
        /// trigger, Amount, Cooldown, Duration, Range, Targets, TriggerCount and Skill in that
        /// order, and the overrides below draw again only for some kinds. The number of values
        /// taken from a shared Random therefore depends on the kind drawn, and reordering any draw
        /// shifts every later draw in Generate.
        /// </summary>
        static PinkRecipe Drawback(Random random)
        {
            // Uniform float between low and high, taken from the same Random.
            float P(float low, float high) => low + (high - low) * (float)random.NextDouble();
            // Kinds 1 through 28 are drawn, since the upper bound of Next is exclusive, which
            // matches Valid's limit of 28. The trigger skips index 0 of Triggers. Chance starts at
            // 1 and is lowered only for hit triggers below.
            var result = new PinkRecipe
            {
                Negative = (PinkNegative)random.Next(1, 29), Trigger = Triggers[random.Next(1, Triggers.Length)],
                Amount = P(.1f, .30f), Chance = 1, Cooldown = P(3, 8), Duration = P(2, 5), Range = P(8, 20),
                Targets = random.Next(1, 4), Count = 1, Limit = 2, TriggerCount = random.Next(2, 5), Window = 4,
                Delay = 1, Skill = (PinkSkill)random.Next(1, 5),
            };
            // A drawback is never given StatusHit; it is turned into a plain Hit, so Drawback can
            // leave Status unset without affecting the trigger.
            if (result.Trigger == PinkTrigger.StatusHit) result.Trigger = PinkTrigger.Hit;
            // Thresholds here are fixed rather than random: health fractions for the health
            // triggers, seconds or meters for the others, and 0 where the trigger reads no value.
            result.TriggerValue = result.Trigger switch
            {
                PinkTrigger.AboveHealthHit => .75f, PinkTrigger.BelowHealthHit => .3f, PinkTrigger.Travel => 20,
                PinkTrigger.Sprint => 3, PinkTrigger.Stationary => 2, PinkTrigger.Landing => .5f,
                PinkTrigger.AssistKill => .1f,
                PinkTrigger.Hurt => 5, PinkTrigger.LowHealth => .3f, PinkTrigger.RecoverHealth => .7f,
                PinkTrigger.HealingReceived => .1f, PinkTrigger.AvoidDamage => 5, PinkTrigger.StageEnter => 2,
                PinkTrigger.CombatInterval => 5, _ => 0,
            };
            // TriggerRate rates hit triggers at about four events a second, so a drawback on them
            // procs on only a quarter of those events.
            if (HitTrigger(result.Trigger))
                result.Chance = .25f;
            // The overrides below move Amount into the unit each kind uses: armor points, crit as
            // a fraction (5 to 15 points become 0.05 to 0.15), seconds of skill delay, recoil or
            // pull strength, or a fraction of level-based damage. Each override that calls P draws
            // again from the Random.
            if (result.Negative is PinkNegative.Armor or PinkNegative.EnemyArmor) result.Amount = P(5, 20);
            if (result.Negative == PinkNegative.CriticalChance) result.Amount = P(5, 15) / 100;
            if (result.Negative == PinkNegative.SkillDelay) result.Amount = P(.5f, 2);
            if (result.Negative is PinkNegative.Recoil or PinkNegative.AttractEnemies) result.Amount = P(3, 8);
            if (result.Negative is PinkNegative.HealthCost or PinkNegative.Bleed or PinkNegative.Burn or PinkNegative.Backlash) result.Amount = P(.25f, 1);
            // NegativeCost prices Root and SkillLock by uptime alone, so only their Duration is
            // redrawn, to a short 0.5 to 1.5 s.
            if (result.Negative is PinkNegative.Root or PinkNegative.SkillLock) result.Duration = P(.5f, 1.5f);
            if (result.Negative == PinkNegative.HostileSummons) result.Count = random.Next(1, 3);
            // Gold loss is fixed at half the stage chest price and draws nothing.
            if (result.Negative == PinkNegative.GoldLoss) result.Amount = .5f;
            // Rounding happens before the caller prices the drawback, so Generate's
            // quarter-of-budget check sees the rounded cost.
            Round(result);
            return result;
        }

        /// <summary>
        /// Prices a drawback as a positive number in the same budget units as Cost, and Cost
        /// returns its negation. Lasting penalties scale with Uptime and one-off penalties with
        /// Frequency, each divided by a reference amount. For example, a Damage drawback of 0.2 on
        /// Hit, with 25% chance, a 5 s cooldown and 3 s duration, has a rate of 1 per second, a
        /// frequency of 1/6 and an uptime of 0.5, so it costs 0.2/0.2 × 0.5 = 0.5. Kinds with no
        /// entry cost 0.
        /// </summary>
        public static float NegativeCost(PinkRecipe r)
        {
            float up = Uptime(r), freq = Frequency(r), a = r.Amount;
            // Gold loss multiplies Amount by the triggers expected in 300 s, capped at 4, the same
            // shape as WalletGold in Cost. The enemy-side kinds also scale with Targets.
            return r.Negative switch
            {
                PinkNegative.Damage => a / .20f * up, PinkNegative.AttackSpeed => a / .15f * up,
                PinkNegative.MovementSpeed => a / .14f * up, PinkNegative.CriticalChance => a / .10f * up,
                PinkNegative.Armor => a / 10.5f * up * 2, PinkNegative.MaximumHealth => a / .20f * up,
                PinkNegative.Healing => a / .30f * up, PinkNegative.Regeneration => a / .30f * up,
                PinkNegative.HealthCost or PinkNegative.Bleed or PinkNegative.Burn or PinkNegative.Backlash => freq * a / .50f,
                PinkNegative.ShieldDrain or PinkNegative.BarrierDrain => freq * a / .10f,
                PinkNegative.SkillDelay => freq * a * 2, PinkNegative.SkillCharge => freq * r.Count * 4,
                PinkNegative.SkillLock => up * 2, PinkNegative.Root => up * 3, PinkNegative.Recoil => freq * a / 5,
                PinkNegative.AttractEnemies => freq * a / 5 * r.Targets, PinkNegative.EnemyHeal or PinkNegative.EnemyBarrier => freq * a / .1f * r.Targets,
                PinkNegative.EnemyHaste or PinkNegative.EnemyDamage => a / .2f * up * r.Targets, PinkNegative.EnemyArmor => a / 20 * up * r.Targets,
                PinkNegative.HostileSummons => freq * r.Count * 4, PinkNegative.GoldLoss => a * Math.Min(4, 300 * freq), PinkNegative.ReducedRewards => up * a * 3,
                _ => 0,
            };
        }

        /// <summary>
        /// Copies every trigger-related field of the drawback onto a beneficial recipe, so both
        /// fire on the same events. Status is not copied, but the trigger text is unaffected
        /// because Drawback turns StatusHit into Hit. As a result, Description puts a shared pair
        /// under one trigger heading.
        /// </summary>
        static void ShareTrigger(PinkRecipe source, PinkRecipe destination)
        {
            destination.Trigger = source.Trigger; destination.TriggerValue = source.TriggerValue;
            destination.TriggerCount = source.TriggerCount; destination.Cooldown = source.Cooldown;
            destination.Chance = source.Chance; destination.Window = source.Window; destination.Skill = source.Skill;
        }

        /// <summary>
        /// Lower-case drawback phrase that Description places after "Drawback: ". P prints
        /// fractions as percentages and N prints plain numbers, matching the split in
        /// PercentageAmount. Kinds without a case give an empty string.
        /// </summary>
        public static string NegativeText(PinkRecipe r) => r.Negative switch
        {
            PinkNegative.Damage => "deal " + P(r.Amount) + " less damage",
            PinkNegative.AttackSpeed => "lose " + P(r.Amount) + " attack speed",
            PinkNegative.MovementSpeed => "lose " + P(r.Amount) + " movement speed",
            PinkNegative.CriticalChance => "lose " + P(r.Amount) + " crit chance",
            PinkNegative.Armor => "lose " + N(r.Amount) + " armor",
            PinkNegative.MaximumHealth => "lose " + P(r.Amount) + " maximum health",
            PinkNegative.HealthCost => "take " + P(r.Amount) + " level-based damage",
            PinkNegative.Bleed => "bleed yourself for " + P(r.Amount) + " level-based damage",
            PinkNegative.Burn => "burn yourself for " + P(r.Amount) + " level-based damage",
            PinkNegative.Backlash => "take " + P(r.Amount) + " level-based damage after " + N(r.Delay) + "s",
            PinkNegative.Healing => "receive " + P(r.Amount) + " less healing",
            PinkNegative.Regeneration => "lose " + P(r.Amount) + " regeneration",
            PinkNegative.ShieldDrain => "lose " + P(r.Amount) + " of current shield",
            PinkNegative.BarrierDrain => "lose " + P(r.Amount) + " of current barrier",
            PinkNegative.SkillDelay => "add " + N(r.Amount) + "s to " + r.Skill.ToString().ToLowerInvariant() + " recharge",
            PinkNegative.SkillCharge => "lose " + r.Count + " " + r.Skill.ToString().ToLowerInvariant() + " skill charge",
            PinkNegative.SkillLock => "lock your " + r.Skill.ToString().ToLowerInvariant() + " skill",
            PinkNegative.Root => "root yourself",
            PinkNegative.Recoil => "knock yourself backward",
            PinkNegative.AttractEnemies => "pull nearby enemies toward you",
            PinkNegative.EnemyHeal => "heal " + r.Targets + " enemies for " + P(r.Amount) + " maximum health",
            PinkNegative.EnemyBarrier => "give " + r.Targets + " enemies " + P(r.Amount) + " maximum health as barrier",
            PinkNegative.EnemyHaste => "give " + r.Targets + " enemies " + P(r.Amount) + " attack and movement speed",
            PinkNegative.EnemyDamage => "give " + r.Targets + " enemies " + P(r.Amount) + " damage",
            PinkNegative.EnemyArmor => "give " + r.Targets + " enemies " + N(r.Amount) + " armor",
            PinkNegative.HostileSummons => "summon " + r.Count + " hostile enemies",
            PinkNegative.GoldLoss => "lose " + N(r.Amount) + " times the stage chest price in wallet gold",
            PinkNegative.ReducedRewards => "receive " + P(r.Amount) + " less kill gold",
            _ => "",
        };
        /// <summary>
        /// Fallback for RollWithEffect when random search fails. It builds one fixed recipe of the
        /// required effect and fills the rest of the budget with a passive AttackSpeed recipe, or
        /// MovementSpeed when the required effect is itself AttackSpeed. The scales are tried in
        /// order, starting with 1 and then smaller and larger multiples of the base amount; the
        /// first pair that passes Valid is returned, and null means none fit.
        /// </summary>
        static PinkRoll RequiredRoundedPair(uint id, int item, int finish, int budget, PinkEffect effect)
        {
            foreach (float scale in new[] { 1, .5f, 2, 3, .25f, 4, .1f })
            {
                // Passive effects get the Passive trigger and a chance of 1, matching Valid's rule
                // that only these effects may be passive. SpreadStatus must use StatusHit, and the
                // rest fire on Hit at 25% chance with a 5 s cooldown.
                bool passive = effect is PinkEffect.Opener or PinkEffect.Revive
                    || effect == PinkEffect.AttackSpeed || effect == PinkEffect.MovementSpeed || effect == PinkEffect.CriticalChance;
                // Base amounts are in each effect's own unit: crit and armor in points, speeds and
                // heals as fractions, and Revive at 0. The scale multiplies them.
                float baseAmount = effect switch
                {
                    PinkEffect.CriticalChance => 10, PinkEffect.Armor or PinkEffect.ArmorBreak => 10,
                    PinkEffect.Regeneration => .005f, PinkEffect.MovementSpeed => .14f, PinkEffect.AttackSpeed => .15f,
                    PinkEffect.Heal or PinkEffect.HealingOrbs or PinkEffect.Barrier or PinkEffect.ShieldRestore
                        or PinkEffect.HealingZone => .1f,
                    PinkEffect.Revive => 0,
                    PinkEffect.Opener => .75f,
                    _ => 1,
                };
                PinkRecipe recipe = new()
                {
                    Effect = effect,
                    Trigger = passive ? PinkTrigger.Passive : effect == PinkEffect.SpreadStatus ? PinkTrigger.StatusHit : PinkTrigger.Hit,
                    Chance = passive ? 1 : .25f, Cooldown = passive ? 0 : 5, Amount = baseAmount * scale,
                    Duration = effect == PinkEffect.Root ? 1 : effect == PinkEffect.Block ? 2 : 5,
                    Range = 15, Threshold = .9f, Count = 1, Targets = 1, Limit = 1,
                    Secondary = effect == PinkEffect.Pull || effect == PinkEffect.Push || effect == PinkEffect.Explosion ? 5 : 0,
                    Delay = .5f, Window = 3,
                };
                // Discrete effects ignore the scale, since their Amount is fixed at 1 (0 for
                // Revive), so every scale gives the same recipe for them.
                if (Discrete(effect)) recipe.Amount = effect == PinkEffect.Revive ? 0 : 1;
                Round(recipe);
                float cost = Cost(recipe);
                // An effect that prices to nothing, or exceeds its Cap after rounding, moves on to
                // the next scale.
                if (cost <= 0 || recipe.Amount > Cap(recipe)) continue;
                // The filler uses the other speed stat so that the two effects never repeat, which
                // Valid forbids.
                PinkRecipe balancing = new()
                {
                    Effect = effect == PinkEffect.AttackSpeed ? PinkEffect.MovementSpeed : PinkEffect.AttackSpeed,
                    Trigger = PinkTrigger.Passive,
                };
                float rate = balancing.Effect == PinkEffect.AttackSpeed ? .15f : .14f;
                // With a target factor of 1, a passive speed recipe costs Amount divided by its
                // rate, so multiplying the leftover budget by the rate sizes it. The budget is
                // divided by 1.1 because Value adds 10% for two beneficial recipes. For example,
                // budget 10 and a first cost of 4 give (9.09 − 4) × 0.15 ≈ 0.76, which Round turns
                // into 0.75.
                balancing.Amount = Math.Max(0, (budget / 1.1f - cost) * rate);
                Round(balancing);
                PinkRoll result = new()
                {
                    Id = id, BaseItem = item, Finish = finish, BudgetCSV = budget,
                    Recipes = new[] { recipe, balancing },
                };
                // Rounding up can push Value past the budget. In that case the filler is stepped
                // down by 0.5, 0.05 or 0.005 depending on its size, and rounded again each time,
                // for at most 20 steps.
                for (int i = 0; i < 20 && Value(result) > budget; i++)
                {
                    balancing.Amount -= balancing.Amount >= 1 ? .5f : balancing.Amount >= .1f ? .05f : .005f;
                    Round(balancing);
                }
                // Valid also enforces a lower bound of 90% of the budget, so a pair that cannot
                // reach it moves on to the next scale.
                if (Valid(result)) return result;
            }
            return null;
        }
        /// <summary>
        /// A roll counts as a recipe roll when it holds at least one recipe.
        /// </summary>
        public static bool IsRecipe(PinkRoll roll) => roll.Recipes.Length != 0;
        /// <summary>
        /// Triggers that fire on individual hits. Generate gives them a chance below 1, and they
        /// are the only triggers RepeatHit accepts. They also make damage text say TOTAL instead of
        /// BASE and give full weight, rather than 0.8, in the Lightning and Missiles costs.
        /// </summary>
        public static bool HitTrigger(PinkTrigger t) => t is PinkTrigger.Hit or PinkTrigger.CriticalHit or PinkTrigger.HitStreak
            or PinkTrigger.SameEnemyHits or PinkTrigger.DifferentEnemyHits or PinkTrigger.AboveHealthHit or PinkTrigger.BelowHealthHit
            or PinkTrigger.StatusHit;
        /// <summary>
        /// Plain stat effects. In Description, a triggered one gets its Duration appended, and
        /// Generate's cooldown draw widens for them.
        /// </summary>
        public static bool Stat(PinkEffect e) => e is PinkEffect.AttackSpeed or PinkEffect.MovementSpeed or PinkEffect.CriticalChance or PinkEffect.Armor or PinkEffect.Regeneration;
        /// <summary>
        /// Effects that can be aimed at allies. Generate may give them a non-self Target, and
        /// Description names the ally target only for them.
        /// </summary>
        public static bool Benefit(PinkEffect e) => Stat(e) || e is PinkEffect.Heal or PinkEffect.HealingOrbs or PinkEffect.Barrier
            or PinkEffect.ShieldRestore or PinkEffect.SkillCooldown or PinkEffect.SkillCharge or PinkEffect.EquipmentCooldown or PinkEffect.Block;

        /// <summary>
        /// Effects with a fixed Amount (1, or 0 for Revive), whose cost cannot be tuned through
        /// Amount. Generate sizes them first and rejects a roll made only of them, because nothing
        /// would absorb the rest of the budget.
        /// </summary>
        public static bool Discrete(PinkEffect e) => e is PinkEffect.Revive or PinkEffect.Block or PinkEffect.SkillCharge or PinkEffect.UseEquipment or PinkEffect.Pull;

        /// <summary>
        /// True for any trigger outside the eleven listed. Generate keeps a roll only when at least
        /// one non-Revive recipe uses such a trigger.
        /// </summary>
        public static bool Broad(PinkTrigger t) => t is not PinkTrigger.AssistKill and not PinkTrigger.EliteKill and not PinkTrigger.ShieldBreak
            and not PinkTrigger.LowHealth and not PinkTrigger.RecoverHealth and not PinkTrigger.ShrineSuccess and not PinkTrigger.StageEnter
            and not PinkTrigger.TeleporterStart and not PinkTrigger.TeleporterBossKill and not PinkTrigger.StatusHit and not PinkTrigger.SkillRecharge;
        /// <summary>
        /// Rate for a bare trigger, using a probe recipe with TriggerValue 3 and every other field
        /// at its default. For triggers that divide by TriggerCount, the result therefore depends
        /// on that default.
        /// </summary>
        public static float TriggerRate(PinkTrigger t) => TriggerRate(new PinkRecipe { Trigger = t, TriggerValue = 3 });
        /// <summary>
        /// Expected trigger events per second before Chance and Cooldown are applied, with 0 for
        /// Passive. Count-based triggers divide by TriggerCount, and value-based ones divide by a
        /// floored TriggerValue. For example, Travel at 20 m gives 3.5/20 = 0.175 per second, and
        /// AboveHealthHit at 0.75 gives 4 × 0.25 = 1. An unlisted trigger throws.
        /// </summary>
        public static float TriggerRate(PinkRecipe r) => r.Trigger switch
        {
            PinkTrigger.Passive => 0, PinkTrigger.Hit => 4, PinkTrigger.CriticalHit => .4f, PinkTrigger.HitStreak => 4f / r.TriggerCount,
            PinkTrigger.SameEnemyHits => 2.8f / r.TriggerCount, PinkTrigger.DifferentEnemyHits => 1f / r.TriggerCount,
            PinkTrigger.Kill => .5f / r.TriggerCount, PinkTrigger.EliteKill => .05f, PinkTrigger.AssistKill => .1f,
            PinkTrigger.AboveHealthHit => 4 * (1 - r.TriggerValue), PinkTrigger.BelowHealthHit => 4 * r.TriggerValue,
            PinkTrigger.StatusHit => 1.6f, PinkTrigger.Travel => 3.5f / Math.Max(1, r.TriggerValue), PinkTrigger.Sprint => .35f / Math.Max(.5f, r.TriggerValue),
            PinkTrigger.Stationary => .1f / Math.Max(.5f, r.TriggerValue), PinkTrigger.Landing => .2f / Math.Max(1, r.TriggerValue / .5f),
            PinkTrigger.Skill => ((byte)r.Skill == 0 ? 2 : r.Skill == PinkSkill.Primary ? 4 : .2f) / r.TriggerCount, PinkTrigger.Equipment => 1f / (45 * r.TriggerCount),
            PinkTrigger.SkillRecharge => ((byte)r.Skill == 0 ? 1f : r.Skill == PinkSkill.Primary ? 4f : .15f) / r.TriggerCount,
            PinkTrigger.Hurt => .2f * Math.Max(.10f, 1f - r.TriggerValue / 100f), PinkTrigger.ShieldBreak => 1f / 30.0f,
            PinkTrigger.LowHealth => 1f / 45.0f, PinkTrigger.RecoverHealth => 1f / 45.0f,
            PinkTrigger.HealingReceived => .01f / Math.Max(.01f, r.TriggerValue),
            PinkTrigger.AvoidDamage => .5f / Math.Max(1, r.TriggerValue),
            PinkTrigger.Purchase => 1f / (30 * r.TriggerCount), PinkTrigger.ItemPickup => 1f / (20 * r.TriggerCount),
            PinkTrigger.ShrineSuccess => 1f / 90.0f, PinkTrigger.StageEnter => 1f / 300.0f, PinkTrigger.TeleporterStart => 1f / 300.0f,
            PinkTrigger.TeleporterBossKill => 1f / 300.0f, PinkTrigger.CombatInterval => .7f / Math.Max(.5f, r.TriggerValue),
            _ => throw new ArgumentOutOfRangeException("Trigger"),
        };
        /// <summary>
        /// Effective procs per second: the mean wait for a qualifying event (1/rate) plus the
        /// cooldown, inverted. For a Hit at 25% chance with a 5 s cooldown, the rate is 4 × 0.25 =
        /// 1 and the frequency is 1/(5 + 1) ≈ 0.167.
        /// </summary>
        public static float Frequency(PinkRecipe r)
        {
            float rate = TriggerRate(r) * r.Chance;
            // A zero rate, as for Passive, gives 0 instead of dividing by zero.
            return rate <= 0 ? 0 : 1 / (r.Cooldown + 1 / rate);
        }
        /// <summary>
        /// Fraction of the time that an effect of length Duration is active. It is 1 for Passive
        /// and otherwise procs per second times Duration, capped at 1.
        /// </summary>
        public static float Uptime(PinkRecipe r) => r.Trigger == PinkTrigger.Passive ? 1 : Math.Min(1, Frequency(r) * r.Duration);
        /// <summary>
        /// Only the NearbyAllies target multiplies the value, by Targets up to 3; every other
        /// target counts once.
        /// </summary>
        public static float TargetFactor(PinkRecipe r) => r.Target == PinkTarget.NearbyAllies ? Math.Min(3, r.Targets) : 1;

        /// <summary>
        /// Variant 1 heals a flat amount of health, and dividing by 500 puts it on the same scale
        /// as a fraction of maximum health, so 50 health prices like 0.1.
        /// </summary>
        static float Fraction(PinkRecipe r) => r.Variant == 1 ? r.Amount / 500 : r.Amount;
        /// <summary>
        /// Budget value of one recipe. Drawbacks return a negative number from NegativeCost, and
        /// beneficial recipes return a positive one from the formulas below. For every non-discrete
        /// effect, the formula is a straight line in Amount, which Generate relies on when it
        /// solves Amount from the cost at 0 and at 1. Effects with no formula throw.
        /// </summary>
        public static float Cost(PinkRecipe r)
        {
            if (r.Negative != PinkNegative.None) return -NegativeCost(r);
            // Any Range below 0.1 is treated as 0.1 in the range-scaled formulas.
            float freq = Frequency(r), up = Uptime(r), a = r.Amount, target = TargetFactor(r), range = Math.Max(.1f, r.Range);
            float chainFactor = 1;
            // Extra Lightning chains add 1 plus Secondary raised to each power up to Limit. A 0.15
            // repeat chance with Limit 2 gives 1 + 0.15 + 0.0225 = 1.1725.
            for (int i = 1; i <= r.Limit; i++) chainFactor += (float)Math.Pow(r.Secondary, i);
            // Each formula divides Amount by a reference value and multiplies it by how often or
            // how long the effect applies and by its reach (targets, range, count). For example,
            // raising Range from 12 to 24 doubles both terms of an Explosion's cost.
            return r.Effect switch
            {
                PinkEffect.AttackSpeed => a / .15f * up * target, PinkEffect.MovementSpeed => a / .14f * up * target,
                PinkEffect.CriticalChance => a / 10 * up * target, PinkEffect.Opener => a / .75f * (1 - r.Threshold) / .1f,
                PinkEffect.Bleed => freq * a / .96f, PinkEffect.DamageOverTime => freq * a / .96f * (r.Status == PinkStatus.Collapse ? 1.1f : 1),
                PinkEffect.Lightning => 2 * freq * a / .8f * r.Targets / 3 * (HitTrigger(r.Trigger) ? 1 : .8f) * range / 20 * chainFactor,
                PinkEffect.Explosion => 2 * freq / .5f * a / 3.5f * range / 12 + .2f * freq * r.Secondary / 10 * range / 12,
                PinkEffect.Heal => freq / .2f * Fraction(r) / .09f * target,
                PinkEffect.HealingOrbs => freq / .2f * Fraction(r) / .09f * r.Count,
                PinkEffect.Revive => 16, PinkEffect.Missiles => 2 * freq / .4f * a / 3 * r.Count * (HitTrigger(r.Trigger) ? 1 : .8f) * range / 20,
                PinkEffect.Daggers => 16 * freq / .5f * r.Count / 3 * a / (1.5f) * (float)Math.Sqrt((r.Duration / 10)),
                PinkEffect.ProjectileVolley => 1.3333333f * freq * a * r.Count * (1 - r.Spread / 180 * .4f),
                PinkEffect.LightningStrike => 16 * freq / .4f * a / 5 * r.Count * range / 12,
                PinkEffect.DamagePool => 2 * a * up * range / 12, PinkEffect.DamageTrail => 4 * a * r.Duration * freq * range / 3,
                PinkEffect.SpreadStatus => 2 * freq / .5f * r.Targets / 3 * r.Duration / 6 * range / 12 + a * freq / .5f * .5f,
                PinkEffect.Slow => 2 * a / .6f * up * r.Targets * range / 15,
                PinkEffect.Root => 3 * freq * r.Duration * r.Targets * range / 15 * a,
                PinkEffect.ArmorBreak => 16 * a / 60 * up * r.Targets, PinkEffect.Pull => up / .5f * r.Secondary / 10 * range / 12,
                PinkEffect.Push => 1.3333333f * freq * a * r.Targets + .5f * freq * r.Secondary / 10 * range / 12,
                PinkEffect.Mark => 16 * a / .5f * up * Math.Min(r.Limit, r.Targets), PinkEffect.RepeatHit => 8 * freq / 4 * a * r.Count,
                PinkEffect.Barrier => freq * Fraction(r) / .015f * target, PinkEffect.ShieldRestore => freq * a / .1f * target,
                PinkEffect.Armor => 2 * a / 10.5f * up * target, PinkEffect.Regeneration => a / .0045f * up * target,
                PinkEffect.SkillCooldown => 48 * freq * (r.Variant == 1 ? a * 8 : a) * ((byte)r.Skill == 0 ? 1 : .33f) * target,
                PinkEffect.SkillCharge => 8 * freq * r.Count * ((byte)r.Skill == 0 ? 1 : .5f) * target,
                PinkEffect.EquipmentCooldown => 2 * freq * (r.Variant == 1 ? a * 22.5f : a) / 0.1764706f * target,
                PinkEffect.Drone => 4 * a * Math.Min(r.Limit, freq * r.Count * r.Duration),
                PinkEffect.Monster => 8 * a * Math.Min(r.Limit, freq * r.Count * r.Duration),
                PinkEffect.HealingZone => 16 * a / .1f * up * range / 5 * .2f * Math.Min(3, r.Targets),
                PinkEffect.BuffZone => (r.Variant == 0 ? a / .15f : r.Variant == 1 ? a / .14f : r.Variant == 2 ? 2 * a / 10.5f : a / .0045f) * up * range / 8 * Math.Min(3, r.Targets),
                PinkEffect.WalletGold => a * Math.Min((float)r.Limit, 300 * freq), PinkEffect.DamageOrbit => 16 * a / 12 * up * range / 6 * r.Count / 3,
                PinkEffect.Block => 15 * freq * Math.Min(r.Count, .2f * r.Duration) * target, PinkEffect.UseEquipment => 2 * r.Secondary * freq,
                _ => throw new ArgumentOutOfRangeException("Effect"),
            };
        }
        /// <summary>
        /// Total value of a roll: the summed costs, drawbacks included, times 1.1 when two
        /// beneficial recipes are present. For example, costs of 6 and 4 with a drawback costing 1
        /// give (6 + 4 − 1) × 1.1 = 9.9.
        /// </summary>
        public static float Value(PinkRoll r) => r.Recipes.Sum(Cost) * (1 + .1f * (r.Recipes.Count(x => x.Negative == PinkNegative.None) - 1));
        /// <summary>
        /// Unconstrained roll. With EquipmentOptions unchanged, the same arguments give the same
        /// roll.
        /// </summary>
        public static PinkRoll Roll(uint id, int item, int finish, int budget, int seed) => Generate(id, item, finish, budget, seed, null);
        /// <summary>
        /// Roll that must contain the required effect. It throws when neither the search nor
        /// RequiredRoundedPair finds a fit.
        /// </summary>
        public static PinkRoll RollWithEffect(uint id, int item, int finish, int budget, int seed, PinkEffect required) => Generate(id, item, finish, budget, seed, required);
        /// <summary>
        /// Random search for a roll that fills the budget. Each attempt picks one or two effects
        /// and possibly a drawback, draws each recipe's settings, and solves its Amount so the
        /// costs use up the remaining budget. It then rounds everything and returns the first roll
        /// Valid accepts, and after 2048 failed attempts it falls back.
        /// </summary>
        static PinkRoll Generate(uint id, int item, int finish, int budget, int seed, PinkEffect? required)
        {
            // Only the three fixed budgets are generated; Valid accepts other budgets only on
            // crafted rolls.
            if (budget is not 5 and not 10 and not 20) throw new ArgumentOutOfRangeException("budget");
            // Revive alone costs 16 in Cost, so it fits only the budget of 20.
            if (required == PinkEffect.Revive && budget != 20) throw new ArgumentException("Revival needs a 20CSV budget");
            var rng = new Random(seed);
            float Rp(float x, float y) => x + (y - x) * (float)rng.NextDouble();
            // Revive is eligible only at budget 20, and UseEquipment only while EquipmentOptions
            // has an entry.
            PinkEffect[] eligibleEffects = Effects.Where(e =>
                (e != PinkEffect.Revive || budget == 20) && (e != PinkEffect.UseEquipment || EquipmentOptions.Length != 0)
            ).ToArray();
            for (int attempt = 0; attempt < 2048; attempt++)
            {
                // One or two beneficial effects. A required effect counts toward this number, so
                // with a count of 1 it is the only effect.
                int count = rng.Next(1, 3);
                var chosen = new HashSet<PinkEffect>();
                if (required != null) chosen.Add(required.Value);
                // The HashSet drops repeated draws, so the loop keeps drawing until the effects
                // are distinct.
                while (chosen.Count < count)
                    chosen.Add(eligibleEffects[rng.Next(eligibleEffects.Length)]);
                // Discrete effects have fixed costs, so a set made only of them could not end with
                // the remaining budget at 0.
                if (chosen.All(Discrete)) continue;
                // Half the attempts carry a drawback, and Drawback takes its values from the same
                // Random.
                PinkRecipe negative = rng.Next(2) == 0 ? null : Drawback(rng);
                // Drawbacks costing more than a quarter of the budget are discarded, the same
                // bound Valid applies to uncrafted rolls.
                if (negative != null && NegativeCost(negative) > budget * .25f) continue;
                // The share coin is tossed only when a drawback exists, because && stops before
                // the draw otherwise.
                bool share = negative != null && rng.Next(2) == 0;
                var recipes = new List<PinkRecipe>();
                // Budget for the beneficial recipes, chosen so Value comes out exactly at the
                // budget. Value multiplies all costs by 1 + 0.1 per extra effect, so the positives
                // must total budget/factor plus the drawback's cost. With budget 10, two effects
                // and a drawback of 1, they share 10/1.1 + 1 ≈ 10.09, and (10.09 − 1) × 1.1 = 10.
                float remaining = budget / (1 + .1f * (count - 1)) + (negative == null ? 0 : NegativeCost(negative));
                bool ok = true;
                // Discrete effects sort first, so their fixed costs are taken before the last
                // continuous effect absorbs whatever is left.
                foreach (var effect in chosen.OrderByDescending(Discrete))
                {
                    // These draws happen for every effect, in this order, even when later lines
                    // overwrite the values, which keeps the Random's sequence the same.
                    var r = new PinkRecipe
                    {
                        Effect = effect, Range = Rp(8, 26), Targets = rng.Next(1, 5), Duration = Rp(4, 15),
                        Threshold = Rp(.65f, .95f), Count = rng.Next(1, 4), Limit = rng.Next(2, 5),
                        TriggerCount = rng.Next(2, 7), Window = Rp(2, 6), Delay = Rp(.2f, 1.2f), Spread = Rp(0, 22),
                        Skill = (PinkSkill)rng.Next(5), Status = (PinkStatus)rng.Next(7), Variant = (byte)rng.Next(2),
                    };
                    // Random trigger excluding index 0. The lines below replace it for effects
                    // that are tied to particular triggers.
                    r.Trigger = Triggers[rng.Next(1, Triggers.Length)];
                    // Opener and Revive must be passive. Stats become passive self buffs one time
                    // in five, and the Next(5) draw is made only for them. RepeatHit takes one of
                    // the eight hit triggers and SpreadStatus takes StatusHit, matching the rules
                    // in Valid.
                    if (effect == PinkEffect.Opener || effect == PinkEffect.Revive) r.Trigger = PinkTrigger.Passive;
                    else if ((effect == PinkEffect.AttackSpeed || effect == PinkEffect.MovementSpeed || effect == PinkEffect.CriticalChance)
                        && rng.Next(5) == 0)
                    {
                        r.Trigger = PinkTrigger.Passive;
                        r.Target = PinkTarget.Self;
                    }
                    else if (effect == PinkEffect.RepeatHit) r.Trigger = new[]
                    {
                        PinkTrigger.Hit, PinkTrigger.CriticalHit, PinkTrigger.HitStreak, PinkTrigger.SameEnemyHits,
                        PinkTrigger.DifferentEnemyHits, PinkTrigger.AboveHealthHit, PinkTrigger.BelowHealthHit,
                        PinkTrigger.StatusHit }[rng.Next(8)];
                    else if (effect == PinkEffect.SpreadStatus) r.Trigger = PinkTrigger.StatusHit;
                    // UseEquipment copies the option's index and keeps its original cooldown in
                    // Secondary. It then gets a cooldown of 25% to 125% of that value, at most 600
                    // s.
                    if (effect == PinkEffect.UseEquipment)
                    {
                        var option = EquipmentOptions[rng.Next(EquipmentOptions.Length)];
                        r.Equipment = option.Index;
                        r.Secondary = option.Cooldown;
                        r.Cooldown = Math.Min(600, option.Cooldown * (.25f + (float)rng.NextDouble()));
                        r.Amount = 1;
                    }
                    if (effect == PinkEffect.Bleed) r.Status = PinkStatus.Bleed;
                    // Pools and damage over time use only the first three statuses. Other effects
                    // keep the seven-way draw from above.
                    if (effect is PinkEffect.DamageOverTime or PinkEffect.DamagePool) r.Status = (PinkStatus)rng.Next(3);
                    if (effect == PinkEffect.ProjectileVolley) r.Variant = (byte)rng.Next(2);
                    if (effect == PinkEffect.BuffZone) r.Variant = (byte)rng.Next(4);
                    // Passive recipes and non-benefit effects target the owner. Beneficial ones
                    // draw one of three targets, a draw made only in that case.
                    r.Target = r.Trigger == PinkTrigger.Passive || !Benefit(effect) ? PinkTarget.Self : (PinkTarget)rng.Next(3);
                    // Hit triggers proc on 15% to 45% of hits, while other triggers proc on every
                    // event; Rp is called only for hit triggers.
                    r.Chance = HitTrigger(r.Trigger) ? Rp(.15f, .45f) : 1;
                    // Discrete effects get at least 4 s, and stat effects may go up to 12 s
                    // instead of 8 s. UseEquipment keeps its cooldown from above; the draw is
                    // still made, so the sequence stays fixed.
                    var cooldown = r.Trigger == PinkTrigger.Passive ? 0 : Rp(Discrete(effect) ? 4 : 1, Stat(effect) ? 12 : 8);
                    if (effect != PinkEffect.UseEquipment) r.Cooldown = cooldown;
                    // Each trigger that reads TriggerValue gets a range in its own unit: fractions
                    // for health triggers, and seconds, meters or damage for the rest. Round snaps
                    // it later.
                    r.TriggerValue = r.Trigger switch
                    {
                        PinkTrigger.AboveHealthHit => Rp(.50f, .90f), PinkTrigger.BelowHealthHit => Rp(.15f, .50f),
                        PinkTrigger.Travel => Rp(10, 45), PinkTrigger.Sprint => Rp(2, 5), PinkTrigger.Stationary => Rp(1, 4),
                        PinkTrigger.Landing => Rp(.4f, 1.5f), PinkTrigger.AssistKill => Rp(.05f, .30f),
                        PinkTrigger.Hurt => Rp(1, 20), PinkTrigger.LowHealth => Rp(.20f, .50f),
                        PinkTrigger.RecoverHealth => Rp(.50f, .85f), PinkTrigger.HealingReceived => Rp(.03f, .15f),
                        PinkTrigger.AvoidDamage => Rp(3, 9), PinkTrigger.StageEnter => Rp(1, 5),
                        PinkTrigger.TeleporterStart => Rp(0, 3), PinkTrigger.TeleporterBossKill => Rp(0, 3),
                        PinkTrigger.CombatInterval => Rp(3, 10), _ => 0
                    };
                    // TriggerRate rates these three triggers at 1/300 per second, so their effect
                    // lasts 30 to 90 s.
                    if (r.Trigger is PinkTrigger.StageEnter or PinkTrigger.TeleporterStart or PinkTrigger.TeleporterBossKill) r.Duration = Rp(30, 90);
                    // SkillRecharge fires when the skill fully recharges, so the drawn count is
                    // reset to 1.
                    if (r.Trigger == PinkTrigger.SkillRecharge) r.TriggerCount = 1;
                    // Secondary holds the force for Pull, Push and Explosion, the repeat chance
                    // for Lightning, the original cooldown for UseEquipment and the orbit speed in
                    // degrees per second for DamageOrbit.
                    r.Secondary = effect is PinkEffect.Pull or PinkEffect.Push or PinkEffect.Explosion ? Rp(3, 15) :
                        effect == PinkEffect.Lightning ? Rp(.05f, .25f) : effect == PinkEffect.UseEquipment ? r.Secondary :
                        effect is PinkEffect.DamageOrbit ? Rp(80, 160) : 0;
                    if (effect is PinkEffect.DamageOrbit or PinkEffect.DamageTrail) r.Range = Rp(1.5f, 5);
                    if (effect == PinkEffect.Root) r.Duration = Rp(.5f, 3);
                    if (effect == PinkEffect.Block) r.Duration = Rp(4, 12);
                    if (effect == PinkEffect.WalletGold) r.Limit = rng.Next(2, 9);
                    // When sharing, the beneficial recipe takes over the drawback's trigger,
                    // chance and cooldown. Passive recipes and effects whose trigger is fixed are
                    // excluded. This happens before pricing, so Amount is solved with the shared
                    // trigger.
                    if (share && effect != PinkEffect.Revive && effect != PinkEffect.Opener
                        && effect != PinkEffect.RepeatHit && effect != PinkEffect.SpreadStatus
                        && r.Trigger != PinkTrigger.Passive) ShareTrigger(negative, r);
                    float part;
                    // A discrete effect costs whatever its fixed Amount costs.
                    if (Discrete(effect))
                    {
                        r.Amount = effect == PinkEffect.Revive ? 0 : 1;
                        part = Cost(r);
                    }
                    else
                    {
                        // The last beneficial effect takes all the remaining budget so that the
                        // remainder ends at zero; an earlier one takes 30% to 65% of it.
                        part = count - recipes.Count == 1 ? remaining : remaining * Rp(.3f, .65f);
                        r.Amount = 0;
                        // Cost is a straight line in Amount, so its value at 0 and its change from
                        // 0 to 1 give the Amount that costs exactly part. For example, a base of
                        // 1, a slope of 20 and a part of 5 give Amount (5 − 1)/20 = 0.2. A slope
                        // of 0 or less, or a part no bigger than the base, has no positive
                        // solution and ends the attempt.
                        float baseCost = Cost(r);
                        r.Amount = 1;
                        float perAmount = Cost(r) - baseCost;
                        if (perAmount <= 0 || part <= baseCost) { ok = false; break; }
                        r.Amount = (part - baseCost) / perAmount;
                    }
                    // An attempt fails when a discrete effect before the last one uses up the rest
                    // of the budget, or when the solved Amount is negative or above Cap.
                    if ((part > remaining - .00001f && recipes.Count < count - 1) || r.Amount < 0 || r.Amount > Cap(r))
                    { ok = false; break; }
                    recipes.Add(r);
                    remaining -= part;
                }
                // Leftover budget means the last effect was discrete and could not absorb it. A
                // roll also needs at least one non-Revive recipe with a Broad trigger.
                if (!ok || Math.Abs(remaining) > .001f || !recipes.Any(r => Broad(r.Trigger) && r.Effect != PinkEffect.Revive)) continue;
                // The drawback goes after the beneficial recipes.
                if (negative != null) recipes.Add(negative);
                // Rounding happens only now, after the costs balance exactly, so Valid may still
                // reject the roll if rounding moved Value out of its 90% to 100% band.
                foreach (var r in recipes) Round(r);
                var roll = new PinkRoll { Id = id, BaseItem = item, Finish = finish, BudgetCSV = budget, Recipes = recipes.ToArray() };
                if (Valid(roll)) return roll;
            }
            // A required effect gets the fixed-pair fallback before giving up.
            if (required != null)
            {
                var roll = RequiredRoundedPair(id, item, finish, budget, required.Value);
                if (roll != null) return roll;
            }
            // Only an unconstrained roll reaches the final fallback; a required one throws here.
            if (required != null) throw new InvalidOperationException("Unable to fit requested recipe effect " + required + " at " + budget + "CSV, seed " + seed);
            // Final fallback: a single passive AttackSpeed recipe of 15% per budget point, snapped
            // by Nice, giving 0.75, 1.5 and 3 for budgets 5, 10 and 20. It is returned as built.
            return new PinkRoll { Id = id, BaseItem = item, Finish = finish, BudgetCSV = budget, Recipes = new[] {
                new PinkRecipe { Effect = PinkEffect.AttackSpeed, Trigger = PinkTrigger.Passive, Amount = Nice(15 * budget) / 100 }
            } };
        }
        /// <summary>
        /// Largest Amount that Generate and Valid accept for each kind, in that kind's unit.
        /// Drawbacks default to 0.8 and beneficial effects without an entry to 100. The
        /// variant-dependent entries separate flat amounts (health up to 500, seconds up to 20)
        /// from fractions.
        /// </summary>
        public static float Cap(PinkRecipe r)
        {
            if (r.Negative != PinkNegative.None)
                return r.Negative is PinkNegative.Armor or PinkNegative.EnemyArmor ? 100
                    : r.Negative is PinkNegative.Recoil or PinkNegative.AttractEnemies ? 200
                    : r.Negative == PinkNegative.SkillDelay ? 5 : r.Negative == PinkNegative.GoldLoss ? 2
                    : r.Negative is PinkNegative.HealthCost or PinkNegative.Bleed or PinkNegative.Burn or PinkNegative.Backlash ? 3 : .8f;
            return r.Effect switch
            {
                PinkEffect.AttackSpeed => 4, PinkEffect.MovementSpeed => 2.5f, PinkEffect.CriticalChance => 80,
                PinkEffect.Opener => 8, PinkEffect.Heal or PinkEffect.HealingOrbs or PinkEffect.Barrier => r.Variant == 1 ? 500 : .75f,
                PinkEffect.ShieldRestore => 1, PinkEffect.Slow => .8f, PinkEffect.Root => 1, PinkEffect.ArmorBreak => 120, PinkEffect.Mark => 4,
                PinkEffect.RepeatHit => 3, PinkEffect.Armor => 200, PinkEffect.Regeneration => .1f,
                PinkEffect.SkillCooldown or PinkEffect.EquipmentCooldown => r.Variant == 1 ? .9f : 20,
                PinkEffect.Drone or PinkEffect.Monster => 12, PinkEffect.HealingZone => .2f,
                PinkEffect.BuffZone => r.Variant == 0 ? 4 : r.Variant == 1 ? 2.5f : r.Variant == 2 ? 200 : .1f,
                PinkEffect.WalletGold => 10, _ => 100,
            };
        }
        /// <summary>
        /// Sums the attack speed, movement speed and crit chance that a roll grants its owner right
        /// now. With states null, only Passive self recipes count. With states given, only
        /// triggered self recipes count, each while now is before its state's Until, so the two
        /// kinds come from separate calls. Drawbacks and recipes aimed at others are skipped in
        /// both modes.
        /// </summary>
        public static PinkStats Bonuses(PinkRoll roll, PinkRecipeState[] states, float now)
        {
            PinkStats total = default;
            for (int i = 0; i < roll.Recipes.Length; i++)
            {
                var r = roll.Recipes[i];
                // A triggered recipe whose index has no state entry is skipped instead of being
                // read out of range.
                if (r.Negative != PinkNegative.None || r.Target != PinkTarget.Self || states != null && r.Trigger == PinkTrigger.Passive ||
                    r.Trigger != PinkTrigger.Passive && (states == null || i >= states.Length || now >= states[i].Until)) continue;
                total += new PinkStats(0,
                    r.Effect == PinkEffect.AttackSpeed ? r.Amount : 0,
                    r.Effect == PinkEffect.MovementSpeed ? r.Amount : 0,
                    r.Effect == PinkEffect.CriticalChance ? r.Amount : 0, 0, 0, false);
            }
            return total;
        }
        /// <summary>
        /// Text key for a roll's content: item, finish, budget and every recipe field, joined with
        /// '|', ';' and ','. Floats use the round-trip "R" format with the invariant culture, so
        /// two rolls give the same key only when every value matches exactly, whatever the
        /// machine's locale. Id, Name, Crafted and ReviveSpent are not part of the key.
        /// </summary>
        public static string Signature(PinkRoll r) => r.BaseItem + "|" + r.Finish + "|" + r.BudgetCSV + "|" + string.Join(";", r.Recipes.Select(x =>
            string.Join(",", x.Trigger, x.Effect, x.Negative, x.Amount.ToString("R", CultureInfo.InvariantCulture),
                x.Chance.ToString("R", CultureInfo.InvariantCulture), x.Duration.ToString("R", CultureInfo.InvariantCulture),
                x.Cooldown.ToString("R", CultureInfo.InvariantCulture), x.Range.ToString("R", CultureInfo.InvariantCulture),
                x.Threshold.ToString("R", CultureInfo.InvariantCulture), x.Targets, x.Count, x.TriggerCount, x.Limit,
                x.TriggerValue.ToString("R", CultureInfo.InvariantCulture), x.Window.ToString("R", CultureInfo.InvariantCulture),
                x.Secondary.ToString("R", CultureInfo.InvariantCulture), x.Delay.ToString("R", CultureInfo.InvariantCulture),
                x.Spread.ToString("R", CultureInfo.InvariantCulture), x.Variant, x.Target, x.Skill, x.Status, x.Equipment)));
        /// <summary>
        /// Checks a roll against the rules that generation keeps, and Generate and
        /// RequiredRoundedPair use it as their final filter. Crafted rolls get looser budget and
        /// value rules, and every other rule applies to both kinds.
        /// </summary>
        public static bool Valid(PinkRoll roll)
        {
            int positives = roll.Recipes.Count(r => r.Negative == PinkNegative.None), negatives = roll.Recipes.Length - positives;
            // Crafted rolls may have any budget from 1 to 200, and generated ones only 5, 10 or
            // 20. Every roll needs one or two beneficial recipes, at most one drawback, a Finish
            // from 0 to 9 and a Name of at most 80 characters, the length Name produces.
            if ((roll.Crafted ? roll.BudgetCSV < 1 || roll.BudgetCSV > 200 : roll.BudgetCSV != 5 && roll.BudgetCSV != 10 && roll.BudgetCSV != 20) ||
                positives < 1 || positives > 2 || negatives > 1 || roll.Finish < 0 || roll.Finish > 9 || roll.Name.Length > 80) return false;
            var effects = new HashSet<PinkEffect>(); var statuses = new HashSet<string>();
            foreach (var r in roll.Recipes)
            {
                // Enum fields must lie inside their ranges, counts inside their limits, and every
                // float must be finite and non-negative. Amount may exceed Cap by a tiny epsilon
                // to absorb float error. Only UseEquipment may have a cooldown and Secondary up to
                // 600.
                if ((byte)r.Effect > 39 || (byte)r.Negative > 28 ||
                    (byte)r.Trigger >= Triggers.Length || (byte)r.Target > 2 ||
                    (byte)r.Skill > 4 || (byte)r.Status > 6 || r.Variant > 3 || r.Count < 1 || r.Count > 8 ||
                    r.TriggerCount < 1 || r.TriggerCount > 32 || r.Limit < 1 || r.Limit > 16 || r.Targets < 1 || r.Targets > 8 ||
                    new[] { r.Amount, r.Chance, r.Duration, r.Cooldown, r.Range, r.Threshold, r.TriggerValue, r.Window, r.Secondary, r.Delay, r.Spread }.Any(x => !Fl(x) || x < 0) ||
                    r.Amount > Cap(r) + 0.0001f || r.Chance <= 0 || r.Chance > 1 || r.Duration > 120 || r.Cooldown > (r.Effect == PinkEffect.UseEquipment ? 600 : 60) || r.Range > 60 ||
                    r.Threshold >= 1 || r.TriggerValue > 300 || r.Window > 60 || r.Secondary > (r.Effect == PinkEffect.UseEquipment ? 600 : 200) || r.Delay > 10 || r.Spread > 45) return false;
                if (r.Negative != PinkNegative.None)
                {
                    // A drawback must be triggered, target the owner, and price finite and below
                    // zero; on uncrafted rolls it must also stay within a quarter of the budget.
                    if (r.Trigger == PinkTrigger.Passive || r.Target != PinkTarget.Self || !Fl(Cost(r)) || Cost(r) >= 0 || !roll.Crafted && NegativeCost(r) > roll.BudgetCSV * .25f + .001f) return false;
                    continue;
                }
                // UseEquipment needs an index in range, a positive original cooldown, an Amount of
                // exactly 1 and a non-passive trigger.
                if (r.Effect == PinkEffect.UseEquipment && (r.Equipment < 0 || r.Equipment > 10000 || r.Secondary <= 0 || r.Amount != 1 || r.Trigger == PinkTrigger.Passive)) return false;
                // WalletGold is not allowed on a beneficial recipe, and the HashSet rejects a
                // repeated effect.
                if (r.Effect == PinkEffect.WalletGold || !effects.Add(r.Effect)) return false;
                if ((r.Effect == PinkEffect.Opener || r.Effect == PinkEffect.Revive) && r.Trigger != PinkTrigger.Passive) return false;
                // Only Opener, Revive and the three stat effects may be passive, and passive
                // recipes must target the owner.
                if (r.Trigger == PinkTrigger.Passive && r.Effect != PinkEffect.Opener &&
                    r.Effect != PinkEffect.Revive && r.Effect != PinkEffect.AttackSpeed &&
                    r.Effect != PinkEffect.MovementSpeed && r.Effect != PinkEffect.CriticalChance) return false;
                if ((r.Effect == PinkEffect.RepeatHit && !HitTrigger(r.Trigger)) || (r.Effect == PinkEffect.SpreadStatus && r.Trigger != PinkTrigger.StatusHit)) return false;
                if (r.Trigger == PinkTrigger.Passive && r.Target != PinkTarget.Self) return false;
                // Bleed and DamageOverTime share a key with the status appended, so a Bleed effect
                // and a DamageOverTime with the Bleed status count as duplicates. Other effects
                // use their name alone, which was already checked for repeats above.
                string key = (r.Effect == PinkEffect.Bleed ? PinkEffect.DamageOverTime : r.Effect).ToString();
                if (r.Effect == PinkEffect.Bleed || r.Effect == PinkEffect.DamageOverTime) key += "/" + (r.Effect == PinkEffect.Bleed ? PinkStatus.Bleed : r.Status);
                // A Root must keep at least 0.1 s of rooted time, and each beneficial recipe must
                // price finite and above zero.
                if (!statuses.Add(key) || (r.Effect == PinkEffect.Root && r.Duration * r.Amount < 0.1f) || !Fl(Cost(r)) || Cost(r) <= 0) return false;
            }
            // ReviveSpent is accepted only on a roll that has a Revive.
            if (roll.ReviveSpent && !effects.Contains(PinkEffect.Revive)) return false;
            // Value must be finite, at most the budget plus 0.001, and at least 90% of the budget
            // (75% when crafted). For example, a budget of 10 accepts values from 9 to 10.001.
            return Fl(Value(roll)) && (roll.Crafted ? Value(roll) >= roll.BudgetCSV * .75f : Value(roll) >= roll.BudgetCSV * .9f) && Value(roll) <= roll.BudgetCSV + .001f;
        }

        /// <summary>
        /// Formats a number for text. Positive values below 0.01 print as "&lt;0.01", values of 10
        /// and above print as whole numbers, and smaller ones print with at most one decimal in the
        /// invariant culture. For example, 12.6 prints "13", 3.14 prints "3.1" and 0 prints "0".
        /// </summary>
        static string N(float x) => x > 0 && x < .01f ? "<0.01" : Math.Round(x, x >= 10 ? 0 : 1).ToString(x >= 10 ? "0" : "0.#", CultureInfo.InvariantCulture);
        /// <summary>
        /// Formats a fraction as a percentage through N, so 0.15 prints "15%" and 0.005 prints
        /// "0.5%".
        /// </summary>
        static string P(float x) => N(x * 100) + "%";
        /// <summary>
        /// Upper-case trigger wording, which Description turns into sentence case through Sentence.
        /// Triggers that read TriggerValue print it with N or P according to its unit, and an
        /// unlisted trigger throws.
        /// </summary>
        public static string TriggerText(PinkRecipe r) => r.Trigger switch
        {
            PinkTrigger.Passive => "PASSIVE", PinkTrigger.Hit => "ON HIT",
            PinkTrigger.Kill => "EVERY " + r.TriggerCount + " KILLS", PinkTrigger.Hurt => "AFTER TAKING AT LEAST " + N(r.TriggerValue) + " DAMAGE",
            PinkTrigger.Equipment => "EVERY " + r.TriggerCount + " EQUIPMENT USES", PinkTrigger.Sprint => "AFTER " + N(r.TriggerValue) + "S OF CONTINUOUS SPRINTING",
            PinkTrigger.Landing => "ON LANDING AFTER " + N(r.TriggerValue) + "S AIRBORNE", PinkTrigger.CriticalHit => "ON CRITICAL HIT",
            PinkTrigger.HitStreak => "EVERY " + r.TriggerCount + " HITS, NO MORE THAN " + N(r.Window) + "S APART",
            PinkTrigger.SameEnemyHits => "AFTER HITTING THE SAME ENEMY " + r.TriggerCount + " TIMES, NO MORE THAN " + N(r.Window) + "S APART",
            PinkTrigger.DifferentEnemyHits => "AFTER HITTING " + r.TriggerCount + " DIFFERENT ENEMIES WITHIN " + N(r.Window) + "S",
            PinkTrigger.EliteKill => "ON ELITE KILL", PinkTrigger.AssistKill => "ON ASSIST AFTER DEALING AT LEAST " + P(r.TriggerValue) + " OF THE ENEMY'S MAXIMUM HEALTH",
            PinkTrigger.AboveHealthHit => "ON HIT AGAINST ENEMIES ABOVE " + P(r.TriggerValue) + " HEALTH",
            PinkTrigger.BelowHealthHit => "ON HIT AGAINST ENEMIES BELOW " + P(r.TriggerValue) + " HEALTH",
            PinkTrigger.StatusHit => "ON HIT AGAINST AN ENEMY WITH " + r.Status.ToString().ToUpperInvariant(),
            PinkTrigger.Travel => "EVERY " + N(r.TriggerValue) + " METERS TRAVELED", PinkTrigger.Stationary => "AFTER STANDING STILL FOR " + N(r.TriggerValue) + "S IN COMBAT",
            PinkTrigger.Skill => "EVERY " + r.TriggerCount + " " + r.Skill.ToString().ToUpperInvariant() + " SKILL ACTIVATIONS",
            PinkTrigger.SkillRecharge => "WHEN " + r.Skill.ToString().ToUpperInvariant() + " SKILL FULLY RECHARGES",
            PinkTrigger.ShieldBreak => "WHEN YOUR SHIELD BREAKS", PinkTrigger.LowHealth => "WHEN HEALTH FALLS BELOW " + P(r.TriggerValue),
            PinkTrigger.RecoverHealth => "WHEN HEALTH RECOVERS ABOVE " + P(r.TriggerValue),
            PinkTrigger.HealingReceived => "AFTER RECEIVING HEALING EQUAL TO " + P(r.TriggerValue) + " OF MAXIMUM HEALTH",
            PinkTrigger.AvoidDamage => "AFTER AVOIDING DAMAGE FOR " + N(r.TriggerValue) + "S IN COMBAT",
            PinkTrigger.Purchase => "EVERY " + r.TriggerCount + " SUCCESSFUL WORLD PURCHASES", PinkTrigger.ItemPickup => "EVERY " + r.TriggerCount + " ITEMS COLLECTED",
            PinkTrigger.ShrineSuccess => "ON SHRINE OF CHANCE SUCCESS", PinkTrigger.StageEnter => N(r.TriggerValue) + "S AFTER ENTERING A STAGE",
            PinkTrigger.TeleporterStart => N(r.TriggerValue) + "S AFTER THE TELEPORTER EVENT STARTS", PinkTrigger.TeleporterBossKill => N(r.TriggerValue) + "S AFTER THE TELEPORTER BOSS GROUP IS DEFEATED",
            PinkTrigger.CombatInterval => "EVERY " + N(r.TriggerValue) + "S IN COMBAT", _ => throw new ArgumentOutOfRangeException("Trigger"),
        };
        /// <summary>
        /// Long upper-case description of a beneficial recipe's effect. reviveSpent changes only
        /// the Revive wording, and an unlisted effect throws.
        /// </summary>
        public static string EffectText(PinkRecipe r, bool reviveSpent = false)
        {
            // Damage from hit triggers is described as a share of the hit's total damage;
            // otherwise it is a share of base damage.
            string total = HitTrigger(r.Trigger) ? " TOTAL" : " BASE";
            // Variant 1 heals a flat amount, matching the division by 500 in Fraction; otherwise
            // the amount is a fraction of maximum health.
            string heal = r.Variant == 1 ? N(r.Amount) + " HEALTH" : P(r.Amount) + " MAXIMUM HEALTH";
            string skill = r.Skill.ToString().ToUpperInvariant();
            // UseEquipment names the option whose Index matches the recipe, falling back to
            // EQUIPMENT when the name found is null.
            return r.Effect switch
            {
                PinkEffect.UseEquipment => "ACTIVATE " + (EquipmentOptions.FirstOrDefault(e => e.Index == r.Equipment).Name ?? "EQUIPMENT") + " (ORIGINAL COOLDOWN " + N(r.Secondary) + "S)", PinkEffect.AttackSpeed => "GAIN " + P(r.Amount) + " ATTACK SPEED",
                PinkEffect.MovementSpeed => "GAIN " + P(r.Amount) + " MOVEMENT SPEED", PinkEffect.CriticalChance => "GAIN " + N(r.Amount) + " CRIT CHANCE POINTS",
                PinkEffect.Opener => "DEAL +" + P(r.Amount) + " DAMAGE TO ENEMIES ABOVE " + P(r.Threshold) + " HEALTH",
                PinkEffect.Bleed => "BLEED THE TARGET FOR " + P(r.Amount) + " BASE DAMAGE OVER " + N(r.Duration) + "S",
                PinkEffect.Lightning => "CHAIN LIGHTNING FOR " + P(r.Amount) + total + " DAMAGE THROUGH " + r.Targets + " TARGETS WITHIN " + N(r.Range) + "M; " + P(r.Secondary) + " CHANCE TO REPEAT, UP TO " + r.Limit + " EXTRA CHAINS",
                PinkEffect.Explosion => "EXPLODE FOR " + P(r.Amount) + " BASE DAMAGE WITHIN " + N(r.Range) + "M, WITH " + N(r.Secondary) + " KNOCKBACK",
                PinkEffect.Heal => "RESTORE " + heal, PinkEffect.Revive => reviveSpent ? "REVIVE USED; OTHER EFFECTS REMAIN ACTIVE" : "REVIVE ONCE WITH 3S INVULNERABILITY; THIS RULE IS THEN SPENT",
                PinkEffect.Missiles => "FIRE " + r.Count + " HOMING MISSILES FOR " + P(r.Amount) + total + " DAMAGE EACH; " + N(r.Range) + "M ACQUISITION RANGE",
                PinkEffect.Daggers => "RELEASE " + r.Count + " SEEKING DAGGERS FOR " + P(r.Amount) + " BASE DAMAGE EACH; " + N(r.Duration) + "S LIFETIME",
                PinkEffect.ProjectileVolley => "FIRE " + r.Count + " " + (r.Variant == 0 ? "PIERCING ROUNDS" : "FIREBOLTS") + " FOR " + P(r.Amount) + " BASE DAMAGE EACH IN A " + N(r.Spread) + " DEGREE SPREAD",
                PinkEffect.LightningStrike => "CALL DOWN " + r.Count + " LIGHTNING STRIKES AFTER " + N(r.Delay) + "S, EACH DEALING " + P(r.Amount) + " BASE DAMAGE WITHIN " + N(r.Range) + "M",
                PinkEffect.DamagePool => "CREATE A " + N(r.Range) + "M " + r.Status.ToString().ToUpperInvariant() + " POOL FOR " + N(r.Duration) + "S, DEALING " + P(r.Amount) + " BASE DAMAGE PER SECOND",
                PinkEffect.DamageTrail => "LEAVE A DAMAGING TRAIL FOR " + N(r.Duration) + "S, " + N(r.Range * 2) + "M WIDE; PATCHES LAST " + N(Math.Min(5, r.Duration)) + "S AND DEAL " + P(r.Amount) + " BASE DAMAGE PER SECOND",
                PinkEffect.DamageOverTime => "APPLY " + r.Status.ToString().ToUpperInvariant() + " FOR " + P(r.Amount) + " BASE DAMAGE OVER " + N(r.Duration) + "S" + (r.Status == PinkStatus.Collapse ? "; DAMAGE DETONATES AT THE END" : ""),
                PinkEffect.SpreadStatus => "SPREAD EXISTING " + r.Status.ToString().ToUpperInvariant() + " TO " + r.Targets + " ENEMIES WITHIN " + N(r.Range) + "M FOR " + N(r.Duration) + "S; DAMAGING COPIES DEAL " + P(r.Amount) + " BASE DAMAGE",
                PinkEffect.Slow => "SLOW UP TO " + r.Targets + " ENEMIES WITHIN " + N(r.Range) + "M BY " + P(r.Amount) + " FOR " + N(r.Duration) + "S; BOSSES ARE LIMITED TO 40%",
                PinkEffect.Root => "ROOT UP TO " + r.Targets + " ENEMIES WITHIN " + N(r.Range) + "M FOR " + N(r.Duration * r.Amount) + "S; BOSSES ARE IMMUNE",
                PinkEffect.ArmorBreak => "REDUCE UP TO " + r.Targets + " ENEMIES' ARMOR BY " + N(r.Amount) + " FOR " + N(r.Duration) + "S WITHIN " + N(r.Range) + "M",
                PinkEffect.Pull => "PULL ENEMIES WITHIN " + N(r.Range) + "M TO THE TRIGGER POINT WITH " + N(r.Secondary) + " FORCE FOR " + N(r.Duration) + "S",
                PinkEffect.Push => "PUSH UP TO " + r.Targets + " ENEMIES WITHIN " + N(r.Range) + "M AWAY WITH " + N(r.Secondary) + " FORCE AND " + P(r.Amount) + " BASE DAMAGE",
                PinkEffect.Mark => "MARK UP TO " + r.Targets + " ENEMIES FOR +" + P(r.Amount) + " DAMAGE FROM YOU FOR " + N(r.Duration) + "S; LIMIT " + r.Limit + " MARKS",
                PinkEffect.RepeatHit => "REPEAT " + P(r.Amount) + " OF THE TRIGGERING HIT " + r.Count + " TIMES, " + N(r.Delay) + "S APART",
                PinkEffect.HealingOrbs => "RELEASE " + r.Count + " HOMING ORBS, EACH RESTORING " + heal + " WITHIN " + N(r.Range) + "M",
                PinkEffect.Barrier => "GRANT TEMPORARY BARRIER EQUAL TO " + heal, PinkEffect.ShieldRestore => "RESTORE " + P(r.Amount) + " OF EXISTING MAXIMUM SHIELD",
                PinkEffect.Armor => "GAIN " + N(r.Amount) + " ARMOR", PinkEffect.Regeneration => "REGENERATE " + P(r.Amount) + " MAXIMUM HEALTH PER SECOND",
                PinkEffect.SkillCooldown => "REDUCE " + skill + " SKILL COOLDOWNS BY " + (r.Variant == 1 ? P(r.Amount) + " OF REMAINING RECHARGE" : N(r.Amount) + "S"),
                PinkEffect.SkillCharge => "RESTORE " + r.Count + " CHARGES TO " + skill + " SKILL" + ((byte)r.Skill == 0 ? "S" : ""),
                PinkEffect.EquipmentCooldown => "REDUCE EQUIPMENT COOLDOWN BY " + (r.Variant == 1 ? P(r.Amount) + " OF REMAINING RECHARGE" : N(r.Amount) + "S"),
                PinkEffect.Drone => "SUMMON " + r.Count + " COMBAT DRONES FOR " + N(r.Duration) + "S AT " + P(r.Amount) + " OF YOUR BASE DAMAGE; LIMIT " + r.Limit,
                PinkEffect.Monster => "SUMMON " + r.Count + " ALLIED MONSTERS FOR " + N(r.Duration) + "S AT " + P(r.Amount) + " OF YOUR BASE DAMAGE; LIMIT " + r.Limit,
                PinkEffect.HealingZone => "CREATE A " + N(r.Range) + "M HEALING ZONE FOR " + N(r.Duration) + "S, RESTORING " + P(r.Amount) + " MAXIMUM HEALTH PER SECOND TO UP TO " + r.Targets + " ALLIES",
                PinkEffect.BuffZone => "CREATE A " + N(r.Range) + "M BUFF ZONE FOR " + N(r.Duration) + "S, GRANTING " + (r.Variant == 0 ? P(r.Amount) + " ATTACK SPEED" : r.Variant == 1 ? P(r.Amount) + " MOVEMENT SPEED" : r.Variant == 2 ? N(r.Amount) + " ARMOR" : P(r.Amount) + " MAXIMUM HEALTH REGENERATION PER SECOND") + " TO UP TO " + r.Targets + " ALLIES",
                PinkEffect.WalletGold => "GAIN " + N(r.Amount) + " TIMES THE STAGE CHEST PRICE IN WALLET GOLD, UP TO " + r.Limit + " TIMES PER STAGE",
                PinkEffect.DamageOrbit => "CREATE " + r.Count + " DAMAGING ORBITERS AT " + N(r.Range) + "M FOR " + N(r.Duration) + "S, EACH DEALING " + P(r.Amount) + " BASE DAMAGE PER SECOND AT " + N(r.Secondary) + " DEGREES/SECOND",
                PinkEffect.Block => "BLOCK THE NEXT " + r.Count + " INCOMING HITS WITHIN " + N(r.Duration) + "S; BYPASS-BLOCK DAMAGE IS EXCLUDED",
                _ => throw new ArgumentOutOfRangeException("Effect"),
            };
        }

        /// <summary>
        /// Capitalizes the first character and lowers the rest, so "ON HIT" becomes "On hit". An
        /// empty string is returned as it is.
        /// </summary>
        static string Sentence(string text) => text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text.Substring(1).ToLowerInvariant();
        /// <summary>
        /// Short lower-case effect phrases for Description, in the same units as EffectText; the
        /// UseEquipment entry reuses EffectText's upper-case wording. spent affects only Revive,
        /// and an unlisted effect throws.
        /// </summary>
        static string Brief(PinkRecipe r, bool spent) => r.Effect switch
        {
            PinkEffect.UseEquipment => "ACTIVATE " + (EquipmentOptions.FirstOrDefault(e => e.Index == r.Equipment).Name ?? "EQUIPMENT") + " (ORIGINAL COOLDOWN " + N(r.Secondary) + "S)", PinkEffect.AttackSpeed => "gain " + P(r.Amount) + " attack speed",
            PinkEffect.MovementSpeed => "gain " + P(r.Amount) + " movement speed", PinkEffect.CriticalChance => "gain " + N(r.Amount) + " crit chance",
            PinkEffect.Opener => "deal +" + P(r.Amount) + " damage above " + P(r.Threshold) + " enemy health",
            PinkEffect.Bleed => "bleed an enemy for " + P(r.Amount) + " damage over " + N(r.Duration) + "s",
            PinkEffect.Lightning => "chain " + P(r.Amount) + " damage through " + r.Targets + " enemies; " + P(r.Secondary) + " chance to repeat",
            PinkEffect.Explosion => "explode for " + P(r.Amount) + " damage within " + N(r.Range) + "m",
            PinkEffect.Heal => "heal " + (r.Variant == 1 ? N(r.Amount) + " health" : P(r.Amount) + " max health"), PinkEffect.Revive => spent ? "revive used; other effects remain active" : "revive once with 3s invulnerability",
            PinkEffect.Missiles => "fire " + r.Count + " homing missiles for " + P(r.Amount) + " damage each",
            PinkEffect.Daggers => "release " + r.Count + " seeking daggers for " + P(r.Amount) + " damage each",
            PinkEffect.ProjectileVolley => "fire " + r.Count + " " + (r.Variant == 0 ? "piercing rounds" : "firebolts") + " for " + P(r.Amount) + " damage each",
            PinkEffect.LightningStrike => "call down " + r.Count + " strikes for " + P(r.Amount) + " damage each after " + N(r.Delay) + "s",
            PinkEffect.DamagePool => "leave a " + N(r.Range) + "m " + r.Status.ToString().ToLowerInvariant() + " pool dealing " + P(r.Amount) + " damage/s for " + N(r.Duration) + "s",
            PinkEffect.DamageTrail => "leave a trail dealing " + P(r.Amount) + " damage/s for " + N(r.Duration) + "s",
            PinkEffect.DamageOverTime => "apply " + r.Status.ToString().ToLowerInvariant() + " for " + P(r.Amount) + " damage over " + N(r.Duration) + "s",
            PinkEffect.SpreadStatus => "spread " + r.Status.ToString().ToLowerInvariant() + " to " + r.Targets + " enemies for " + N(r.Duration) + "s",
            PinkEffect.Slow => "slow " + r.Targets + " enemies by " + P(r.Amount) + " for " + N(r.Duration) + "s",
            PinkEffect.Root => "root " + r.Targets + " nonboss enemies for " + N(r.Duration * r.Amount) + "s",
            PinkEffect.ArmorBreak => "reduce " + r.Targets + " enemies' armor by " + N(r.Amount) + " for " + N(r.Duration) + "s",
            PinkEffect.Pull => "pull enemies within " + N(r.Range) + "m for " + N(r.Duration) + "s", PinkEffect.Push => "push " + r.Targets + " enemies away for " + P(r.Amount) + " damage",
            PinkEffect.Mark => "mark " + r.Targets + " enemies for +" + P(r.Amount) + " damage from you for " + N(r.Duration) + "s",
            PinkEffect.RepeatHit => "repeat " + P(r.Amount) + " of your hit " + r.Count + " times",
            PinkEffect.HealingOrbs => "release " + r.Count + " healing orbs restoring " + (r.Variant == 1 ? N(r.Amount) + " health" : P(r.Amount) + " max health") + " each",
            PinkEffect.Barrier => "gain " + (r.Variant == 1 ? N(r.Amount) + " barrier" : P(r.Amount) + " max health as barrier"),
            PinkEffect.ShieldRestore => "restore " + P(r.Amount) + " of your shield", PinkEffect.Armor => "gain " + N(r.Amount) + " armor", PinkEffect.Regeneration => "regenerate " + P(r.Amount) + " max health/s",
            PinkEffect.SkillCooldown => "reduce " + r.Skill.ToString().ToLowerInvariant() + " skill recharge by " + (r.Variant == 1 ? P(r.Amount) : N(r.Amount) + "s"),
            PinkEffect.SkillCharge => "restore " + r.Count + " " + r.Skill.ToString().ToLowerInvariant() + " skill charges",
            PinkEffect.EquipmentCooldown => "reduce equipment recharge by " + (r.Variant == 1 ? P(r.Amount) : N(r.Amount) + "s"),
            PinkEffect.Drone or PinkEffect.Monster => "summon " + r.Count + " allied " + (r.Effect == PinkEffect.Drone ? "drones" : "monsters") + " for " + N(r.Duration) + "s",
            PinkEffect.HealingZone => "create a " + N(r.Range) + "m healing zone restoring " + P(r.Amount) + " max health/s for " + N(r.Duration) + "s",
            PinkEffect.BuffZone => "create a " + N(r.Range) + "m zone granting " + (r.Variant == 0 ? P(r.Amount) + " attack speed" : r.Variant == 1 ? P(r.Amount) + " movement speed" : r.Variant == 2 ? N(r.Amount) + " armor" : P(r.Amount) + " regeneration/s") + " for " + N(r.Duration) + "s",
            PinkEffect.WalletGold => "gain " + N(r.Amount) + " times the stage chest price in gold, up to " + r.Limit + " times per stage",
            PinkEffect.DamageOrbit => "gain " + r.Count + " orbiters dealing " + P(r.Amount) + " damage/s for " + N(r.Duration) + "s",
            PinkEffect.Block => "block " + r.Count + " hits within " + N(r.Duration) + "s", _ => throw new ArgumentOutOfRangeException("Effect"),
        };
        /// <summary>
        /// Builds the multi-line description. Recipes are grouped by their trigger text in order of
        /// first appearance. A group with one entry fits on one line, and a larger group lists each
        /// entry as an indented bullet under the trigger, so a shared drawback and effect on "On
        /// hit" print as "On hit:" followed by two bullet lines.
        /// </summary>
        public static string Description(PinkRoll roll)
        {
            var groups = new List<(string trigger, List<string> effects)>();
            foreach (var r in roll.Recipes)
            {
                // Revive gets the fixed label "On death" instead of its Passive trigger text.
                string trigger = r.Negative == PinkNegative.None && r.Effect == PinkEffect.Revive ? "On death" : Sentence(TriggerText(r));
                // Drawbacks get the "Drawback:" prefix and, for the lasting kinds (values up to 6
                // and the ones listed), their Duration in seconds when it is positive. Benefits
                // add a Duration for triggered stats and name the ally target where Benefit allows
                // one.
                string effect = r.Negative != PinkNegative.None
                    ? "Drawback: " + NegativeText(r) + (((byte)r.Negative <= 6 || r.Negative == PinkNegative.Bleed || r.Negative == PinkNegative.Burn || r.Negative == PinkNegative.Healing || r.Negative == PinkNegative.Regeneration || r.Negative == PinkNegative.SkillLock || r.Negative == PinkNegative.Root || r.Negative == PinkNegative.EnemyHaste || r.Negative == PinkNegative.EnemyDamage || r.Negative == PinkNegative.EnemyArmor || r.Negative == PinkNegative.ReducedRewards) && r.Duration > 0 ? " (" + N(r.Duration) + "s)" : "")
                    : Brief(r, roll.ReviveSpent) + (Stat(r.Effect) && r.Trigger != PinkTrigger.Passive ? " for " + N(r.Duration) + "s" : "") +
                        (Benefit(r.Effect) ? (r.Target == PinkTarget.NearestAlly ? " for the nearest ally" : r.Target == PinkTarget.NearbyAllies ? " for up to " + r.Targets + " nearby allies" : "") : "");
                // Chance and cooldown are appended only when they limit the effect.
                if (r.Chance < 1) effect += " (" + P(r.Chance) + " chance)";
                if (r.Cooldown > 0) effect += ". " + N(r.Cooldown) + "s cooldown";
                // Grouping compares the full sentence-cased trigger text, so recipes with the same
                // trigger but different counts or values stay in separate groups.
                int i = groups.FindIndex(g => g.trigger == trigger);
                if (i < 0) { groups.Add((trigger, new())); i = groups.Count - 1; }
                groups[i].effects.Add(effect + ".");
            }
            return string.Join("\n", groups.Select(g => g.effects.Count == 1
                ? g.trigger + ": " + g.effects[0]
                : g.trigger + ":\n" + string.Join("\n", g.effects.Select(e => "  • " + e))));
        }
        /// <summary>
        /// One-sentence listing text made of a quality phrase from the budget, the pictured item or
        /// the roll's Name, and one phrase per distinct beneficial effect.
        /// </summary>
        public static string ListingDescription(PinkRoll roll, string picturedItem = "")
        {
            // Any budget other than 20 or 10, such as a crafted one, reads as amateur-made.
            string quality = roll.BudgetCSV == 20 ? "A high-quality" : roll.BudgetCSV == 10 ? "A carefully crafted" : "An amateur-made";
            // The pictured item takes priority over the roll's Name, and with neither the item is
            // called a curiosity.
            string item = string.IsNullOrWhiteSpace(picturedItem) ? roll.Name : picturedItem;
            if (string.IsNullOrWhiteSpace(item)) item = "curiosity";
            // Phrases come from beneficial recipes only, and Distinct drops repeats.
            string[] personality = roll.Recipes.Where(r => r.Negative == PinkNegative.None).Select(r => r.Effect switch
            {
                PinkEffect.AttackSpeed => "restless energy", PinkEffect.MovementSpeed => "wanderlust", PinkEffect.CriticalChance => "a sharp eye",
                PinkEffect.Opener => "a strong first impression", PinkEffect.Bleed => "a bloodthirsty streak", PinkEffect.Lightning => "crackling sparks",
                PinkEffect.Explosion => "an explosive personality", PinkEffect.Heal => "a gentle touch", PinkEffect.Revive => "a second chance",
                PinkEffect.Missiles => "guided ambition", PinkEffect.Daggers => "a haunting edge", PinkEffect.ProjectileVolley => "scattered ideas",
                PinkEffect.LightningStrike => "stormy intentions", PinkEffect.DamagePool => "unwelcome spills", PinkEffect.DamageTrail => "a dangerous footprint",
                PinkEffect.DamageOverTime => "a lingering grudge", PinkEffect.SpreadStatus => "infectious charm", PinkEffect.Slow => "sticky manners",
                PinkEffect.Root => "deep roots", PinkEffect.ArmorBreak => "a corrosive attitude", PinkEffect.Pull => "magnetic appeal", PinkEffect.Push => "a pushy side",
                PinkEffect.Mark => "an eye for targets", PinkEffect.RepeatHit => "familiar echoes", PinkEffect.HealingOrbs => "little gifts of life",
                PinkEffect.Barrier => "a soft cushion", PinkEffect.ShieldRestore => "fresh insulation", PinkEffect.Armor => "a sturdy shell",
                PinkEffect.Regeneration => "self-mending seams", PinkEffect.SkillCooldown => "time-saving tricks", PinkEffect.SkillCharge => "something in reserve",
                PinkEffect.EquipmentCooldown => "a knack for recycling", PinkEffect.Drone => "mechanical company", PinkEffect.Monster => "unlikely friends",
                PinkEffect.HealingZone => "a welcoming sanctuary", PinkEffect.BuffZone => "an encouraging presence", PinkEffect.WalletGold => "a golden opportunity",
                PinkEffect.DamageOrbit => "a personal orbit", PinkEffect.Block => "a protective instinct", _ => "an odd temperament",
            }).Distinct().ToArray();
            return quality + " " + item + " with an unusual pink finish. Made with " + string.Join(", ", personality) + ".";
        }
        /// <summary>
        /// Picks a display name: an adjective tied to the roll's most valuable effect, placed
        /// before the item name, with some item tokens swapping in a replacement name. The Random
        /// is seeded from seed and Finish, so a name stays the same for the same inputs and can
        /// change between finishes.
        /// </summary>
        public static string Name(string token, string original, PinkRoll roll, int seed)
        {
            // Multiplication binds before XOR, so the seed is seed XOR (Finish × 7919).
            var rng = new Random(seed ^ roll.Finish * 7919);
            // Revive is ranked first through a fixed 1000; otherwise the costliest recipe wins,
            // and ties keep the earlier recipe because OrderByDescending is stable. Drawbacks
            // price below zero, so on a valid roll a beneficial effect is chosen.
            PinkEffect level = roll.Recipes.OrderByDescending(r => r.Effect == PinkEffect.Revive ? 1000 : Cost(r)).First().Effect;
            // Each effect has three adjectives, and an effect outside the list throws.
            var variants = level switch
            {
                PinkEffect.AttackSpeed => new[] { "Rapid", "Twitchy", "Clockwork" },
                PinkEffect.MovementSpeed => new[] { "Fleet", "Restless", "Wandering" },
                PinkEffect.CriticalChance => new[] { "Keen", "Precise", "Razor-Sharp" },
                PinkEffect.Opener => new[] { "Ambush", "Opening", "First-Strike" },
                PinkEffect.Bleed => new[] { "Bloody", "Sanguine", "Bloodletting" },
                PinkEffect.Lightning => new[] { "Static", "Stormbound", "Crackling" },
                PinkEffect.Explosion => new[] { "Volatile", "Combustible", "Explosive" },
                PinkEffect.Heal => new[] { "Restorative", "Medicinal", "Rejuvenating" },
                PinkEffect.Revive => new[] { "Second-Chance", "Undying", "Reborn" },
                PinkEffect.Missiles => new[] { "Guided", "Rocket-Powered", "Heat-Seeking" },
                PinkEffect.Daggers => new[] { "Seeking", "Haunted", "Knife-Throwing" },
                PinkEffect.ProjectileVolley => new[] { "Scattershot", "Multibarrel", "Broadside" },
                PinkEffect.LightningStrike => new[] { "Thunderstruck", "Stormcalling", "Sky-Splitting" },
                PinkEffect.DamagePool => new[] { "Puddled", "Spilling", "Caustic" },
                PinkEffect.DamageTrail => new[] { "Trailblazing", "Leaking", "Scorched" },
                PinkEffect.DamageOverTime => new[] { "Lingering", "Corrosive", "Festering" },
                PinkEffect.SpreadStatus => new[] { "Contagious", "Infectious", "Contaminated" },
                PinkEffect.Slow => new[] { "Sluggish", "Molasses-Coated", "Chilling" },
                PinkEffect.Root => new[] { "Entangling", "Rootbound", "Snaring" },
                PinkEffect.ArmorBreak => new[] { "Corroding", "Armor-Cracking", "Brittle" },
                PinkEffect.Pull => new[] { "Magnetic", "Gravitational", "Vacuum-Packed" },
                PinkEffect.Push => new[] { "Repulsive", "Spring-Loaded", "Shoving" },
                PinkEffect.Mark => new[] { "Marked", "Target-Painted", "Wanted" },
                PinkEffect.RepeatHit => new[] { "Echoing", "Reverberating", "Double-Tapping" },
                PinkEffect.HealingOrbs => new[] { "Life-Giving", "Mending", "Nurturing" },
                PinkEffect.Barrier => new[] { "Padded", "Bubble-Wrapped", "Cushioned" },
                PinkEffect.ShieldRestore => new[] { "Recharging", "Insulated", "Reinforced" },
                PinkEffect.Armor => new[] { "Plated", "Fortified", "Armored" },
                PinkEffect.Regeneration => new[] { "Regrowing", "Self-Mending", "Evergreen" },
                PinkEffect.SkillCooldown => new[] { "Accelerated", "Quick-Reset", "Time-Saving" },
                PinkEffect.SkillCharge => new[] { "Reloaded", "Spare", "Restocked" },
                PinkEffect.EquipmentCooldown => new[] { "Recycled", "Quick-Charging", "Reusable" },
                PinkEffect.Drone => new[] { "Remote-Controlled", "Drone-Calling", "Automated" },
                PinkEffect.Monster => new[] { "Beast-Taming", "Friendly", "Pack-Leading" },
                PinkEffect.HealingZone => new[] { "Sanctuary", "Garden-Grown", "Life-Sprouting" },
                PinkEffect.BuffZone => new[] { "Rallying", "Encouraging", "Empowering" },
                PinkEffect.WalletGold => new[] { "Gilded", "Minted", "Coin-Operated" },
                PinkEffect.DamageOrbit => new[] { "Orbiting", "Satellite", "Whirling" },
                PinkEffect.Block => new[] { "Guarded", "Parrying", "Hit-Proof" },
                PinkEffect.UseEquipment => new[] { "Automated", "Preloaded", "Remote-Activated" },
                _ => throw new ArgumentOutOfRangeException("effect"),
            };
            // A Revive roll on this token returns a whole replacement name and skips the
            // adjective.
            if (level == PinkEffect.Revive && token == "ITEM_BEAR_NAME") return new[] { "Second Times", "Once More Times", "Tougher Again" }[rng.Next(3)];
            string original2 = original;
            // For these tokens, the base name is replaced by one of three alternatives. A match
            // draws from the Random before the adjective draw, which shifts the adjective picked
            // for the same seed.
            if (token == "ITEM_DAGGER_NAME") original2 = new[] { "Ceremonial Letter Opener", "Ceremonial Butter Knife", "Ceremonial Dagger" }[rng.Next(3)];
            if (token == "ITEM_SYRINGE_NAME") original2 = new[] { "Soldier's Syringe", "Sewing Needle", "Fountain Pen" }[rng.Next(3)];
            if (token == "ITEM_CHAINLIGHTNING_NAME") original2 = new[] { "Ukulele", "Pocket Guitar", "Mandolin" }[rng.Next(3)];
            if (token == "ITEM_IGNITEONKILL_NAME") original2 = new[] { "Gasoline", "Diesel", "Lamp Oil" }[rng.Next(3)];
            string candidate = variants[rng.Next(3)] + " " + original2;
            // Names are cut to 80 characters, the limit Valid enforces on Name, with trailing
            // spaces trimmed.
            return candidate.Length <= 80 ? candidate : candidate.Substring(0, 80).TrimEnd();
        }
    }
}
