/*
 * Defines the serializable shape of an authored design (a pack of pages, microgames and base64
 * images, each scene built from positioned rectangular elements) and the rules that accept or
 * reject it. Validate checks the pack top-down: header and array limits first, then images
 * (collecting their IDs), then every page and game, each of which passes its elements through one
 * shared local check that also resolves image references against the collected IDs. It returns the
 * first failure message, or an empty string when everything passes, so callers test the result's
 * length. Overlaps and Position are shared rectangle and motion helpers that the play-time round
 * code also calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EntertainmentPack;

[Serializable]
public sealed class AuthorPack
{
    public int schema = 1;
    public string id = "";
    public string name = "";
    public AuthorPage[] pages = Array.Empty<AuthorPage>();
    public AuthorGame[] games = Array.Empty<AuthorGame>();
    public AuthorAsset[] assets = Array.Empty<AuthorAsset>();
}
[Serializable]
public sealed class AuthorAsset
{
    public string id = "";
    public string data = "";
}
[Serializable]
public sealed class AuthorPage
{
    public string address = "";
    public string title = "";
    public string background = "#ffffff";
    /// <summary>
    /// Holds a WebAction member name as text; Validate accepts only None, EShop, MarketBuying or
    /// MarketSelling.
    /// </summary>
    public string service = nameof(WebAction.None);
    public int height = 500;
    public AuthorElement[] elements = Array.Empty<AuthorElement>();
}
[Serializable]
public sealed class AuthorGame
{
    /// <summary>
    /// The default is the lowest slot Validate accepts; slots run from 128 to 223.
    /// </summary>
    public int slot = 128;
    public string title = "";
    public string command = "CLICK!";
    public string mode = "click";
    public string background = "#008080";
    public float seconds = 8f;
    public float speed = 170f;
    public AuthorElement[] elements = Array.Empty<AuthorElement>();
}
[Serializable]
public sealed class AuthorElement
{
    public string id = "";
    public string kind = "box";
    public string label = "";
    public string color = "#ffffff";
    public string image = "";
    public string target = "";
    /// <summary>
    /// Top-left corner of an axis-aligned box; Validate requires the whole box inside an 800-wide
    /// canvas whose height comes from the page, or is 360 for games.
    /// </summary>
    public float x;
    public float y;
    public float w = 100f;
    public float h = 40f;
    /// <summary>
    /// Velocity fed to AuthoredRules.Position to bounce the element across the canvas; Validate
    /// limits each axis to plus or minus 400.
    /// </summary>
    public float vx;
    public float vy;
    public int font = 16;
}

/// <summary>Centralised validation for compiled designs.</summary>
public static class AuthoredRules
{
    /// <summary>
    /// Accepts 1 to 48 characters of letters, digits, '-', '_' or '.', so an ID can never contain
    /// '/', and a joined "pack/asset" key splits back into one pair only.
    /// </summary>
    public static bool Identifier(string id)
    {
        if (string.IsNullOrEmpty(id) || id.Length > 48)
        {
            return false;
        }
        foreach (char c in id)
        {
            if (!char.IsLetterOrDigit(c) && c != '-' && c != '_' && c != '.')
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only the seven-character "#rrggbb" form passes, in either letter case; "#fff" or "ffffff"
    /// fail.
    /// </summary>
    public static bool Hex(string value)
    {
        if (value == null || value.Length != 7 || value[0] != '#')
        {
            return false;
        }
        for (int i = 1; i < 7; i++)
        {
            if (!Uri.IsHexDigit(value[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Needed because NaN makes every range comparison false, so it would otherwise slip past the
    /// canvas and speed bounds below.
    /// </summary>
    private static bool Finite(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    /// <summary>
    /// Callers must not assume a non-null pack: null fails the first check and returns a message
    /// instead of throwing.
    /// </summary>
    public static string Validate(AuthorPack pack)
    {
        if (pack == null || pack.schema != 1 || !Identifier(pack.id) ||
            string.IsNullOrWhiteSpace(pack.name) || pack.name.Length > 80)
        {
            return "Pack requires schema 1, an ID and a name (up to 80 characters).";
        }
        if (pack.pages == null || pack.games == null || pack.assets == null ||
            pack.pages.Length > 24 || pack.games.Length > 32 || pack.assets.Length > 32)
        {
            return "Pack limits: 24 pages, 32 games and 32 images.";
        }

        var assets = new HashSet<string>();

        foreach (AuthorAsset asset in pack.assets)
        {
            // HashSet.Add returning false catches a repeated image ID. The cap counts base64
            // characters; four characters decode to three bytes, so 1,400,000 characters decode to
            // at most 1,050,000 bytes.
            if (asset == null || !Identifier(asset.id) || !assets.Add(asset.id) ||
                string.IsNullOrEmpty(asset.data) || asset.data.Length > 1_400_000)
            {
                return "Images need unique IDs and must be below 1 MB each.";
            }
            try
            {
                // The decoded bytes are discarded; this only proves the text is valid base64
                // before it is stored.
                Convert.FromBase64String(asset.data);
            }
            catch (FormatException)
            {
                return "Invalid image base64.";
            }
        }
        // Checks one scene's elements against a canvas of the given height; the game flag switches
        // which extra element kinds are allowed. Element IDs need only be unique within one scene.
        string Elements(AuthorElement[] rows, int height, bool game)
        {
            if (rows == null || rows.Length > 48)
            {
                return "Each scene supports at most 48 elements.";
            }
            var ids = new HashSet<string>();
            foreach (AuthorElement element in rows)
            {
                if (element == null || !Identifier(element.id) || !ids.Add(element.id) ||
                    !Hex(element.color) || element.label == null || element.label.Length > 1000 ||
                    element.image == null || element.target == null)
                {
                    return "Elements require unique IDs, valid colors and bounded text.";
                }
                // Example: x = 750 with w = 60 reaches 810, past the 800-wide canvas, so the
                // element is rejected; w or h below 8 is rejected too.
                if (!Finite(element.x) || !Finite(element.y) || !Finite(element.w) ||
                    !Finite(element.h) || !Finite(element.vx) || !Finite(element.vy) ||
                    element.x < 0 || element.y < 0 || element.w < 8 || element.h < 8 ||
                    element.x + element.w > 800 || element.y + element.h > height ||
                    Math.Abs(element.vx) > 400 || Math.Abs(element.vy) > 400 ||
                    element.font < 8 || element.font > 52)
                {
                    return "Elements must fit the canvas; font 8–52 and velocity -400–400.";
                }
                // References are compared with this pack's raw image IDs, before any pack prefix
                // is added.
                if (element.image.Length > 0 && !assets.Contains(element.image))
                {
                    return "An element refers to a missing image.";
                }
                // box, text and image are allowed everywhere; link only on pages; target, hazard,
                // player and goal only in games.
                if (element.kind != "box" && element.kind != "text" && element.kind != "image" &&
                    (!game ? element.kind != "link" :
                        element.kind != "target" && element.kind != "hazard" &&
                        element.kind != "player" && element.kind != "goal"))
                {
                    return "Unsupported element type.";
                }
                // An empty result from BrowserPages.Normalize is how an unusable link address is
                // detected.
                if (element.kind == "link" && BrowserPages.Normalize(element.target).Length == 0)
                {
                    return "Links require an http(s) address for a registered in-game page.";
                }
                if (element.kind == "image" && element.image.Length == 0)
                {
                    return "Image elements require an image.";
                }
            }
            return "";
        }
        // Addresses are compared after normalization and ignoring case, so two pages differing
        // only in letter case collide.
        var addresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var slots = new HashSet<int>();
        foreach (AuthorPage page in pack.pages)
        {
            if (page == null || string.IsNullOrWhiteSpace(page.title) ||
                page.title.Length > 80 || !Hex(page.background) ||
                page.height < 360 || page.height > 2400)
            {
                return "Pages require a title, valid background and height 360–2400.";
            }
            string address = BrowserPages.Normalize(page.address);
            // The service names are compared exactly, so a differently cased name is rejected.
            if (address.Length == 0 || !addresses.Add(address) ||
                (page.service != nameof(WebAction.None) && page.service != nameof(WebAction.EShop) &&
                 page.service != nameof(WebAction.MarketBuying) &&
                 page.service != nameof(WebAction.MarketSelling)))
            {
                return "Pages require unique addresses and a supported service.";
            }
            string error = Elements(page.elements, page.height, false);
            if (error.Length > 0)
            {
                return error;
            }
        }
        foreach (AuthorGame game in pack.games)
        {
            if (game == null || game.slot < 128 || game.slot > 223 || !slots.Add(game.slot) ||
                string.IsNullOrWhiteSpace(game.title) || game.title.Length > 80 ||
                string.IsNullOrWhiteSpace(game.command) || game.command.Length > 20 ||
                !Hex(game.background) || !Finite(game.seconds) || game.seconds < 2 ||
                game.seconds > 30 || !Finite(game.speed) || game.speed < 20 || game.speed > 400)
            {
                return "Games require a unique slot 128–223, title, short cue, duration 2–30 and speed 20–400.";
            }
            if (game.mode != "click" && game.mode != "sequence" && game.mode != "move" &&
                game.mode != "survive")
            {
                return "Unsupported microgame template.";
            }
            // Games always use a 360-high canvas, the same height AuthoredRound clamps and bounces
            // against.
            string error = Elements(game.elements, 360, true);
            if (error.Length > 0)
            {
                return error;
            }
            // Counts each game-only kind so the per-template requirements below can be enforced.
            int targets = 0;
            int players = 0;
            int goals = 0;
            int hazards = 0;
            foreach (AuthorElement element in game.elements)
            {
                if (element.kind == "target")
                {
                    targets++;
                }
                if (element.kind == "player")
                {
                    players++;
                }
                if (element.kind == "goal")
                {
                    goals++;
                }
                if (element.kind == "hazard")
                {
                    hazards++;
                }
            }
            if ((game.mode == "click" || game.mode == "sequence") && targets == 0)
            {
                return "Click games need at least one target.";
            }
            if ((game.mode == "move" || game.mode == "survive") && players != 1)
            {
                return "Movement games need exactly one player.";
            }
            if (game.mode == "move" && goals == 0)
            {
                return "Reach-the-goal games need a goal.";
            }
            if (game.mode == "survive" && hazards == 0)
            {
                return "Survival games need a hazard.";
            }
            // Player start rectangles are tested against every hazard, and against goals only in
            // move mode, so a survive game may start on a goal.
            foreach (AuthorElement player in game.elements)
            {
                if (player.kind != "player")
                {
                    continue;
                }
                foreach (AuthorElement blocker in game.elements)
                {
                    if ((blocker.kind == "hazard" || game.mode == "move" && blocker.kind == "goal") &&
                        Overlaps(player.x, player.y, player.w, player.h,
                            blocker.x, blocker.y, blocker.w, blocker.h))
                    {
                        return "The player must start clear of hazards and goals.";
                    }
                }
            }
        }
        return "";
    }

    /// <summary>
    /// The strict comparisons mean shared edges do not count: a box at x 0, w 10 and one at bx 10
    /// give 10 &gt; 10 false, so no overlap.
    /// </summary>
    public static bool Overlaps(float x, float y, float w, float h, float bx, float by,
        float bw, float bh)
    {
        return x < bx + bw && x + w > bx && y < by + bh && y + h > by;
    }

    /// <summary>
    /// Folds motion into a period of twice the extent so the value bounces between 0 and extent.
    /// Example: start 700, velocity 100, time 2, extent 700 gives 900, which reflects to 1400 - 900
    /// = 500. C# remainder keeps the sign, so start 0, velocity -100, time 1 gives -100, shifted to
    /// 1300, reflected to 100. An extent of zero or less, a full-width element, pins it at 0.
    /// </summary>
    public static float Position(float start, float velocity, float time, float extent)
    {
        if (extent <= 0)
        {
            return 0;
        }
        float position = (start + velocity * time) % (extent * 2);
        if (position < 0)
        {
            position += extent * 2;
        }
        return position <= extent ? position : extent * 2 - position;
    }
}
