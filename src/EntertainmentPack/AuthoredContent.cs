/*
 * Reads authored design packs embedded as assembly resources, validates each and feeds its games,
 * images and pages into the shared catalogs. Resources are processed one at a time in ordinal name
 * order; an exception for any resource is logged with its name and loading continues with the
 * next. Image keys become "packId/assetId", and page element image references are rewritten to the
 * same form so images from different packs cannot clash. Texture decodes those images on first
 * request into a cache, which Dispose destroys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace EntertainmentPack;

/// <summary>Converts embedded compiled designs into the ordinary website registry.</summary>
internal static class AuthoredContent
{
    /// <summary>
    /// Keyed by "packId/assetId"; filled by Load and read lazily by Texture.
    /// </summary>
    internal static readonly Dictionary<string, AuthorAsset> Assets = new Dictionary<string, AuthorAsset>();
    private static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

    internal static void Load(Action<string> log)
    {
        Assembly assembly = typeof(Plugin).Assembly;
        var packs = new HashSet<string>();
        var names = new List<string>();
        foreach (string name in assembly.GetManifestResourceNames())
        {
            if (name.StartsWith("EntertainmentPack.Authored.", StringComparison.Ordinal))
            {
                names.Add(name);
            }
        }
        // Sorting fixes the load order, so which pack wins the duplicate-ID, address and slot
        // checks does not depend on resource enumeration order.
        names.Sort(StringComparer.Ordinal);

        foreach (string name in names)
        {
            try
            {
                using Stream stream = assembly.GetManifestResourceStream(name);
                // The size limit is checked before the whole resource is read into a string.
                if (stream.Length > 12L * 1024L * 1024L)
                {
                    throw new InvalidDataException("Design exceeds 12 MB.");
                }
                using var reader = new StreamReader(stream);
                AuthorPack pack = JsonUtility.FromJson<AuthorPack>(reader.ReadToEnd());
                // Rewrites a non-empty image reference into the pack-qualified key used by Assets.
                // It must run after Validate, which checks the raw IDs.
                void Prefix(AuthorElement[] elements)
                {
                    foreach (AuthorElement element in elements)
                    {
                        if (element.image.Length > 0)
                        {
                            element.image = pack.id + "/" + element.image;
                        }
                    }
                }

                string error = AuthoredRules.Validate(pack);
                if (error.Length > 0)
                {
                    throw new InvalidDataException(error);
                }
                // Pack IDs are only compared with packs loaded earlier in this Load call.
                if (packs.Contains(pack.id))
                {
                    throw new InvalidDataException("Duplicate design ID.");
                }
                foreach (AuthorPage page in pack.pages)
                {
                    // Clashes with already registered addresses are found before anything from
                    // this pack is registered.
                    if (BrowserPages.Find(page.address) != null)
                    {
                        throw new InvalidDataException("Website address is already registered: " + page.address);
                    }
                }

                // Register uses Dictionary.Add, so a slot already taken by an earlier pack throws
                // here and the resulting message is logged by the catch below.
                foreach (AuthorGame game in pack.games) AuthoredCatalog.Register(game);
                packs.Add(pack.id);
                foreach (AuthorAsset asset in pack.assets)
                {
                    Assets.Add(pack.id + "/" + asset.id, asset);
                }
                foreach (AuthorPage page in pack.pages)
                {
                    Prefix(page.elements);
                    // The parse result is ignored because Validate has already limited the service
                    // to four WebAction names.
                    Enum.TryParse(page.service, out WebAction service);
                    // The AuthorPage itself is handed to the page so the Authored template can
                    // draw its elements.
                    BrowserPages.Register(new WebPage(page.address, page.title, page.title,
                        Array.Empty<string>(), Array.Empty<WebLink>(), WebTemplate.Authored, service, page));
                    BrowserPages.AddHomeLink(new WebLink(page.title, page.address));
                }
                log($"Loaded compiled design {pack.name}: {pack.pages.Length} pages, {pack.games.Length} games.");
            }
            catch (Exception error)
            {
                log("Skipped compiled design " + name + ": " + error.Message);
            }
        }
    }

    /// <summary>
    /// A null is cached before any work, so unknown IDs and images that fail to decode return null
    /// from the cache afterwards instead of being decoded again.
    /// </summary>
    internal static Texture2D Texture(string id)
    {
        if (textures.TryGetValue(id, out Texture2D found))
        {
            return found;
        }

        textures[id] = null;
        if (!Assets.TryGetValue(id, out AuthorAsset asset))
        {
            return null;
        }
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;
        try
        {
            // Images wider or taller than 2048 pixels are destroyed and treated as failures.
            if (!ImageConversion.LoadImage(texture, Convert.FromBase64String(asset.data), true) ||
                texture.width > 2048 || texture.height > 2048)
            {
                UnityEngine.Object.Destroy(texture);
                return null;
            }
            textures[id] = texture;
            return texture;
        }
        catch
        {
            UnityEngine.Object.Destroy(texture);
            return null;
        }
    }

    internal static void Dispose()
    {
        foreach (Texture2D texture in textures.Values)
        {
            // Unity's bool conversion skips the cached nulls and any texture already destroyed.
            if (texture)
            {
                UnityEngine.Object.Destroy(texture);
            }
        }
        textures.Clear();
    }
}
