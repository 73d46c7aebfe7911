/*
 * Keeps a fixed table of voice lines, each a sound resource name with its transcript, and picks
 * one at random by category weight while avoiding an immediate repeat. Count and At give indexed
 * access; Choose is the only selection logic.
 */
namespace EntertainmentPack
{
    /// <summary>Bonzi voice lines and their weighted random selection.</summary>
    public static class BonziLines
    {
        /// <summary>
        /// The bonzi-hurt- names match strings the errand actor plays when hurt, so renaming one
        /// means changing both.
        /// </summary>
        static readonly Line[] lines =
        {
            new Line("bonzi-browse", "The more we browse, search, and travel the internet together, the smarter I'll become! Not that I'm not already smart!"),
            new Line("bonzi-cowjoke", "What do you call a cow that can't give milk? An udder failure."),
            new Line("bonzi-dontforget", "Don't forget about me!"),
            new Line("bonzi-expand", "Expand Dong!"),
            new Line("bonzi-hello", "Well, hello there! I don't believe we have been properly introduced."),
            new Line("bonzi-hurt-omg", "Oh my god!"),
            new Line("bonzi-hurt-ouch", "Ouch!"),
            new Line("bonzi-hurt-seeyouinhell", "I'll see you in Hell."),
            new Line("bonzi-hurt-thathurt", "That hurt!"),
            new Line("bonzi-lore-mythrix", "They knew to stay away from the wells. but they were just kids. And they just wanted to know."),
            new Line("bonzi-lore-soluswing", "The Collective, mutated by that anomalous planet, had birthed a monster. A monster that didn't want to be temporary."),
            new Line("bonzi-lore-voidling", "We almost got rid of it. . ."),
            new Line("bonzi-madethis", "I made this!"),
            new Line("bonzi-original-truvoice-test", "Well, hello there! I do not believe we have been properly introduced."),
            new Line("bonzi-taxijoke", "Who earns a living by driving his customers away? A taxi driver!"),
            new Line("bonzi-youtube", "https://youtu.be/W9DST-6jIBU?si=5nvE3-BANSYEY0L3")
        };
        public static int Count { get { return lines.Length; } }
        public static Line At(int index) { return lines[index]; }
        /// <summary>
        /// One roll picks a category: below 0.005 only the bonzi-youtube entry, from 0.005 to 0.055
        /// the seven hurt and lore lines, otherwise the eight others: 0.5%, 5% and 94.5%. last is
        /// the index to avoid.
        /// </summary>
        public static int Choose(System.Random random, int last)
        {
            double roll = random.NextDouble();
            var eligible = new System.Collections.Generic.List<int>();
            for (int i = 0; i < lines.Length; i++)
            {
                string r = lines[i].Resource;
                // Lore lines share the hurt category.
                bool hurt = r.StartsWith("bonzi-hurt-") || r.StartsWith("bonzi-lore-");
                if (roll < .005 ? r == "bonzi-youtube" : (roll < .055 ? hurt : (!hurt && r != "bonzi-youtube"))) eligible.Add(i);
            }
            // If the only eligible line was played last, a fresh roll is taken recursively.
            if (eligible.Count == 1 && eligible[0] == last) return Choose(random, last);
            // Remove works by value; it does nothing when last is not in the category.
            if (eligible.Count > 1) eligible.Remove(last);
            return eligible[random.Next(eligible.Count)];
        }

        /// <summary>A sound resource name and the transcript Bonzi speaks.</summary>
        public readonly struct Line
        {
            /// <summary>
            /// Resource name used to look up the sound; Text is its transcript.
            /// </summary>
            public readonly string Resource;
            public readonly string Text;
            public Line(string resource, string text) { Resource = resource; Text = text; }
        }
    }
}
