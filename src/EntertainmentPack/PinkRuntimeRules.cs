/*
 * Provides two helpers: a counter that limits extra lightning chains, and an immutable stat bundle
 * that adds field by field, with Rooted true if either side is.
 */
using System;
namespace EntertainmentPack
{
    public sealed class PinkChainBudget
    {
        public int Remaining { get; private set; }
        public PinkChainBudget(int maximum) { Remaining = Math.Max(0, maximum); }
        /// <summary>
        /// Spends one unit only on a successful roll. With a maximum of 2, the third success
        /// returns false; a negative maximum clamps to 0.
        /// </summary>
        public bool TryRepeat(bool rolled)
        {
            if (!rolled || Remaining <= 0) return false;
            Remaining--;
            return true;
        }
    }
    public readonly struct PinkStats
    {
        public readonly float Damage, Attack, Movement, Crit, CritDamage, Armor;
        public readonly bool Rooted;
        public PinkStats(float damage, float attack, float movement, float crit, float critDamage,
            float armor = 0, bool rooted = false)
        { Armor = armor; Rooted = rooted; Damage = damage; Attack = attack; Movement = movement; Crit = crit; CritDamage = critDamage; }
        public static PinkStats operator +(PinkStats a, PinkStats b) => new PinkStats(
            a.Damage + b.Damage, a.Attack + b.Attack, a.Movement + b.Movement, a.Crit + b.Crit,
            a.CritDamage + b.CritDamage, a.Armor + b.Armor, a.Rooted || b.Rooted);
    }
}
