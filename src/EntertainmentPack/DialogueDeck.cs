/*
 * Deals indices 0 to 7 from a seeded shuffled bag, each once per eight draws. When a new bag is
 * shuffled, it never starts with the index drawn last.
 */
using System;

namespace EntertainmentPack;

// Equal odds within each eight-line visit, with no repeated line at a reshuffle.
public sealed class DialogueDeck
{
    private readonly Random random;
    private readonly int[] bag = new int[8];
    private int remaining;
    private int last = -1;

    public DialogueDeck(int seed)
    {
        random = new Random(seed);
    }

    public int Next()
    {
        if (remaining == 0)
        {
            for (int i = 0; i < bag.Length; ++i) bag[i] = i;
            for (int i = bag.Length - 1; i > 0; --i)
            {
                int swap = random.Next(i + 1);
                (bag[i], bag[swap]) = (bag[swap], bag[i]);
            }
            if (bag[^1] == last) (bag[0], bag[^1]) = (bag[^1], bag[0]);
            remaining = bag.Length;
        }
        // Draws come from the end of the bag, so the repeat check above inspects bag[^1].
        return last = bag[--remaining];
    }
}
