/*
 * Tests cover how the plugin handles the game's own product panel, the "Container" child of
 * ProductShow, under the OriginalPanel modes. ShowPanelOverABox opens the panel for product 0 and
 * looks at box 0-0. AssertOriginalLayout checks the panel's own top-right layout, which Hide,
 * Keep, a failure and switching the centre info off must all restore. With the default settings
 * the panel is centred: it is scaled, placed where the info text would sit, and has a backdrop
 * behind it and the info text.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace StorageVision.Tests
{
    public class GamePanelTests
    {
        private static RectTransform Container(Host host) => (RectTransform)host.Level.ProductShow.transform.Find("Container");
        private static TMP_Text Name(Host host) => Container(host).Find("ProductName").GetComponent<TMP_Text>();
        /// <summary>
        /// The panel's CanvasGroup alpha: 0 while hidden, 1 while shown.
        /// </summary>
        private static float Alpha(Host host) => host.Level.ProductShow.GetComponent<CanvasGroup>().alpha;

        private static Host ShowPanelOverABox()
        {
            var host = new Host();
            host.Level.ShowProductPanel(0);
            host.Look(host.Level.StorageSlot(0, 0).position);
            return host;
        }

        private static void AssertOriginalLayout(Host host)
        {
            RectTransform panel = Container(host);
            // Anchors and pivot at (1, 1) put the panel in the top-right corner, offset 30 inward
            // on each axis.
            Assert.Equal((Vector2.one, Vector2.one, Vector2.one), (panel.anchorMin, panel.anchorMax, panel.pivot));
            Assert.Equal(new Vector2(-30f, -30f), panel.anchoredPosition);
            Assert.Equal(Vector3.one, panel.localScale);
            Assert.Equal((28f, TextWrappingModes.Normal), (Name(host).fontSize, Name(host).textWrappingMode));
        }

        [Fact]
        public void ThePanelMovesToTheCentreWithTheInfoTextAndBackdropUnderIt()
        {
            using var host = ShowPanelOverABox();
            ModConfig.OriginalPanelScale.Value = 2f;
            ModConfig.ProductTextScale.Value = 1.5f;
            ModConfig.HudBackgroundPadding.Value = 10f;
            // Two frames let the changed settings be picked up and applied before the layout is
            // measured.
            EngineHost.Step(2);

            RectTransform panel = Container(host);
            Assert.Equal((new Vector2(0.5f, 0.5f), new Vector2(0.5f, 1f)), (panel.anchorMin, panel.pivot));
            // Panel top at -40, the same height the info text has when the panel is hidden, so the
            // panel takes the info text's place.
            Assert.Equal(new Vector2(0f, -40f), panel.anchoredPosition);
            Assert.Equal(new Vector3(2f, 2f, 1f), panel.localScale);
            // Name font 28 times the text scale 1.5 gives 42, and wrapping is off while centred.
            Assert.Equal((42f, TextWrappingModes.NoWrap), (Name(host).fontSize, Name(host).textWrappingMode));

            // The product name is on the panel, so the info text leaves it out.
            Assert.StartsWith("Box: <b>", host.Text);
            // The image's bottom edge is 130 under the panel's top, twice that at size 2.
            var text = (RectTransform)host.Hud.transform;
            // So the text's top is at -306: the panel top at -40, less the scaled 260, less a
            // further 6.
            Assert.Equal(new Vector2(0f, -40f - 260f - 6f), text.anchoredPosition);

            var backdrop = (RectTransform)GameObject.Find("StorageVision_Backdrop").transform;
            // Treats anchoredPosition as the backdrop's centre: its lower-left corner is the
            // position minus half the size.
            Vector2 min = backdrop.anchoredPosition - backdrop.sizeDelta / 2f;
            Rect area = new Rect(min.x, min.y, backdrop.sizeDelta.x, backdrop.sizeDelta.y);
            // Top edge at -50: 20 below the panel's top, then raised by the padding of 10.
            Assert.Equal(-40f - 20f + 10f, area.yMax, 3);
            // The bottom edge lies the padding of 10 below the info text's bottom, so the backdrop
            // covers both the panel and the text.
            Assert.Equal(text.anchoredPosition.y - text.rect.height - 10f, area.yMin, 3);
            // Left edge at -410: 200 doubled by the panel scale 2, then the padding of 10 further
            // out.
            Assert.Equal(-200f * 2f - 10f, area.xMin, 3);
            // The backdrop sits directly before the panel among its siblings, so Unity UI draws it
            // first, behind the panel.
            Assert.Equal(backdrop.GetSiblingIndex() + 1, host.Level.ProductShow.transform.GetSiblingIndex());

            // With opacity 0 the backdrop object is removed rather than kept invisible.
            ModConfig.HudBackgroundOpacity.Value = 0f;
            EngineHost.Step();
            Assert.Null(GameObject.Find("StorageVision_Backdrop"));
        }

        [Fact]
        public void HideAndKeepPutTheOriginalLayoutBack()
        {
            using var host = ShowPanelOverABox();

            // Hide restores the layout but makes the panel invisible and lets clicks through. The
            // info text then shows the product name again and moves up to -40.
            ModConfig.OriginalPanel.Value = OriginalPanelMode.Hide;
            EngineHost.Step();
            AssertOriginalLayout(host);
            Assert.Equal(0f, Alpha(host));
            Assert.False(host.Level.ProductShow.GetComponent<CanvasGroup>().blocksRaycasts);
            Assert.StartsWith("<b>Apple Juice</b>", host.Text);
            Assert.Equal(-40f, host.Hud.GetComponent<RectTransform>().anchoredPosition.y);

            ModConfig.OriginalPanel.Value = OriginalPanelMode.Keep;
            EngineHost.Step();
            AssertOriginalLayout(host);
            Assert.Equal(1f, Alpha(host));

            // Going from centred back to Keep must undo every change that centring made.
            ModConfig.OriginalPanel.Value = OriginalPanelMode.MoveToCenter;
            EngineHost.Step();
            Assert.Equal(new Vector2(0f, -40f), Container(host).anchoredPosition);
            ModConfig.OriginalPanel.Value = OriginalPanelMode.Keep;
            EngineHost.Step();
            AssertOriginalLayout(host);
        }

        [Fact]
        public void AFailureWhileCentredPutsTheOriginalLayoutBackForTheNextLookUp()
        {
            using var host = ShowPanelOverABox();
            // A graphic without a rect makes measuring the centred panel throw.
            var broken = new GameObject("Broken");
            broken.AddComponent<UnityEngine.UI.Image>();
            broken.transform.SetParent(Container(host), false);
            EngineHost.Step();
            // The panel failure is logged, but the info text is still produced.
            Assert.Contains("GamePanelController failed", host.Log.ToString());
            Assert.NotNull(host.Text);

            // Keep after the failure shows the original layout, so the failed centring left
            // nothing behind.
            ModConfig.OriginalPanel.Value = OriginalPanelMode.Keep;
            EngineHost.Step();
            AssertOriginalLayout(host);
        }

        [Fact]
        public void CentreInfoOffHidesThePanelAndTheInfoBox()
        {
            using var host = ShowPanelOverABox();

            // Switching the centre info off hides the panel, puts its layout back, and removes
            // both the info text and the backdrop.
            ModConfig.HudEnabled.Value = false;
            EngineHost.Step();

            Assert.Equal(0f, Alpha(host));
            AssertOriginalLayout(host);
            Assert.Null(host.Text);
            Assert.Null(GameObject.Find("StorageVision_Backdrop"));
        }
    }
}
