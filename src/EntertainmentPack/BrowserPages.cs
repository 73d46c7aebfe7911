/*
 * Holds the fixed set of in-game web pages and the back/forward history a browser keeps over them.
 * Pages are read-only records stored under a normalized address in a case-insensitive dictionary.
 * The static constructor builds that dictionary and also lets DesktopStore add its own pages.
 * Register keeps the first page for an address. Find and BrowserHistory.Navigate normalize
 * addresses the same way, so lookups ignore trailing slashes, fragments and letter case.
 * AddHomeLink is the only way an existing page changes, and it works by replacing the home record.
 */
using System;
using System.Collections.Generic;

namespace EntertainmentPack
{
    public sealed class WebLink
    {
        public string Label { get; private set; }
        public string Address { get; private set; }

        public WebLink(string label, string address)
        {
            Label = label;
            Address = address;
        }
    }

    public sealed class WebPage
    {
        public string Address { get; private set; }
        public string Title { get; private set; }
        public string Heading { get; private set; }
        public string[] Paragraphs { get; private set; }
        public WebLink[] Links { get; private set; }
        public WebTemplate Template { get; private set; }
        public WebAction Action { get; private set; }
        public AuthorPage Layout { get; private set; }

        public WebPage(string address, string title, string heading, string[] paragraphs,
                       WebLink[] links, WebTemplate template = WebTemplate.Article,
                       WebAction action = WebAction.None, AuthorPage layout = null)
        {
            Address = address;
            Title = title;
            Heading = heading;
            // Both arrays are shallow-cloned, so a caller changing its own array later does not
            // alter the page. Passing null for either array throws.
            Paragraphs = (string[])paragraphs.Clone();
            Links = (WebLink[])links.Clone();
            Template = template;
            Action = action;
            Layout = layout;
        }
    }

    public static class BrowserPages
    {
        public const string Home = "http://home.micro/";
        public const string Bank = "http://bankofaurelionite.micro/";
        public const string Drones = "http://drones-r-us.micro/";
        public const string Travel = "http://mapquest-v.micro/";
        public const string Riskipedia = "http://riskipedia.micro/";
        public const string Ukeletsy = "http://ukeletsy.micro/";
        public const string BankDebit = "http://bankofaurelionite.micro/debit";
        public const string BankOffshore = "http://bankofaurelionite.micro/offshore";
        private static readonly Dictionary<string, WebPage> pages;

