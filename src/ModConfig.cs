/*
 * Declares every user setting as a static BepInEx config entry and binds them all in one Bind
 * call. Bind must run before anything reads a Value, since the fields stay null until then. Each
 * menu setting carries a MenuInfo tag with its button label, and each numeric one also carries an
 * accepted range; DisplayName reads the tag back. MenuEntries lists what the in-game menu shows,
 * in order. The menu key is bound without a tag and left out of that list.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace StorageVision
{
    // A human-friendly name attached to a setting, shown as the label on its in-game button.
    internal sealed class MenuInfo
    {
        /// <summary>
        /// Read back by DisplayName, which returns the first tag of this type found on an entry.
        /// </summary>
        public readonly string Name;
        public MenuInfo(string name) { Name = name; }
    }

    // All user settings, kept in the plugin's BepInEx config file.
    internal static class ModConfig
    {
        /// <summary>
        /// Same file as _cfg, exposed for other code; both are set at the start of Bind.
        /// </summary>
        public static ConfigFile File;

        public static ConfigEntry<KeyboardShortcut> MenuKey;

        public static ConfigEntry<bool> HudEnabled;
        public static ConfigEntry<float> HudFontSize;
        public static ConfigEntry<float> HudOffsetX;
        public static ConfigEntry<float> HudOffsetY;
        public static ConfigEntry<Color> HudTextColor;
        public static ConfigEntry<float> HudBackgroundOpacity;
        public static ConfigEntry<float> HudBackgroundPadding;
        public static ConfigEntry<OriginalPanelMode> OriginalPanel;
        public static ConfigEntry<float> OriginalPanelScale;
        public static ConfigEntry<float> ProductTextScale;

        public static ConfigEntry<bool> StorageEnabled;
        public static ConfigEntry<bool> StorageShowPrices;

        public static ConfigEntry<bool> HighlightEnabled;
        public static ConfigEntry<HighlightMode> HighlightModeEntry;
        public static ConfigEntry<Color> HighlightColor;
        public static ConfigEntry<float> HighlightWidth;
        public static ConfigEntry<bool> HighlightAlwaysOnTop;
        public static ConfigEntry<bool> HideOrderArrows;

        public static ConfigEntry<bool> WorkTableEnabled;
        public static ConfigEntry<OrderValueMode> WorkTableValueMode;
        public static ConfigEntry<int> WorkTableMaxItemLines;

        private static ConfigFile _cfg;

        // Settings listed in the in-game menu, in display order (see ConfigMenu).
        public static readonly List<ConfigEntryBase> MenuEntries = new List<ConfigEntryBase>();

        /// <summary>
        /// Entries are created here in config-section order, but the menu order comes only from
        /// MenuEntries below, so a new setting shows in the menu only once it is added there.
        /// </summary>
        public static void Bind(ConfigFile cfg)
        {
            File = cfg;
            // _cfg must be set before any helper Bind below, since they all bind through it.
            _cfg = cfg;

            // Bound with a plain description and no MenuInfo, so DisplayName would fall back to
            // its key, and it is not added to MenuEntries.
            MenuKey = cfg.Bind("0. General", "MenuKey", new KeyboardShortcut(KeyCode.F5),
                "Key that opens the in-game settings menu.");

            HudEnabled = Bind("1. Center HUD", "Enabled", true,
                "Show center info", "Turns on everything in the middle of the screen: the moved product panel, the background and the info text.");
            OriginalPanel = Bind("1. Center HUD", "OriginalPanel", OriginalPanelMode.MoveToCenter,
                "Game's product panel", "The game's own panel with product image, name and brand (normally top right). Move To Center = under the crosshair. Hide = remove it. Keep = leave it top right.");
            // Passing min and max selects the float overload, which attaches an
            // AcceptableValueRange; BepInEx then holds this value within 0.3 to 3.
            OriginalPanelScale = Bind("1. Center HUD", "OriginalPanelScale", 1f,
                "Product panel size", "Size of the game's product panel (image + name) when it is moved to the center.", 0.3f, 3f);
            ProductTextScale = Bind("1. Center HUD", "ProductTextScale", 1f,
                "Product name size", "Size of the product name and brand in the game's panel (e.g. \"Tropical Soda\" / \"Ropico\"), on top of the panel size. Only when the panel is moved to the center.", 0.5f, 3f);
            HudFontSize = Bind("1. Center HUD", "FontSize", 22f,
                "Info text size", "Size of the extra info text from this mod (box amount, prices, packing table info).", 10f, 60f);
            // Color and bool settings go through the generic helper, which adds only the MenuInfo
            // tag and no range.
            HudTextColor = Bind("1. Center HUD", "TextColor", Color.white, "Info text color", "Color of the extra info text.");
            HudBackgroundOpacity = Bind("1. Center HUD", "BackgroundOpacity", 0.6f,
                "Background darkness", "How dark the background box behind the center info is. 0 = no background.", 0f, 1f);
            HudBackgroundPadding = Bind("1. Center HUD", "BackgroundPadding", 6f,
                "Background padding", "Empty space between the content and the edge of the background box. Lower = tighter box.", 0f, 40f);
            HudOffsetX = Bind("1. Center HUD", "OffsetX", 0f,
                "Horizontal position", "Moves the center info left (negative) or right (positive) from the crosshair.", -800f, 800f);
            // Runner uses this as the HUD's vertical position only when the game panel is not
            // centered; when it is centered, the panel's bottom edge is used instead.
            HudOffsetY = Bind("1. Center HUD", "OffsetY", -40f,
                "Vertical position", "Moves the center info up (positive) or down (negative). -40 = just below the crosshair.", -800f, 800f);

            // Gates only the text: StorageShelfHandler still returns the outline target when this
            // is off, as long as highlighting is on.
            StorageEnabled = Bind("2. Storage", "Enabled", true,
                "Show box amount text", "Adds a line under the product panel with how many items are in the storage box you look at (e.g. \"Box: 20 / 20\"). The outline works without this.");
            StorageShowPrices = Bind("2. Storage", "ShowPrices", true,
                "Include prices", "Adds your shelf price and the market price to that line.");

            HighlightEnabled = Bind("3. Highlight", "Enabled", true,
                "Outline boxes", "Draws a colored outline around a box.");
            // Runner's ChooseHighlight switches on this value; anything other than OrderTarget or
            // Both falls through to the looked-at box.
            HighlightModeEntry = Bind("3. Highlight", "Mode", HighlightMode.LookedAt,
                "Which box", "Looked At = the storage box under the crosshair. Order Target = while holding the order tray: the nearest box with the next product the online order needs, even if 1-3 boxes away and hidden behind shelves. Both = the order target while picking an order, otherwise the box you look at.");
            HighlightColor = Bind("3. Highlight", "Color", Color.green, "Outline color", "Color of the outline.");
            HighlightWidth = Bind("3. Highlight", "Width", 8f,
                "Outline thickness", "How thick the outline is. The game's own outline is 10.", 1f, 30f);
            HighlightAlwaysOnTop = Bind("3. Highlight", "AlwaysOnTop", false,
                "Visible through objects", "Show the outline even where the box is hidden behind shelves or other boxes.");
            HideOrderArrows = Bind("3. Highlight", "HideOrderArrows", false,
                "Hide the game's order arrows", "Hides the game's green arrows above shelves while you pick online orders. Useful with Order Target.");

            WorkTableEnabled = Bind("4. Work table", "Enabled", true,
                "Show packing table info", "When you look at an online-order packing table: shows whether it has an order, what is left to pack and what it is worth.");
            WorkTableValueMode = Bind("4. Work table", "ValueMode", OrderValueMode.Payout,
                "Order value", "Payout = what the customer pays you at pickup (the game rolls 3.25-3.5x market price per item, so a range is shown). Market = market price. Shelf Price = at your own prices. All = all three.");
            // The int overload applies here, so 0 to 40 is enforced like the float ranges, with 0
            // inside the range.
            WorkTableMaxItemLines = Bind("4. Work table", "MaxItemLines", 8,
                "Products listed", "How many products of the order to list (0 = no list).", 0, 40);

            // Cleared first so a second Bind call rebuilds the list instead of appending
            // duplicates.
            MenuEntries.Clear();
            MenuEntries.AddRange(new ConfigEntryBase[]
            {
                HudEnabled, OriginalPanel, OriginalPanelScale, ProductTextScale, HudFontSize, HudTextColor,
                HudBackgroundOpacity, HudBackgroundPadding, HudOffsetX, HudOffsetY,
                StorageEnabled, StorageShowPrices,
                HighlightEnabled, HighlightModeEntry, HighlightColor, HighlightWidth, HighlightAlwaysOnTop, HideOrderArrows,
                WorkTableEnabled, WorkTableValueMode, WorkTableMaxItemLines
            });
        }

        // Label shown on the in-game menu button for a setting.
        public static string DisplayName(ConfigEntryBase entry)
        {
            // Scans the tags for a MenuInfo and returns its Name; the first match wins.
            object[] tags = entry.Description.Tags;
            if (tags != null)
                foreach (object tag in tags)
                    if (tag is MenuInfo info) return info.Name;
            // Fallback for entries without a MenuInfo, such as MenuKey, which yields the raw key
            // "MenuKey".
            return entry.Definition.Key;
        }

        /// <summary>
        /// Helper for settings with no numeric range; the acceptable-values argument is null.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(string section, string key, T value, string name, string description)
        {
            return _cfg.Bind(section, key, value, new ConfigDescription(description, null, new MenuInfo(name)));
        }

        /// <summary>
        /// Chosen by overload resolution whenever a float default comes with min and max, for
        /// example HudOffsetX with -800 to 800.
        /// </summary>
        private static ConfigEntry<float> Bind(string section, string key, float value, string name, string description, float min, float max)
        {
            return _cfg.Bind(section, key, value,
                new ConfigDescription(description, new AcceptableValueRange<float>(min, max), new MenuInfo(name)));
        }

        private static ConfigEntry<int> Bind(string section, string key, int value, string name, string description, int min, int max)
        {
            return _cfg.Bind(section, key, value,
                new ConfigDescription(description, new AcceptableValueRange<int>(min, max), new MenuInfo(name)));
        }
    }
}
