/*
 * Draws the in-game desktop browser with Unity's immediate-mode GUI and turns clicks into requests
 * sent over the network. Install subscribes a cursor hook and creates a persistent object that
 * carries the GUI and voice components. Draw renders through DrawTerminalBrowser, which scales a
 * fixed 960 by 540 canvas into the local player's camera viewport and hands off to DrawBrowser.
 * DrawBrowser keeps a navigation history, picks a page template, sizes and clips the scrolling
 * content area, and calls one drawer per site. All state is static and belongs to the single local
 * actor, and it is reset when that actor or the round changes. Purchases, equips and transfers are
 * requested through ArcadeNetwork, BuddyNetwork or SiteServices rather than changed here.
 */
using TorraRo;
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EntertainmentPack;

internal static class ArcadeView
{
    /// <summary>
    /// Gray is the default face of bevelled buttons and panels; Navy colours the title bars and the
    /// tile text style.
    /// </summary>
    private static readonly Color Gray = new(.75f, .75f, .75f), Navy = new(.03f, .04f, .45f);
    /// <summary>
    /// Shared styles built once by SetupGUI. Every other style in this class is copied from text,
    /// so text must exist before any drawer runs.
    /// </summary>
    private static GUIStyle text, large, command, buttonText, tileText;
    /// <summary>
    /// Master gate for Clicked, the text fields and scroll handling. DrawTerminalBrowser sets it
    /// each pass from whether the terminal blocks input. DrawBrowser narrows it to the content clip
    /// while a page draws, then restores it.
    /// </summary>
    private static bool acceptUiInput;
    private static Texture2D cursor;
    /// <summary>
    /// Cursor textures cached by face colour, so CursorVariant builds each colour only once;
    /// Uninstall destroys them all.
    /// </summary>
    private static readonly Dictionary<Color, Texture2D> cursorVariants = new();
    private static GameObject ui;
    /// <summary>
    /// Search text for each site. homeQuery filters live as it is typed; craftInput and ebayInput
    /// hold the text being typed, and craftQuery and ebayQuery change only when a search is
    /// submitted.
    /// </summary>
    private static string homeQuery = "", craftInput = "", craftQuery = "", ebayInput = "", ebayQuery = "";
    private static readonly Color HomeBackground = new(.065f, .065f, .075f), HomeTile = new(.14f, .14f, .155f);
    /// <summary>
    /// Navigation history of the browser; it is replaced with a fresh one whenever the local actor
    /// or the round changes.
    /// </summary>
    private static BrowserHistory browser = new();
    private static BonziVoice bonziVoice;
    /// <summary>
    /// Instance id and round of the actor that owns the current browser state; a mismatch on either
    /// one triggers the full reset in DrawBrowser.
    /// </summary>
    private static int browserOwner;
    private static uint browserRound;
    /// <summary>
    /// Vertical scroll offset of the content area in canvas pixels, clamped every frame to the page
    /// height minus the 355-pixel view.
    /// </summary>
    private static float browserScroll;
    private static bool browserFavorites;
    /// <summary>
    /// Normalized address of the shop page drawn last. A shop page whose address differs from it
    /// gets a new keeper rolled, so clearing it forces a reroll.
    /// </summary>
    private static string shopAddress = "";
    /// <summary>
    /// bonziKeeper is the keeper rolled for the current shop page, and keeper 0 shows the filing
    /// cabinet page instead. buddyOwner guards the builder reset, buddySlot is the slot that the
    /// next picked asset fills, and buddyFilter indexes the sort names in DrawBuddy.
    /// </summary>
    private static int bonziKeeper = 1, buddyOwner, buddySlot = 2, buddyFilter;
    private static readonly Color BuddyBack = new(.065f, .035f, .11f), BuddyPanel = new(.13f, .075f, .21f), BuddyAccent = new(.8f, .55f, 1f), BuddyInk = new(.94f, .89f, 1f);
    /// <summary>
    /// Chosen part id for each builder slot: 0 is the icon, 1 and 3 are the positive effects, 2 and
    /// 4 are their triggers, 5 is the negative effect and 6 is its trigger. An empty string means
    /// the slot is unset.
    /// </summary>
    private static readonly string[] buddyChoice = new string[7];
    private static float buddyAssetScroll, buddyPreviewScroll;
    /// <summary>
    /// Cached result of BuddyRules.Build for the current choices. It is null when the choice is
    /// incomplete or building threw, and it is rebuilt only when buddyPreviewKey changes.
    /// </summary>
    private static PinkRoll buddyPreview;
    private static string buddyPreviewKey = "";
    private static readonly Color DepotBlue = new(.65f, .8f, 1f), DepotTeal = new(.25f, .85f, .75f), DepotPaper = new(.06f, .07f, .09f), DepotCard = new(.12f, .14f, .18f), DepotInk = new(.9f, .92f, .96f);
    /// <summary>
    /// Typed amounts for the four bank entry fields, in the order debit deposit, debit withdraw,
    /// off-shore deposit, off-shore withdraw. They survive page changes.
    /// </summary>
    private static readonly string[] bankAmounts = { "1", "1", "1", "1" };
    /// <summary>
    /// Index of the bank field that receives keystrokes, or -1 when no field does.
    /// </summary>
    private static int bankEditing = -1;
    /// <summary>
    /// Deposit route chosen on each bank account page, stored separately so that switching pages
    /// keeps each choice.
    /// </summary>
    private static BankTransfer debitDepositSource = BankTransfer.WalletToDebit, offshoreDepositSource = BankTransfer.WalletToOffshore;
    private static readonly Color BankNavy = new(.1f, .16f, .23f), BankGold = new(.73f, .54f, .17f), BankPaper = new(.96f, .95f, .91f), BankMuted = new(.35f, .39f, .4f);
    /// <summary>
    /// Budget filter of the crafting page: null shows every offer, otherwise only offers whose
    /// BudgetCSV equals it (5, 10 or 20 from the tabs).
    /// </summary>
    private static int? craftBudget;
    private static bool craftSearchFocused, craftAvailableOnly;
    private static readonly Color CraftPaper = new(.985f, .98f, .96f), CraftInk = new(.22f, .24f, .22f), CraftPink = new(1, .08f, .8f), CraftOrange = new(.86f, .3f, .035f), CraftLink = new(.14f, .4f, .48f), CraftOlive = new(.54f, .56f, .5f), CraftSidebar = new(.95f, .96f, .94f);
    /// <summary>
    /// Rarity filter of the marketplace; null means every rarity.
    /// </summary>
    private static MarketRarity? ebayRarity;
    private static bool ebaySearchFocused;
    private static readonly Color EbayYellow = new(1, .87f, .12f), EbayCream = new(1, 1, .87f), EbayBlue = new(.02f, .05f, .4f);
    /// <summary>
    /// Addressables load handles for stage preview pictures, one per scene, kept so that each
    /// picture is requested once and polled on later frames.
    /// </summary>
    private static readonly Dictionary<SceneIndex, UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Texture2D>> travelPictures = new();
    /// <summary>
    /// Zero-based page of the four-card travel grid, clamped whenever the number of destinations
    /// changes.
    /// </summary>
    private static int travelPage;

    /// <summary>
    /// Parses an HTML-style colour string from authored layout data into a Color.
    /// </summary>
    private static Color AuthorColor(string hex)
    {
        ColorUtility.TryParseHtmlString(hex, out var color);
        return color;
    }

    /// <summary>
    /// Draws one authored element in scaled screen space. Text and link elements use their colour
    /// for the text and get no background; other kinds fill the rect with that colour and draw
    /// white text. A named image that resolves is fitted inside the rect, and a link gets a
    /// one-pixel underline two pixels above its bottom edge. Font size scales with the page, so a
    /// 20-point element at scale 1.14 renders at 23 points.
    /// </summary>
    private static void AuthorElementDraw(Rect rect, AuthorElement element, float scale)
    {
        var textual = element.kind == "text" || element.kind == "link";
        if (!textual) Fill(rect, AuthorColor(element.color));
        if (element.image.Length > 0)
        {
            var image = AuthoredContent.Texture(element.image);
            if (image) GUI.DrawTexture(rect, image, ScaleMode.ScaleToFit);
        }
        var style = new GUIStyle(text) { fontSize = Mathf.RoundToInt(element.font * scale), alignment = TextAnchor.MiddleCenter, wordWrap = true };
        style.normal.textColor = textual ? AuthorColor(element.color) : Color.white;
        if (element.label.Length > 0) Label(rect, element.label, style);
        if (element.kind == "link") Fill(new(rect.x, rect.yMax - 2, rect.width, 1), AuthorColor(element.color));
    }

    /// <summary>
    /// Content height of an authored page. Layouts are authored 800 units wide, so the height
    /// scales by width/800, plus room for the controls that DrawAuthoredPage adds below. Example: a
    /// 600-unit layout in the 912-wide clip is 684 pixels, plus 90 for the shop button, or plus 78
    /// per market row and 50.
    /// </summary>
    private static float AuthoredPageHeight(ArcadeActor actor, WebPage page, float width) => page.Layout.height * width / 800f + (page.Action == WebAction.EShop ? 90 : page.Action == WebAction.MarketBuying ? actor.MarketBuying.Length * 78 + 50 : page.Action == WebAction.MarketSelling ? actor.MarketSelling.Length * 78 + 50 : 0);

    /// <summary>
    /// Draws an authored layout scaled to the clip width and shifted up by the scroll. A link
    /// navigates only when BrowserPages knows its target, so a dangling target is drawn but does
    /// nothing. Below the layout it adds a shop button or the live market rows, drawn without the
    /// marketplace search filter.
    /// </summary>
    private static void DrawAuthoredPage(ArcadeActor actor, WebPage page, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        var layout = page.Layout;
        var scale = width / 800f;
        Fill(new(0, -scroll, width, layout.height * scale), AuthorColor(layout.background));
        foreach (var element in layout.elements)
        {
            var rect = new Rect(element.x * scale, element.y * scale - scroll, element.w * scale, element.h * scale);
            AuthorElementDraw(rect, element, scale);
            if (element.kind == "link" && BrowserPages.Find(element.target) != null && Clicked(rect, pointer)) navigate(element.target);
        }
        var bottom = layout.height * scale - scroll;
        if (page.Action == WebAction.EShop && Button(new(20, bottom + 10, 260, 36), pointer, "VISIT SHOP")) navigate("http://bonzi.micro/");
        if (page.Action == WebAction.MarketBuying || page.Action == WebAction.MarketSelling) DrawEbayRows(actor, page.Action == WebAction.MarketBuying, pointer, 20, width - 40, bottom + 12, false);
    }

    /// <summary>
    /// Paired with Uninstall. The hook lets terminals take the cursor after the event system's own
    /// update. The persistent object survives scene loads and carries the BrowserGUI and BonziVoice
    /// components.
    /// </summary>
    internal static void Install()
    {
        On.RoR2.UI.MPEventSystem.LateUpdate += (On.RoR2.UI.MPEventSystem.hook_LateUpdate)CursorUpdate;
        ui = new("TorraRo UI");
        UnityEngine.Object.DontDestroyOnLoad(ui);
        ui.AddComponent<BrowserGUI>();
        bonziVoice = ui.AddComponent<BonziVoice>();
    }

    /// <summary>
    /// The original LateUpdate runs first so that the two OwnCursor calls can override the cursor
    /// state it leaves; in the other order the game's update would undo them.
    /// </summary>
    private static void CursorUpdate(On.RoR2.UI.MPEventSystem.orig_LateUpdate orig, MPEventSystem events)
    {
        orig(events);
        ComputerTerminals.OwnCursor(events);
        InputFocus.OwnCursor(events);
    }

    /// <summary>
    /// Per-frame update of the voice component. It passes the local actor and whether the
    /// application has lost focus.
    /// </summary>
    internal static void Tick()
    {
        var actor = ComputerTerminals.Local;
        if (bonziVoice) bonziVoice.Tick(actor, !Application.isFocused);
    }

    internal static void Draw() => DrawTerminalBrowser();

    /// <summary>
    /// Reverses Install. It unsubscribes the same delegate, destroys the persistent object,
    /// disposes the icon and art caches, and destroys every generated cursor texture, leaving the
    /// cache empty so that CursorVariant would build them again.
    /// </summary>
    internal static void Uninstall()
    {
        On.RoR2.UI.MPEventSystem.LateUpdate -= (On.RoR2.UI.MPEventSystem.hook_LateUpdate)CursorUpdate;
        if (ui) UnityEngine.Object.Destroy(ui);
        bonziVoice = null;
        HandcraftedIcons.Dispose();
        NativeItemIcons.Dispose();
        DiskArt.Dispose();
        ClippyPortrait.Dispose();
        foreach (var variant in cursorVariants.Values)
            if (variant) UnityEngine.Object.Destroy(variant);
        cursorVariants.Clear();
    }


    /// <summary>
    /// Builds the styles lazily because GUI.skin can only be read while OnGUI runs; the null check
    /// on text makes later calls cost nothing. Each style is derived from text at creation time.
    /// </summary>
    private static void SetupGUI()
    {
        if (text != null) return;
        text = new(GUI.skin.label) { fontSize = 16, alignment = TextAnchor.MiddleLeft, richText = false };
        text.normal.textColor = Color.white;
        large = new(text) { fontSize = 40, fontStyle = FontStyle.Bold };
        command = new(large) { fontSize = 82 };
        buttonText = new(text) { fontSize = 14, wordWrap = true };
        tileText = new(text) { fontSize = 32, fontStyle = FontStyle.Bold };
        tileText.normal.textColor = Navy;
        cursor = CursorVariant(Color.white);
    }