        static BrowserPages()
        {
            // Keys compare without regard to case, so addresses that differ only in letter case
            // find the same page.
            pages = new Dictionary<string, WebPage>(StringComparer.OrdinalIgnoreCase);
            Register(new WebPage(Home, "TALVAZA", "WELCOME TO TALVAZA",
                new[] { "YOUR WINDOW TO PETRICHOR V.",
                        "Browse the directory below. Click an underlined link to visit a site." },
                new[] {
                    new WebLink("EBAYZAAR - ITEM MARKET", "http://ebayzaar.micro/"),
                    new WebLink("UKELETSY - HAND-CRAFTED ITEMS", Ukeletsy),
                    new WebLink("BANK OF AURELIONITE - ACCOUNTS", Bank),
                    new WebLink("DRONES-R-US - AIR SUPPORT", Drones),
                    new WebLink("DESKTOP DEPOT - CURSORS & UPGRADES", "http://desktopdepot.micro/"),
                    new WebLink("BONZI ONLINE", "http://bonzi.micro/"),
                    new WebLink("CLIPPY'S SHOP", "http://clippy.micro/"),
                    new WebLink("MAPQUEST V", Travel),
                    new WebLink("RISKIPEDIA", Riskipedia),
                    new WebLink("ABOUT TALVAZA", "http://home.micro/about")
                }, WebTemplate.Directory));
            Register(new WebPage("http://ebayzaar.micro/", "EBAYZAAR", "ebayzaar",
                new[] { "BUYING AND SELLING ON PETRICHOR V.",
                        "Find a buyer for your items, or browse items for sale. Random item listings last until completed or the stage ends. Portable Computer is always listed first for one normal chest price." },
                new[] { new WebLink("SELL YOUR ITEMS", "http://ebayzaar.micro/buying"),
                        new WebLink("BUY AN ITEM", "http://ebayzaar.micro/selling"),
                        new WebLink("BACK TO TALVAZA", Home) },
                WebTemplate.Marketplace));
            Register(new WebPage("http://ebayzaar.micro/buying", "EBAYZAAR - BUYING", "ebayzaar",
                new[] { "BUYING: These buyers want your items. Sell one copy to collect the listed DEBIT." },
                new[] { new WebLink("EBAYZAAR HOME", "http://ebayzaar.micro/") },
                WebTemplate.Marketplace, WebAction.MarketBuying));
            Register(new WebPage("http://ebayzaar.micro/selling", "EBAYZAAR - SELLING", "ebayzaar",
                new[] { "SELLING: Items offered for sale. Pay with DEBIT to add one directly to your inventory." },
                new[] { new WebLink("EBAYZAAR HOME", "http://ebayzaar.micro/") },
                WebTemplate.Marketplace, WebAction.MarketSelling));
            Register(new WebPage("http://bonzi.micro/", "BONZI ONLINE", "BONZI ONLINE",
                new[] { "Welcome to my little corner of the web!", "Shop rework coming soon." },
                new[] { new WebLink("BACK TO TALVAZA", Home) }, WebTemplate.Shop, WebAction.EShop));
            Register(new WebPage("http://clippy.micro/", "CLIPPY'S DESK", "CLIPPY'S DESK", new string[0],
                new[] { new WebLink("TALVAZA HOME", Home) }, WebTemplate.Clippy));
            Register(new WebPage("http://home.micro/about", "ABOUT TALVAZA", "BEST VIEWED IN TORRARO",
                new[] { "A little network of in-game websites, styled after Internet Explorer on Windows 98.",
                        "Every site is part of this mod. The directory, article and shop layouts are templates for future pages and interactions." },
                new[] { new WebLink("BACK TO TALVAZA", Home) }));
            Register(new WebPage(Ukeletsy, "UKELETSY", "Ukeletsy", new string[0],
                new[] { new WebLink("BANK OF AURELIONITE", Bank),
                        new WebLink("TALVAZA HOME", Home) }, WebTemplate.Handcrafted));
            Register(new WebPage("http://ukeletsy.micro/about", "ABOUT UKELETSY", "HANDMADE ON PETRICHOR V",
                new[] { "Four one-of-a-kind items each stage, paid through DEBIT. Browse amateur, crafted and high-quality finds. Each listing shows its price.",
                        "Each item has one or two positive effects and optionally one drawback. Actual values are rounded. Its name and listing hint at its character; inventory tooltips explain its abilities. Quality wording reflects the effect budget, and the pink icon is independent of its mechanics.",
                        "Filter by effect value or search by name. Listings are single-use and remain fixed until the next stage.",
                        "Clippy can organize your Pink items into one inventory icon without multiplying their effects. Visit Clippy's Desk to review your collection. Normal item buyers are on ebayzaar." },
                new[] { new WebLink("SHOP HANDMADE", Ukeletsy),
                        new WebLink("CLIPPY'S DESK", "http://clippy.micro/"),
                        new WebLink("TALVAZA HOME", Home) }));
            Register(new WebPage(Travel, "MAPQUEST V", "MapQuest V", new string[0],
                new[] { new WebLink("TALVAZA", Home) }, WebTemplate.Travel));
            Register(new WebPage(Riskipedia, "RISKIPEDIA", "Riskipedia", new string[0],
                new[] { new WebLink("TALVAZA", Home) }, WebTemplate.CombatReport));
            // Runs after the pages above and before the bank and drone pages. Because Register
            // keeps the first entry, a page added here wins over a later one with the same
            // address.
            DesktopStore.RegisterPages();
            // One navigation array serves all three bank pages. Each WebPage clones it, so the
            // pages do not share storage.
            var nav = new[] {
                new WebLink("DEBIT", BankDebit), new WebLink("OFF-SHORE", BankOffshore),
                new WebLink("ACCOUNTS", Bank), new WebLink("TALVAZA HOME", Home)
            };
            Register(new WebPage(Bank, "BANK OF AURELIONITE", "BANK OF AURELIONITE", new string[0],
                nav, WebTemplate.Bank));
            Register(new WebPage(BankDebit, "AURELIONITE BANK - DEBIT", "DEBIT", new string[0],
                nav, WebTemplate.Bank));
            Register(new WebPage(BankOffshore, "AURELIONITE BANK - OFF-SHORE", "OFF-SHORE", new string[0],
                nav, WebTemplate.Bank));
            Register(new WebPage(Drones, "DRONES-R-US", "DRONES-R-US", new string[0],
                new[] { new WebLink("BANK OF AURELIONITE", Bank),
                        new WebLink("TALVAZA HOME", Home) }, WebTemplate.Drones));
        }

