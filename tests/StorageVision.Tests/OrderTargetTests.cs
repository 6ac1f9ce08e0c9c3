/*
 * Tests cover the Order Target highlight mode, where holding an order tray makes the plugin
 * outline the nearest place holding the product the order needs instead of the looked-at box.
 * Cases pick up a tray for Beans and mostly run ten frames so the target is settled before they
 * check which box or shop slot is outlined and whether the game's order arrows, found by the name
 * "OrderArrow", exist.
 */
using UnityEngine;
using Xunit;

namespace StorageVision.Tests
{
    public class OrderTargetTests
    {
        /// <summary>
        /// The product id given to the tray, the same value the pinpointer's currentProductID then
        /// holds.
        /// </summary>
        private const int Beans = 3;

        private static bool ArrowsShown => GameObject.Find("OrderArrow") != null;

        [Fact]
        public void HoldingTheTrayOutlinesTheNearestBoxOfTheProductTheOrderNeeds()
        {
            using var host = new Host();
            ModConfig.HighlightModeEntry.Value = HighlightMode.OrderTarget;
            Vector3 lookedAt = host.Level.StorageSlot(0, 0).position;

            host.Level.PickUpTray(Beans);
            // Shelf 0 stands between the player and the boxes of beans on shelf 1.
            host.Look(lookedAt, frames: 10);
            // From the default position box 1-2 is the nearest beans box, and the game's arrows
            // still show.
            Assert.Equal("Box 1-2", host.Outlined);
            Assert.True(ArrowsShown);

            // Moving the eye to x = -2 makes box 1-0 the nearest one, so the target follows the
            // player's position.
            host.Look(new Vector3(-2f, 1.6f, 0f), lookedAt, frames: 10);
            Assert.Equal("Box 1-0", host.Outlined);

            // With the pinpointer's product cleared to -1, nothing is outlined even though the
            // tray is still held.
            host.Level.Packaging.pinpointerComponent.currentProductID = -1;
            EngineHost.Step(10);
            Assert.Equal("", host.Outlined);

            host.Level.PickUpTray(Beans);
            EngineHost.Step(10);
            // Putting the tray down also clears the outline.
            host.Level.PutDownTray();
            EngineHost.Step();
            Assert.Equal("", host.Outlined);
        }

        [Fact]
        public void HidingTheOrderArrowsKeepsTheOrderTarget()
        {
            using var host = new Host();
            ModConfig.HighlightModeEntry.Value = HighlightMode.OrderTarget;
            ModConfig.HideOrderArrows.Value = true;

            host.Level.PickUpTray(Beans);
            host.Look(host.Level.StorageSlot(0, 0).position, frames: 10);

            Assert.False(ArrowsShown);
            // Hiding the arrows does not clear the pinpointer's product, so the target search
            // still has a product.
            Assert.Equal(Beans, host.Level.Packaging.pinpointerComponent.currentProductID);
            Assert.Equal("Box 1-2", host.Outlined);
        }

        [Fact]
        public void WithTheOptionOffTheGamesArrowsShow()
        {
            using var host = new Host();
            host.Level.PickUpTray(Beans);
            EngineHost.Step();
            Assert.True(ArrowsShown);
        }

        [Fact]
        public void StorageBeforeShopShelvesAndSlotsWithoutStockSkipped()
        {
            using var host = new Host();
            ModConfig.HighlightModeEntry.Value = HighlightMode.OrderTarget;
            // Box 1-0 gets Beans with a last argument of 0 and box 1-2 is given another product,
            // which leaves shop slot 3 as the only place with beans to take.
            host.Level.SetStorage(1, 0, Beans, 0);
            host.Level.SetStorage(1, 2, 4, 5);
            host.Level.SetShopSlot(3, Beans, 5);
            host.Level.PickUpTray(Beans);

            host.Look(new Vector3(-3f, 1.6f, 0f), host.Level.ShopSlot(0).position, frames: 10);
            Assert.Equal("Slot 3", host.Outlined);

            // Farther than the shop slot, but storage comes first.
            host.Level.SetStorage(0, 4, Beans, 1);
            EngineHost.Step(10);
            Assert.Equal("Box 0-4", host.Outlined);
        }

        [Fact]
        public void BothOutlinesTheLookedAtBoxUnlessPickingAnOrder()
        {
            using var host = new Host();
            ModConfig.HighlightModeEntry.Value = HighlightMode.Both;

            host.Look(host.Level.StorageSlot(0, 0).position);
            Assert.Equal("Box 0-0", host.Outlined);

            // In Both mode a held tray takes over from the looked-at box.
            host.Level.PickUpTray(Beans);
            EngineHost.Step(10);
            Assert.Equal("Box 1-2", host.Outlined);
        }
    }
}
