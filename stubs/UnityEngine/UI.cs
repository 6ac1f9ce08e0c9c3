// Plain stand-in for the Unity engine's UI and TextMeshPro: graphics, a vertical layout that fits its text,
// and text sizes from a plain metric of the visible characters. No fonts are rendered.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic { }

    public sealed class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    public sealed class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    // Sizes each fitted layout group to its texts stacked from the top, plus its padding.
    internal static class LayoutPass
    {
        public static void Run()
        {
            // Only groups that also carry a ContentSizeFitter are laid out here; in Unity a
            // VerticalLayoutGroup places its children with or without one.
            foreach (ContentSizeFitter fitter in Object.FindObjectsOfType<ContentSizeFitter>())
            {
                VerticalLayoutGroup group = fitter.GetComponent<VerticalLayoutGroup>();
                if (group == null) continue;
                RectOffset pad = group.padding;
                float width = 0f, y = pad.top;
                // Only active children with a TMP_Text are placed, with no spacing, and
                // childAlignment and the child control and expand flags are ignored; Unity's
                // vertical layout places every layout child and applies those settings.
                foreach (Transform child in fitter.transform)
                {
                    TMPro.TMP_Text text = child.GetComponent<TMPro.TMP_Text>();
                    if (text == null || !child.gameObject.activeSelf || !(child is RectTransform rt)) continue;
                    Vector2 size = text.PreferredSize;
                    rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
                    rt.anchoredPosition = new Vector2(pad.left, -y);
                    rt.sizeDelta = size;
                    width = Mathf.Max(width, size.x);
                    y += size.y;
                }
                var root = (RectTransform)fitter.transform;
                root.sizeDelta = new Vector2(
                    fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize ? width + pad.left + pad.right : root.sizeDelta.x,
                    fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize ? y + pad.bottom : root.sizeDelta.y);
                foreach (Transform child in fitter.transform)
                    if (child is RectTransform rt && child.GetComponent<TMPro.TMP_Text>() != null)
                        rt.sizeDelta = new Vector2(root.sizeDelta.x - pad.left - pad.right, rt.sizeDelta.y);
            }
        }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow }

    public sealed class TMP_FontAsset : Object { }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        private static readonly Regex Tags = new Regex("<[^>]*>");

        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }

        // Half the font size a visible character, 1.2 times it a line.
        internal Vector2 PreferredSize
        {
            get
            {
                if (string.IsNullOrEmpty(text)) return Vector2.zero;
                string[] lines = (richText ? Tags.Replace(text, "") : text).Split('\n');
                return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
            }
        }

        // The text's box in its own rect: from the left edge or centred, and centred in height.
        public Bounds textBounds
        {
            get
            {
                Vector2 size = PreferredSize;
                Rect r = rectTransform.rect;
                float x = alignment == TextAlignmentOptions.Left ? r.xMin + size.x / 2f : r.center.x;
                return new Bounds(new Vector3(x, r.center.y), size);
            }
        }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
}
