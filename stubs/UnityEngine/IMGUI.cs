// Plain stand-in for the Unity engine's immediate-mode GUI. Nothing is drawn: each OnGUI pass records the
// controls it laid out (kind, label, value) for the host to read, and the host can queue one user action
// for the next pass on a control found by its label.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public sealed class GuiControl
    {
        public string Kind, Label, Value, Context;
        public override string ToString() => $"{Kind} '{Label}'" + (Value != null ? $" = {Value}" : "");
    }

    public sealed class GUIContent
    {
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public string text { get; set; }
        public string tooltip { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only padding, margin, font size, font style and word wrap. Unity's copy
        /// constructor copies every setting of the style, including its normal and onNormal states.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            padding = other.padding;
            margin = other.margin;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
        }
        public static GUIStyle none { get; } = new GUIStyle();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState onNormal { get; } = new GUIStyleState();
    }

    public sealed class GUISkin
    {
        public GUIStyle window { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static List<GuiControl> _recording = new List<GuiControl>();
        private static (string kind, string label, string context, string option, float value)? _action;
        private static string _lastLabel;

        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; }
        public static Color backgroundColor { get; set; } = Color.white;

        // The controls of the last OnGUI pass.
        public static IReadOnlyList<GuiControl> Controls { get; private set; } = new List<GuiControl>();

        // Host side: click a toggle or button (a swatch by its tooltip; context = the label before it).
        public static void QueueClick(string label, string context = null) => _action = ("click", label, context, null, 0f);
        public static void QueueSlider(string label, float value) => _action = ("slider", label, null, null, value);
        public static void QueueToolbar(string label, string option) => _action = ("toolbar", label, null, option, 0f);

        /// <summary>
        /// Empty here, so the window never moves, whereas in Unity a drag on the given area moves
        /// the window.
        /// </summary>
        public static void DragWindow(Rect position) { }

        internal static void BeginPass()
        {
            _recording = new List<GuiControl>();
            _lastLabel = null;
        }

        internal static void EndPass()
        {
            Controls = _recording;
            _action = null;
        }

        internal static void Reset()
        {
            BeginPass();
            EndPass();
            backgroundColor = Color.white;
        }

        // Records the control; true when the queued action is for it (the action is then used up).
        internal static bool Record(string kind, string label, string value, string actionKind, out float number, out string option)
        {
            var control = new GuiControl { Kind = kind, Label = label ?? _lastLabel, Value = value, Context = _lastLabel };
            _recording.Add(control);
            if (kind == "Label") _lastLabel = label;
            number = 0f;
            option = null;
            if (!(_action is var (k, l, c, o, v)) || k != actionKind || l != control.Label || (c != null && c != control.Context))
                return false;
            _action = null;
            number = v;
            option = o;
            return true;
        }

        internal static void Record(string kind, string label) => Record(kind, label, null, null, out _, out _);
    }

    public static class GUILayout
    {
        /// <summary>
        /// The width is ignored in this stub and the option carries nothing, unlike Unity, where it
        /// fixes the control's width; Height below is the same.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Record("Window", text);
            func(id);
            // Returns the given rect unchanged, whereas Unity returns the rect the window was laid
            // out to.
            return screenRect;
        }

        /// <summary>
        /// The position comes back as passed, since nothing scrolls here; Unity returns it moved by
        /// the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Record("Label", text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Record("Label", text);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) =>
            GUI.Record("Toggle", text.Trim(), value ? "on" : "off", "click", out _, out _) ? !value : value;

        // Sliders and toolbars are recorded under the label laid out just before them.
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            string shown = string.Format(CultureInfo.InvariantCulture, "{0} [{1} .. {2}]", value, leftValue, rightValue);
            return GUI.Record("Slider", null, shown, "slider", out float number, out _) ? Mathf.Clamp(number, leftValue, rightValue) : value;
        }

        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options)
        {
            if (!GUI.Record("Toolbar", null, texts[selected] + " of " + string.Join(" | ", texts), "toolbar", out _, out string option))
                return selected;
            int index = System.Array.IndexOf(texts, option);
            return index >= 0 ? index : selected;
        }

        public static bool Button(string text, params GUILayoutOption[] options) =>
            GUI.Record("Button", text, null, "click", out _, out _);

        // A button with a tooltip (a colour swatch) is found by its tooltip; its text "X" marks the chosen one.
        public static bool Button(GUIContent content, params GUILayoutOption[] options) =>
            GUI.Record("Button", string.IsNullOrEmpty(content.tooltip) ? content.text : content.tooltip, content.text, "click", out _, out _);
    }
}
