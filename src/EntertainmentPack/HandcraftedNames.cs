/*
 * Reads an embedded catalogue during static initialization into a case-insensitive map from item
 * name tokens to three alternative names. It picks one name by a choice number, and for unknown
 * tokens falls back to three prefixed forms of the original name. A malformed catalogue throws
 * during type initialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace EntertainmentPack;

public static class HandcraftedNames
{
    private static readonly Dictionary<string,string[]> names = Load();

    private static Dictionary<string,string[]> Load()
    {
        using var manifest = Assembly.GetExecutingAssembly().GetManifestResourceStream("EntertainmentPack.HandcraftedNames")
            ?? throw new InvalidDataException("Missing handcrafted name catalogue");
        using var reader = new StreamReader(manifest);
        var loaded = new Dictionary<string,string[]>(StringComparer.OrdinalIgnoreCase);
        for (string row; (row = reader.ReadLine()) != null;)
        {
            // Blank rows and rows starting with # are skipped. Each other row is
            // id|name|name|name, keyed as ITEM_<id>_NAME; a duplicate id makes Add throw.
            if (row.Trim().Length == 0 || row.StartsWith("#", StringComparison.Ordinal)) continue;
            var cells = row.Split('|');
            if (cells.Length != 4) throw new InvalidDataException("Invalid handcrafted name row");
            var choices = new[] { cells[1].Trim(), cells[2].Trim(), cells[3].Trim() };
            foreach (var choice in choices)
                if (choice.Length == 0 || choice.Length > 48) throw new InvalidDataException("Invalid handcrafted name");
            loaded.Add("ITEM_" + cells[0].Trim() + "_NAME", choices);
        }
        return loaded;
    }

    public static IEnumerable<string> Tokens => names.Keys;
    public static int Count => names.Count;

    public static IReadOnlyList<string> Options(string token, string original)
    {
        return Array.AsReadOnly(names.TryGetValue(token, out var choices) ? choices :
            new[] { "Handcrafted " + original, "Small-Batch " + original, "Made-to-Order " + original });
    }

    public static string Name(string token, string original, int choice)
    {
        // The uint cast lets negative choices wrap: choice -1 becomes 4294967295, and 4294967295 %
        // 3 = 0.
        return Options(token, original)[(int)((uint)choice % (uint)Options(token, original).Count)];
    }

    public static bool Matches(string token, string original, int choice, string query)
    {
        // An empty query matches everything. Otherwise either the original or the chosen name must
        // contain it, ignoring case.
        return query.Length == 0 || original.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 ||
            Name(token, original, choice).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
