/*
 * Loads alternate item icons embedded as PNGs, named by item token and a two-digit variant. Each
 * one becomes a centered sprite, cached per token and variant until Dispose destroys both textures
 * and sprites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;

namespace EntertainmentPack;

internal static class HandcraftedIcons
{
    private static readonly Dictionary<(string Token, int Variant), Sprite> cache = new();

    internal static bool Available(ItemDef item)
    {
        // Only variant 01 is checked, so this reports nothing about the other variants.
        return item && typeof(HandcraftedIcons).Assembly.GetManifestResourceInfo("EntertainmentPack.PinkIcon." + item.nameToken + "_01.png") != null;
    }

    internal static Sprite Get(ItemDef item, int variant)
    {
        if (!item) return null;
        // The variant is clamped to 0..9 and offset by one in the name, so variant 12 loads
        // "_10.png".
        var key = (item.nameToken, Mathf.Clamp(variant, 0, 9));
        if (cache.TryGetValue(key, out var cached)) return cached;
        string resource = "EntertainmentPack.PinkIcon." + key.Item1 + "_" + (key.Item2 + 1).ToString("D2") + ".png";
        using var stream = typeof(HandcraftedIcons).Assembly.GetManifestResourceStream(resource);
        // A missing resource returns null without caching, so each later call looks it up again.
        if (stream == null) return null;
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
        if (!texture.LoadImage(buffer.ToArray(), true)) { UnityEngine.Object.Destroy(texture); throw new InvalidOperationException("Invalid baked pink icon: " + resource); }
        var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
        cache.Add(key, sprite);
        return sprite;
    }

    internal static void Draw(Rect rect, ItemDef item, int variant, MarketRarity rarity)
    {
        if (!item) return;
        var sprite = Get(item, variant);
        if (!sprite) return;
        var texture = sprite.texture;
        // Fits while keeping aspect ratio: a 64x64 icon in a 128x96 rect gets scale min(2, 1.5) =
        // 1.5 and draws 96x96, centered.
        float scale = Mathf.Min(rect.width / texture.width, rect.height / texture.height);
        GUI.DrawTexture(new Rect(rect.center.x - texture.width * scale / 2f, rect.center.y - texture.height * scale / 2f, texture.width * scale, texture.height * scale), texture);
    }

    internal static void Dispose()
    {
        foreach (var sprite in cache.Values)
        {
            UnityEngine.Object.Destroy(sprite.texture);
            UnityEngine.Object.Destroy(sprite);
        }
        cache.Clear();
    }
}
