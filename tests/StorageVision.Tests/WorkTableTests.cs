/*
 * Tests the text shown when the camera looks at a packing table, driving a Host test level through
 * the Look helper. Each test sets the order, table contents and settings on the level, looks once,
 * then calls EngineHost.Step after each change to re-read host.Text without moving the view. The
 * tests cover item counting, order states, list length, value modes with the weather factor, and
 * aiming and occlusion.
 */
using UnityEngine;
using Xunit;

namespace StorageVision.Tests
{
    public class WorkTableTests
    {
        /// <summary>
        /// An order string is split by pipes into number, shop name, a third field and
        /// underscore-joined product ids; here ids 3 and 3 make the "2x" line, while 5 and 9 make
        /// one line each.
        /// </summary>
        private const string Order17 = "17|Corner Shop|x|3_3_5_9";

        // From beside the wall, at the table's order box (a part under OrderPackaging's box containers).
        private static void LookAtTable(Host host, int table, float eyeX = 3.8f) =>
            host.Look(new Vector3(eyeX, 1.6f, StoreLevel.TableZ(table)),
                host.Level.TablePart(host.Level.Packaging.boxContainersParentOBJ, table).position);

        [Fact]
        public void LookingAtAPackingTableShowsItsOrderWhatIsLeftAndItsValue()
        {
            using var host = new Host();
            host.Level.Packaging.currentOrderIn[1] = Order17;
            host.Level.Packaging.itemsData1 = "3|5|5";

            // Table index 1 is shown as "#2". "Items left" counts all 4 ordered items, not 4 minus
            // 2. Only 2 count as on the table: the one 3 there matches one of the two ordered, and
            // the two 5s are capped at the single 5 ordered.
            LookAtTable(host, 1);

            Assert.Equal("<b>Packing table #2</b>\n" +
                         "<color=#7CFC7C>Order #17</color>  Corner Shop\n" +
                         "Items left: <b>4</b>  <color=#B0B0B0>(2 on table)</color>\n" +
                         "Value: <b><color=#FFD700>$14.54 - $15.66</color></b>\n" +
                         "<size=85%>2x Canned Beans <color=#7CFC7C>(1 on table)</color>\n" +
                         "1x Sparkling Water <color=#7CFC7C>(1 on table)</color>\n" +
                         "1x Tomato Sauce</size>", host.Text);
        }

        [Fact]
        public void CountingRulesRepeatsTheOnTableCapAndIdsThatAreNoProduct()
        {
            using var host = new Host();
            host.Level.Packaging.currentOrderIn[1] = "5|Shop|x|3_3_3_99";
            // Id 99 names no product, so it is left out of both counts. The four 3s on the table
            // are capped at the three ordered.
            host.Level.Packaging.itemsData1 = "3|3|3|3|99";

            LookAtTable(host, 1);
            Assert.Contains("Items left: <b>3</b>  <color=#B0B0B0>(3 on table)</color>", host.Text);
            Assert.Contains("3x Canned Beans <color=#7CFC7C>(3 on table)</color></size>", host.Text);

            // With no valid product id in the order, the list is replaced by "All items packed".
            host.Level.Packaging.currentOrderIn[1] = "6|Shop|x|99_abc";
            EngineHost.Step();
            Assert.EndsWith("Shop\nAll items packed", host.Text);
        }

