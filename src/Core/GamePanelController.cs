/*
 * Each LateUpdate, after the game has laid out its product panel, re-applies one of three
 * treatments picked from config. The first moves the panel to a point around the canvas center,
 * scales its name and brand text, and measures the visible bounds. The second hides the panel with
 * CanvasGroup alpha 0, and the third keeps the game's layout. Find locates ProductShow under the
 * canvas and snapshots the layout, alpha and text settings that RestoreLayout and ScaleTexts(1)
 * return to. It runs again when the canvas changes, when the panel is destroyed, or after an error
 * drops it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StorageVision.Core
{
    /// <summary>
    /// Controls the game's own "Product on Shelf" panel.
    ///
    /// In center mode the panel is moved to the configured center offset, scaled and
    /// measured. Hide restores its original layout and keeps it at alpha 0; any other
    /// mode restores the original layout and alpha.
    /// </summary>
    internal sealed class GamePanelController
    {
        /// <summary>
        /// Gap in canvas units between the measured bottom of the centered panel and
        /// CenteredBottomY.
        /// </summary>
        private const float Spacing = 6f;

        private readonly List<ScaledText> _texts = new List<ScaledText>();
        private readonly List<Graphic> _graphics = new List<Graphic>();
        /// <summary>
        /// Reused corner buffer: four slots for a rect's world corners, or the first two for a
        /// text's min and max points.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];

        private Transform _canvasRoot;
        private GameObject _panelRoot;
        private RectTransform _panelRect;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Makes the layout log line appear only for the first successful Find.
        /// </summary>
        private bool _loggedLayout;

        // The game's original layout, captured when the panel is found.
        private Vector2 _origAnchorMin;
        private Vector2 _origAnchorMax;
        private Vector2 _origPivot;
        private Vector2 _origPosition;
        private Vector3 _origScale;
        private float _origAlpha = 1f;

        /// <summary>True when the panel is open in the user-selected center mode this frame.</summary>
        public bool IsCenteredAndVisible { get; private set; }

        /// <summary>Bottom edge (canvas units) of the last measured centered panel.</summary>
        public float CenteredBottomY { get; private set; }

        /// <summary>
        /// Measured bounds of the last centered panel, in canvas units around the
        /// canvas center.
        /// </summary>
        public Rect CenteredBounds { get; private set; }

        public GameObject PanelRoot => _panelRoot;

        /// <summary>Runs in LateUpdate, after the game's own handler has shown and positioned the panel.</summary>
        public void LateUpdate(Transform gameCanvas)
        {
            // Reset at the start of every frame, so the flag is true only when this frame centered
            // and measured the panel.
            IsCenteredAndVisible = false;

            try
            {
                if (gameCanvas == null)
                    return;

                // Unity's null check also catches a destroyed panel, so a rebuilt panel or a
                // different canvas triggers a new Find.
                if (_panelRoot == null || _canvasRoot != gameCanvas)
                {
                    if (!Find(gameCanvas))
                        return;
                }

                // With the HUD disabled, the panel is always hidden, whatever OriginalPanel says.
                var mode = ModConfig.HudEnabled.Value ? ModConfig.OriginalPanel.Value : OriginalPanelMode.Hide;
                if (mode == OriginalPanelMode.MoveToCenter)
                {
                    // Alpha is put back first because a frame in Hide mode may have left it at 0.
                    SetAlpha(_origAlpha);
                    ApplyCenterLayout();
                    ScaleTexts(ModConfig.ProductTextScale.Value);
                    // An inactive panel is not measured, and CenteredBounds and CenteredBottomY
                    // keep their last values.
                    if (_panelRoot.activeInHierarchy)
                    {
                        IsCenteredAndVisible = true;
                        CenteredBounds = MeasureBounds(gameCanvas);
                        // Example: bounds with yMin -180 give CenteredBottomY = -180 - 6 = -186.
                        CenteredBottomY = CenteredBounds.yMin - Spacing;
                    }
                }
                else if (mode == OriginalPanelMode.Hide)
                {
                    RestoreLayout();
                    ScaleTexts(1f);
                    SetAlpha(0f);
                }
                else
                {
                    RestoreLayout();
                    ScaleTexts(1f);
                    SetAlpha(_origAlpha);
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"GamePanelController failed, restoring the panel's layout: {e}");
                IsCenteredAndVisible = false;
                // The game's layout and text sizes are put back first, so the fresh Find next frame,
                // forced by dropping the panel, recaptures them and not the centered ones.
                if (_panelRect != null)
                {
                    RestoreLayout();
                    ScaleTexts(1f);
                }
                _panelRoot = null;
            }
        }

        private bool Find(Transform gameCanvas)
        {
            // Stored even when the search fails; since _panelRoot stays null, the search is still
            // retried next frame.
            _canvasRoot = gameCanvas;

            var panel = gameCanvas.Find("ProductShow");
            if (panel == null)
                return false;

            _panelRoot = panel.gameObject;

            // When ProductShow stretches between anchors, its Container child is the
            // visible unit, so that child is the one that gets moved.
            var panelRect = panel as RectTransform;
            var layoutRect = panelRect;
            // Differing anchors mean ProductShow stretches; if no Container child is found,
            // ProductShow itself is moved.
            if (panelRect != null && panelRect.anchorMin != panelRect.anchorMax &&
                panel.Find("Container") is RectTransform container)
            {
                layoutRect = container;
            }

            // Null when ProductShow is not a RectTransform, and then the panel is treated as not
            // found.
            if (layoutRect == null)
            {
                _panelRoot = null;
                return false;
            }

            _panelRect = layoutRect;

            _origAnchorMin = layoutRect.anchorMin;
            _origAnchorMax = layoutRect.anchorMax;
            _origPivot = layoutRect.pivot;
            _origPosition = layoutRect.anchoredPosition;
            _origScale = layoutRect.localScale;

            // An added CanvasGroup neither takes input nor blocks raycasts, so only its alpha has
            // any effect, and the original alpha is taken as 1.
            _canvasGroup = panel.GetComponent<CanvasGroup>();
            if (_canvasGroup == null)
            {
                _canvasGroup = panel.gameObject.AddComponent<CanvasGroup>();
                _canvasGroup.interactable = false;
                _canvasGroup.blocksRaycasts = false;
                _origAlpha = 1f;
            }
            else
            {
                _origAlpha = _canvasGroup.alpha;
            }

            // Only the name and brand texts are scaled; a path that is missing or has no TMP_Text
            // is skipped.
            _texts.Clear();
            AddScaledText(panel, "Container/ProductName");
            AddScaledText(panel, "Container/ProductBrand");

            if (!_loggedLayout)
            {
                _loggedLayout = true;
                Plugin.Log.LogInfo(
                    $"Found game product panel '{layoutRect.name}': anchors {_origAnchorMin}-{_origAnchorMax}, " +
                    $"pivot {_origPivot}, pos {_origPosition}, size {layoutRect.rect.size}, scalable texts {_texts.Count}");
            }

            return true;
        }

        private void AddScaledText(Transform panelRoot, string path)
        {
            var text = panelRoot.Find(path)?.GetComponent<TMP_Text>();
            if (text == null)
                return;

            _texts.Add(new ScaledText
            {
                Text = text,
                FontSize = text.fontSize,
                FontSizeMin = text.fontSizeMin,
                FontSizeMax = text.fontSizeMax,
                Wrapping = text.textWrappingMode,
                Overflow = text.overflowMode,
            });
        }

        /// <summary>
        /// Entries already at the requested scale are skipped, so steady frames change nothing. A
        /// font size of 24 at scale 1.5 becomes 36, and any scale other than 1 forces no wrapping
        /// and overflow. Scale 1 brings back the captured sizes and modes.
        /// </summary>
        private void ScaleTexts(float scale)
        {
            foreach (var item in _texts)
            {
                if (item.Text == null || Mathf.Approximately(item.AppliedScale, scale))
                    continue;

                item.Text.fontSize = item.FontSize * scale;
                item.Text.fontSizeMin = item.FontSizeMin * scale;
                item.Text.fontSizeMax = item.FontSizeMax * scale;
                bool normal = Mathf.Approximately(scale, 1f);
                item.Text.textWrappingMode = normal ? item.Wrapping : TextWrappingModes.NoWrap;
                item.Text.overflowMode = normal ? item.Overflow : TextOverflowModes.Overflow;
                item.AppliedScale = scale;
            }
        }

        /// <summary>
        /// Measures the panel from its visible graphics rather than its RectTransform.
        /// </summary>
        private Rect MeasureBounds(Transform gameCanvas)
        {
            // Start values make the first corner set the bounds; they are replaced by the fallback
            // below if nothing visible is found.
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            bool found = false;

            _graphics.Clear();
            _panelRoot.GetComponentsInChildren(false, _graphics);

            foreach (var graphic in _graphics)
            {
                // Disabled graphics and those with alpha of 0.01 or less do not count toward the
                // size.
                if (!graphic.enabled || graphic.color.a <= 0.01f)
                    continue;

                var rt = graphic.rectTransform;

                if (graphic is TMP_Text tmp)
                {
                    if (string.IsNullOrEmpty(tmp.text))
                        continue;

                    // textBounds is local to the text's RectTransform and covers only the rendered
                    // glyphs, so only its min and max points are transformed.
                    var b = tmp.textBounds;
                    if (b.size.x <= 0f || b.size.y <= 0f)
                        continue;

                    _corners[0] = rt.TransformPoint(new Vector3(b.min.x, b.min.y));
                    _corners[1] = rt.TransformPoint(new Vector3(b.max.x, b.max.y));
                    Encapsulate(gameCanvas, 2, ref xMin, ref yMin, ref xMax, ref yMax);
                }
                else
                {
                    rt.GetWorldCorners(_corners);
                    Encapsulate(gameCanvas, 4, ref xMin, ref yMin, ref xMax, ref yMax);
                }

                found = true;
            }

            // If no graphic was visible, the bounds of the panel's RectTransforms in canvas space
            // are used instead.
            if (!found)
            {
                var b = RectTransformUtility.CalculateRelativeRectTransformBounds(gameCanvas, _panelRoot.transform);
                xMin = b.min.x; yMin = b.min.y; xMax = b.max.x; yMax = b.max.y;
            }

            // Express relative to the canvas center.
            var canvasRect = gameCanvas as RectTransform;
            // Example: for a 1920 x 1080 canvas whose rect has its origin at the bottom-left, the
            // center is (960, 540), so a point at (960, 400) becomes (0, -140).
            var center = canvasRect != null ? canvasRect.rect.center : Vector2.zero;
            return Rect.MinMaxRect(xMin - center.x, yMin - center.y, xMax - center.x, yMax - center.y);
        }

        /// <summary>
        /// Moves the first count buffered world points into canvas local space and widens the
        /// running min and max around them.
        /// </summary>
        private void Encapsulate(Transform gameCanvas, int count,
            ref float xMin, ref float yMin, ref float xMax, ref float yMax)
        {
            for (int i = 0; i < count; i++)
            {
                var c = gameCanvas.InverseTransformPoint(_corners[i]);
                if (c.x < xMin) xMin = c.x;
                if (c.y < yMin) yMin = c.y;
                if (c.x > xMax) xMax = c.x;
                if (c.y > yMax) yMax = c.y;
            }
        }

        private void ApplyCenterLayout()
        {
            // Anchors at the canvas center and pivot at the top middle, so the configured Y offset
            // sets where the panel's top edge sits.
            var anchor = new Vector2(0.5f, 0.5f);
            var position = new Vector2(ModConfig.HudOffsetX.Value, ModConfig.HudOffsetY.Value);
            float scale = ModConfig.OriginalPanelScale.Value;
            // X and Y are multiplied by the config scale on top of the captured scale, and Z is
            // left as captured.
            var scaleVector = new Vector3(_origScale.x * scale, _origScale.y * scale, _origScale.z);

            SetLayout(anchor, anchor, new Vector2(0.5f, 1f), position, scaleVector);
        }

        private void RestoreLayout()
        {
            SetLayout(_origAnchorMin, _origAnchorMax, _origPivot, _origPosition, _origScale);
        }

        /// <summary>
        /// Each property is written only when it differs, so a frame with nothing to change makes
        /// no RectTransform writes.
        /// </summary>
        private void SetLayout(Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot,
            Vector2 position, Vector3 scale)
        {
            if (_panelRect.anchorMin != anchorMin)
                _panelRect.anchorMin = anchorMin;
            if (_panelRect.anchorMax != anchorMax)
                _panelRect.anchorMax = anchorMax;
            if (_panelRect.pivot != pivot)
                _panelRect.pivot = pivot;
            if (_panelRect.anchoredPosition != position)
                _panelRect.anchoredPosition = position;
            if (_panelRect.localScale != scale)
                _panelRect.localScale = scale;
        }

        private void SetAlpha(float alpha)
        {
            // Does nothing when there is no CanvasGroup or the alpha already matches.
            if (_canvasGroup != null && !Mathf.Approximately(_canvasGroup.alpha, alpha))
                _canvasGroup.alpha = alpha;
        }

        /// <summary>
        /// Captured text settings of one TMP_Text; AppliedScale starts at 1 because the values are
        /// recorded while the text is still unscaled.
        /// </summary>
        private sealed class ScaledText
        {
            public TMP_Text Text;
            public float FontSize;
            public float FontSizeMin;
            public float FontSizeMax;
            public TextWrappingModes Wrapping;
            public TextOverflowModes Overflow;
            public float AppliedScale = 1f;
        }
    }
}
