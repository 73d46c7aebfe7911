/*
 * Rolls, describes and evaluates Pink items across five base-item families. Roll turns a seed into
 * fixed stats. Signature and Description turn those stats into a comparison key and player text,
 * and Bonuses sums the always-on gains. Recipe rolls are handed to PinkRecipes in each of these.
 * Callers keep one PinkState per roll, feed it through Hit, Kill and Move as events occur, read
 * timed gains from Dynamic, and ask TryChain whether lightning fires.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EntertainmentPack
{
    public static class PinkRules
    {
        public const int Capacity = 1024;
        /// <summary>
        /// Maps a base item's name token to its family; any other token gives null.
        /// </summary>
        public static PinkFamily? Family(string token)
        {
            switch (token)
            {
                case "ITEM_CROWBAR_NAME": return PinkFamily.Crowbar;
                case "ITEM_SYRINGE_NAME": return PinkFamily.Syringe;
                case "ITEM_HOOF_NAME": return PinkFamily.Hoof;
                case "ITEM_CRITGLASSES_NAME": return PinkFamily.Glasses;
                case "ITEM_CHAINLIGHTNING_NAME": return PinkFamily.Ukulele;
                default: return null;
            }
        }
        /// <summary>
        /// The same seed gives the same roll, because every value comes from one seeded Random in a
        /// fixed order: Variant first, then the family's draws top to bottom. Reordering or adding
        /// a draw changes what existing seeds produce.
        /// </summary>
        public static PinkRoll Roll(uint id, int item, PinkFamily family, int finish, int seed)
        {
            Random random = new Random(seed);
            // Maps NextDouble's [0,1) onto [a,e); for example, Between(0.55, 0.85) with a draw of
            // 0.5 gives 0.7.
            float Between(float a, float e) => a + (e - a) * (float)random.NextDouble();
            PinkRoll r = new PinkRoll
            {
                Id = id,
                BaseItem = item,
                Family = family,
                Finish = finish,
                Variant = (byte)random.Next(3)
            };
            switch (family)
            {
                case PinkFamily.Crowbar:
                    r.Threshold = Between(0.55f, 0.85f);
                    if (r.Variant == 0)
                        r.Value = Between(2.5f, 4f);
                    else if (r.Variant == 1)
                    {
                        r.Value = Between(1.75f, 2.75f);
                        r.Extra = Between(0.8f, 1.4f);
                        r.Duration = Between(4f, 7);
                    }
                    else
                    {
                        r.Value = Between(1.5f, 2.5f);
                        r.Extra = Between(0.7f, 1.1f);
                        r.Interval = Between(0.25f, 0.6f);
                    }
                    break;
                case PinkFamily.Syringe:
                    r.Value = Between(0.4f, 0.6f);
                    if (r.Variant == 0)
                    {
                        r.Extra = Between(0.06f, 0.1f);
                        // Next excludes its upper bound, so this gives 8 to 12 stacks.
                        r.Stacks = random.Next(8, 13);
                        r.Duration = Between(2f, 4f);
                    }
                    else
                    {
                        r.Extra = Between(0.8f, 1.3f);
                        r.Duration = Between(4f, 7f);
                        // Variants 1 and 2 share the kill-rush values; only variant 2 also needs a
                        // hit count for its pulse.
                        if (r.Variant == 2)
                            r.Stacks = random.Next(6, 11);
                    }
                    break;
                case PinkFamily.Hoof:
                    r.Value = Between(0.3f, 0.45f);
                    if (r.Variant == 0)
                    {
                        r.Extra = Between(0.35f, 0.6f);
                        r.Interval = Between(2f, 4);
                    }
                    else if (r.Variant == 1)
                    {
                        r.Extra = Between(0.5f, 0.8f);
                        r.Interval = Between(1.5f, 3);
                        r.Duration = Between(3f, 5f);
                    }
                    else
                    {
                        r.Extra = Between(0.08f, 0.14f);
                        r.Stacks = random.Next(6, 10);
                        r.Duration = Between(3f, 5f);
                    }
                    break;
                case PinkFamily.Glasses:
                    // Value here is crit chance in whole percentage points, which is why
                    // Description prints it with N rather than P.
                    if (r.Variant == 0)
                    {
                        r.Value = Between(20f, 35f);
                        r.Extra = Between(1f, 1.5f);
                    }
                    else if (r.Variant == 1)
                    {
                        r.Value = Between(12f, 22f);
                        r.Extra = Between(0.75f, 1.15f);
                        r.Secondary = Between(5f, 9f);
                        r.Stacks = random.Next(7, 12);
                    }
                    else
                    {
                        r.Value = Between(15f, 25f);
                        r.Extra = Between(0.8f, 1.2f);
                        r.Secondary = Between(0.15f, 0.25f);
                        r.Stacks = random.Next(4, 8);
                        r.Duration = Between(3f, 5f);
                    }
                    break;
                case PinkFamily.Ukulele:
                    r.Value = Between(3f, 4.5f);
                    r.Chance = Between(0.25f, 0.35f);
                    r.Cooldown = Between(0.45f, 0.75f);
                    r.Range = Between(22f, 32f);
                    r.Targets = random.Next(4, 7);
                    if (r.Variant == 1) { r.RepeatChance = Between(0.2f, 0.35f); r.Stacks = random.Next(2, 5); }
                    // Variant 2 overwrites the values drawn just above and sets Chance to 0.
                    // ProcChance is therefore 0 for it, and it fires only through the hit count in
                    // TryChain. The earlier draws still consume numbers from the generator.
                    if (r.Variant == 2) { r.Value = Between(4.5f, 7f); r.Chance = 0; r.Stacks = random.Next(6, 11); r.Cooldown = Between(0.2f, 0.4f); r.Range = Between(24f, 36f); r.Targets = random.Next(5, 9); }
                    break;
            }
            return r;
        }
        /// <summary>
        /// Id and Finish are left out, so two rolls with equal stats share a key. Floats use
        /// round-trip format in the invariant culture, so unequal values give unequal strings on
        /// any locale.
        /// </summary>
        public static string Signature(PinkRoll r)
        {
            if (PinkRecipes.IsRecipe(r)) return PinkRecipes.Signature(r);
            return string.Join("|", r.BaseItem, r.Family, r.Variant, F(r.Value), F(r.Extra), F(r.Chance), r.Targets, F(r.Cooldown), F(r.Range),
                F(r.Threshold), F(r.Duration), F(r.Interval), F(r.Secondary), F(r.RepeatChance), r.Stacks);
        }
        private static string F(float n) => n.ToString("R", CultureInfo.InvariantCulture);
        private static string N(float n) => n.ToString("0.##", CultureInfo.InvariantCulture);
        /// <summary>
        /// Turns a fraction into percent text, e.g. 0.7 becomes "70%"; N rounds to at most two
        /// decimals.
        /// </summary>
        private static string P(float n) => N(n * 100f) + "%";
        /// <summary>
        /// Builds tooltip text from the fields Roll set for that family and variant; an unknown
        /// family gives an empty string.
        /// </summary>
        public static string Description(PinkRoll r)
        {
            if (PinkRecipes.IsRecipe(r)) return PinkRecipes.Description(r);
            switch (r.Family)
            {
                case PinkFamily.Crowbar:
                    string attack = "DEAL +" + P(r.Value) + " DAMAGE TO ENEMIES ABOVE " + P(r.Threshold) + " HEALTH. ";
                    if (r.Variant == 0) return "OPENER: " + attack;
                    if (r.Variant == 1) return "PRY MARK: " + attack + "THESE HITS MARK THAT ENEMY FOR " + N(r.Duration) + "S; BELOW THE HEALTH THRESHOLD, YOUR HITS STILL DEAL +" + P(r.Extra) + " DAMAGE WHILE MARKED.";
                    return "AFTERSHOCK: " + attack + "THESE HITS ECHO AFTER " + N(r.Interval) + "S FOR " + P(r.Extra) + " OF THE BOOSTED HIT'S DAMAGE. ECHOES CANNOT TRIGGER ITEMS.";
                case PinkFamily.Syringe:
                    string attackSpeed = "+" + P(r.Value) + " ATTACK SPEED. ";
                    if (r.Variant == 0) return "HIT STREAK: " + attackSpeed + "LANDING HITS ADDS " + P(r.Extra) + " ATTACK SPEED PER HIT, UP TO " + r.Stacks + " HITS. RESETS AFTER " + N(r.Duration) + "S WITHOUT A HIT.";
                    if (r.Variant == 1) return "KILL RUSH: " + attackSpeed + "KILLS GRANT ANOTHER " + P(r.Extra) + " ATTACK SPEED FOR " + N(r.Duration) + "S. FURTHER KILLS REFRESH THE DURATION.";
                    return "PULSE: " + attackSpeed + "EVERY " + r.Stacks + " LANDED HITS GRANTS ANOTHER " + P(r.Extra) + " ATTACK SPEED FOR " + N(r.Duration) + "S. FURTHER PULSES REFRESH THE DURATION.";
                case PinkFamily.Hoof:
                    string movement = "+" + P(r.Value) + " MOVEMENT SPEED. ";
                    if (r.Variant == 0) return "MOMENTUM: " + movement + "MOVING BUILDS UP TO ANOTHER " + P(r.Extra) + " MOVEMENT SPEED OVER " + N(r.Interval) + "S. STOPPING RESETS IT.";
                    if (r.Variant == 1) return "SECOND WIND: " + movement + "SPRINT FOR " + N(r.Interval) + "S, THEN STOP SPRINTING TO GAIN ANOTHER " + P(r.Extra) + " MOVEMENT SPEED FOR " + N(r.Duration) + "S.";
                    return "HIT AND RUN: " + movement + "LANDING HITS ADDS " + P(r.Extra) + " MOVEMENT SPEED PER HIT, UP TO " + r.Stacks + " HITS. RESETS AFTER " + N(r.Duration) + "S WITHOUT A HIT.";
                case PinkFamily.Glasses:
                    string critical = "+" + N(r.Value) + " PERCENTAGE POINTS OF CRIT CHANCE. +" + P(r.Extra) + " CRIT DAMAGE. ";
                    if (r.Variant == 0) return "PRECISION: " + critical;
                    if (r.Variant == 1) return "FOCUS: " + critical + "NON-CRITICAL HITS ADD " + N(r.Secondary) + " CRIT CHANCE POINTS, UP TO " + r.Stacks + " HITS. A CRITICAL HIT CONSUMES THE BUILT-UP CHANCE.";
                    return "CRITICAL RHYTHM: " + critical + "CRITICAL HITS ADD " + P(r.Secondary) + " CRIT DAMAGE FOR " + N(r.Duration) + "S, UP TO " + r.Stacks + " HITS. FURTHER CRITS REFRESH THE DURATION.";
                case PinkFamily.Ukulele:
                    string shock = "CHAIN " + P(r.Value) + " BASE DAMAGE TO " + r.Targets + " TARGETS WITHIN " + N(r.Range) + "M. " + N(r.Cooldown) + "S COOLDOWN. ";
                    if (r.Variant == 2) return "STATIC CHARGE: EVERY " + r.Stacks + " LANDED HITS, " + shock + "LIGHTNING CANNOT TRIGGER OTHER ITEMS.";
                    // Variants 0 and 1 share the chance text; only variant 1 appends the
                    // repeat-chain sentence.
                    return (r.Variant == 0 ? "CLASSIC: " : "ENCORE: ") + P(r.Chance) + " ON-HIT CHANCE TO " + shock + "CHANCE SCALES WITH PROC COEFFICIENT. " +
                        (r.Variant == 1 ? "EACH LIGHTNING HIT HAS A " + P(r.RepeatChance) + " CHANCE TO START ANOTHER CHAIN, UP TO " + r.Stacks + " EXTRA CHAINS PER ACTIVATION. " : "") +
                        "LIGHTNING CANNOT TRIGGER OTHER ITEMS.";
                default: return "";
            }
        }
        /// <summary>
        /// Sums only the always-on parts: Syringe Value into attack, Hoof Value into movement, and
        /// Glasses Value and Extra into crit and crit damage. Crowbar and Ukulele add nothing here.
        /// Event-driven gains come from Dynamic.
        /// </summary>
        public static PinkStats Bonuses(IEnumerable<PinkRoll> items)
        {
            float movement = 0, attack = 0, crit = 0, critDamage = 0;
            PinkStats recipes = default;
            foreach (PinkRoll r in items)
            {
                // Recipe rolls skip the family switch and add whatever PinkRecipes reports.
                if (PinkRecipes.IsRecipe(r)) { recipes += PinkRecipes.Bonuses(r, null, 0f); continue; }
                switch (r.Family)
                {
                    case PinkFamily.Syringe: attack += r.Value; break;
                    case PinkFamily.Hoof: movement += r.Value; break;
                    case PinkFamily.Glasses: crit += r.Value; critDamage += r.Extra; break;
                }
            }
            return new PinkStats(0, attack, movement, crit, critDamage) + recipes;
        }
        /// <summary>
        /// Negative coefficients count as 0, and the result is clamped to [0,1]. Chance 0.3 gives
        /// 0.15 at coefficient 0.5 and 1 at coefficient 4.
        /// </summary>
        public static float ProcChance(PinkRoll r, float coefficient) => Math.Max(0f, Math.Min(1f, r.Chance * Math.Max(0f, coefficient)));
        /// <summary>
        /// The comparison is strict: with Threshold 0.7, a health fraction of exactly 0.7 does not
        /// qualify. Non-Crowbar rolls always return false.
        /// </summary>
        public static bool AboveThreshold(PinkRoll r, float fraction) => r.Family == PinkFamily.Crowbar && fraction > r.Threshold;
        /// <summary>
        /// Above the threshold, the full Value applies even to a marked target. Below it, only
        /// variant 1 with a mark gives Extra; everything else gives 0.
        /// </summary>
        public static float CrowbarBonus(PinkRoll r, float fraction, bool marked) =>
            AboveThreshold(r, fraction) ? r.Value : (r.Variant == 1 && marked ? r.Extra : 0f);

        /// <summary>
        /// Updates per-roll counters for one landed hit. Each family and variant pair uses at most
        /// one branch, and pairs not listed ignore hits.
        /// </summary>
        public static void Hit(PinkRoll r, PinkState s, bool critical, float now)
        {
            // A hit after the window closed restarts at 1; otherwise it adds one up to Stacks, and
            // every hit pushes the window out. With Duration 3, hits at 0 and 2 give 2 hits until
            // 5, and a hit at 6 resets to 1.
            if (r.Family == PinkFamily.Syringe && r.Variant == 0 || r.Family == PinkFamily.Hoof && r.Variant == 2)
            {
                if (now >= s.Until) s.Hits = 0;
                s.Hits = Math.Min(r.Stacks, s.Hits + 1);
                s.Until = now + r.Duration;
                return;
            }
            if (r.Family == PinkFamily.Syringe && r.Variant == 2)
            {
                // The hit that reaches Stacks clears the count and opens the buff window that
                // Dynamic reads.
                if (++s.Hits >= r.Stacks) { s.Hits = 0; s.Until = now + r.Duration; }
                return;
            }
            if (r.Family == PinkFamily.Glasses && r.Variant == 1)
            {
                // A crit consumes the built-up stacks, while a non-crit adds one, capped at
                // Stacks.
                s.Hits = critical ? 0 : Math.Min(r.Stacks, s.Hits + 1);
                return;
            }
            // Only crits count here; non-crits fall through and change nothing.
            if (r.Family == PinkFamily.Glasses && r.Variant == 2 && critical)
            {
                if (now >= s.Until) s.Hits = 0;
                s.Hits = Math.Min(r.Stacks, s.Hits + 1);
                s.Until = now + r.Duration;
                return;
            }
            if (r.Family == PinkFamily.Ukulele && r.Variant == 2)
                s.Hits = Math.Min(r.Stacks, s.Hits + 1);
        }
        /// <summary>
        /// Each kill restarts the kill-rush window rather than stacking.
        /// </summary>
        public static void Kill(PinkRoll r, PinkState s, float now) { if (r.Family == PinkFamily.Syringe && r.Variant == 1) s.Until = now + r.Duration; }
        public static void Move(PinkRoll r, PinkState s, float delta, bool moving, bool sprinting, float now)
        {
            if (r.Family != PinkFamily.Hoof) return;
            // Time spent moving builds up to Interval, and any stop resets it. Negative deltas add
            // nothing.
            if (r.Variant == 0) s.Moving = moving ? Math.Min(r.Interval, s.Moving + Math.Max(0, delta)) : 0;
            if (r.Variant == 1)
            {
                // Sprint time builds only while also moving. Ending the sprint with a full
                // Interval banked opens the buff window. Any other exit, such as sprinting in
                // place, just clears the bank.
                if (moving && sprinting) s.Sprinting = Math.Min(r.Interval, s.Sprinting + Math.Max(0, delta));
                else { if (!sprinting && s.Sprinting >= r.Interval) s.Until = now + r.Duration; s.Sprinting = 0; }
            }
        }
        /// <summary>
        /// Gives the event-driven gain at time now, on top of Bonuses. For Hoof variant 0 with
        /// Interval 3 and 1.5s of movement banked, the gain is half of Extra.
        /// </summary>
        public static PinkStats Dynamic(PinkRoll r, PinkState s, float now)
        {
            float attack = 0, move = 0, crit = 0, critDamage = 0;
            // Variant 0 scales Extra by the streak count; variants 1 and 2 grant one Extra while
            // the window is open.
            if (r.Family == PinkFamily.Syringe && now < s.Until) attack = r.Extra * (r.Variant == 0 ? s.Hits : 1);
            if (r.Family == PinkFamily.Hoof)
                move = r.Variant == 0 ? r.Extra * Math.Min(1, s.Moving / Math.Max(0.01f, r.Interval)) :
                    (now < s.Until ? r.Extra * (r.Variant == 2 ? s.Hits : 1) : 0);
            // Focus stacks have no time limit; only a crit in Hit clears them.
            if (r.Family == PinkFamily.Glasses && r.Variant == 1) crit = r.Secondary * s.Hits;
            if (r.Family == PinkFamily.Glasses && r.Variant == 2 && now < s.Until) critDamage = r.Secondary * s.Hits;
            return new PinkStats(0, attack, move, crit, critDamage);
        }
        /// <summary>
        /// Returns true when lightning fires, and starts the cooldown. Variant 2 needs a full hit
        /// count, which it spends; the others need rolled to be true.
        /// </summary>
        public static bool TryChain(PinkRoll r, PinkState s, float now, bool rolled)
        {
            if (r.Family != PinkFamily.Ukulele || now < s.Ready) return false;
            if (r.Variant == 2) { if (s.Hits < r.Stacks) return false; s.Hits = 0; }
            else if (!rolled) return false;
            s.Ready = now + r.Cooldown;
            return true;
        }
    }
    /// <summary>
    /// Hits is the current count, Until the end of a buff window, Ready the end of the chain
    /// cooldown, and Moving and Sprinting are banked seconds. All start at 0, so a timed buff reads
    /// as expired until an event sets Until.
    /// </summary>
    public sealed class PinkState
    {
        public int Hits;
        public float Until, Ready, Moving, Sprinting;
    }
}