        [Fact]
        public void NoOrderClosedDepartmentAndTheProductListLength()
        {
            using var host = new Host();
            // The empty entry is not counted, so two orders are waiting.
            host.Level.Packaging.ordersData.AddRange(new[] { "21|A|x|1", "", "22|B|x|2" });

            LookAtTable(host, 2);
            Assert.Equal("<b>Packing table #3</b>\n<color=#FF7070>No order assigned</color>\n" +
                         "<size=85%><color=#B0B0B0>Orders waiting: 2</color></size>", host.Text);

            host.Level.Packaging.isOrderDepartmentActivated = false;
            host.Level.Packaging.currentOrderIn[2] = Order17;
            // With a limit of one line, the other two products fold into a "+2 more products"
            // line.
            ModConfig.WorkTableMaxItemLines.Value = 1;
            EngineHost.Step();
            Assert.StartsWith("<b>Packing table #3</b>\n<color=#B0B0B0>Online order department is closed</color>\n", host.Text);
            Assert.EndsWith("<size=85%>2x Canned Beans\n<color=#B0B0B0>+2 more products</color></size>", host.Text);

            // Zero hides the product list, so the text ends at the value line.
            ModConfig.WorkTableMaxItemLines.Value = 0;
            EngineHost.Step();
            Assert.EndsWith("</color></b>", host.Text);
        }

        [Fact]
        public void ValueModesAndTheBadWeatherFactor()
        {
            using var host = new Host();
            host.Level.Packaging.currentOrderIn[3] = "8|Shop|x|4_4";
            ModConfig.WorkTableMaxItemLines.Value = 0;
            LookAtTable(host, 3);
            const string payout = "Value: <b><color=#FFD700>$58.50 - $63.00</color></b>";
            Assert.EndsWith(payout, host.Text);

            ModConfig.WorkTableValueMode.Value = OrderValueMode.Market;
            EngineHost.Step();
            // Two of id 4 at $9.00 each give the $18.00 market value. The shelf-price value of
            // $25.20 comes from the shop's own prices.
            Assert.EndsWith("Items left: <b>2</b>\nMarket value: $18.00", host.Text);
            ModConfig.WorkTableValueMode.Value = OrderValueMode.ShelfPrice;
            EngineHost.Step();
            Assert.EndsWith("Items left: <b>2</b>\nAt your prices: $25.20", host.Text);
            ModConfig.WorkTableValueMode.Value = OrderValueMode.All;
            EngineHost.Step();
            Assert.EndsWith($"{payout}\nMarket value: $18.00\nAt your prices: $25.20", host.Text);

            ModConfig.WorkTableValueMode.Value = OrderValueMode.Payout;
            host.Level.Data.weatherIndex = 5;
            // Weather index 5 alone leaves the payout unchanged.
            EngineHost.Step();
            Assert.EndsWith(payout, host.Text);

            host.Level.Npcs.orderingExtraCrashOnBadWeather = true;
            EngineHost.Step();
            // The range is tripled: 58.50 × 3 = 175.50 and 63.00 × 3 = 189.00.
            Assert.EndsWith("Value: <b><color=#FFD700>$175.50 - $189.00</color></b> <size=80%>(bad weather x3)</size>", host.Text);

            host.Level.Npcs.orderingExtraCrashOnBadWeather = false;
            // Setting upgrade slot 43 triggers the same tripling without the NPC flag.
            host.Level.Data.GetComponent<UpgradesManager>().extraUpgrades[43] = true;
            EngineHost.Step();
            Assert.Contains("$175.50 - $189.00", host.Text);

            host.Level.Data.weatherIndex = 3;
            EngineHost.Step();
            Assert.EndsWith(payout, host.Text);
        }

        [Fact]
        public void ATableTopFallsBackToTheNearestPivotAndAWallHidesTheTable()
        {
            using var host = new Host();

            // This point is away from any table pivot, and the aim still resolves to the nearest
            // one, table index 3.
            host.Look(new Vector3(3.2f, 1.6f, 3f), new Vector3(5f, 0.9f, 3.4f));
            Assert.StartsWith("<b>Packing table #4</b>", host.Text);

            LookAtTable(host, 0);
            Assert.StartsWith("<b>Packing table #1</b>", host.Text);
            // From x = 2.5 the wall blocks the line of sight, so no text is shown.
            LookAtTable(host, 0, eyeX: 2.5f);
            Assert.Null(host.Text);
        }
    }
}
