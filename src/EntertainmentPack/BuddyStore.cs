/*
 * Persists each player's permanent parts in a file named by the SHA-256 hex of the owner string.
 * The file has four lines: a format tag, the owner in Base64, the encoded parts, and a SHA-256 of
 * the first three lines joined by newlines. Load checks all four lines before decoding. Merge
 * reads the current collection through Load, so a bad file throws before anything is written. It
 * then writes a staging file that replaces the original and keeps the old copy as a backup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace EntertainmentPack;

public sealed class BuddyStore
{
	private readonly string directory;
	public BuddyStore(string directory) => this.directory = directory;
	private static string Hash(string value) { using var sha = SHA256.Create(); return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value))).Replace("-", ""); }
	public static string Encode(IEnumerable<BuddyPart> parts)
	{
		// Seven comma-separated fields per part, with parts joined by ';'. Permanent is not
		// written, and Decode sets it to true.
		return string.Join(";", parts.Select(p => string.Join(",", p.Id, (int)p.Kind, p.Mechanic.ToString(CultureInfo.InvariantCulture), p.Seed.ToString(CultureInfo.InvariantCulture), p.CSV.ToString(CultureInfo.InvariantCulture), p.Icon.ToString(CultureInfo.InvariantCulture), p.Finish.ToString(CultureInfo.InvariantCulture))));
	}
	public static BuddyPart[] Decode(string data)
	{
		// The length cap applies before any parsing; an empty string means an empty collection.
		if (data.Length > 50000) throw new InvalidDataException("Bonzi collection too large");
		if (data.Length == 0) return Array.Empty<BuddyPart>();
		var parts = new List<BuddyPart>();
		foreach (var item in data.Split(';'))
		{
			var f = item.Split(',');
			if (f.Length != 7) throw new InvalidDataException("Invalid Bonzi component");
			var p = new BuddyPart { Id = f[0], Kind = (BuddyPartKind)int.Parse(f[1], CultureInfo.InvariantCulture), Mechanic = int.Parse(f[2], CultureInfo.InvariantCulture), Seed = int.Parse(f[3], CultureInfo.InvariantCulture), CSV = int.Parse(f[4], CultureInfo.InvariantCulture), Icon = int.Parse(f[5], CultureInfo.InvariantCulture), Finish = int.Parse(f[6], CultureInfo.InvariantCulture), Permanent = true };
			// One bad field or duplicate Id fails the whole decode rather than skipping that part.
			if (!p.Valid() || parts.Any(v => v.Id == p.Id)) throw new InvalidDataException("Invalid Bonzi component");
			parts.Add(p);
		}
		if (parts.Count > BuddyRules.MaxParts) throw new InvalidDataException("Bonzi collection full");
		return parts.ToArray();
	}
	private string FileFor(string owner)
	{
		if (string.IsNullOrWhiteSpace(owner)) throw new InvalidDataException("No player profile");
		// Hashing the owner keeps arbitrary characters out of the file name.
		return Path.Combine(directory, Hash(owner) + ".buddy");
	}
	public BuddyPart[] Load(string owner)
	{
		var file = FileFor(owner);
		// A player with no file starts with an empty collection.
		if (!File.Exists(file)) return Array.Empty<BuddyPart>();
		var lines = File.ReadAllLines(file);
		if (lines.Length != 4 || lines[0] != "BONZI-1" || lines[1] != Convert.ToBase64String(Encoding.UTF8.GetBytes(owner)) || lines[3] != Hash(string.Join("\n", lines.Take(3)))) throw new InvalidDataException("Bonzi save invalid; original retained");
		return Decode(lines[2]);
	}
	public void Merge(string owner, IEnumerable<BuddyPart> additions)
	{
		// Stored parts come first, so on a duplicate Id the stored copy wins. Non-permanent
		// additions are dropped.
		var merged = Load(owner).Concat(additions).Where(p => p.Permanent).GroupBy(p => p.Id).Select(g => g.First()).ToArray();
		if (merged.Any(p => !p.Valid()) || merged.Length > BuddyRules.MaxParts) throw new InvalidDataException("Bonzi collection invalid or full");
		var file = FileFor(owner); Directory.CreateDirectory(directory);
		var body = "BONZI-1\n" + Convert.ToBase64String(Encoding.UTF8.GetBytes(owner)) + "\n" + Encode(merged);
		var staging = file + ".staging";
		using (var stream = new FileStream(staging, FileMode.Create, FileAccess.Write, FileShare.None))
		{
			var bytes = Encoding.UTF8.GetBytes(body + "\n" + Hash(body) + "\n");
			// Flush(true) pushes the bytes to disk before the staging file is swapped in.
			stream.Write(bytes, 0, bytes.Length); stream.Flush(true);
		}
		// Replace keeps the previous file as ".backup"; the first save simply moves the staging
		// file into place.
		if (File.Exists(file)) File.Replace(staging, file, file + ".backup"); else File.Move(staging, file);
	}
}
