/*
 * Tests cover the info text and outline the plugin gives for storage shelf slots. Each case looks
 * at a slot through Host and compares host.Text, which is rich text with size and colour tags, and
 * the names of the outlined objects. The cases cover the box count's colour, slots with no box or
 * no label, the switches for text, prices and outline, and giving back a HighlightEffect the box
 * already had. They also cover staying silent while player input is off, and logging a throwing
 * handler.
 */
using System.Text.RegularExpressions;
using HighlightPlus;
using StarterAssets;
using UnityEngine;
using Xunit;

namespace StorageVision.Tests
{
    public class StorageShelfTests
    {
        [Fact]
        public void LookingAtAStorageBoxShowsItsContentsAndOutlinesIt()
        {
            using var host = new Host();

            host.Look(host.Level.StorageSlot(0, 0).position);

            // Three lines: name and brand in grey; box count over capacity, 12 of 20 in white; the
            // player's price, then the market price in grey.
            Assert.Equal("<b>Apple Juice</b>  <size=80%><color=#B0B0B0>Orchard Co</color></size>\n" +
                         "Box: <b><color=#FFFFFF>12</color></b> / 20\n" +
                         "<size=85%>Your price $1.68  <color=#B0B0B0>Market $1.20</color></size>", host.Text);
            Assert.Equal("Box 0-0", host.Outlined);
            var effect = GameObject.Find("Box 0-0").GetComponent<HighlightEffect>();
            Assert.Equal(Color.green, effect.outlineColor);
            Assert.Equal(8f, effect.outlineWidth);
            Assert.Equal(Visibility.Normal, effect.outlineVisibility);

            // Looking up at nothing hides the text and removes the effect the plugin had added.
            host.Look(new Vector3(0f, 10f, 0f));
            Assert.Null(host.Text);
            Assert.Null(GameObject.Find("Box 0-0").GetComponent<HighlightEffect>());
        }

        [Fact]
        public void AmountColoursNoBoxAndEmptySlot()
        {
            using var host = new Host();

            host.Look(host.Level.StorageSlot(0, 1).position);
            // A full box, 20 of 20, shows its count in green, while an empty one, 0 of 20, shows
            // red.
            Assert.Contains("Box: <b><color=#7CFC7C>20</color></b> / 20", host.Text);
            // Corn Flakes: 2.40 at tier 1, inflated 1.25 times.
            Assert.Contains("Market $3.00", host.Text);

            host.Look(host.Level.StorageSlot(0, 2).position);
            Assert.Contains("Box: <b><color=#FF7070>0</color></b> / 20", host.Text);

            // A slot labelled for a product but without a box still shows the product and prices,
            // but nothing is outlined.
            host.Look(host.Level.StorageSlot(0, 3).position);
            Assert.Equal("<b>Corn Flakes</b>  <size=80%><color=#B0B0B0>Sunfield</color></size>\n" +
                         "<color=#B0B0B0>No box (slot labeled for this product)</color>\n" +
                         "<size=85%>Your price $4.20  <color=#B0B0B0>Market $3.00</color></size>", host.Text);
            Assert.Equal("", host.Outlined);

            host.Look(host.Level.StorageSlot(0, 4).position);
            // A slot without a label shows only a grey line.
            Assert.Equal("<color=#B0B0B0>Empty storage slot</color>", host.Text);
        }

        [Fact]
        public void SettingsTurnTheTextPricesAndOutlineOff()
        {
            using var host = new Host();
            Vector3 box = host.Level.StorageSlot(0, 0).position;

            ModConfig.StorageShowPrices.Value = false;
            host.Look(box);
            Assert.DoesNotContain("price", host.Text);

            // With the storage text off the box is still outlined; with the outline off the text
            // still shows and no effect is added.
            ModConfig.StorageEnabled.Value = false;
            host.Look(box);
            Assert.Null(host.Text);
            Assert.Equal("Box 0-0", host.Outlined);

            ModConfig.StorageEnabled.Value = true;
            ModConfig.HighlightEnabled.Value = false;
            host.Look(box);
            Assert.Contains("Box: ", host.Text);
            Assert.Null(GameObject.Find("Box 0-0").GetComponent<HighlightEffect>());
        }

        [Fact]
        public void AnEffectTheBoxAlreadyHadGetsItsOwnValuesBack()
        {
            using var host = new Host();
            // A disabled effect with its own values, which the plugin must overwrite while
            // highlighting and restore afterwards.
            var effect = GameObject.Find("Box 0-0").AddComponent<HighlightEffect>();
            effect.enabled = false;
            effect.outline = 0f;
            effect.outlineColor = Color.cyan;
            effect.outlineWidth = 2f;
            effect.outlineVisibility = Visibility.OnlyWhenOccluded;
            effect.glow = 0.5f;
            effect.overlay = 0.25f;
            effect.innerGlow = 0.75f;
            ModConfig.HighlightAlwaysOnTop.Value = true;

            host.Look(host.Level.StorageSlot(0, 0).position);
            Assert.True(effect.enabled && effect.highlighted);
            // While highlighted, outline is 1, width 8 and glow 0, with AlwaysOnTop visibility
            // from the setting.
            Assert.Equal((1f, 8f, Visibility.AlwaysOnTop, 0f), (effect.outline, effect.outlineWidth, effect.outlineVisibility, effect.glow));

            host.Look(host.Level.StorageSlot(0, 1).position);
            // The effect the box already had is kept, not destroyed, when the look moves away.
            Assert.True(effect != null);
            Assert.False(effect.enabled || effect.highlighted);
            Assert.Equal((0f, Color.cyan, 2f, Visibility.OnlyWhenOccluded), (effect.outline, effect.outlineColor, effect.outlineWidth, effect.outlineVisibility));
            Assert.Equal((0.5f, 0.25f, 0.75f), (effect.glow, effect.overlay, effect.innerGlow));
        }

        [Fact]
        public void NothingIsReportedWhileThePlayersInputIsOff()
        {
            using var host = new Host();
            // With player input off, looking at a box gives no text and no outline.
            FirstPersonController.Instance.allowPlayerInput = false;

            host.Look(host.Level.StorageSlot(0, 0).position);

            Assert.Null(host.Text);
            Assert.Equal("", host.Outlined);
        }

        [Fact]
        public void AThrowingHandlerIsLoggedItsOutputDroppedAndTenErrorsAtMost()
        {
            using var host = new Host();
            // A null product entry makes the storage handler throw a NullReferenceException.
            host.Level.Listing.productsData[0] = null;

            // Fifteen frames of failing lookups, yet the log must hold exactly ten error lines and
            // one suppression notice, and the failed handler's text and outline are dropped.
            host.Look(host.Level.StorageSlot(0, 0).position, frames: 15);

            Assert.Null(host.Text);
            Assert.Equal("", host.Outlined);
            string log = host.Log.ToString();
            Assert.Equal(10, Regex.Matches(log, @"\[Error  :Storage Vision\] Storage handler failed: System.NullReferenceException").Count);
            Assert.Single(Regex.Matches(log, @"\(further errors suppressed\)"));
        }
    }
}
