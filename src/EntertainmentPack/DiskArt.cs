/*
 * Loads PNG artwork embedded in the assembly and decodes it into point-filtered, clamped,
 * non-readable textures. Each image is cached by name, so it is decoded only once until Dispose
 * destroys the cache. A missing or undecodable resource throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace EntertainmentPack;

internal static class DiskArt
{
    private static readonly Dictionary<string, Texture2D> textures = new();

    internal static Texture2D Get(string name)
    {
        if (textures.TryGetValue(name, out var cached)) return cached;
        const string prefix = "EntertainmentPack.DiskArt.";
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(prefix + name + ".png")
                           ?? throw new FileNotFoundException("Missing disk artwork: " + name);
        using var compressed = new MemoryStream();
        stream.CopyTo(compressed);
        // The 2x2 size is a placeholder; LoadImage resizes the texture to the image.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
        { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        if (!texture.LoadImage(compressed.ToArray(), true))
            throw new InvalidDataException("Invalid disk artwork: " + name);
        textures.Add(name, texture);
        return texture;
    }

    internal static void Draw(Rect rect, string name)
    {
        GUI.DrawTexture(rect, Get(name));
    }

    internal static void Dispose()
    {
        foreach (var texture in textures.Values) Object.Destroy(texture);
        textures.Clear();
    }
}