        public static bool Register(WebPage page)
        {
            string address = Normalize(page.Address);
            // Returns false and replaces nothing when the address normalizes to empty or is
            // already taken.
            if (address.Length == 0 || pages.ContainsKey(address)) return false;
            pages.Add(address, page);
            return true;
        }

        internal static void AddHomeLink(WebLink link)
        {
            // Relies on the home page that the static constructor registers. Each call appends
            // another link, even if an equal one is already there.
            WebPage old = Find(Home);
            var links = new List<WebLink>(old.Links) { link };
            // WebPage is read-only, so the home record is rebuilt and overwritten through the
            // indexer. This skips Register's duplicate check.
            pages[Normalize(Home)] = new WebPage(Home, old.Title, old.Heading, old.Paragraphs,
                                                 links.ToArray(), old.Template, WebAction.None, null);
        }

        public static string Normalize(string address)
        {
            Uri uri;
            // Anything that is not an absolute http or https address, or that carries user info,
            // normalizes to empty. Register rejects that key and Find never matches it.
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri) ||
                (uri.Scheme != "http" && uri.Scheme != "https") ||
                !string.IsNullOrEmpty(uri.UserInfo)) return "";
            // Keeps scheme, host, port and path, trims trailing slashes, drops the fragment and
            // adds the query back. A root address ending in a slash and the same address without
            // it give the same key.
            return uri.GetLeftPart(UriPartial.Path).TrimEnd('/') + uri.Query;
        }

        public static WebPage Find(string address)
        {
            WebPage page;
            // Returns null for an unregistered or invalid address.
            return pages.TryGetValue(Normalize(address), out page) ? page : null;
        }
    }

    public sealed class BrowserHistory
    {
        private readonly List<string> addresses = new List<string>();
        /// <summary>
        /// A value of -1 means nothing has been visited yet; in that state Address reports the home
        /// page.
        /// </summary>
        private int current = -1;

        public string Address
        {
            get { return current < 0 ? "http://home.micro/" : addresses[current]; }
        }

        /// <summary>
        /// Back needs an entry before the current one and Forward needs one after it. Both methods
        /// do nothing when their check is false.
        /// </summary>
        public bool CanBack { get { return current > 0; } }
        public bool CanForward { get { return current + 1 < addresses.Count; } }

        public bool Navigate(string address)
        {
            // Unknown addresses are refused and leave the history unchanged.
            if (BrowserPages.Find(address) == null) return false;
            address = BrowserPages.Normalize(address);
            // Navigating to the current page counts as success and adds no duplicate entry.
            if (current >= 0 && string.Equals(addresses[current], address, StringComparison.OrdinalIgnoreCase)) return true;
            // A new visit discards any forward entries, for example those left after going back.
            if (CanForward) addresses.RemoveRange(current + 1, addresses.Count - current - 1);
            addresses.Add(address);
            current = addresses.Count - 1;
            // History is capped at 64 entries. With 64 stored and current at 63, a new visit makes
            // 65 entries, drops the oldest and leaves current at 63.
            if (addresses.Count > 64) { addresses.RemoveAt(0); current--; }
            return true;
        }

        public void Back() { if (CanBack) current--; }
        public void Forward() { if (CanForward) current++; }
    }
}