    /// <summary>
    /// Builds a 24 by 30 point-filtered cursor texture from DesktopCursor's pixel codes: 0 is
    /// transparent, 1 is black, and any other code takes the face colour. Rows are written to 29 -
    /// y because Texture2D rows start at the bottom while the cursor is indexed with y growing
    /// downward. Results are cached per colour, so repeated calls with the same face return the
    /// same texture.
    /// </summary>
    private static Texture2D CursorVariant(Color face)
    {
        if (cursorVariants.TryGetValue(face, out var variant)) return variant;
        var bitmap = new Texture2D(24, 30, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
        for (var y = 0; y < 30; y++)
            for (var x = 0; x < 24; x++)
            {
                var color = DesktopCursor.Pixel(x, y) switch
                {
                    0 => Color.clear,
                    1 => Color.black,
                    _ => face,
                };
                bitmap.SetPixel(x, 29 - y, color);
            }
        // Apply uploads the written pixels; without it the texture would not show them.
        bitmap.Apply();
        cursorVariants.Add(face, bitmap);
        return bitmap;
    }

    /// <summary>
    /// Draws a solid rectangle by tinting Unity's built-in white texture through GUI.color, then
    /// restores the caller's colour so that any surrounding tint survives.
    /// </summary>
    private static void Fill(Rect rect, Color color)
    {
        var previous = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = previous;
    }

    /// <summary>
    /// Draws a two-pixel raised frame. The outer fill shows as a light top and left edge, the
    /// second fill, offset by two pixels, leaves a dark bottom and right edge, and the face covers
    /// the interior with two pixels trimmed on every side. inset swaps light and dark so the frame
    /// looks pressed in. Example: a 100 by 30 rect gets a 96 by 26 face at (x+2, y+2).
    /// </summary>
    private static void Bevel(Rect rect, Color face, bool inset = false)
    {
        Fill(rect, inset ? Color.black : Color.white);
        Fill(new(rect.x + 2, rect.y + 2, rect.width - 2, rect.height - 2), inset ? Color.white : new(.25f, .25f, .25f));
        Fill(new(rect.x + 2, rect.y + 2, rect.width - 4, rect.height - 4), face);
    }

    /// <summary>
    /// All text goes through MenuFont rather than GUI.Label; style defaults to the base text style.
    /// </summary>
    private static void Label(Rect rect, string value, GUIStyle? style = null) => MenuFont.Draw(rect, value, style ?? text);

    /// <summary>
    /// Reports a press of the given mouse button (0 left, 1 right, 2 middle) inside rect. It uses
    /// the event, so later controls in the same OnGUI pass do not also react, and the first control
    /// drawn over a point wins. It returns false whenever acceptUiInput is off, which is how
    /// presses outside the content clip or while the terminal blocks input are ignored.
    /// </summary>
    private static bool Clicked(Rect rect, Vector2 pointer, int button = 0)
    {
        if (!acceptUiInput || Event.current.type != EventType.MouseDown || Event.current.button != button || !rect.Contains(pointer)) return false;
        Event.current.Use();
        Windows98Assets.Sound("WI_MENUC");
        return true;
    }

    /// <summary>
    /// Bevelled button. Hovering lightens the face; a disabled button is darker, has grey text and
    /// never reports a click. The label colour is set through GUI.color and restored afterwards.
    /// </summary>
    private static bool Button(Rect rect, Vector2 pointer, string label, bool enabled = true)
    {
        Bevel(rect, enabled ? rect.Contains(pointer) ? new(.9f, .9f, .8f) : Gray : new(.4f, .4f, .4f));
        var previous = GUI.color; GUI.color = enabled ? Color.black : Color.gray; Label(rect, label, buttonText); GUI.color = previous;
        return enabled && Clicked(rect, pointer);
    }

    /// <summary>
    /// Builds a new style on every call for the home, portal and report pages.
    /// </summary>
    private static GUIStyle HomeStyle(int size, Color color, bool center = false) => new(text) { fontSize = size, alignment = center ? TextAnchor.MiddleCenter : TextAnchor.MiddleLeft, wordWrap = true, normal = { textColor = color } };
    /// <summary>
    /// Approximates a rounded rectangle with one-pixel horizontal strips. Rows within radius of the
    /// top or bottom are shortened on both sides by radius - sqrt(radius² - inset²). Example: with
    /// radius 20, row 0 has inset 19.5, so about 15.6 pixels are trimmed from each side; rows in
    /// the middle keep the full width. Widths are clamped at zero for rects narrower than their
    /// corners.
    /// </summary>
    private static void HomeRoundRect(Rect rect, Color color, float radius)
    {
        for (var i = 0; i < Mathf.CeilToInt(rect.height); i++)
        {
            var inset = i < radius ? radius - i - .5f : i > rect.height - radius ? i - (rect.height - radius) + .5f : 0f;
            var offset = inset > 0 ? radius - Mathf.Sqrt(Mathf.Max(0, radius * radius - inset * inset)) : 0f;
            Fill(new(rect.x + offset, rect.y + i, Mathf.Max(0, rect.width - offset * 2), 1), color);
        }
    }

    /// <summary>
    /// Links of the home page filtered by homeQuery, matched without regard to case against the
    /// shortcut name, the link label or the address. A blank or whitespace query keeps every link.
    /// The array is rebuilt on each call.
    /// </summary>
    private static WebLink[] HomeLinks(WebPage page) => page.Links.Where(link => string.IsNullOrWhiteSpace(homeQuery) || ShortcutName(link).IndexOf(homeQuery, StringComparison.OrdinalIgnoreCase) >= 0 || link.Label.IndexOf(homeQuery, StringComparison.OrdinalIgnoreCase) >= 0 || link.Address.IndexOf(homeQuery, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();

    /// <summary>
    /// Picks a display name from a substring of the address, falling back to the link's own label.
    /// Order matters: the corrupted variant is tested before the shorter substring it contains,
    /// which would otherwise match it first.
    /// </summary>
    private static string ShortcutName(WebLink link)
    {
        if (link.Address.Contains("mapquest")) return "MapQuest V";
        if (link.Address.Contains("riskipedia")) return "Riskipedia";
        if (link.Address.Contains("ebayzaar")) return "ebayzaar";
        if (link.Address.Contains("ukeletsy")) return "Ukeletsy";
        if (link.Address.Contains("bankof")) return "Aurelionite Bank";
        if (link.Address.Contains("drones-r-us")) return "DRONES-R-US";
        if (link.Address.Contains("desktopdepot")) return "Desktop Depot";
        if (link.Address.Contains("corrupted-bonzi")) return "Corrupted Bonzi";
        if (link.Address.Contains("bonzi")) return "Bonzi Online";
        if (link.Address.Contains("clippy")) return "Clippy's Desk";
        if (link.Address.Contains("guide")) return "Field Guide";
        if (link.Address.Contains("games")) return "Microgames";
        if (link.Address.Contains("about")) return "About Talvaza";
        return link.Label;
    }

    /// <summary>
    /// Number of 102-pixel tile columns after 28 pixels of margin, clamped to 1..8. Example: the
    /// full 912-wide clip gives floor(884/102) = 8, and the 726-wide clip with favorites open gives
    /// 6.
    /// </summary>
    private static int HomeColumns(float width) => Math.Max(1, Math.Min(8, Mathf.FloorToInt((width - 28) / 102f)));
    /// <summary>
    /// Home page height: 170 pixels of header plus 100 per tile row, never less than the 355-pixel
    /// view. Example: 13 links in 8 columns need 2 rows, which gives 370.
    /// </summary>
    private static float HomeHeight(ArcadeActor actor, WebPage page, float width) => Mathf.Max(355, 170 + Mathf.Ceil(HomeLinks(page).Length / (float)HomeColumns(width)) * 100);
    /// <summary>
    /// Draws the start page: a centred wordmark, a search box and a grid of site tiles. Return
    /// resolves the query as an exact address, then with an http prefix, then as the first filtered
    /// tile whose address resolves. It navigates only when the query is not blank and something
    /// resolved. Clicking a tile clears the query and navigates to that tile.
    /// </summary>
    private static void DrawHome(ArcadeActor actor, WebPage page, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        Fill(new(0, 0, width, Mathf.Max(355, HomeHeight(actor, page, width))), HomeBackground);
        var top = -scroll;
        var wordmarkWidth = MenuFont.Width("Talvaza", 35);
        // Centres the 46-pixel icon, a 12-pixel gap and the wordmark as one unit across the width.
        var markX = (width - wordmarkWidth - 58) * .5f;
        DrawSiteIcon(new(markX, top + 28, 46, 46), "http://home.micro/about");
        Label(new(markX + 58, top + 27, wordmarkWidth + 2, 48), "Talvaza", HomeStyle(35, Color.white));
        var box = new Rect(Mathf.Max(22, width * .1f), top + 108, width - Mathf.Max(22, width * .1f) * 2, 40);
        HomeRoundRect(box, new(.15f, .15f, .17f), 20);
        Label(new(box.x + 12, box.y + 5, 30, 30), ">", HomeStyle(20, new(.65f, .5f, 1), true));
        var fieldRect = new Rect(box.x + 44, box.y + 5, box.width - 54, 30);
        var fieldStyle = HomeStyle(13, Color.white); fieldStyle.normal.background = fieldStyle.focused.background = fieldStyle.hover.background = fieldStyle.active.background = null;
        // While input is gated off, the query is drawn as a plain label instead of an active text
        // field.
        if (acceptUiInput) homeQuery = GUI.TextField(fieldRect, homeQuery, 80, fieldStyle);
        else Label(fieldRect, homeQuery, fieldStyle);
        if (string.IsNullOrEmpty(homeQuery)) Label(fieldRect, "Search Talvaza or enter address", HomeStyle(13, new(.6f, .6f, .64f)));
        // Return is used up even when nothing matches, so no other handler sees it.
        if (acceptUiInput && Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return)
        {
            var match = BrowserPages.Find(homeQuery) ?? BrowserPages.Find("http://" + homeQuery) ?? HomeLinks(page).Select(link => BrowserPages.Find(link.Address)).FirstOrDefault(p => p != null);
            if (!string.IsNullOrWhiteSpace(homeQuery) && match != null) { homeQuery = ""; navigate(match.Address); }
            Event.current.Use();
        }
        var links = HomeLinks(page);
        var columns = HomeColumns(width);
        // Tiles wrap after every full row of columns, and each row is centred on its own count, so
        // a short last row is centred too. Example: 13 links at width 912 put 8 tiles in row 0
        // from x 48 and 5 in row 1 from (912 - 510) / 2 = 201.
        for (var i = 0; i < links.Length; i++)
        {
            var row = i / columns;
            var rowCount = Math.Min(columns, links.Length - row * columns);
            var column = i % columns;
            var itemX = (width - rowCount * 102) * .5f + column * 102;
            var rect = new Rect(itemX, top + 164 + row * 100, 96, 94);
            var tile = new Rect(itemX + 19, rect.y, 58, 58);
            var hover = rect.Contains(pointer);
            HomeRoundRect(tile, hover ? new(.23f, .23f, .27f) : HomeTile, 10);
            DrawSiteIcon(new(tile.x + 8, tile.y + 8, 42, 42), links[i].Address);
            Label(new(itemX, rect.y + 60, 96, 30), ShortcutName(links[i]), HomeStyle(11, Color.white, true));
            // Returns right after navigating, so the rest of this pass draws no tiles for the page
            // being left.
            if (Clicked(rect, pointer)) { homeQuery = ""; navigate(links[i].Address); return; }
        }
        if (links.Length == 0) Label(new(20, top + 188, width - 40, 34), "NO MATCHING SITES", HomeStyle(13, Color.gray, true));
    }

    /// <summary>
    /// Collects every owned cursor and toolbar ability that has a profile, tagged by whether it is
    /// a cursor. Cursors are keyed by their id from CursorCatalog.Available and toolbars by array
    /// index. Each catalog is skipped when the body cannot access it.
    /// </summary>
    private static List<(bool Cursor, int Id, DigitalProjectileProfile Profile)> QuickAssets(ArcadeActor actor)
    {
        var result = new List<(bool, int, DigitalProjectileProfile)>();
        if (CursorCatalog.Accessible(actor.Body)) foreach (var id in CursorCatalog.Available) if (CursorCatalog.Owns(actor.Body.master, id)) if (CursorCatalog.Profile(id) is { } profile) result.Add((true, id, profile));
        if (ToolbarCatalog.Accessible(actor.Body)) for (var i = 0; i < ToolbarCatalog.Ids.Length; i++) if (ToolbarCatalog.Owns(actor.Body.master, i)) if (ToolbarCatalog.Profile(i) is { } profile) result.Add((false, i, profile));
        return result;
    }

    /// <summary>
    /// Grid of owned assets in 40-pixel cells. Each mouse button equips the asset into the matching
    /// slot (left 0, right 1, middle 2), only for slots that the catalog's SlotAvailable callback
    /// accepts for this body. A missing callback counts as unavailable.
    /// </summary>
    private static void DrawQuickAssets(ArcadeActor actor, Vector2 pointer, float width, float top)
    {
        var assets = QuickAssets(actor);
        var columns = Math.Max(1, Mathf.FloorToInt((width - 40) / 40));
        for (var i = 0; i < assets.Count; i++)
        {
            var (cursor, id, profile) = assets[i];
            var rect = new Rect(20 + i % columns * 40, top + i / columns * 40, 36, 36);
            Fill(rect, rect.Contains(pointer) ? new(.28f, .2f, .38f) : HomeTile);
            DesktopUI.DrawSprite(new(rect.x + 4, rect.y + 4, 28, 28), profile.Icon);
            for (var slot = 0; slot < 3; slot++) if ((cursor ? CursorCatalog.SlotAvailable : ToolbarCatalog.SlotAvailable)?.Invoke(actor.Body, slot) == true && Clicked(rect, pointer, slot)) ArcadeNetwork.Send(actor, cursor ? CursorShopRules.Equip(slot, id) : ToolbarShopRules.Equip(slot, id));
        }
    }

    /// <summary>
    /// Draws a small site icon from fills and labels, chosen by substrings of the address. Two
    /// kinds draw stored art and return early. Every other address first gets its accent square,
    /// which the specific branches then repaint or decorate. Unknown addresses end with a single
    /// letter on the default purple.
    /// </summary>
    private static void DrawSiteIcon(Rect rect, string address)
    {
        var accent = address.Contains("ukeletsy") ? new(.92f, .35f, .08f) : address.Contains("bankof") ? new Color(.84f, .65f, .13f) : address.Contains("drones") ? new(.1f, .65f, .75f) : address.Contains("guide") ? new(.1f, .5f, .29f) : new Color(.35f, .2f, .7f);
        if (address.Contains("clippy")) { GUI.DrawTexture(rect, ClippyItem.Definition.pickupIconSprite.texture, ScaleMode.ScaleToFit, true); return; }
        if (address.Contains("bonzi"))
        {
            var bonzi = DiskArt.Get("bonzi_0");
            if (bonzi) GUI.DrawTexture(rect, bonzi, ScaleMode.ScaleToFit, true);
            // The corrupted variant lays four alternating magenta and cyan stripes over the same
            // art.
            if (address.Contains("corrupted"))
                for (var i = 0; i < 4; i++) Fill(new(rect.x + i * 7, rect.y + 7 + i * 8, rect.width - i * 4, 3), i % 2 == 0 ? Color.magenta : Color.cyan);
            return;
        }
        Fill(rect, accent);
        if (address.Contains("ebayzaar"))
        {
            Fill(rect, Color.white);
            var letters = "eb"; for (var i = 0; i < 2; i++) Label(new(rect.x + i * rect.width / 2, rect.y, rect.width / 2, rect.height), letters[i].ToString(), HomeStyle(26, i == 0 ? Color.red : new(.05f, .25f, .8f), true));
        }
        else if (address.Contains("mapquest"))
        {
            Fill(rect, new(.12f, .42f, .28f));
            for (var i = 0; i < 4; i++) { Fill(new(rect.x + 5 + i * 9, rect.y + 3, 3, rect.height - 6), Color.white); Fill(new(rect.x + 3, rect.y + 5 + i * 9, rect.width - 6, 2), new(.8f, .65f, .25f)); }
            Label(rect, "V", HomeStyle(28, Color.black, true));
        }
        else if (address.Contains("riskipedia"))
        {
            Fill(rect, Color.white);
            for (var i = 0; i < 3; i++) Fill(new(rect.x + 7 + i * 10, rect.y + 27 - i * 7, 7, 10 + i * 7), new(.1f, .3f, .6f));
        }
        else if (address.Contains("desktopdepot"))
        {
            Fill(rect, new(.12f, .12f, .18f));
            var colors = new[] { Color.red, Color.green, Color.blue, Color.yellow };
            for (var i = 0; i < 4; i++) Fill(new(rect.x + 4 + i % 2 * 18, rect.y + 4 + i / 2 * 18, 15, 15), colors[i]);
        }
        else if (address.Contains("drones"))
        {
            Fill(new(rect.x + 5, rect.y + 18, rect.width - 10, 6), Color.white);
            Fill(new(rect.x + 16, rect.y + 12, 10, 22), Color.white);
            Fill(new(rect.x + 2, rect.y + 8, 12, 3), Color.white);
            Fill(new(rect.x + 28, rect.y + 8, 12, 3), Color.white);
        }
        else if (address.Contains("bankof")) { Label(rect, "A", HomeStyle(29, Color.white, true)); Fill(new(rect.x + 5, rect.yMax - 7, rect.width - 10, 3), Color.white); }
        else if (address.Contains("guide"))
        {
            Fill(new(rect.x + 8, rect.y + 6, rect.width - 16, rect.height - 12), Color.white); Fill(new(rect.x + 11, rect.y + 7, 3, rect.height - 14), accent);
            for (var i = 0; i < 4; i++) Fill(new(rect.x + 18, rect.y + 13 + i * 5, 13, 2), accent);
        }
        else if (address.Contains("games"))
        {
            Fill(new(rect.x + 4, rect.y + 13, rect.width - 8, 18), Color.white); Fill(new(rect.x + 9, rect.y + 20, 12, 4), accent); Fill(new(rect.x + 13, rect.y + 16, 4, 12), accent);
            Fill(new(rect.x + 28, rect.y + 18, 4, 4), Color.magenta); Fill(new(rect.x + 33, rect.y + 23, 4, 4), Color.cyan);
        }
        else Label(rect, address.Contains("ukeletsy") ? "U" : "e", HomeStyle(31, Color.white, true));
    }

    /// <summary>
    /// Height of the filing cabinet page: 149 pixels of header, then for each pink item its
    /// description height at width - 252 plus 48 (at least 76), then 24 for the footer, never below
    /// 355. DrawClippy measures each row the same way, so the scroll range matches the drawn rows.
    /// </summary>
    private static float ClippyHeight(ArcadeActor actor, float width)
    {
        var height = 149f;
        foreach (var roll in PinkItems.For(actor.Body.master).Items) height += Mathf.Max(76, 48 + MenuFont.Height(PinkRules.Description(roll), width - 252, 11));
        return Mathf.Max(355, height + 24);
    }

    /// <summary>
    /// Draws the filing cabinet page: a window header, a left panel with the portrait and a
    /// purchase button, and a scrolling list of the owner's pink items.
    /// </summary>
    private static void DrawClippy(ArcadeActor actor, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        var top = -scroll;
        Fill(new(0, top, width, ClippyHeight(actor, width)), new(.06f, .42f, .43f));
        Bevel(new(8, top + 8, width - 16, 64), Gray);
        Fill(new(11, top + 11, width - 22, 19), Navy);
        DesktopUI.DrawSprite(new(14, top + 12, 16, 16), Windows98Assets.Icon("folder"));
        Label(new(35, top + 11, width - 80, 19), "CLIPPY'S FILING CABINET", HomeStyle(12, Color.white));
        Label(new(17, top + 35, 230, 23), "FILE    EDIT    VIEW    HELP", HomeStyle(10, Color.black));
        if (Button(new(width - 115, top + 36, 96, 24), pointer, "TALVAZA")) navigate("http://home.micro/");

        var panelWidth = 176f;
        var rightX = panelWidth;
        var rightWidth = width - rightX - 16;

        Bevel(new(8, top + 81, panelWidth - 20, 244), Gray);
        Fill(new(15, top + 88, panelWidth - 34, 26), new(1, 1, .83f));
        Label(new(20, top + 90, panelWidth - 44, 22), "Let me tidy that up.", HomeStyle(11, Color.black));
        ClippyPortrait.Draw(new(33, top + 118, 104, 114));
        // Owned means a permanent item count above zero. The purchase button is disabled once the
        // item is owned, while a bank operation is pending, or when debit is below the price.
        var owned = actor.Body.inventory.GetItemCountPermanent(ClippyItem.Definition.itemIndex) > 0;
        // The price is MarketChestPrice scaled through ShopRules.Scale with a factor of 2.
        var price = ShopRules.Scale(actor.MarketChestPrice, 2);
        if (Button(new(16, top + 242, panelWidth - 36, 32), pointer, owned ? "CLIPPY INSTALLED" : "GET CLIPPY / $" + price, !owned && !actor.BankPending && actor.Debit >= price)) ArcadeNetwork.Send(actor, -1250);
        if (Button(new(16, top + 284, panelWidth - 36, 29), pointer, "UKELETSY")) navigate("http://ukeletsy.micro/");
        var items = PinkItems.For(actor.Body.master).Items;
        Bevel(new(rightX, top + 81, rightWidth, 38), Gray);
        Label(new(rightX + 9, top + 86, rightWidth - 18, 27), "MY PINK FILES (" + items.Count + ")", HomeStyle(13, Navy));
        var y = top + 127;
        if (items.Count == 0)
        {
            Bevel(new(rightX, y, rightWidth, 195), Gray);
            Fill(new(rightX + 4, y + 4, rightWidth - 8, 187), Color.white);
            DesktopUI.DrawSprite(new(rightX + (rightWidth - 52) / 2, y + 35, 52, 52), Windows98Assets.Icon("folder"));
            Label(new(rightX + 14, y + 105, rightWidth - 28, 35), "Your cabinet is empty.", HomeStyle(13, Color.gray, true));
        }
        // y advances for every row whether it is drawn or not; only rows that overlap the visible
        // 0..355 band are painted.
        foreach (var pink in items)
        {
            var height = Mathf.Max(76, 48 + MenuFont.Height(PinkRules.Description(pink), width - 252, 11));
            if (y + height >= 0 && y <= 355)
            {
                Bevel(new(rightX, y, rightWidth, height - 5), Gray);
                Fill(new(rightX + 4, y + 4, rightWidth - 8, height - 13), new(1, 1, .94f));
                var item = ItemCatalog.GetItemDef((ItemIndex)pink.BaseItem);
                var icon = item ? HandcraftedIcons.Get(item, pink.Finish) : null;
                if (icon) DesktopUI.DrawSprite(new(rightX + 10, y + 13, 44, 44), icon);
                Label(new(rightX + 64, y + 7, rightWidth - 76, 24), pink.Name, HomeStyle(12, Navy));
                Label(new(rightX + 64, y + 32, rightWidth - 76, height - 42), PinkRules.Description(pink), HomeStyle(11, Color.black));
            }
            y += height;
        }
        // The status label sits at the bottom of the full page height, so it scrolls with the
        // content.
        Label(new(16, top + ClippyHeight(actor, width) - 22, width - 32, 18), "READY", HomeStyle(9, Color.white));
    }

    /// <summary>
    /// Used by every page drawer to navigate. Scroll and the favorites pane are reset only when
    /// Navigate returns true.
    /// </summary>
    internal static void Open(string address)
    {
        if (browser.Navigate(address)) { browserScroll = 0; browserFavorites = false; }
    }

    /// <summary>
    /// Draws the browser window for one frame. It resets state for a new owner, corrects the page
    /// and shop state, draws the window frame, works out the page height for scrolling, and draws
    /// the page inside a clipped group whose coordinates start at the clip's corner.
    /// </summary>
    private static void DrawBrowser(ArcadeActor actor, Vector2 pointer)
    {
        // A different actor instance or a new round starts from a clean browser: fresh history at
        // the home page, no scroll, favorites closed, site searches and the shop address cleared,
        // and the window sound played.
        if (browserOwner != actor.GetInstanceID() || browserRound != actor.Round)
        {
            Windows98Assets.Sound("WI_MAXIM");
            browserOwner = actor.GetInstanceID();
            browserRound = actor.Round;
            browser = new();
            browser.Navigate("http://home.micro/");
            browserScroll = 0;
            browserFavorites = false;
            ResetEbayzaar();
            ResetUkeletsy();
            homeQuery = "";
            shopAddress = "";
        }
        var page = BrowserPages.Find(browser.Address);
        var category = page.Template == WebTemplate.DesktopStore ? DesktopStore.Category(page.Address) : 0;
        // A store category whose catalog the body cannot access is sent to the store's first
        // address, so such a store page is never drawn for that body.
        if (category == 1 && !CursorCatalog.Accessible(actor.Body) || category == 2 && !ToolbarCatalog.Accessible(actor.Body))
        {
            browser.Navigate(DesktopStore.Addresses[0]);
            page = BrowserPages.Find(browser.Address);
            browserScroll = 0;
        }
        actor.IsShop = page.Template == WebTemplate.Shop;
        var shopPage = BrowserPages.Normalize(page.Address);
        // Each time a different shop page comes up, ShopRules.BonziKeeper picks a keeper from a
        // random value, a site sound plays for keeper 1, and ShopRevision is incremented. Pages
        // that are not shops report keeper 0.
        if (page.Template == WebTemplate.Shop && shopAddress != shopPage)
        {
            bonziKeeper = ShopRules.BonziKeeper(UnityEngine.Random.value);
            if (bonziKeeper == 1) BonziSounds.PlaySite();
            actor.ShopRevision++;
        }
        actor.ShopKeeper = page.Template == WebTemplate.Shop ? bonziKeeper : 0;
        shopAddress = shopPage;
        Bevel(new(14, 63, 932, 465), Gray); Fill(new(20, 69, 920, 21), Navy);
        var title = new GUIStyle(text) { fontSize = 14, alignment = TextAnchor.MiddleLeft };
        DesktopUI.DrawSprite(new(24, 71, 17, 17), Windows98Assets.Icon("web"));
        Label(new(45, 69, 740, 21), page.Title + " - TORRARO", title);
        // Closing either asks the terminal proxy to close or sends a close command; returning at
        // once skips the rest of the window for this frame.
        if (Button(new(914, 72, 20, 19), pointer, "X")) { Windows98Assets.Sound("WI_MINIM"); if (actor.TerminalProxy) ComputerTerminals.RequestClose(); else ArcadeNetwork.Send(actor, -11); return; }
        var menuStyle = new GUIStyle(text) { fontSize = 11, alignment = TextAnchor.MiddleLeft }; menuStyle.normal.textColor = Color.black;
        Label(new(26, 92, 850, 13), "FILE    EDIT    VIEW    FAVORITES    TOOLS    HELP", menuStyle);
        // Back and forward are disabled when the history has nowhere to go; each move resets the
        // scroll.
        if (Button(new(26, 106, 62, 26), pointer, "<", browser.CanBack)) { browser.Back(); browserScroll = 0; }
        if (Button(new(94, 106, 80, 26), pointer, ">", browser.CanForward)) { browser.Forward(); browserScroll = 0; }
        // REFRESH resets the scroll and clears shopAddress, so a shop page rolls a new keeper on
        // the next frame.
        if (Button(new(180, 106, 77, 26), pointer, "REFRESH")) { browserScroll = 0; shopAddress = ""; }
        if (Button(new(263, 106, 58, 26), pointer, "HOME")) Open("http://home.micro/");
        if (Button(new(327, 106, 94, 26), pointer, "FAVORITES")) { browserFavorites = !browserFavorites; Windows98Assets.Sound("WI_MENUP"); }
        Label(new(429, 107, 53, 24), "ADDRESS", menuStyle);
        Bevel(new(486, 106, 448, 26), Color.white, true);
        Label(new(493, 108, 434, 22), page.Address, menuStyle);
        var content = new Rect(22, 137, 916, 359);
        // Both sides are compared after BrowserPages.Normalize, so any address that normalizes to
        // the home page counts as home.
        var home = BrowserPages.Normalize(page.Address) == BrowserPages.Normalize("http://home.micro/");
        Fill(content, home ? HomeBackground : page.Template == WebTemplate.DesktopStore ? DepotPaper : Color.white);
        // Text column width of the fallback page layout; it is narrower when the favorites pane
        // takes the left side.
        var textWidth = browserFavorites ? 680 : 868;
        if (browserFavorites)
        {
            Fill(new(22, 137, 184, 359), new(.94f, .94f, .94f));
            Label(new(32, 147, 164, 26), "FAVORITES", menuStyle);
            var favorites = new[] { new WebLink("MICRO-NET", "http://home.micro/"), new WebLink("BONZI ONLINE", "http://bonzi.micro/"), new WebLink("EBAYZAAR", "http://ebayzaar.micro/"), new WebLink("UKELETSY", "http://ukeletsy.micro/"), new WebLink("DESKTOP DEPOT", "http://desktopdepot.micro/"), new WebLink("AURELIONITE BANK", "http://bankofaurelionite.micro/"), new WebLink("DRONES-R-US", "http://drones-r-us.micro/") };
            for (var i = 0; i < favorites.Length; i++) if (Button(new(32, 180 + i * 38, 162, 32), pointer, favorites[i].Label)) Open(favorites[i].Address);
        }
        // Content clip: 912 wide, or 726 beside the favorites pane, and always 355 tall. Page
        // drawers receive its width and work in its local coordinates.
        var clip = new Rect(browserFavorites ? 210 : 24, 139, browserFavorites ? 726 : 912, 355);
        var bodyStyle = new GUIStyle(text) { fontSize = 14, alignment = TextAnchor.UpperLeft, wordWrap = true };
        bodyStyle.normal.textColor = Color.black;
        // Default height: 100 pixels of heading and margin, each paragraph's wrapped height plus
        // 16, and 31 per link. The checks below override it in order, so a later match wins: home
        // beats an authored layout, and the travel, report and filing cabinet templates beat both.
        var pageHeight = 100f + page.Paragraphs.Sum(p => MenuFont.Height(p, textWidth, 14) + 16) + page.Links.Length * 31;
        if (page.Template == WebTemplate.Marketplace) pageHeight = EbayzaarHeight(actor, page);
        if (page.Template == WebTemplate.DesktopStore) pageHeight = DesktopStoreHeight(page);
        if (page.Template == WebTemplate.Bank) pageHeight = 355;
        if (page.Template == WebTemplate.Shop) pageHeight = 355;
        if (page.Template == WebTemplate.Drones) pageHeight = 560;
        if (page.Template == WebTemplate.Handcrafted) pageHeight = UkeletsyHeight(actor, clip.width);
        if (page.Layout != null) pageHeight = AuthoredPageHeight(actor, page, clip.width);
        if (home) pageHeight = HomeHeight(actor, page, clip.width);
        if (page.Template == WebTemplate.Travel || page.Template == WebTemplate.CombatReport) pageHeight = 355;
        if (page.Template == WebTemplate.Clippy) pageHeight = ClippyHeight(actor, clip.width);
        // Pages no taller than 355 get a maximum scroll of zero. Example: a 534-pixel market page
        // can scroll by 179.
        var maxScroll = Mathf.Max(0, pageHeight - clip.height);
        // Each wheel step moves 24 pixels per delta unit. Shop pages skip this, so the wheel still
        // reaches the scrolling panels inside the builder.
        if (page.Template != WebTemplate.Shop && acceptUiInput && clip.Contains(pointer) && Event.current.type == EventType.ScrollWheel)
        {
            browserScroll = Mathf.Clamp(browserScroll + Event.current.delta.y * 24, 0, maxScroll);
            Event.current.Use();
        }
        // Clamped again every frame because the page height can shrink, for example when filters
        // remove listings.
        browserScroll = Mathf.Clamp(browserScroll, 0, maxScroll);
        // Input is limited to the clip while the page draws, so a press outside it, such as on the
        // scroll buttons, is not also seen by page controls. The finally block restores the flag
        // and closes the group even if a drawer throws.
        var previousAcceptsInput = acceptUiInput;
        acceptUiInput &= clip.Contains(pointer);
        GUI.BeginGroup(clip);
        try
        {
        // Page drawers receive the pointer in group-local coordinates, which match where
        // GUI.BeginGroup places their rects.
        var localPointer = pointer - clip.position;
        if (home) DrawHome(actor, page, localPointer, clip.width, browserScroll, Open);
        else if (page.Template == WebTemplate.Clippy) DrawClippy(actor, localPointer, clip.width, browserScroll, Open);
        else if (page.Layout != null) DrawAuthoredPage(actor, page, localPointer, clip.width, browserScroll, Open);
        else if (page.Template == WebTemplate.Shop) DrawShopPreview(actor, localPointer, clip.width, browserScroll, Open);
        else if (page.Template == WebTemplate.Marketplace) DrawEbayzaar(actor, page, localPointer, clip.width, browserScroll, Open);
        else if (page.Template == WebTemplate.DesktopStore) DrawDesktopStore(actor, page, localPointer, clip.width, browserScroll, Open);
        else if (page.Template == WebTemplate.Bank) DrawBank(actor, page, localPointer, clip.width, browserScroll, Open);
        else if (page.Template == WebTemplate.Drones) DrawDroneStore(actor, localPointer, clip.width, browserScroll, Open);
        else if (page.Template == WebTemplate.Travel) DrawTravel(actor, localPointer, clip.width, Open);
        else if (page.Template == WebTemplate.CombatReport) DrawRiskipedia(actor, localPointer, clip.width, Open);
        else if (page.Template == WebTemplate.Handcrafted) DrawUkeletsy(actor, localPointer, clip.width, browserScroll, Open);
        else
        {
        // Fallback rendering for plain templates: a heading, an accent rule on forum pages,
        // wrapped paragraphs, and links whose underline width is estimated at 8 pixels per
        // character.
        var y = 16 - browserScroll;
        var accent = page.Template == WebTemplate.Shop ? new Color(.42f, .08f, .63f) : new Color(0, 0, .55f);
        var heading = new GUIStyle(bodyStyle) { fontSize = 24, fontStyle = FontStyle.Bold };
        heading.normal.textColor = accent;
        Label(new(20, y, textWidth, 40), page.Heading, heading); y += 52;
        if (page.Template == WebTemplate.Forum) { Fill(new(20, y, textWidth, 3), accent); y += 17; }
        foreach (var paragraph in page.Paragraphs) { var h = MenuFont.Height(paragraph, textWidth, 14); Label(new(20, y, textWidth, h + 2), paragraph, bodyStyle); y += h + 16; }
        // A clicked link opens its address and breaks out of the loop, so the remaining links of
        // the old page are not drawn this frame.
        foreach (var link in page.Links) { var rect = new Rect(20, y, textWidth, 28); var hover = rect.Contains(localPointer); var linkStyle = new GUIStyle(bodyStyle); linkStyle.normal.textColor = hover ? new(.5f, 0, .5f) : Color.blue; Label(rect, link.Label, linkStyle); Fill(new(20, y + 22, Mathf.Min(textWidth, link.Label.Length * 8), 1), linkStyle.normal.textColor); if (Clicked(rect, localPointer)) { Open(link.Address); break; } y += 31; }
        }
        }
        finally { GUI.EndGroup(); acceptUiInput = previousAcceptsInput; }
        // The scroll buttons sit outside the clip and use the unmasked pointer. Each step moves
        // 100 pixels, and each button is disabled at its end of the range.
        if (Button(new(910, 139, 26, 24), pointer, "^", browserScroll > 0)) browserScroll = Mathf.Max(0, browserScroll - 100);
        if (Button(new(910, 468, 26, 24), pointer, "v", browserScroll < maxScroll)) browserScroll = Mathf.Min(maxScroll, browserScroll + 100);
        Bevel(new(22, 500, 916, 20), Gray, true);
        Label(new(30, 500, 50, 20), "DONE", menuStyle);
        // Status bar shortcuts: owned assets as 23-pixel icons from x 87, stopping before one
        // would pass x 935, so at most 36 fit. Mouse buttons equip into slots the same way as in
        // DrawQuickAssets.
        var quick = QuickAssets(actor);
        for (var i = 0; i < quick.Count; i++)
        {
            var (cursor, id, profile) = quick[i];
            var rect = new Rect(87 + i * 23, 500, 21, 20);
            if (rect.xMax > 935) break;
            DesktopUI.DrawSprite(new(rect.x + 2, rect.y + 1, 18, 18), profile.Icon);
            for (var slot = 0; slot < 3; slot++) if ((cursor ? CursorCatalog.SlotAvailable : ToolbarCatalog.SlotAvailable)?.Invoke(actor.Body, slot) == true && Clicked(rect, pointer, slot)) ArcadeNetwork.Send(actor, cursor ? CursorShopRules.Equip(slot, id) : ToolbarShopRules.Equip(slot, id));
        }
    }

    /// <summary>
    /// Builder styles reuse the store style with the pale builder ink as the default colour.
    /// </summary>
    private static GUIStyle BuddyStyle(int size, Color? color = null) => DepotStyle(size, color ?? BuddyInk);
    private static bool BuddyButton(Rect rect, Vector2 pointer, string caption, bool enabled = true)
    {
        Bevel(rect, enabled ? new(.24f, .12f, .36f) : new Color(.12f, .1f, .15f));
        var style = BuddyStyle(10, enabled ? BuddyInk : Color.gray); style.alignment = TextAnchor.MiddleCenter;
        Label(rect, caption, style); return enabled && Clicked(rect, pointer);
    }

    /// <summary>
    /// Draws the item builder shown under a shop keeper. It waits for the networked builder state,
    /// offers the errand and redeem commands, lists owned assets in a scrolling panel, puts clicked
    /// assets into slots, and previews the built item with its price before sending the build
    /// command.
    /// </summary>
    private static void DrawBuddy(ArcadeActor actor, Vector2 pointer, float width, float y)
    {
        // A different actor clears every slot choice and resets the preview key, the list scroll,
        // the selected slot (trigger 1) and the filter.
        if (buddyOwner != actor.GetInstanceID()) { buddyOwner = actor.GetInstanceID(); Array.Fill(buddyChoice, ""); buddyPreviewKey = ""; buddyAssetScroll = 0; buddySlot = 2; buddyFilter = 0; }
        // The builder state comes from BuddyNetwork, keyed by the master's network id; until it
        // arrives only a connecting message is drawn.
        BuddyNetwork.Views.TryGetValue(actor.Body.master.netId, out var state);
        if (state == null) { Label(new(10, y, width - 20, 40), "CONNECTING BONZIBUDDY...", BuddyStyle(12)); return; }
        // Looks up the part chosen for a slot. It returns null when the slot is empty or the id is
        // no longer among the state's parts.
        BuddyPart? P(int slot) => state.Parts.FirstOrDefault(p => p.Id == buddyChoice[slot]);
        const uint cost = 1;
        // Starting needs initialized state, no save in progress, CanStart from the state, no
        // pending bank operation, and at least one lunar coin.
        var start = BuddyButton(new(8, y, 210, 25), pointer, "START ERRAND / 1 LUNAR COIN", state.Initialized && !state.SavePending && state.CanStart && !actor.BankPending && actor.LunarCoins >= cost);
        if (start) BuddyNetwork.Command(actor, 1);
        var bank = state.Corrupted > 0;
        // The redeem caption switches to the corrupted wording whenever corrupted coins exist, and
        // the button is enabled with either kind of coin.
        if (BuddyButton(new(225, y, 250, 25), pointer, bank ? "REDEEM CORRUPTED COIN / 3 ASSETS" : "REDEEM BUDDY COIN / 3 ASSETS", state.Initialized && !state.SavePending && state.Parts.Length <= 253 && (state.Coins > 0 || bank)))
            BuddyNetwork.Command(actor, 2);
        Label(new(484, y + 2, width - 492, 23), "COINS " + state.Coins + " / CORRUPTED " + state.Corrupted, BuddyStyle(10));
        // A running event shows its name and remaining whole seconds; otherwise the saving message
        // or the state's status is shown.
        Label(new(10, y + 29, width - 20, 20), state.Seconds > 0 ? state.Event + " / " + Mathf.CeilToInt(state.Seconds) + "S — CLOSE DESKTOP TO PARTICIPATE" : (state.SavePending ? "SAVING CORRUPTED ASSETS..." : state.Status), BuddyStyle(10, BuddyAccent));
        // The asset list takes 48 percent of the width after margins, and the slot column fills
        // the rest. Example: width 726 gives a 334-pixel list and a slot column starting at x 354.
        var rowsWidth = (width - 30) * .48f; var trigX = rowsWidth + 20; var trigWidth = width - trigX - 8; var rowsY = y + 53;
        Fill(new(8, rowsY, rowsWidth, 228), BuddyPanel);
        // The owned count leaves out icon parts.
        Label(new(15, rowsY + 4, rowsWidth - 146, 20), "OWNED ASSETS / " + state.Parts.Count(p => p.Kind != BuddyPartKind.Icon), BuddyStyle(11, BuddyAccent));
        var filters = new[] { "ALL", "TRIGGERS", "EFFECTS", "NEGATIVE" };
        // Moves to the next of the four filters, wrapping round, and returns to the top of the
        // list.
        if (BuddyButton(new(rowsWidth - 122, rowsY + 2, 126, 21), pointer, "SORT: " + filters[buddyFilter], true)) { buddyFilter = (buddyFilter + 1) % filters.Length; buddyAssetScroll = 0; }
        var assetsView = new Rect(12, rowsY + 27, rowsWidth - 21, 194);
        float assetStride = 0f;
        // Row heights are measured first so the scroll range is known before drawing: each row is
        // its wrapped detail text plus 31, at least 53, with 4 pixels between rows.
        var rows = new List<(BuddyPart Part, string Detail, float Height)>();
        foreach (var part in BuddyRules.Owned(state.Parts, buddyFilter))
        {
            var detail = BuddyPresentation.Detail(part);
            var height = Mathf.Max(53f, MenuFont.Height(detail, assetsView.width - 57, 9) + 31);
            rows.Add((part, detail, height));
            assetStride += height + 4;
        }
        var assetMax = Mathf.Max(0f, assetStride - assetsView.height);
        if (acceptUiInput && assetsView.Contains(pointer) && Event.current.type == EventType.ScrollWheel)
        { buddyAssetScroll = Mathf.Clamp(buddyAssetScroll + Event.current.delta.y * 24, 0, assetMax); Event.current.Use(); }
        buddyAssetScroll = Mathf.Clamp(buddyAssetScroll, 0, assetMax);
        if (assetMax > 0)
        {
            var track = new Rect(assetsView.xMax + 3, assetsView.y, 8, assetsView.height);
            Fill(track, new(.09f, .045f, .14f));
            // Proportional scrollbar: the thumb length is view² / content, at least 16. Example: a
            // 194-pixel view over 388 pixels of rows gives a 97-pixel thumb, 97 pixels of travel
            // and a scroll range of 194, so scroll 97 puts the thumb halfway.
            var thumb = Mathf.Max(16f, assetsView.height * assetsView.height / assetStride);
            var free = assetsView.height - thumb;
            Fill(new(track.x, track.y + free * buddyAssetScroll / assetMax, track.width, thumb), BuddyAccent * .65f);
            // Pressing or dragging on the track centres the thumb on the pointer, mapping its
            // position over the free travel onto the scroll range.
            if (acceptUiInput && track.Contains(pointer) && Event.current.button == 0 && (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag)) { buddyAssetScroll = Mathf.Clamp((pointer.y - track.y - thumb * .5f) / free, 0, 1) * assetMax; Event.current.Use(); }
        }
        GUI.BeginGroup(assetsView);
        try
        {
            var localPointer = pointer - assetsView.position;
            var rowY = -buddyAssetScroll;
            foreach (var (part, detail, height) in rows)
            {
                var row = new Rect(1, rowY, assetsView.width - 3, height);
                var chosen = buddyChoice.Contains(part.Id); Fill(row, chosen ? new(.3f, .14f, .43f) : new(.17f, .09f, .25f));
                var icon = part.Kind == BuddyPartKind.Icon ? DesktopAdvertisements.Icon(part.Icon, part.Finish) : Windows98Assets.Icon(part.Kind == BuddyPartKind.Trigger ? "scroll" : part.Kind == BuddyPartKind.Negative ? "refresh" : "package");
                if (icon) DesktopUI.DrawSprite(new(5, rowY + 7, 32, 32), icon);
                var prefix = part.Kind == BuddyPartKind.Negative ? "NEGATIVE EFFECT" : part.Kind.ToString().ToUpperInvariant();
                Label(new(44, rowY + 3, assetsView.width - 49, 16), prefix + (part.Permanent ? " / CORRUPTED" : "") + " / " + part.CSV + " CSV", BuddyStyle(9, BuddyAccent));
                Label(new(44, rowY + 20, assetsView.width - 49, height - 21), part.Kind == BuddyPartKind.Icon ? BuddyPresentation.Label(part) : detail, BuddyStyle(9));
                // The press is also tested against the whole view because rows scrolled partly out
                // of the group are clipped on screen while their rects still reach past it. A
                // click places the part by kind: icons in slot 0, negatives in 5, effects in 3
                // when slot 3 is selected and otherwise in 1, triggers in the selected slot when
                // it is 4 or 6 and otherwise in 2. That slot then becomes the selection.
                if (assetsView.Contains(pointer) && Clicked(row, localPointer))
                { int s = part.Kind == BuddyPartKind.Icon ? 0 : part.Kind == BuddyPartKind.Negative ? 5 : part.Kind == BuddyPartKind.Effect ? (buddySlot == 3 ? 3 : 1) : (buddySlot == 4 || buddySlot == 6 ? buddySlot : 2); buddyChoice[s] = part.Id; buddySlot = s; }
                rowY += height + 4;
            }
        }
        finally { GUI.EndGroup(); }
        Label(new(trigX, rowsY, trigWidth / 2, 19), "TRIGGERS", BuddyStyle(10, BuddyAccent));
        Label(new(trigX + trigWidth / 2, rowsY, trigWidth / 2, 19), "EFFECTS", BuddyStyle(10, BuddyAccent));
        // Slot captions, indexed like buddyChoice; slot 0, the icon, has no button.
        var names = new[] { "", "POSITIVE 1", "TRIGGER 1", "POSITIVE 2", "TRIGGER 2", "NEGATIVE", "TRIGGER" };
        // The display order puts each trigger to the left of its effect: row 0 holds trigger 1 and
        // positive 1, row 1 holds trigger 2 and positive 2, row 2 holds the negative's trigger and
        // the negative.
        var slots = new[] { 2, 1, 4, 3, 6, 5 };
        for (var r = 0; r < slots.Length; r++)
        {
            var slot = slots[r]; float cx = trigX + r % 2 * (trigWidth + 6) / 2, bw = (trigWidth - 6) / 2; var rect = new Rect(cx, rowsY + 22 + r / 2 * 32, bw, 29);
            var selected = state.Parts.FirstOrDefault(p => p.Id == buddyChoice[slot]);
            if (BuddyButton(new(cx, rect.y, bw - 23, 29), pointer, names[slot] + ": " + (selected == null ? "—" : BuddyPresentation.Label(selected)))) buddySlot = slot;
            if (buddySlot == slot) Fill(new(cx, rect.y + 27, bw - 23, 2), BuddyAccent);
            // Clearing the second positive also clears trigger 2, and clearing the negative also
            // clears its trigger, so no trigger is left without its effect.
            if (BuddyButton(new(cx + bw - 22, rect.y, 22, 29), pointer, "X")) { buddyChoice[slot] = ""; if (slot == 3) buddyChoice[4] = ""; if (slot == 5) buddyChoice[6] = ""; }
        }
        // The preview is rebuilt only when the state revision or any choice changes, so Build does
        // not run every frame. It needs the first positive and its trigger; any exception from
        // Build simply leaves no preview.
        var key = state.Revision + "|" + string.Join("|", buddyChoice);
        if (buddyPreviewKey != key) { buddyPreviewKey = key; buddyPreview = null; try { if (P(1) != null && P(2) != null) buddyPreview = BuddyRules.Build(null!, P(1)!, P(2)!, P(3), P(4), P(5), P(6)); } catch (Exception) { buddyPreview = null; } }
        // The price is the normal chest cost scaled by half the preview's CSV budget. With no
        // preview it is 0, and the build button is disabled.
        var price = buddyPreview == null ? 0 : ShopRules.Scale(RunDifficulty.NormalChestCost, buddyPreview.BudgetCSV * .5);
        // A copy of the choices is sent, so later edits here cannot change the array handed to the
        // command.
        if (BuddyButton(new(trigX, rowsY + 134, 125, 25), pointer, "BUILD PINK ITEM", buddyPreview != null && state.Initialized && !state.SavePending && !actor.BankPending && actor.Debit >= price)) BuddyNetwork.Command(actor, 3, (string[])buddyChoice.Clone());
        Label(new(trigX + 132, rowsY + 137, trigWidth - 132, 22), buddyPreview == null ? "SELECT A SLOT, THEN AN ASSET" : buddyPreview.BudgetCSV + " CSV / COST $" + price, BuddyStyle(9, BuddyAccent));
        var detailText = buddyPreview == null ? "Choose 1–2 positive effects and matching triggers, with at most one negative. Final values appear here. Item art is assigned at random." : PinkRules.Description(buddyPreview);
        // The description panel scrolls 18 pixels per wheel unit inside a fixed 63-pixel window.
        var detailView = new Rect(trigX, rowsY + 164, trigWidth, 63); var detailHeight = MenuFont.Height(detailText, trigWidth - 10, 9);
        if (acceptUiInput && detailView.Contains(pointer) && Event.current.type == EventType.ScrollWheel)
        { buddyPreviewScroll = Mathf.Clamp(buddyPreviewScroll + Event.current.delta.y * 18, 0, Mathf.Max(0, detailHeight - 63)); Event.current.Use(); }
        buddyPreviewScroll = Mathf.Clamp(buddyPreviewScroll, 0, Mathf.Max(0, detailHeight - 63));
        GUI.BeginGroup(detailView); try { Label(new(3, -buddyPreviewScroll, trigWidth - 6, Mathf.Max(63, detailHeight)), detailText, BuddyStyle(9)); } finally { GUI.EndGroup(); }
    }

    /// <summary>
    /// Runs on every GUI pass. Returns false when there is no local actor, it has no body or the
    /// body is dead, and true otherwise, even when nothing is drawn because the camera is missing,
    /// the terminal blocks the view, or Tab is held while the window is focused.
    /// </summary>
    private static bool DrawTerminalBrowser()
    {
        var actor = ComputerTerminals.Local;
        if (!actor || !actor.Body || !actor.Body.healthComponent.alive) return false;
        var cameraUser = PlayerSupport.User(actor.Body);
        var camera = cameraUser ? cameraUser.cameraRigController : null;
        if (!camera || !camera.sceneCam) return true;
        if (ComputerTerminals.Blocked(camera) || Application.isFocused && Input.GetKey(KeyCode.Tab)) return true;
        SetupGUI();
        var viewport = camera.sceneCam.pixelRect;
        // Fits the 960 by 540 canvas inside the camera viewport with one uniform scale and centres
        // it. Viewports count y from the bottom while GUI counts from the top, hence Screen.height
        // - yMax. Example: a 1920 by 540 top-half viewport on a 1080-pixel screen gives scale 1,
        // left 480 and top 0.
        var scale = Mathf.Min(viewport.width / 960f, viewport.height / 540f);
        var left = viewport.x + (viewport.width - 960f * scale) * .5f;
        var top = Screen.height - viewport.yMax + (viewport.height - 540f * scale) * .5f;
        // GUI.matrix and GUI.color are saved and restored in finally, so an exception in a drawer
        // cannot leave the global GUI state scaled or tinted.
        var matrix = GUI.matrix; var color = GUI.color;
        try
        {
            GUI.matrix = Matrix4x4.TRS(new Vector3(left, top), Quaternion.identity, new Vector3(scale, scale, 1));
            // The mouse is mapped back into canvas units with the same flip and offset, so every
            // hit test works in the 960 by 540 space.
            var pointer = new Vector2((Input.mousePosition.x - left) / scale, ((float)Screen.height - Input.mousePosition.y - top) / scale);
            // Input acceptance is refreshed on every pass from ComputerTerminals.Blocked, before
            // any control is drawn.
            acceptUiInput = !ComputerTerminals.Blocked(camera, true);
            Bevel(new(14, 14, 932, 42), Gray);
            Fill(new(19, 19, 922, 32), Navy);
            Label(new(24, 19, 230, 32), actor.TerminalPortable ? "PORTABLE COMPUTER" : "SHRINE OF THE DESKTOP");
            var money = new GUIStyle(text) { fontSize = 12 };
            Label(new(262, 19, 128, 32), "GOLD $" + actor.Money, money);
            // Quick deposit from the gold wallet, enabled only when BankRules reports a non-zero
            // deposit amount and no bank operation is pending.
            if (Button(new(396, 22, 26, 26), pointer, ">", !actor.BankPending && BankRules.WalletDepositAmount(actor.Money, actor.Debit) != 0)) ArcadeNetwork.Finance(actor, 20, 0);
            Label(new(430, 19, 150, 32), "DEBIT $" + actor.Debit, money);
            Label(new(588, 19, 188, 32), "LUNAR " + actor.LunarCoins, money);
            Label(new(784, 19, 148, 32), "VOID " + actor.VoidCoins, money);
            DrawBrowser(actor, pointer);
            // The software cursor is drawn last so it sits above the window, and only while the
            // real mouse is inside this player's viewport.
            if (viewport.Contains(Input.mousePosition)) DesktopUI.DrawCursor(actor.Body.master, pointer, cursor);
        }
        finally { GUI.matrix = matrix; GUI.color = color; }
        return true;
    }

    /// <summary>
    /// Store page height. Category 1 lists cursors three per 124-pixel row below an 80-pixel
    /// header, category 0 is the fixed departments page, and any other category lists toolbar
    /// abilities below 110 pixels. Example: 7 cursors need 3 rows, which gives 452 pixels.
    /// </summary>
    private static float DesktopStoreHeight(WebPage page) => DesktopStore.Category(page.Address) switch {
        1 => 80 + Mathf.Ceil(CursorCatalog.Available.Length / 3f) * 124,
        0 => 320,
        _ => 110 + Mathf.Ceil(ToolbarCatalog.Ids.Length / 3f) * 124
    };
    /// <summary>
    /// Teal text link that returns true when clicked; it does not change on hover.
    /// </summary>
    private static bool DepotLink(Rect rect, Vector2 pointer, string caption, int size = 12)
    { Label(rect, caption, DepotStyle(size, DepotTeal)); return Clicked(rect, pointer); }
    private static GUIStyle DepotStyle(int size, Color color, bool bold = false) => new(text) { fontSize = size, alignment = TextAnchor.UpperLeft, wordWrap = true, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, normal = { textColor = color } };
    /// <summary>
    /// Category 1 needs cursor access and category 2 needs toolbar access; any other category,
    /// including the departments page 0, counts as accessible.
    /// </summary>
    private static bool DepotAccessible(ArcadeActor actor, int category) => category == 1 ? CursorCatalog.Accessible(actor.Body) : category != 2 || ToolbarCatalog.Accessible(actor.Body);
    /// <summary>
    /// Store page for one category: the departments view for 0, otherwise a header, links to the
    /// accessible categories, and the catalog grid. An inaccessible category draws nothing.
    /// </summary>
    private static void DrawDesktopStore(ArcadeActor actor, WebPage page, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        var category = DesktopStore.Category(page.Address);
        if (category == 0) { DrawDepotDepartments(actor, pointer, width, scroll, navigate); return; }
        if (!DepotAccessible(actor, category)) return;
        var top = -scroll; Fill(new(0, top, width, DesktopStoreHeight(page)), DepotPaper);
        Label(new(12, top + 5, width - 24, 28), "DESKTOP DEPOT", DepotStyle(23, DepotBlue, true));
        Label(new(12, top + 34, width - 24, 20), "BUY ONCE / EQUIP COMPATIBLE ABILITIES / DEBIT $" + actor.Debit, DepotStyle(10, DepotTeal));
        for (var c = 0; c < DesktopStore.Categories.Length; c++)
            if (DepotAccessible(actor, c) && DepotLink(new(12 + c * (width - 24) / DesktopStore.Categories.Length, top + 57, (width - 24) / DesktopStore.Categories.Length, 20), pointer, DesktopStore.Categories[c], 10)) navigate(DesktopStore.Addresses[c]);
        DrawDigitalCatalog(actor, pointer, width, top + 80, category == 1);
    }

    /// <summary>
    /// Departments view with one card per catalog. A card for an inaccessible catalog is greyed out
    /// and has no browse link, and card i leads to store address i + 1.
    /// </summary>
    private static void DrawDepotDepartments(ArcadeActor actor, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        var top = -scroll; Fill(new(0, top, width, 320), DepotPaper);
        Label(new(16, top + 10, width - 32, 35), "DESKTOP DEPOT", DepotStyle(25, DepotBlue, true));
        Label(new(16, top + 49, width - 32, 28), "UPGRADE YOUR DESKTOP. DEBIT $" + actor.Debit, DepotStyle(12, DepotTeal));
        string[] names = { "CURSORS", "ICONS" }, details = { "AUTO-CLICKGUN / SCROLL", "ICON PUNCHER" }, icons = { "clickgun", "package" };
        for (var i = 0; i < 2; i++)
        {
            var available = DepotAccessible(actor, i + 1); float cardWidth = (width - 44) / 2f, cardX = 16 + i * (cardWidth + 12);
            Fill(new(cardX, top + 90, cardWidth, 137), DepotCard);
            DesktopUI.DrawSprite(new(cardX + 14, top + 105, 44, 44), Windows98Assets.Icon(icons[i]));
            Label(new(cardX + 70, top + 104, cardWidth - 84, 32), names[i], DepotStyle(20, available ? DepotBlue : Color.gray, true));
            Label(new(cardX + 14, top + 160, cardWidth - 28, 26), details[i], DepotStyle(10, DepotInk));
            if (available && DepotLink(new(cardX + 14, top + 195, cardWidth - 28, 25), pointer, "BROWSE " + names[i])) navigate(DesktopStore.Addresses[i + 1]);
        }
    }

    /// <summary>
    /// Grid of catalog cards, three per row on a 124-pixel stride. Each card has four buttons made
    /// by Choice: buy at the normal chest cost, then one equip button per slot, marked with an
    /// asterisk when that slot holds a profile with the same id. Equipping needs ownership, a
    /// profile, and a slot that the catalog accepts for the body.
    /// </summary>
    private static void DrawDigitalCatalog(ArcadeActor actor, Vector2 pointer, float width, float top, bool cursors)
    {
        var count = cursors ? CursorCatalog.Available.Length : ToolbarCatalog.Ids.Length; float cardWidth = (width - 40) / 3f;
        for (var n = 0; n < count; n++)
        {
            var id = cursors ? CursorCatalog.Available[n] : n; float x = 10 + n % 3 * (cardWidth + 10), y = top + n / 3 * 124;
            var profile = cursors ? CursorCatalog.Profile(id) : ToolbarCatalog.Profile(id);
            var owned = cursors ? CursorCatalog.Owns(actor.Body.master, id) : ToolbarCatalog.Owns(actor.Body.master, id);
            Fill(new(x, y, cardWidth, 120), DepotCard);
            if (profile != null) DesktopUI.DrawSprite(new(x + 6, y + 5, 29, 29), profile.Icon);
            Label(new(x + 40, y + 5, cardWidth - 46, 27), cursors ? CursorCatalog.Names[id] : ToolbarCatalog.Names[id], DepotStyle(11, DepotBlue, true));
            Label(new(x + 6, y + 35, cardWidth - 12, 53), cursors ? CursorCatalog.Descriptions[id] : ToolbarCatalog.Descriptions[id], DepotStyle(9, DepotInk));
            float width2 = (cardWidth - 14) / 4;
            // Local helper so the four buttons share the card's position and width; column 0 is
            // buy and columns 1 to 3 are the slots.
            bool Choice(int column, string caption, bool enabled)
            {
                var rect = new Rect(x + 4 + column * (width2 + 2), y + 94, width2, 22);
                Bevel(rect, enabled ? new(.22f, .25f, .3f) : new(.16f, .17f, .19f));
                var style = DepotStyle(9, enabled ? DepotInk : Color.gray); style.alignment = TextAnchor.MiddleCenter;
                Label(rect, caption, style);
                return enabled && Clicked(rect, pointer);
            }
            if (Choice(0, owned ? "OWNED" : "$" + RunDifficulty.NormalChestCost, !owned && profile != null && !actor.BankPending && actor.Debit >= RunDifficulty.NormalChestCost)) ArcadeNetwork.Send(actor, cursors ? CursorShopRules.Buy(id) : ToolbarShopRules.Buy(id));
            for (var slot = 0; slot < 3; slot++)
            {
                // Maps the slot index to the projectile kind it holds, matching the M1, M2 and
                // UTILITY captions.
                var projectileSlot = cursors ? new[] { DigitalWeaponKind.Cursor, DigitalWeaponKind.SecondaryCursor, DigitalWeaponKind.ScrollCursor }[slot] : new[] { DigitalWeaponKind.Toolbar, DigitalWeaponKind.SecondaryToolbar, DigitalWeaponKind.BrowserToolbar }[slot];
                var equipped = DigitalProjectiles.Get(actor.Body.master, projectileSlot)?.Id == profile?.Id;
                var available = (cursors ? CursorCatalog.SlotAvailable : ToolbarCatalog.SlotAvailable)?.Invoke(actor.Body, slot) == true;
                if (Choice(slot + 1, (new[] { "M1", "M2", "UTILITY" }[slot]) + (equipped ? " *" : ""), owned && profile != null && available)) ArcadeNetwork.Send(actor, cursors ? CursorShopRules.Equip(slot, id) : ToolbarShopRules.Equip(slot, id));
            }
        }
    }

    /// <summary>
    /// Digit-only amount field for one of the four bank slots. Clicking focuses it, Backspace
    /// deletes, Return or keypad Enter ends editing, and up to ten digits are accepted. It returns
    /// true with a non-zero amount when the text parses as a uint without sign or spaces. Example:
    /// ten nines exceed uint.MaxValue, so parsing fails and the amount counts as not entered.
    /// </summary>
    private static bool BankAmountInput(int slot, Rect rect, Vector2 pointer, BankBalances balances, BankTransfer route, out uint amount)
    {
        var field = new Rect(rect.x, rect.y, rect.width - 76, 32); Bevel(field, Color.white, true);
        if (Clicked(field, pointer)) bankEditing = slot;
        if (bankEditing == slot && acceptUiInput && Event.current.type == EventType.KeyDown)
        {
            var key = Event.current; var value = bankAmounts[slot];
            if (key.keyCode == KeyCode.Backspace) { if (value.Length > 0) bankAmounts[slot] = value[..^1]; key.Use(); }
            else if (key.keyCode == KeyCode.Return || key.keyCode == KeyCode.KeypadEnter) { bankEditing = -1; key.Use(); }
            else if (key.character >= '0' && key.character <= '9' && value.Length < 10) { bankAmounts[slot] += key.character; key.Use(); }
        }
        // While this field is being edited, the caret shows during the first half of every second.
        Label(new(field.x + 7, field.y + 7, field.width - 14, 23), bankAmounts[slot] + (bankEditing == slot && Time.unscaledTime % 1 < .5f ? "|" : ""), DepotStyle(14, Color.black));
        // MAX fills the field with the largest amount BankRules.Maximum gives for this route and
        // the current balances, written in invariant digits so it parses back.
        if (EbayButton(new(rect.xMax - 64, rect.y, 64, 32), pointer, "MAX")) { bankEditing = -1; bankAmounts[slot] = BankRules.Maximum(balances, route).ToString(System.Globalization.CultureInfo.InvariantCulture); }
        return uint.TryParse(bankAmounts[slot], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out amount) && amount != 0;
    }

    /// <summary>
    /// Bank pages: the accounts overview, the debit page and the off-shore page, told apart by
    /// normalized address. The overview shows balances and links. The account pages show deposit
    /// and withdraw panels whose buttons are enabled only when BankRules accepts the transfer
    /// against the current balances.
    /// </summary>
    private static void DrawBank(ArcadeActor actor, WebPage page, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        // Navigating from the bank always ends amount editing, so keystrokes cannot reach a field
        // after the page changes.
        void Go(string address) { bankEditing = -1; navigate(address); }
        var home = BrowserPages.Normalize(page.Address) == BrowserPages.Normalize("http://bankofaurelionite.micro/");
        var offshore = BrowserPages.Normalize(page.Address) == BrowserPages.Normalize("http://bankofaurelionite.micro/offshore");
        Fill(new(0, 0, width, 355), BankPaper);
        Fill(new(0, 0, width, 43), BankNavy); Fill(new(0, 42, width, 2), BankGold);
        Label(new(15, 7, width - 150, 31), "BANK OF AURELIONITE", DepotStyle(22, new(1, .85f, .48f), true));
        Label(new(width - 137, 15, 123, 18), "ONLINE BANKING", DepotStyle(9, Color.white));
        var links = new[] { "ACCOUNTS", "DEBIT", "OFF-SHORE", "TALVAZA" }; var addresses = new[] { "http://bankofaurelionite.micro/", "http://bankofaurelionite.micro/debit", "http://bankofaurelionite.micro/offshore", "http://home.micro/" };
        // The button for the current page is disabled, which marks where the user is.
        for (var i = 0; i < 4; i++) if (EbayButton(new(12 + i * 117, 52, 108, 24), pointer, links[i], BrowserPages.Normalize(page.Address) != BrowserPages.Normalize(addresses[i]))) Go(addresses[i]);
        float contentWidth = (width - 36f) / 2f;
        if (home)
        {
            Label(new(14, 87, width - 28, 20), "YOUR ACCOUNTS", DepotStyle(12, BankNavy, true));
            for (var i = 0; i < 2; i++)
            {
                float x = 12 + i * (contentWidth + 12), top = 113;
                Fill(new(x, top, contentWidth, 182), Color.white); Fill(new(x, top, contentWidth, 3), BankGold);
                Label(new(x + 14, top + 15, contentWidth - 28, 23), i == 0 ? "DEBIT" : "OFF-SHORE", DepotStyle(16, BankNavy, true));
                Label(new(x + 14, top + 44, contentWidth - 28, 34), "$" + (i == 0 ? actor.Debit : actor.Offshore), DepotStyle(27, BankNavy));
                Label(new(x + 14, top + 88, contentWidth - 28, 37), i == 0 ? "Spend on Talvaza. Kept between stages." : "Store funds between runs. Transfer to DEBIT to spend.", DepotStyle(11, BankMuted));
                if (EbayButton(new(x + 14, top + 139, contentWidth - 28, 28), pointer, "OPEN ACCOUNT")) Go(i == 0 ? "http://bankofaurelionite.micro/debit" : "http://bankofaurelionite.micro/offshore");
            }
            Label(new(14, 309, width - 28, 19), "GOLD WALLET $" + actor.Money, DepotStyle(11, BankNavy, true));
            Label(new(14, 335, width - 28, 18), actor.BankStatus, DepotStyle(9, BankMuted)); return;
        }
        var balanceName = new[] { "GOLD WALLET", "DEBIT", "OFF-SHORE" }; var balanceAmount = new[] { actor.Money, actor.Debit, actor.Offshore };
        var tileWidth = (width - 40) / 3; for (var i = 0; i < 3; i++) { float x = 12 + i * (tileWidth + 8); Fill(new(x, 85, tileWidth, 44), Color.white); Label(new(x + 9, 89, tileWidth - 18, 13), balanceName[i], DepotStyle(8, BankMuted)); Label(new(x + 9, 103, tileWidth - 18, 24), "$" + balanceAmount[i], DepotStyle(17, BankNavy, true)); }
        var balances = new BankBalances(actor.Money, actor.Debit, actor.Offshore);
        // Side 0 is deposit and side 1 is withdraw. Withdraw routes are fixed: off-shore to debit
        // on the off-shore page, debit to wallet on the debit page. Deposit uses the source
        // remembered for the page.
        for (var side = 0; side < 2; side++)
        {
            var deposit = side == 0; float x = 12 + side * (contentWidth + 12), top = 139;
            Fill(new(x, top, contentWidth, 178), Color.white); Fill(new(x, top, contentWidth, 3), BankGold);
            Label(new(x + 12, top + 10, contentWidth - 24, 24), deposit ? "DEPOSIT" : "WITHDRAW", DepotStyle(15, BankNavy, true));
            var source = offshore ? BankTransfer.OffshoreToDebit : BankTransfer.DebitToWallet;
            if (deposit)
            {
                source = offshore ? offshoreDepositSource : debitDepositSource;
                Label(new(x + 12, top + 40, 35, 18), "FROM", DepotStyle(9, BankMuted));
                var option = (contentWidth - 78) / 2;
                // The two source buttons act as a radio pair: the one already selected is
                // disabled, and picking the other stores it for this page and ends editing.
                if (EbayButton(new(x + 53, top + 34, option, 24), pointer, "WALLET", source != (offshore ? BankTransfer.WalletToOffshore : BankTransfer.WalletToDebit))) { source = offshore ? BankTransfer.WalletToOffshore : BankTransfer.WalletToDebit; bankEditing = -1; if (offshore) offshoreDepositSource = source; else debitDepositSource = source; }
                if (EbayButton(new(x + 59 + option, top + 34, option, 24), pointer, offshore ? "DEBIT" : "OFF-SHORE", source != (offshore ? BankTransfer.DebitToOffshore : BankTransfer.OffshoreToDebit))) { source = offshore ? BankTransfer.DebitToOffshore : BankTransfer.OffshoreToDebit; bankEditing = -1; if (offshore) offshoreDepositSource = source; else debitDepositSource = source; }
            }
            else Label(new(x + 12, top + 40, contentWidth - 24, 18), offshore ? "TO DEBIT" : "TO GOLD WALLET", DepotStyle(10, BankMuted));
            Label(new(x + 12, top + 64, contentWidth - 24, 18), "AMOUNT TO RECEIVE", DepotStyle(9, BankMuted));
            // The field slot is 0 or 1 on the debit page and 2 or 3 on the off-shore page, so each
            // panel keeps its own typed amount.
            var valid = BankAmountInput((offshore ? 2 : 0) + side, new(x + 12, top + 83, contentWidth - 24, 32), pointer, balances, source, out var amount);
            // Routes into off-shore are charged through BankRules.Quote on the current off-shore
            // balance, and a quote of ulong.MaxValue is shown as over the limit; every other route
            // costs exactly the amount.
            var offshoreRoute = source is BankTransfer.WalletToOffshore or BankTransfer.DebitToOffshore;
            var spent = offshoreRoute || source == BankTransfer.OffshoreToDebit; var cost = offshoreRoute ? BankRules.Quote(actor.Offshore, amount) : amount;
            Label(new(x + 12, top + 120, contentWidth - 24, 18), !valid ? "ENTER AN AMOUNT" : cost == ulong.MaxValue ? "TRANSFER LIMIT EXCEEDED" : "PAY $" + cost + " / RECEIVE $" + amount, DepotStyle(9, BankNavy));
            // Any route that touches off-shore also needs OffshoreReady. BankRules.Transfer is run
            // against the balances built above and only its success is used here; the transfer
            // itself is requested through Finance with the route as the command byte.
            var okay = !actor.BankPending && valid && (!spent || actor.OffshoreReady) && BankRules.Transfer(balances, source, amount, out _);
            if (EbayButton(new(x + 12, top + 143, contentWidth - 24, 26), pointer, deposit ? "DEPOSIT" : "WITHDRAW", okay)) { bankEditing = -1; ArcadeNetwork.Finance(actor, (byte)source, amount); return; }
        }
        Label(new(14, 322, width - 28, 17), actor.BankStatus, DepotStyle(9, BankNavy));
        // The off-shore footer shows the current rate for the next dollar, or OVER LIMIT when the
        // rate does not fit in a uint.
        var rateText = offshore ? "NEXT $1 COSTS $" + (BankRules.Rate(actor.Offshore) > uint.MaxValue ? "OVER LIMIT" : BankRules.Rate(actor.Offshore)) + " / WITHDRAW TO DEBIT AT 1:1" : "TRANSFERS 1:1 / DEBIT RESETS EACH RUN";
        Label(new(14, 340, width - 28, 15), rateText, DepotStyle(8, BankMuted));
    }

    /// <summary>
    /// Drone catalogue. Each stock slot names a product index and has its own price. Out-of-range
    /// indices are skipped but still keep their grid cell, because the position comes from the slot
    /// index.
    /// </summary>
    private static void DrawDroneStore(ArcadeActor actor, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        var top = -scroll;
        Fill(new(0, top, width, 540), new(.94f, .98f, 1));
        Fill(new(0, top, width, 74), new(.08f, .28f, .48f));
        Label(new(18, top + 10, width - 36, 34), "DRONES-R-US", DepotStyle(28, Color.white, true));
        Label(new(20, top + 49, width - 40, 21), "YOUR FRIENDLY NEIGHBORHOOD AIR SUPPORT.", DepotStyle(11, new(.7f, 1, .87f)));
        Label(new(18, top + 91, width - 190, 24), "DEBIT $" + actor.Debit + "  |  DELIVERY INCLUDED  |  1.5X STAGE PRICE", DepotStyle(11, DepotBlue, true));
        if (EbayLink(new(width - 150, top + 91, 130, 24), pointer, "VISIT THE BANK", 11)) navigate("http://bankofaurelionite.micro/");
        var cardWidth = (width - 48) / 2;
        for (var i = 0; i < actor.DroneStock.Length; i++)
        {
            var index = actor.DroneStock[i];
            if (index < 0 || index >= DroneStore.Products.Length) continue;
            var product = DroneStore.Products[index];
            var price = actor.DronePrices[i];
            float x = 16 + i % 2 * (cardWidth + 12), y = top + 132 + i / 2 * 172;
            Bevel(new(x, y, cardWidth, 158), Color.white);
            var master = product.Master ? product.Master.GetComponent<CharacterMaster>() : null;
            var body = master && master.bodyPrefab ? master.bodyPrefab.GetComponent<CharacterBody>() : null;
            // Falls back to a drawn glyph when the product has no master, no body or no portrait.
            if (body && body.portraitIcon) GUI.DrawTexture(new(x + 10, y + 12, 48, 48), body.portraitIcon, ScaleMode.ScaleToFit);
            else { Fill(new(x + 18, y + 25, 32, 16), DepotTeal); Fill(new(x + 8, y + 19, 52, 3), DepotBlue); }
            Label(new(x + 70, y + 13, cardWidth - 82, 43), product.Name, DepotStyle(14, DepotBlue, true));
            Label(new(x + 12, y + 70, cardWidth - 24, 39), product.Description, DepotStyle(12, Color.black));
            Label(new(x + 12, y + 123, cardWidth - 145, 24), "DEBIT $" + price, DepotStyle(12, DepotTeal, true));
            // The purchase command is 10 plus the stock slot, so slot 2 sends 12.
            if (EbayButton(new(x + cardWidth - 125, y + 116, 113, 32), pointer, "BUY DRONE", !actor.BankPending && actor.Debit >= price)) ArcadeNetwork.Finance(actor, (byte)(10 + i), 0);
        }
        if (actor.DroneStock.Length == 0) Label(new(18, top + 150, width - 36, 50), "DELIVERIES ARE CURRENTLY UNAVAILABLE.", DepotStyle(14, DepotBlue));
        Label(new(18, top + 490, width - 36, 28), actor.BankStatus, DepotStyle(12, DepotTeal, true));
        if (EbayLink(new(18, top + 523, 180, 23), pointer, "MICRO-NET HOME", 11)) navigate("http://home.micro/");
    }

    /// <summary>
    /// Clears every crafting filter and the search; called on a browser reset and from the BUY and
    /// CLEAR links.
    /// </summary>
    private static void ResetUkeletsy() { craftBudget = null; craftInput = craftQuery = ""; craftSearchFocused = craftAvailableOnly = false; }
    private static GUIStyle CraftStyle(int size, Color color, bool bold = false) => DepotStyle(size, color, bold);
    /// <summary>
    /// Filter for one crafting offer. It hides completed offers when available-only is on and
    /// requires an exact CSV budget when one is chosen. With a query, either the rolled name or the
    /// base item's display name ("ITEM" when there is no item definition) must contain it, ignoring
    /// case.
    /// </summary>
    private static bool CraftMatches(ArcadeActor actor, int index)
    {
        var offer = actor.MarketCrafting[index]; var item = ItemCatalog.GetItemDef((ItemIndex)offer.Item);
        if (craftAvailableOnly && offer.Completed || craftBudget.HasValue && craftBudget != actor.MarketCraftRolls[index].BudgetCSV || craftQuery.Length != 0 && actor.MarketCraftRolls[index].Name.IndexOf(craftQuery, StringComparison.OrdinalIgnoreCase) < 0 && (item ? Language.GetString(item.nameToken) : "ITEM").IndexOf(craftQuery, StringComparison.OrdinalIgnoreCase) < 0) return false;
        return true;
    }
    /// <summary>
    /// Counts the offers that pass the current filters.
    /// </summary>
    private static int CraftCount(ArcadeActor actor) { var n = 0; for (var i = 0; i < actor.MarketCrafting.Length; i++) if (CraftMatches(actor, i)) n++; return n; }
    /// <summary>
    /// Listing text for an offer, naming the base item by its display name or by the roll's own
    /// name when there is no definition.
    /// </summary>
    private static string CraftDescription(ArcadeActor actor, int index) { var roll = actor.MarketCraftRolls[index]; var item = ItemCatalog.GetItemDef((ItemIndex)roll.BaseItem); return PinkRecipes.ListingDescription(roll, item ? Language.GetString(item.nameToken) : roll.Name); }
    /// <summary>
    /// Fixed at the 355-pixel view height, so this page has no scroll range.
    /// </summary>
    private static float UkeletsyHeight(ArcadeActor actor, float width) => 355;
    /// <summary>
    /// Text link that turns orange on hover or when selected; selected links are also bold.
    /// </summary>
    private static bool CraftWebLink(Rect rect, Vector2 pointer, string caption, int size = 11, bool selected = false, Color? color = null) { Label(rect, caption, CraftStyle(size, selected ? CraftOrange : rect.Contains(pointer) ? CraftOrange : color ?? CraftLink, selected)); return Clicked(rect, pointer); }
    /// <summary>
    /// Crafting market page: navigation links, a hand-built search field, budget tabs, an
    /// available-only toggle, and a two-column grid of offer cards on a 132-pixel stride. A
    /// purchase sends a command built from the offer's position in MarketCrafting.
    /// </summary>
    private static void DrawUkeletsy(ArcadeActor actor, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        void Clear() { ResetUkeletsy(); browserScroll = 0; }
        void Search() { craftQuery = craftInput.Trim(); craftSearchFocused = false; browserScroll = 0; }
        Fill(new(0, 0, width, 355), CraftPaper); Fill(new(8, 7, 132, 38), CraftOrange);
        Label(new(15, 9, 121, 34), "Ukeletsy", CraftStyle(25, Color.white));
        if (CraftWebLink(new(151, 10, 48, 25), pointer, "BUY", 11)) Clear();
        if (CraftWebLink(new(205, 10, 48, 25), pointer, "SELL", 11)) navigate("http://ebayzaar.micro/buying");
        if (CraftWebLink(new(262, 10, 54, 25), pointer, "BANK", 11)) navigate("http://bankofaurelionite.micro/");
        if (CraftWebLink(new(324, 10, 54, 25), pointer, "ABOUT", 11)) navigate("http://ukeletsy.micro/about");
        if (CraftWebLink(new(388, 10, 52, 25), pointer, "HOME", 11)) navigate("http://home.micro/");
        var field = new Rect(width - 254, 10, 198, 25); Bevel(field, Color.white, true);
        // Clicking the field focuses it, and any other press inside the page removes the focus, so
        // typing stops once the user clicks elsewhere.
        if (Clicked(field, pointer)) craftSearchFocused = true; else if (acceptUiInput && Event.current.type == EventType.MouseDown && !field.Contains(pointer)) craftSearchFocused = false;
        // While focused, typed characters are appended, ignoring control characters and stopping
        // at 48; Enter submits the trimmed text as the query.
        if (craftSearchFocused && acceptUiInput && Event.current.type == EventType.KeyDown)
        {
            var key = Event.current;
            if (key.keyCode == KeyCode.Backspace) { if (craftInput.Length > 0) craftInput = craftInput[..^1]; key.Use(); }
            else if (key.keyCode == KeyCode.Return || key.keyCode == KeyCode.KeypadEnter) { Search(); key.Use(); }
            else if (!char.IsControl(key.character) && key.character != 0 && craftInput.Length < 48) { craftInput += key.character; key.Use(); }
        }
        Label(new(field.x + 4, field.y + 4, field.width - 8, 18), craftInput + (craftSearchFocused && Time.unscaledTime % 1 < .5f ? "|" : ""), CraftStyle(10, CraftInk));
        if (EbayButton(new(width - 50, 10, 42, 25), pointer, "GO")) Search();
        Fill(new(8, 51, width - 16, 25), CraftSidebar);
        var budgets = new[] { "ALL", "AMATEUR", "CRAFTED", "HIGH-QUALITY" }; float tab = (width - 272) / 4, left = width - 251;
        // The tabs map to budgets null, 5, 10 and 20, and the chosen tab is highlighted by
        // comparing its value with craftBudget.
        for (var i = 0; i < 4; i++) { var value = new[] { (int?)null, 5, 10, 20 }[i]; if (CraftWebLink(new(13 + i * tab, 55, tab - 5, 20), pointer, budgets[i], 9, craftBudget == value)) { craftBudget = value; browserScroll = 0; } }
        if (CraftWebLink(new(left, 55, 84, 20), pointer, craftAvailableOnly ? "SHOW SOLD" : "AVAILABLE", 9)) { craftAvailableOnly = !craftAvailableOnly; browserScroll = 0; }
        if (CraftWebLink(new(width - 164, 55, 47, 20), pointer, "CLEAR", 9)) Clear();
        Label(new(width - 113, 55, 103, 20), "DEBIT $" + actor.Debit, CraftStyle(9, CraftLink, true));
        // shown counts the drawn cards and sets their grid position, while i keeps each offer's
        // index for the command, so filtering never changes which offer a button buys. Example:
        // with offers 0 and 1 filtered out, offer 2 is drawn in the first cell and sends -1202.
        var shown = 0; float cardWidth = (width - 24) / 2f;
        for (var i = 0; i < actor.MarketCrafting.Length; i++)
        {
            if (!CraftMatches(actor, i)) continue;
            var offer = actor.MarketCrafting[i]; var roll = actor.MarketCraftRolls[i]; var item = ItemCatalog.GetItemDef((ItemIndex)offer.Item);
            float x = 8 + shown % 2 * (cardWidth + 8), y = 82 + shown / 2 * 132; shown++;
            Fill(new(x, y, cardWidth, 126), new(.85f, .86f, .82f)); Fill(new(x + 1, y + 1, cardWidth - 2, 124), Color.white);
            HandcraftedIcons.Draw(new(x + 7, y + 15, 76, 76), item, actor.MarketCraftVariants[i], offer.Rarity);
            float tx = x + 92, tw = cardWidth - 101; var name = roll.Name.ToUpperInvariant();
            // A long name drops from 10 to 9 points when it would wrap past its 26-pixel box; the
            // description likewise drops from 9 to 8 points past 46 pixels.
            Label(new(tx, y + 5, tw, 26), name, CraftStyle(MenuFont.Height(name, tw, 10) > 26 ? 9 : 10, CraftInk, true));
            Label(new(tx, y + 31, tw, 14), roll.BudgetCSV == 20 ? "HIGH-QUALITY" : roll.BudgetCSV == 10 ? "CRAFTED" : "AMATEUR", CraftStyle(8, CraftOrange));
            var description = CraftDescription(actor, i); var descriptionSize = MenuFont.Height(description, tw, 9) > 46 ? 8 : 9;
            Label(new(tx, y + 46, tw, 46), description, CraftStyle(descriptionSize, CraftInk));
            Fill(new(x + 7, y + 96, cardWidth - 14, 1), CraftPink);
            Label(new(x + 9, y + 101, cardWidth - 97, 19), "$" + offer.Price + " DEBIT", CraftStyle(10, new(.3f, .47f, .17f), true));
            int owned = actor.Body.inventory ? actor.Body.inventory.GetItemCountPermanent((ItemIndex)offer.Item) : 0;
            // Enabled only with no pending bank operation, when PinkItems allows another purchase
            // for the master, and when the offer accepts a buy for the current debit and owned
            // count.
            if (EbayButton(new(x + cardWidth - 83, y + 100, 76, 22), pointer, offer.Completed ? "SOLD OUT" : "BUY", !actor.BankPending && PinkItems.CanPurchase(actor.Body.master) && offer.CanTrade(false, actor.Debit, owned))) ArcadeNetwork.Send(actor, -1200 - i);
        }
        if (shown == 0) Label(new(18, 146, width - 36, 48), "NO MATCHING FINDS. TRY ANOTHER CATEGORY OR SEARCH.", CraftStyle(13, CraftInk));
        Label(new(10, 343, width - 20, 12), "HANDMADE ON AN ANOMALOUS PLANET", CraftStyle(8, CraftLink));
    }

    /// <summary>
    /// Clears the marketplace rarity filter, the typed text, the query and the field focus.
    /// </summary>
    private static void ResetEbayzaar() { ebayRarity = null; ebayInput = ebayQuery = ""; ebaySearchFocused = false; }
    /// <summary>
    /// Applies the current rarity filter and query through MarketRules, passing the item's display
    /// name, or an empty string when there is no definition.
    /// </summary>
    private static bool EbayMatches(MarketListing offer) { var item = ItemCatalog.GetItemDef((ItemIndex)offer.Item); return MarketRules.Matches(offer, ebayRarity, ebayQuery, item ? Language.GetString(item.nameToken) : ""); }
    /// <summary>
    /// Marketplace page height: 460 for the landing page. List pages count the matching rows, plus
    /// one for the computer row when selling, and allow 78 pixels per row after 222, with at least
    /// one row and never below 445. Example: 4 matches on the buying list give 534.
    /// </summary>
    private static float EbayzaarHeight(ArcadeActor actor, WebPage page)
    {
        if (page.Action != WebAction.MarketBuying && page.Action != WebAction.MarketSelling) return 460;
        var rows = page.Action == WebAction.MarketBuying ? actor.MarketBuying : actor.MarketSelling;
        var shown = page.Action == WebAction.MarketSelling ? 1 : 0; foreach (var offer in rows) if (EbayMatches(offer)) shown++;
        return Mathf.Max(445, 222 + Mathf.Max(1, shown) * 78);
    }

    private static GUIStyle EbayStyle(int size, Color color, bool bold = false) => new(text) { fontSize = size, alignment = TextAnchor.UpperLeft, wordWrap = true, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, normal = { textColor = color } };
    /// <summary>
    /// Link in marketplace blue that turns purple on hover, with an underline under the text whose
    /// width is estimated at 0.56 of the font size per character.
    /// </summary>
    private static bool EbayLink(Rect rect, Vector2 pointer, string caption, int size = 12) { var color = rect.Contains(pointer) ? new Color(.48f, 0, .45f) : EbayBlue; Label(rect, caption, EbayStyle(size, color)); Fill(new(rect.x, rect.y + size * 1.12f, Mathf.Min(rect.width, caption.Length * size * .56f), 1), color); return Clicked(rect, pointer); }
    /// <summary>
    /// Bevelled button on cream that turns white on hover and grey when disabled.
    /// </summary>
    private static bool EbayButton(Rect rect, Vector2 pointer, string caption, bool enabled = true)
    {
        Bevel(rect, enabled ? rect.Contains(pointer) ? Color.white : EbayCream : Gray);
        var style = EbayStyle(12, enabled ? Color.black : Color.gray, true); style.alignment = TextAnchor.MiddleCenter; Label(rect, caption, style);
        return enabled && Clicked(rect, pointer);
    }
    /// <summary>
    /// Cream panel with a yellow frame and a yellow title strip.
    /// </summary>
    private static void EbayPanel(Rect rect, string title) { Fill(rect, EbayYellow); Fill(new(rect.x + 2, rect.y + 2, rect.width - 4, rect.height - 4), EbayCream); Fill(new(rect.x + 2, rect.y + 2, rect.width - 4, 22), EbayYellow); Label(new(rect.x + 7, rect.y + 3, rect.width - 14, 21), title, EbayStyle(13, Color.black, true)); }

    /// <summary>
    /// Marketplace page: logo, top links, search bar, left panels for sites and rarity categories,
    /// a right rail on wide pages, a welcome banner, and either the buying or selling list or the
    /// landing preview.
    /// </summary>
    private static void DrawEbayzaar(ArcadeActor actor, WebPage page, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        // Submitting a search from the landing page opens the selling list, so the results are
        // visible.
        void Search() { ebayQuery = ebayInput.Trim(); browserScroll = 0; ebaySearchFocused = false; if (page.Action != WebAction.MarketBuying && page.Action != WebAction.MarketSelling) navigate("http://ebayzaar.micro/selling"); }
        var top = -scroll;
        // Pages 820 or more wide get a wider sidebar and a right rail; otherwise the main column
        // takes that space. Example: width 912 gives main 912 - 200 - 158 = 554, and width 726
        // gives 726 - 180 - 20 = 526.
        var wide = width >= 820;
        float side = wide ? 178 : 158, body = side + 22, right = wide ? 158 : 20, main = width - body - right;
        var letters = "ebayzaar"; var letterColors = new[] { Color.red, new Color(0,0,.6f), new Color(.94f,.72f,0), new Color(.25f,.57f,.05f) };
        // The logo letters cycle through four colours, and every third letter starting with the
        // first is lowered three pixels.
        for (var i = 0; i < letters.Length; i++) Label(new(12 + i * 18, top + 4 + (i % 3 == 0 ? 3 : 0), 27, 43), letters[i].ToString(), EbayStyle(32, letterColors[i % 4], true));
        Label(new(12, top + 49, side, 28), "THE PLANET'S ITEM MARKETPLACE", EbayStyle(8, Color.black, true));
        if (EbayLink(new(body, top + 5, 75, 18), pointer, "HOME", 11)) navigate("http://ebayzaar.micro/");
        if (EbayLink(new(body + 85, top + 5, 105, 18), pointer, "MICRO-NET", 11)) navigate("http://home.micro/");
        if (EbayLink(new(body + 200, top + 5, 90, 18), pointer, "ABOUT", 11)) navigate("http://home.micro/about");
        Fill(new(body, top + 29, width - body - 12, 36), EbayYellow);
        Label(new(body + 7, top + 34, 147, 25), "WHAT ARE YOU\nLOOKING FOR?", EbayStyle(10, Color.black, true));
        var field = new Rect(body + 154, top + 35, width - body - 242, 23); Bevel(field, Color.white, true);
        if (Clicked(field, pointer)) ebaySearchFocused = true;
        if (ebaySearchFocused && acceptUiInput && Event.current.type == EventType.KeyDown)
        {
            var key = Event.current;
            if (key.keyCode == KeyCode.Backspace) { if (ebayInput.Length > 0) ebayInput = ebayInput[..^1]; key.Use(); }
            else if (key.keyCode == KeyCode.Return || key.keyCode == KeyCode.KeypadEnter) { Search(); key.Use(); }
            else if (!char.IsControl(key.character) && key.character != 0 && ebayInput.Length < 48) { ebayInput += key.character; key.Use(); }
        }
        Label(new(field.x + 5, field.y + 3, field.width - 10, 19), ebayInput + (ebaySearchFocused && Time.unscaledTime % 1 < .5f ? "|" : ""), EbayStyle(12, Color.black));
        if (EbayButton(new(width - 80, top + 34, 65, 25), pointer, "FIND IT")) Search();
        if (EbayLink(new(12, top + 79, 100, 20), pointer, "BROWSE", 12)) navigate("http://ebayzaar.micro/");
        if (EbayLink(new(120, top + 79, 155, 20), pointer, "SELL YOUR ITEMS", 12)) navigate("http://ebayzaar.micro/buying");
        if (EbayLink(new(286, top + 79, 145, 20), pointer, "BUY AN ITEM", 12)) navigate("http://ebayzaar.micro/selling");
        Fill(new(12, top + 102, width - 24, 1), new(.7f, .7f, .7f));
        EbayPanel(new(12, top + 112, side - 8, 123), "SPECIALTY SITES");
        if (EbayLink(new(20, top + 140, side - 24, 19), pointer, "EBAYZAAR HOME", 11)) navigate("http://ebayzaar.micro/");
        if (EbayLink(new(20, top + 164, side - 24, 19), pointer, "BONZI ONLINE", 11)) navigate("http://bonzi.micro/");
        if (EbayLink(new(20, top + 188, side - 24, 19), pointer, "UKELETSY", 11)) navigate("http://ukeletsy.micro/");
        if (EbayLink(new(20, top + 212, side - 24, 19), pointer, "CLIPPY'S DESK", 10)) navigate("http://clippy.micro/");

        EbayPanel(new(12, top + 247, side - 8, 174), "CATEGORIES");
        var rarityNames = new[] { "ALL ITEMS", "WHITE ITEMS", "GREEN ITEMS", "LEGENDARY ITEMS", "YELLOW ITEMS" };
        for (var i = 0; i < rarityNames.Length; i++)
        {
            var rect = new Rect(20, top + 277 + i * 26, side - 24, 22);
            // Row 0 is the unfiltered state; any other row i is selected when the rarity's byte
            // value equals i - 1.
            bool selected = i == 0 ? !ebayRarity.HasValue : ebayRarity.HasValue && (byte)ebayRarity.Value == i - 1;
            if (selected) Fill(rect, new(1, .93f, .57f));
            // As with a search, picking a category from the landing page opens the selling list.
            if (EbayLink(rect, pointer, rarityNames[i], 11)) { ebayRarity = i == 0 ? null : (MarketRarity?)(i - 1); browserScroll = 0; if (page.Action != WebAction.MarketBuying && page.Action != WebAction.MarketSelling) navigate("http://ebayzaar.micro/selling"); }
        }
        if (wide)
        {
            float railX = width - 145;
            Label(new(railX, top + 118, 129, 65), "IF IT'S TIME,\nIT'S ON\nebayzaar", EbayStyle(18, new(.6f,.12f,.12f), true));
            EbayPanel(new(railX, top + 193, 133, 110), "DEBIT ACCOUNT");
            Label(new(railX + 8, top + 224, 117, 40), "DEBIT\n$" + actor.Debit, EbayStyle(14, Color.black, true));
            Label(new(railX + 5, top + 316, 128, 75), "SPARE GEAR?\nFIND A BUYER.\n\nNEED GEAR?\nBROWSE THE FINDS.", EbayStyle(11, Color.black));
        }

        Fill(new(body, top + 112, main, 47), EbayBlue);
        Label(new(body + 7, top + 118, main * .32f - 10, 36), "WELCOME,\nTALVAZA EXPLORER", EbayStyle(12, Color.white, true));
        float tileX = body + main * .32f, tileWidth = (main * .68f - 15) / 2;
        if (EbayButton(new(tileX, top + 119, tileWidth, 32), pointer, "SELL YOUR ITEMS")) navigate("http://ebayzaar.micro/buying");
        if (EbayButton(new(tileX + tileWidth + 5, top + 119, tileWidth, 32), pointer, "BUY AN ITEM")) navigate("http://ebayzaar.micro/selling");
        if (page.Action == WebAction.MarketBuying || page.Action == WebAction.MarketSelling)
        {
            var buying = page.Action == WebAction.MarketBuying;
            var rows = buying ? actor.MarketBuying : actor.MarketSelling;
            Fill(new(body, top + 169, main, 25), EbayYellow);
            Label(new(body + 6, top + 172, main - 12, 22), (buying ? "BUYING" : "SELLING") + "  |  " + rows.Length + (buying ? " OFFERS THIS STAGE" : " ITEM OFFERS + COMPUTER"), EbayStyle(12, Color.black, true));
            DrawEbayRows(actor, buying, pointer, body, main, top + 203, true);
        }
        else
        {
            EbayPanel(new(body, top + 169, main, 168), "GEAR UP FOR PETRICHOR V");
            var chestPrice = actor.MarketChestPrice;
            // The landing preview shows the computer first, then up to two selling offers, in
            // cells of equal width. Example: with five offers there are three cells.
            var rows = actor.MarketSelling; var columns = 1 + Mathf.Min(2, rows.Length);
            for (var i = 0; i < columns; i++)
            {
                var item = i == 0 ? null : ItemCatalog.GetItemDef((ItemIndex)rows[i - 1].Item);
                float cell = main / Mathf.Max(1, columns), x = body + cell * i;
                if (i == 0) DrawComputerIcon(new(x + cell / 2 - 26, top + 204, 52, 52));
                else NativeItemIcons.Draw(new(x + cell / 2 - 26, top + 204, 52, 52), item);
                Label(new(x + 8, top + 264, cell - 16, 37), i == 0 ? "PORTABLE COMPUTER" : item ? Language.GetString(item.nameToken).ToUpperInvariant() : "ITEM", EbayStyle(11, Color.black));
                Label(new(x + 8, top + 303, cell - 16, 20), "$" + (i == 0 ? chestPrice : rows[i - 1].Price), EbayStyle(12, EbayBlue, true));
            }
            Fill(new(body, top + 348, main, 25), EbayYellow);
            Label(new(body + 7, top + 351, main - 14, 21), "WANTED: YOUR SPARE ITEMS", EbayStyle(13, EbayBlue, true));
            Label(new(body + 7, top + 385, main - 14, 48), "FIND BUYERS FOR YOUR ITEMS.\nNEW OFFERS ARRIVE EACH STAGE.", EbayStyle(12, Color.black));
        }
    }

    private static void DrawComputerIcon(Rect rect)
    {
        var icon = PortableComputer.Definition;
        if (icon && icon.pickupIconSprite) GUI.DrawTexture(rect, icon.pickupIconSprite.texture, ScaleMode.ScaleToFit, true);
    }
    /// <summary>
    /// Fixed first row of the selling list, offering the portable computer at the market chest
    /// price. It is disabled while the computer is the equipped equipment.
    /// </summary>
    private static void DrawComputerListing(ArcadeActor actor, Vector2 pointer, float x, float width, float y)
    {
        bool equipped = actor.Body.inventory && PortableComputer.Definition && actor.Body.inventory.currentEquipmentIndex == PortableComputer.Definition.equipmentIndex;
        Fill(new(x, y, width, 70), EbayCream); Fill(new(x, y + 70, width, 1), EbayYellow);
        Fill(new(x + 5, y + 6, 56, 56), new(.16f, .16f, .2f)); DrawComputerIcon(new(x + 8, y + 9, 50, 50));
        Label(new(x + 70, y + 4, width - 213, 37), "PORTABLE COMPUTER", EbayStyle(12, EbayBlue, true));
        Label(new(x + 70, y + 44, width - 213, 20), "EQUIPMENT", EbayStyle(10, Color.black));
        float right = x + width - 132;
        Label(new(right, y + 3, 126, 23), "DEBIT $" + actor.MarketChestPrice, EbayStyle(10, Color.black, true));
        if (EbayButton(new(right, y + 30, 126, 31), pointer, equipped ? "EQUIPPED" : "BUY 1", !equipped && !actor.BankPending && actor.Debit >= actor.MarketChestPrice)) ArcadeNetwork.Send(actor, -1251);
    }
    /// <summary>
    /// Draws offer rows on a 78-pixel stride. Selling lists always start with the computer row and
    /// count as non-empty, so the empty message can appear only on buying lists. With filter false
    /// every row is drawn, as on authored pages.
    /// </summary>
    private static void DrawEbayRows(ArcadeActor actor, bool buying, Vector2 pointer, float x, float width, float y, bool filter = true)
    {
        var rows = buying ? actor.MarketBuying : actor.MarketSelling; var any = !buying;
        if (!buying) { DrawComputerListing(actor, pointer, x, width, y); y += 78; }
        for (var i = 0; i < rows.Length; i++)
        {
            var offer = rows[i]; if (filter && !EbayMatches(offer)) continue; any = true;
            var item = ItemCatalog.GetItemDef((ItemIndex)offer.Item); int owned = actor.Body.inventory ? actor.Body.inventory.GetItemCountPermanent((ItemIndex)offer.Item) : 0;
            Fill(new(x, y, width, 70), EbayCream); Fill(new(x, y + 70, width, 1), EbayYellow);
            Fill(new(x + 5, y + 6, 56, 56), new(.16f,.16f,.2f)); NativeItemIcons.Draw(new(x + 8, y + 9, 50, 50), item);
            Label(new(x + 70, y + 4, width - 213, 37), item ? Language.GetString(item.nameToken).ToUpperInvariant() : "ITEM", EbayStyle(12, EbayBlue, true));
            Label(new(x + 70, y + 44, width - 213, 20), offer.Rarity.ToString().ToUpperInvariant() + " | OWNED " + owned, EbayStyle(10, Color.black));
            float right = x + width - 132;
            Label(new(right, y + 3, 126, 23), (buying ? "PAYS DEBIT " : "DEBIT ") + "$" + offer.Price, EbayStyle(10, Color.black, true));
            var rowLabel = offer.Completed ? (buying ? "FULFILLED" : "SOLD OUT") : buying ? "SELL 1" : "BUY 1";
            // The command encodes the row's index in the unfiltered array: buying rows send -1000
            // minus i and selling rows -1100 minus i, so selling row 3 sends -1103.
            if (EbayButton(new(right, y + 30, 126, 31), pointer, rowLabel, !actor.BankPending && offer.CanTrade(buying, actor.Debit, owned))) ArcadeNetwork.Send(actor, (buying ? -1000 : -1100) - i);
            y += 78;
        }
        if (!any) Label(new(x + 8, y, width - 16, 40), "NO MATCHING LISTINGS.", EbayStyle(14, Color.black));
    }

    /// <summary>
    /// Returns a stage's preview picture once its Addressables load has succeeded; it returns null
    /// before then or when the scene has no valid preview reference. The load starts on the first
    /// request and the handle is cached, so later frames only poll it.
    /// </summary>
    private static Texture2D? TravelPicture(SceneIndex index)
    {
        var scene = SceneCatalog.GetSceneDef(index);
        if (!scene || scene.previewTextureReference == null || !scene.previewTextureReference.RuntimeKeyIsValid()) return null;
        if (!travelPictures.TryGetValue(index, out var picture))
        {
            picture = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Texture2D>(scene.previewTextureReference.RuntimeKey);
            travelPictures[index] = picture;
        }
        return picture.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded ? picture.Result : null;
    }

    /// <summary>
    /// Stage booking page. Destinations come from the networked SiteServices snapshot and are shown
    /// four at a time in a two by two grid. A destination counts as booked when its name equals the
    /// snapshot's Booked value.
    /// </summary>
    private static void DrawTravel(ArcadeActor actor, Vector2 pointer, float width, Action<string> navigate)
    {
        Fill(new(0, 0, width, 355), new(.96f,.95f,.87f));
        Fill(new(0, 0, width, 55), new(.08f,.31f,.24f));
        Label(new(16, 8, width - 150, 38), "MapQuest V", HomeStyle(29, Color.white));
        if (EbayButton(new(width - 115, 14, 101, 27), pointer, "TALVAZA")) navigate("http://home.micro/");
        var cost = ShopRules.Scale(RunDifficulty.NormalChestCost, RunDifficulty.TravelPriceMultiplier);
        Label(new(16, 65, width - 32, 23), "CHOOSE YOUR NEXT STAGE / DEBIT $" + cost, HomeStyle(12, BankNavy));
        if (!SiteServices.Views.TryGetValue(actor.Body.master.netId, out var snapshot)) { Label(new(16, 112, width - 32, 40), "CONNECTING...", HomeStyle(13, BankMuted)); return; }
        Label(new(16, 93, width - 32, 22), snapshot.Booked.Length > 0 ? "BOOKED: " + snapshot.Booked.ToUpperInvariant() : "DEPARTURE: YOUR NEXT NORMAL STAGE EXIT", HomeStyle(10, new(.1f,.4f,.26f)));
        // Ceiling division with a minimum of one page: 9 destinations give (9 + 3) / 4 = 3 pages,
        // and none still gives 1.
        var pages = Math.Max(1, (snapshot.DestinationIds.Length + 3) / 4);
        // Clamped every frame because the destination list can shrink, which would otherwise leave
        // travelPage past the end.
        travelPage = Mathf.Clamp(travelPage, 0, pages - 1);
        float cardWidth = (width - 42) / 2;
        for (var card = 0; card < 4; card++)
        {
            var index = travelPage * 4 + card; if (index >= snapshot.DestinationIds.Length) break;
            float x = 14 + card % 2 * (cardWidth + 14), y = 128 + card / 2 * 87;
            Fill(new(x, y, cardWidth, 78), Color.white); Fill(new(x, y, 5, 78), new(.83f,.48f,.12f));
            var picture = TravelPicture((SceneIndex)snapshot.DestinationIds[index]);
            if (picture) GUI.DrawTexture(new(x + 9, y + 5, 100, 68), picture, ScaleMode.ScaleAndCrop);
            Label(new(x + 116, y + 6, cardWidth - 128, 29), snapshot.DestinationNames[index], HomeStyle(12, BankNavy));
            var booked = snapshot.Booked == snapshot.DestinationNames[index];
            // Booking is disabled for the current booking, while a bank operation is pending, and
            // when debit is below the travel cost.
            if (EbayButton(new(x + 116, y + 43, cardWidth - 128, 25), pointer, booked ? "BOOKED" : "BOOK / $" + cost, !booked && !actor.BankPending && actor.Debit >= cost)) SiteServices.Book(actor, snapshot.DestinationIds[index]);
        }
        if (snapshot.DestinationIds.Length == 0) Label(new(16, 139, width - 32, 54), "NO ROUTES AVAILABLE FROM THIS STAGE", HomeStyle(13, BankMuted));
        if (pages > 1)
        {
            if (EbayButton(new(14, 311, 100, 27), pointer, "< PREVIOUS", travelPage > 0)) travelPage--;
            if (EbayButton(new(width - 114, 311, 100, 27), pointer, "NEXT >", travelPage < pages - 1)) travelPage++;
        }
        Label(new(128, 319, width - 256, 20), "DEBIT BALANCE $" + actor.Debit, HomeStyle(11, BankNavy, true));
    }

    /// <summary>
    /// Whole number with invariant thousands separators, so 12345.6 prints as 12,346.
    /// </summary>
    private static string ReportNumber(double value) => value.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Combat statistics page built from the SiteServices snapshot: six headline figures in a
    /// three-column grid and bars for up to five damage sources.
    /// </summary>
    private static void DrawRiskipedia(ArcadeActor actor, Vector2 pointer, float width, Action<string> navigate)
    {
        Fill(new(0, 0, width, 355), new(.96f,.97f,.98f));
        Fill(new(0, 0, width, 51), new(.15f,.18f,.23f));
        Label(new(14, 8, width - 150, 33), "Riskipedia", HomeStyle(27, Color.white));
        if (EbayButton(new(width - 112, 12, 98, 27), pointer, "TALVAZA")) navigate("http://home.micro/");
        if (!SiteServices.Views.TryGetValue(actor.Body.master.netId, out var snapshot)) { Label(new(16, 98, width - 32, 40), "CONNECTING COMBAT REPORT...", HomeStyle(13, BankMuted)); return; }
        Label(new(14, 59, width - 28, 20), "YOUR CURRENT RUN / LIVE COMBAT REPORT", HomeStyle(10, BankMuted));
        var rows = new[] { "DAMAGE DEALT", "DAMAGE TAKEN", "HEALING RECEIVED", "KILLS", "PINK ACTIVATIONS", "DRAWBACK ACTIVATIONS" };
        var values = new double[] { snapshot.Dealt, snapshot.Taken, snapshot.Healing, snapshot.Kills, snapshot.Pinks, snapshot.Drawbacks };
        float cardWidth = (width - 40) / 3;
        for (var i = 0; i < 6; i++) { float x = 12 + i % 3 * (cardWidth + 8), y = 88 + i / 3 * 56; Fill(new(x, y, cardWidth, 49), Color.white); Label(new(x + 9, y + 5, cardWidth - 18, 14), rows[i], HomeStyle(8, BankMuted)); Label(new(x + 9, y + 20, cardWidth - 18, 27), ReportNumber(values[i]), HomeStyle(19, BankNavy)); }
        Label(new(14, 204, width - 28, 20), "TOP DAMAGE SOURCES", HomeStyle(11, BankNavy));
        // Bars are scaled against the first source's damage, floored at 1 so that an empty list or
        // a zero first entry cannot divide by zero. Example: a first source of 800 and another of
        // 200 give bars at full and quarter width.
        var max = snapshot.SourceDamage.Length > 0 ? (float)Math.Max(1d, snapshot.SourceDamage[0]) : 1f;
        for (var i = 0; i < Math.Min(5, snapshot.SourceNames.Length); i++)
        {
            var y = 229 + i * 23;
            Fill(new(14, y, width - 28, 20), Color.white);
            Fill(new(14, y, (width - 28) * (float)(snapshot.SourceDamage[i] / max), 20), new(.83f,.9f,.96f));
            Label(new(20, y + 1, width - 140, 19), snapshot.SourceNames[i], HomeStyle(9, BankNavy));
            Label(new(width - 116, y + 1, 96, 19), ReportNumber(snapshot.SourceDamage[i]), HomeStyle(9, BankNavy));
        }
        if (snapshot.SourceNames.Length == 0) Label(new(14, 239, width - 28, 40), "No combat recorded yet.", HomeStyle(12, BankMuted));
    }

    /// <summary>
    /// Draws part of a DiskArt texture whose region is given in pixels from a top-left origin. UV
    /// coordinates count from the bottom, so v is 1 minus the region's bottom edge over the height.
    /// Example: on a 256-pixel-tall sheet, a region at y 0 that is 64 high maps to v 0.75 with
    /// height 0.25.
    /// </summary>
    private static void ArtRegion(Rect rect, string name, Rect source)
    {
        var art = DiskArt.Get(name);
        GUI.DrawTextureWithTexCoords(rect, art, new(source.x / art.width, 1 - source.yMax / art.height, source.width / art.width, source.height / art.height));
    }

    /// <summary>
    /// Shop page body. Keeper 0 falls back to the filing cabinet page; other keepers get an
    /// animated portrait, a speech line and the item builder. Frames advance 7 per second over 8
    /// frames.
    /// </summary>
    private static void DrawShopPreview(ArcadeActor actor, Vector2 pointer, float width, float scroll, Action<string> navigate)
    {
        if (actor.ShopKeeper == 0) { DrawClippy(actor, pointer, width, scroll, navigate); return; }
        var top = 4 - scroll; var frame = Mathf.FloorToInt(Time.unscaledTime * 7) % 8;
        Fill(new(0, -scroll, width, 355), BuddyBack);
        var previous = GUI.color;
        // Keeper 2 flashes its portrait between magenta and cyan every half second, and its speech
        // is garbled text that changes 8 times a second.
        if (actor.ShopKeeper == 2)
            GUI.color = Time.unscaledTime % 1 < .5f ? Color.magenta : Color.cyan;
        DesktopUI.DrawSprite(new(8, top, 65, 65), BuddyArt.Frames[frame]);
        GUI.color = previous;
        var speech = new GUIStyle(text) { fontSize = 10, wordWrap = true }; speech.normal.textColor = BuddyInk;
        // Other keepers speak the voice component's current message, or the first stock line when
        // the component is gone.
        Label(new(82, top + 4, width - 94, 57),
            actor.ShopKeeper == 2
                ? ShopRules.Garble(Mathf.FloorToInt(Time.unscaledTime * 8))
                : (bonziVoice ? bonziVoice.Message : BonziLines.At(0).Text), speech);
        // The builder starts just below the 65-pixel portrait and moves with the page scroll.
        DrawBuddy(actor, pointer, width, top + 65);
    }
}
