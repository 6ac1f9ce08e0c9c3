/*
 * Draws an IMGUI editor window over the game that lists every entry in ModConfig.MenuEntries and
 * writes each change straight back to that entry. Update opens and closes the panel on the menu
 * key and closes it on Escape. Open pauses play by clearing the first-person controller's input
 * flag and turning off every enabled Rewired map of player 0. Close turns back on exactly the maps
 * it recorded and restores the cursor state saved at Open. While the panel is open, saving on each
 * set is switched off, so Close writes the file once and then puts the previous flag back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using Rewired;
using StarterAssets;
using UnityEngine;

namespace StorageVision.Core
{
    /// <summary>
    /// In-game config editor: press the menu key to open a sliders-and-toggles panel
    /// for every setting.
    /// </summary>
    internal sealed class ConfigMenu : MonoBehaviour
    {
        /// <summary>
        /// Fixed id passed to GUILayout.Window; IMGUI tells windows apart by this id, so it must
        /// differ from any other window drawn in the same frame.
        /// </summary>
        private const int WindowId = 0x5356;
        /// <summary>
        /// Fallback slider span of -800 to 800 for float settings that declare no
        /// AcceptableValueRange.
        /// </summary>
        private const float OffsetRange = 800f;
        private const float WindowWidth = 580f;
        private const float WindowHeight = 820f;
        private const float ScrollHeight = 720f;
        /// <summary>
        /// Row width inside the window: 580 - 48 = 532, leaving margin for the window padding and
        /// the vertical scrollbar.
        /// </summary>
        private const float ContentWidth = WindowWidth - 48f;
        private const float LabelWidth = 190f;
        private const float ValueWidth = 46f;
        /// <summary>
        /// Space beside a row's label: 532 - 190 - 8 = 334; sliders take 334 - 46 = 288 of it so
        /// the value readout fits after them.
        /// </summary>
        private const float ControlWidth = ContentWidth - LabelWidth - 8f;

        /// <summary>
        /// Fixed palette offered for Color settings; a stored color counts as a swatch when every
        /// RGB channel is within 0.02 of it, and alpha is not compared.
        /// </summary>
        private static readonly KeyValuePair<string, Color>[] Swatches =
        {
            new KeyValuePair<string, Color>("Green", Color.green),
            new KeyValuePair<string, Color>("Yellow", Color.yellow),
            new KeyValuePair<string, Color>("Cyan", Color.cyan),
            new KeyValuePair<string, Color>("Magenta", Color.magenta),
            new KeyValuePair<string, Color>("Red", Color.red),
            new KeyValuePair<string, Color>("Orange", new Color(1f, 0.55f, 0f)),
            new KeyValuePair<string, Color>("White", Color.white),
        };

        /// <summary>
        /// Kept in unscaled units because OnGUI scales the whole GUI matrix; GUILayout.Window hands
        /// back the dragged rect, so the position carries over between frames.
        /// </summary>
        private Rect _window = new Rect(40f, 40f, WindowWidth, WindowHeight);
        private Vector2 _scroll;
        private readonly StringBuilder _sb = new StringBuilder();

        /// <summary>
        /// Reused for GetAllMaps so opening the menu does not allocate a new list each time.
        /// </summary>
        private readonly List<ControllerMap> _mapBuffer = new List<ControllerMap>();
        /// <summary>
        /// Holds only maps this menu switched off, so Close re-enables them and leaves alone any
        /// map that was already disabled before Open.
        /// </summary>
        private readonly List<ControllerMap> _disabledMaps = new List<ControllerMap>();
        /// <summary>
        /// Value of SaveOnConfigSet before Open, put back at the end of Close.
        /// </summary>
        private bool _prevSaveOnSet = true;
        private CursorLockMode _prevLockMode;
        private bool _prevCursorVisible;
        /// <summary>
        /// Set only when Open itself cleared allowPlayerInput, so Close never gives input back to a
        /// controller that was already blocked.
        /// </summary>
        private FirstPersonController _blockedController;

        private Texture2D _windowTexture;
        private GUIStyle _windowStyle;
        private GUIStyle _headerStyle;
        private GUIStyle _descriptionStyle;
        private GUIStyle _labelStyle;

        public static bool IsOpen { get; private set; }

        /// <summary>
        /// A failure anywhere in here closes the menu, so input maps, the cursor and the save flag
        /// are not left in their menu state.
        /// </summary>
        private void Update()
        {
            try
            {
                // The menu key toggles in both directions; Escape is checked only when the key was
                // not pressed and only closes.
                if (ModConfig.MenuKey.Value.IsDown())
                {
                    if (IsOpen)
                        Close();
                    else
                        Open();
                }
                else if (IsOpen && BepInEx.UnityInput.Current.GetKeyDown(KeyCode.Escape))
                {
                    Close();
                }

                // Game keeps re-locking the cursor while the panel is up.
                if (IsOpen)
                {
                    // Each property is written only when it differs, so a frame where the cursor
                    // is already free makes no changes.
                    if (Cursor.lockState != CursorLockMode.None)
                        Cursor.lockState = CursorLockMode.None;
                    if (!Cursor.visible)
                        Cursor.visible = true;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"ConfigMenu.Update failed: {e}");
                if (IsOpen)
                    Close();
            }
        }

        private void Open()
        {
            IsOpen = true;
            // Captured before Update starts forcing the cursor free, so Close can return it to
            // whatever the game had.
            _prevLockMode = Cursor.lockState;
            _prevCursorVisible = Cursor.visible;

            var fpc = FirstPersonController.Instance;
            if (fpc != null && fpc.allowPlayerInput)
            {
                fpc.allowPlayerInput = false;
                _blockedController = fpc;
            }

            // Cleared before the try, so if a map throws partway the list still holds exactly the
            // maps switched off so far.
            _disabledMaps.Clear();
            try
            {
                if (ReInput.isReady)
                {
                    // Only player 0's maps are paused; other players' maps are not touched.
                    var player = ReInput.players.GetPlayer(0);
                    _mapBuffer.Clear();
                    player.controllers.maps.GetAllMaps(_mapBuffer);
                    foreach (var map in _mapBuffer)
                    {
                        if (map != null && map.enabled)
                        {
                            map.enabled = false;
                            _disabledMaps.Add(map);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Could not pause game input for the menu: {e.Message}");
            }

            // Edits made while the panel is open are then collected into the single Save in Close
            // instead of a file write per change.
            _prevSaveOnSet = ModConfig.File.SaveOnConfigSet;
            ModConfig.File.SaveOnConfigSet = false;
        }

        private void Close()
        {
            IsOpen = false;

            foreach (var map in _disabledMaps)
            {
                // Each map has its own try, so one map that throws does not stop the remaining
                // maps from being restored.
                try
                {
                    if (map != null)
                        map.enabled = true;
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"Could not restore an input map: {e.Message}");
                }
            }
            _disabledMaps.Clear();

            // Input is handed back only if it is still blocked, and the reference is dropped
            // either way so the next Open starts fresh.
            if (_blockedController != null && !_blockedController.allowPlayerInput)
                _blockedController.allowPlayerInput = true;
            _blockedController = null;

            Cursor.lockState = _prevLockMode;
            Cursor.visible = _prevCursorVisible;

            try
            {
                // A failed save is logged and the save flag is still restored below.
                ModConfig.File.Save();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Could not save config: {e.Message}");
            }

            ModConfig.File.SaveOnConfigSet = _prevSaveOnSet;
        }

        /// <summary>
        /// Closing here gives back input, cursor and the save flag if the component is destroyed
        /// while open; the background texture is flagged HideAndDontSave, so it has to be destroyed
        /// by hand.
        /// </summary>
        private void OnDestroy()
        {
            if (IsOpen)
                Close();

            if (_windowTexture != null)
                Destroy(_windowTexture);
        }

        private void OnGUI()
        {
            if (!IsOpen)
                return;

            try
            {
                EnsureStyles();

                // The panel is UI, play it at a comfortable size on any resolution.
                float scale = Mathf.Clamp(Screen.height / 1080f, 0.75f, 2.5f);
                // Scale example: a 1440-pixel-high screen gives 1440 / 1080 = 1.33, and a
                // 720-pixel one gives 0.67, raised to the 0.75 floor; the previous matrix is kept
                // so later IMGUI drawing is unscaled.
                var saved = GUI.matrix;
                GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));

                // The 580 x 820 rect is in unscaled units, so at scale 1.33 the window covers
                // about 773 x 1093 screen pixels.
                _window = GUILayout.Window(
                    WindowId,
                    _window,
                    DrawWindow,
                    $"Storage Vision  -  {ModConfig.MenuKey.Value} / Esc to close",
                    _windowStyle);

                GUI.matrix = saved;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"ConfigMenu.OnGUI failed: {e}");
                Close();
            }
        }

        /// <summary>
        /// Built on the first OnGUI because GUI.skin can only be read inside OnGUI; a non-null
        /// _windowStyle marks the styles as built.
        /// </summary>
        private void EnsureStyles()
        {
            if (_windowStyle != null)
                return;

            // A 1x1 texture of dark, 96% opaque color, stretched by the window style as its
            // background.
            _windowTexture = new Texture2D(1, 1);
            _windowTexture.SetPixel(0, 0, new Color(0.08f, 0.08f, 0.1f, 0.96f));
            _windowTexture.Apply();
            _windowTexture.hideFlags = HideFlags.HideAndDontSave;

            _windowStyle = new GUIStyle(GUI.skin.window)
            {
                padding = new RectOffset(12, 12, 28, 12),
                fontSize = 15,
                fontStyle = FontStyle.Bold,
            };
            _windowStyle.normal.background = _windowTexture;
            // The same texture is set for onNormal so the window looks the same when it has focus.
            _windowStyle.onNormal.background = _windowTexture;

            _headerStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 15,
                fontStyle = FontStyle.Bold,
            };
            _headerStyle.normal.textColor = new Color(0.45f, 1f, 0.45f);

            _labelStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 14,
            };
            _labelStyle.normal.textColor = Color.white;

            _descriptionStyle = new GUIStyle(GUI.skin.label)
            {
                wordWrap = true,
                fontSize = 12,
                margin = new RectOffset(4, 4, 0, 6),
            };
            _descriptionStyle.normal.textColor = new Color(0.68f, 0.68f, 0.7f);
        }

        /// <summary>
        /// Window callback: lists the entries in a fixed-height scroll view and starts a header
        /// whenever the section differs from the previous entry's, so a section split across
        /// non-adjacent entries gets two headers.
        /// </summary>
        private void DrawWindow(int id)
        {
            _scroll = GUILayout.BeginScrollView(_scroll, false, true,
                GUIStyle.none, GUI.skin.verticalScrollbar, GUILayout.Height(ScrollHeight));
            GUILayout.BeginVertical(GUILayout.Width(ContentWidth));

            string lastSection = null;
            foreach (var entry in ModConfig.MenuEntries)
            {
                var section = entry.Definition.Section;
                if (section != lastSection)
                {
                    lastSection = section;
                    // No gap goes above the first section's header; with "1. Colors" followed by
                    // "2. Layout", only the Layout header gets 10 units of space.
                    GUILayout.Space(section == ModConfig.MenuEntries[0].Definition.Section ? 0f : 10f);
                    GUILayout.Label(StripNumber(section), _headerStyle);
                }

                // Each entry has its own try, so a bad entry shows its key and error in its place
                // and the rest still draw.
                try
                {
                    DrawEntry(entry);
                }
                catch (Exception e)
                {
                    GUILayout.Label($"{entry.Definition.Key}: {e.Message}");
                }
            }

            GUILayout.EndVertical();
            GUILayout.EndScrollView();

            GUILayout.Space(6f);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Reset to defaults"))
            {
                // Sets every entry back to its default at once; with saving on set turned off, the
                // file is written on Close.
                foreach (var entry in ModConfig.MenuEntries)
                    entry.BoxedValue = entry.DefaultValue;
            }
            if (GUILayout.Button("Close"))
                Close();
            GUILayout.EndHorizontal();

            // The drag area is the top 24 units of the window, made 10000 wide so it spans the
            // title bar at any width.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
        }

        /// <summary>
        /// Picks a control from the setting's type: bool gets a full-width toggle, float and int
        /// get a slider with a readout, enums a toolbar, Color the swatch row, and any other type
        /// only shows its serialized value.
        /// </summary>
        private void DrawEntry(ConfigEntryBase entry)
        {
            var name = ModConfig.DisplayName(entry);
            var t = entry.SettingType;

            if (t == typeof(bool))
            {
                bool current = (bool)entry.BoxedValue;
                bool value = GUILayout.Toggle(current, " " + name, GUILayout.Width(ContentWidth));
                if (value != current)
                    entry.BoxedValue = value;
                DrawDescription(entry);
                return;
            }

            GUILayout.BeginHorizontal(GUILayout.Width(ContentWidth));
            GUILayout.Label(name, _labelStyle, GUILayout.Width(LabelWidth));

            if (t == typeof(float))
            {
                float current = (float)entry.BoxedValue;
                // Without an AcceptableValueRange, floats fall back to the default range of -800
                // to 800.
                float min = -OffsetRange, max = OffsetRange;
                if (entry.Description.AcceptableValues is AcceptableValueRange<float> range)
                {
                    min = range.MinValue;
                    max = range.MaxValue;
                }

                float value = GUILayout.HorizontalSlider(current, min, max, GUILayout.Width(ControlWidth - ValueWidth));
                bool moved = value != current;
                // Ranges wider than 20 snap to whole numbers and narrower ones to hundredths: in
                // 0..2 a drag to 1.2345 becomes 1.23, and in -800..800 a drag to 12.6 becomes 13.
                value = (max - min) > 20f ? Mathf.Round(value) : Mathf.Round(value * 100f) / 100f;
                GUILayout.Label(value.ToString((max - min) > 20f ? "0" : "0.00"), GUILayout.Width(ValueWidth));
                // The entry is written only when the slider moved, so an untouched slider neither
                // marks the setting changed every frame nor snaps a finer stored value.
                if (moved && !Mathf.Approximately(value, current))
                    entry.BoxedValue = value;
            }
            else if (t == typeof(int))
            {
                int current = (int)entry.BoxedValue;
                // Without an AcceptableValueRange, ints fall back to 0..100.
                int min = 0, max = 100;
                if (entry.Description.AcceptableValues is AcceptableValueRange<int> range)
                {
                    min = range.MinValue;
                    max = range.MaxValue;
                }

                // The slider works in floats, so its result is rounded to the nearest int before
                // it is compared and stored.
                int value = Mathf.RoundToInt(GUILayout.HorizontalSlider(current, min, max, GUILayout.Width(ControlWidth - ValueWidth)));
                GUILayout.Label(value.ToString(), GUILayout.Width(ValueWidth));
                if (value != current)
                    entry.BoxedValue = value;
            }
            else if (t.IsEnum)
            {
                // Buttons follow Enum.GetValues order; if the stored value matches none of them,
                // the first button is shown as selected.
                var options = Enum.GetValues(t);
                var names = new string[options.Length];
                int currentIndex = 0;
                for (int i = 0; i < options.Length; i++)
                {
                    names[i] = Nicify(options.GetValue(i).ToString());
                    if (Equals(options.GetValue(i), entry.BoxedValue))
                        currentIndex = i;
                }

                int index = GUILayout.Toolbar(currentIndex, names, GUILayout.Width(ControlWidth));
                if (index != currentIndex)
                    entry.BoxedValue = options.GetValue(index);
            }
            else if (t == typeof(Color))
            {
                var current = (Color)entry.BoxedValue;
                // The background color is saved and put back after the swatches so controls drawn
                // later are not tinted.
                var previousBg = GUI.backgroundColor;
                foreach (var swatch in Swatches)
                {
                    bool selected = ApproximatelyEqual(current, swatch.Value);
                    GUI.backgroundColor = swatch.Value;
                    // The selected swatch is marked with "X", and the swatch name is passed as the
                    // button's tooltip.
                    if (GUILayout.Button(new GUIContent(selected ? "X" : "", swatch.Key), GUILayout.Width(30f), GUILayout.Height(20f)))
                        entry.BoxedValue = swatch.Value;
                }
                GUI.backgroundColor = previousBg;
            }
            else
            {
                GUILayout.Label(entry.GetSerializedValue());
            }

            GUILayout.EndHorizontal();
            DrawDescription(entry);
        }

        private void DrawDescription(ConfigEntryBase entry)
        {
            // The description object may be null, and entries without description text draw no
            // label.
            var description = entry.Description?.Description;
            if (!string.IsNullOrEmpty(description))
                GUILayout.Label(description, _descriptionStyle, GUILayout.Width(ContentWidth));
        }

        /// <summary>
        /// Compares RGB only with a 0.02 tolerance, so a color that differs from a swatch only in
        /// alpha still shows as selected.
        /// </summary>
        private static bool ApproximatelyEqual(Color a, Color b)
        {
            return Mathf.Abs(a.r - b.r) < 0.02f && Mathf.Abs(a.g - b.g) < 0.02f && Mathf.Abs(a.b - b.b) < 0.02f;
        }

        /// <summary>"1. Colors" -> "Colors".</summary>
        private static string StripNumber(string section)
        {
            // The prefix is removed only when ". " starts at index 0 to 2: "12. Misc" becomes
            // "Misc", while "Part A. Misc" stays unchanged.
            int dot = section.IndexOf(". ", StringComparison.Ordinal);
            if (dot >= 0 && dot <= 2)
                return section.Substring(dot + 2);
            return section;
        }

        /// <summary>
        /// Puts a space before each uppercase letter that follows a non-uppercase one:
        /// "MoveToCenter" becomes "Move To Center", but an uppercase run like "HUDMode" gets no
        /// space. Reuses the shared _sb, so each call clears it first.
        /// </summary>
        private string Nicify(string name)
        {
            _sb.Length = 0;
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(name[i - 1]))
                    _sb.Append(' ');
                _sb.Append(c);
            }
            return _sb.ToString();
        }
    }
}
