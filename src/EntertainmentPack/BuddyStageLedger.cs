/*
 * Allows one use of an action per stage number, lets a failed start be rolled back within the same
 * stage, and tests rolls for a one-percent chance.
 */
using RoR2;
using RoR2.Items;
using UnityEngine;
using UnityEngine.Networking;

namespace EntertainmentPack
{
    public sealed class BuddyStageLedger
    {
        private int stage = int.MinValue;
        private bool used;

        public bool Available(int current)
        {
            return current != stage || !used;
        }

        public bool TryStart(int current)
        {
            if (!Available(current)) return false;
            stage = current;
            used = true;
            return true;
        }

        public void Rollback(int current)
        {
            if (stage == current) used = false;
        }

        public void Clear()
        {
            stage = int.MinValue;
            used = false;
        }

        public static bool Corrupted(double roll)
        {
            // True only for rolls in the range 0 up to but not including 0.01. For example, 0.005
            // passes, while 0.01 and negative rolls fail.
            return roll >= 0.0 && roll < 0.01;
        }
    }
}
