/*
 * Draws a rich-text label and an optional dark backdrop on the game's HUD canvas, and rebuilds
 * both objects whenever the canvas changes or they are gone. Show is the per-frame entry point. It
 * creates the objects on demand through EnsureCreated, writes the text, style and position, and
 * then either tints the label's own background or, when a game panel is given and opacity is above
 * zero, turns that tint off and sizes a separate backdrop over the panel plus the label. Most
 * per-frame setters are guarded by equality checks, so unchanged frames change nothing. A failing
 * Show tears everything down, and the next call rebuilds it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StorageVision.Core
{
    /// <summary>
    /// Info text drawn in the HUD canvas, horizontally centered at a given height.
    /// Text and backdrop are positioned independently: the backdrop covers the game
    /// panel's area grown over the text below it and sits behind that panel, so the
    /// two read as one box.
    /// </summary>
    internal sealed class CenterHud
    {
        /// <summary>
        /// Canvas the objects were built under; passing a different canvas to Show triggers a full
        /// rebuild.
        /// </summary>
        private Transform _canvasRoot;

        private GameObject _root;
        private RectTransform _rootRect;
        private Image _background;
        private VerticalLayoutGroup _layout;
        private TextMeshProUGUI _text;
        /// <summary>
        /// Last text written to the TextMeshPro component, so identical strings skip the
        /// assignment; it is cleared whenever the objects are rebuilt or destroyed.
        /// </summary>
        private string _currentText;

        /// <summary>
        /// The backdrop is a sibling of the label under the same canvas, not its child, so its draw
        /// order can be set against the game panel on its own.
        /// </summary>
        private GameObject _backdrop;
        private RectTransform _backdropRect;
        private Image _backdropImage;

        /// <param name="gamePanelBounds">The game panel's rect in canvas coordinates.</param>
        /// <param name="gamePanel">The game panel's transform.</param>
        public void Show(Transform gameCanvas, string text, float topY, Transform gamePanel, Rect gamePanelBounds)
        {
            try
            {
                bool hasText = !string.IsNullOrEmpty(text);
                // With nothing to write and no panel to cover, neither object is needed.
                if (!hasText && (gamePanel == null))
                {
                    Hide();
                    return;
                }
                // Creation fails only when no canvas is given, and nothing is shown for this call.
                if (!EnsureCreated(gameCanvas)) return;

                float opacity = ModConfig.HudBackgroundOpacity.Value;
                // In backdrop mode the separate backdrop replaces the label's tinted box, so below
                // the label is styled with zero opacity and zero padding to avoid drawing a
                // second, darker box.
                bool backdropMode = (gamePanel != null) && opacity > 0.001f;

                if (hasText)
                {
                    if (text != _currentText)
                    {
                        _text.text = text;
                        _currentText = text;
                    }

                    ApplyStyle(backdropMode ? 0f : opacity);
                    ApplyPadding(backdropMode ? 0f : ModConfig.HudBackgroundPadding.Value);

                    // The label is anchored at the canvas center with its pivot at top-center, so
                    // this puts its top edge at topY and its middle at the configured x offset.
                    Vector2 position = new Vector2(ModConfig.HudOffsetX.Value, topY);
                    // Re-poking an identical value still marks the layout dirty and
                    // makes the canvas redraw every frame; only assign on change.
                    if (_rootRect.anchoredPosition != position) _rootRect.anchoredPosition = position;

                    SetActive(_root, true);
                    // The label is kept last among the canvas children so it draws over the rest;
                    // the check avoids a reorder every frame.
                    if (_root.transform.GetSiblingIndex() != _root.transform.parent.childCount - 1)
                        _root.transform.SetAsLastSibling();
                }
                else SetActive(_root, false);

                if (backdropMode)
                {
                    // Always the panel itself, grown over the text area;
                    // sitting before the game panel keeps the panel drawn on top.
                    Rect area = gamePanelBounds;
                    // Example: a panel at (-200,100)-(200,300) and a text top-center at (0,100) of
                    // size 300x40 give text bounds (-150,60)-(150,100), so the union is
                    // (-200,60)-(200,300).
                    if (hasText) area = Union(area, TextBounds());
                    PlaceBackdrop(area, opacity, gamePanel);
                }
                else SetActive(_backdrop, false);
            }
            catch (System.Exception ex)
            {
                // Never let a failure here stop the frame loop.
                Plugin.Log.LogError($"CenterHud.Show failed: {ex}");
                // Clearing the objects means the next Show starts again from EnsureCreated.
                Destroy();
            }
        }

        public void Hide()
        {
            SetActive(_root, false);
            SetActive(_backdrop, false);
        }

        /// <summary>
        /// Unity's overloaded null check treats already-destroyed objects as null, so calling this
        /// again, or after the scene removed the objects, only resets the fields.
        /// </summary>
        public void Destroy()
        {
            if (_root != null) Object.Destroy(_root);
            if (_backdrop != null) Object.Destroy(_backdrop);
            _root = null;
            _backdrop = null;
            _currentText = null;
        }

        /// <summary>The root's rect in canvas coordinates: centered on x, hanging down from its pivot.</summary>
        private Rect TextBounds()
        {
            // With the pivot at top center, anchoredPosition is the label's top-middle point; e.g.
            // position (0,200) and size 300x50 give Rect(-150,150,300,50).
            Vector2 size = _rootRect.rect.size;
            Vector2 pivot = _rootRect.anchoredPosition;
            return new Rect(pivot.x - size.x / 2f, pivot.y - size.y, size.x, size.y);
        }

        private void ApplyPadding(float padding)
        {
            // RectOffset holds integers, so e.g. 7.6 becomes 8; only left and top are compared
            // because all four sides are always written with the same value.
            int p = Mathf.RoundToInt(padding);
            RectOffset current = _layout.padding;
            if (current.left != p || current.top != p) _layout.padding = new RectOffset(p, p, p, p);
        }

        private void PlaceBackdrop(Rect area, float opacity, Transform gamePanel)
        {
            float pad = ModConfig.HudBackgroundPadding.Value;
            // In backdrop mode the padding goes here instead of on the label; e.g. area
            // (-200,60)-(200,300) with pad 10 becomes (-210,50)-(210,310), with center (0,180) and
            // size 420x260.
            area = Rect.MinMaxRect(area.xMin - pad, area.yMin - pad, area.xMax + pad, area.yMax + pad);

            // The backdrop's anchors and pivot sit at the canvas center, so the area must use the
            // same center-origin coordinates as the label's anchoredPosition.
            if (_backdropRect.anchoredPosition != area.center) _backdropRect.anchoredPosition = area.center;
            if (_backdropRect.sizeDelta != area.size) _backdropRect.sizeDelta = area.size;
            Color color = new Color(0f, 0f, 0f, opacity);
            if (_backdropImage.color != color) _backdropImage.color = color;

            // Reordering only has meaning when both objects share a parent; otherwise the backdrop
            // keeps its current draw order.
            if (gamePanel.parent == _backdrop.transform.parent)
            {
                int behindPanel = gamePanel.GetSiblingIndex();
                // Taking the panel's index shifts the panel one place later, so the backdrop draws
                // just before it; a backdrop already earlier than the panel is left alone.
                if (_backdrop.transform.GetSiblingIndex() > behindPanel) _backdrop.transform.SetSiblingIndex(behindPanel);
            }
            SetActive(_backdrop, true);
        }

        private bool EnsureCreated(Transform gameCanvas)
        {
            // Rebuilds when either object is missing or the canvas changed, and Destroy first
            // removes whichever object survived.
            if (_root != null && _backdrop != null && _canvasRoot == gameCanvas) return true;

            Destroy();
            if (gameCanvas == null) return false;

            _canvasRoot = gameCanvas;

            _root = new GameObject("StorageVision_CenterHud", typeof(RectTransform));
            _root.layer = gameCanvas.gameObject.layer;
            _rootRect = (RectTransform)_root.transform;
            _rootRect.SetParent(gameCanvas, false);
            _rootRect.anchorMin = new Vector2(0.5f, 0.5f);
            _rootRect.anchorMax = new Vector2(0.5f, 0.5f);
            // Center anchors with a top-center pivot let Show and TextBounds treat
            // anchoredPosition as the label's top-middle point in center-origin canvas space.
            _rootRect.pivot = new Vector2(0.5f, 1f);

            _background = _root.AddComponent<Image>();
            _background.raycastTarget = false;

            // The layout group sizes the text child, and the fitter then sizes the root to that
            // preferred size, so the tinted box and TextBounds follow the text plus its padding.
            _layout = _root.AddComponent<VerticalLayoutGroup>();
            _layout.padding = new RectOffset(0, 0, 0, 0);
            _layout.childAlignment = TextAnchor.UpperCenter;
            _layout.childControlWidth = true;
            _layout.childControlHeight = true;
            _layout.childForceExpandWidth = false;
            _layout.childForceExpandHeight = false;

            ContentSizeFitter fitter = _root.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            GameObject textObject = new GameObject("Text", typeof(RectTransform));
            textObject.layer = _root.layer;
            textObject.transform.SetParent(_rootRect, false);

            _text = textObject.AddComponent<TextMeshProUGUI>();
            _text.raycastTarget = false;
            _text.richText = true;
            _text.alignment = TextAlignmentOptions.Center;
            // Without wrapping, the label's width comes from its longest line rather than from a
            // fixed width.
            _text.textWrappingMode = TextWrappingModes.NoWrap;

            // Reuse the game's own TextMeshPro asset so the font matches.
            TMP_Text gameText = gameCanvas.Find("ProductShow/Container/ProductName")?.GetComponent<TMP_Text>();
            // If that game object or its font is missing, the component keeps its default font.
            if (gameText != null && gameText.font != null) _text.font = gameText.font;

            _backdrop = new GameObject("StorageVision_Backdrop", typeof(RectTransform));
            _backdrop.layer = gameCanvas.gameObject.layer;
            _backdropRect = (RectTransform)_backdrop.transform;
            _backdropRect.SetParent(gameCanvas, false);
            _backdropRect.anchorMin = new Vector2(0.5f, 0.5f);
            _backdropRect.anchorMax = new Vector2(0.5f, 0.5f);
            _backdropRect.pivot = new Vector2(0.5f, 0.5f);

            _backdropImage = _backdrop.AddComponent<Image>();
            _backdropImage.raycastTarget = false;

            _currentText = null;
            // Both objects start hidden, and Show activates them only once they have content and a
            // position.
            _root.SetActive(false);
            _backdrop.SetActive(false);
            return true;
        }

        private void ApplyStyle(float backgroundOpacity)
        {
            float size = ModConfig.HudFontSize.Value;
            if (!Mathf.Approximately(_text.fontSize, size)) _text.fontSize = size;

            Color textColor = ModConfig.HudTextColor.Value;
            if (_text.color != textColor) _text.color = textColor;

            Color boxColor = new Color(0f, 0f, 0f, backgroundOpacity);
            if (_background.color != boxColor) _background.color = boxColor;

            // A fully transparent background is disabled rather than drawn invisibly; in backdrop
            // mode it is always off because Show passes opacity 0.
            bool visible = boxColor.a > 0.001f;
            if (_background.enabled != visible) _background.enabled = visible;
        }

        /// <summary>
        /// Smallest rect covering both inputs.
        /// </summary>
        private static Rect Union(Rect a, Rect b)
        {
            return Rect.MinMaxRect(
                Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin),
                Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax));
        }

        private static void SetActive(GameObject go, bool active)
        {
            // Tolerates null so Hide works before creation or after Destroy, and skips SetActive
            // when the state already matches.
            if (go != null && go.activeSelf != active) go.SetActive(active);
        }
    }
}
