/*
 * Builds the HUD text for the packing table the player's look ray points at. TryHandle finds the
 * table index from the ray hits, first by matching a table part in the hit's hierarchy and then by
 * the nearest item spawn pivot around the first solid hit. It reads that table's order string and
 * on-table item string from OrderPackaging and hands both to BuildOrderText, which counts needed
 * and placed products using the shared StringBuilder, lists and dictionaries. Every input that
 * affects the text is stored after a build, and while all of them stay equal the previous string
 * is returned without rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using StorageVision.Core;
using UnityEngine;

namespace StorageVision.Handlers
{
    /// <summary>
    /// Which packing table the player is looking at, and the order that's on it:
    /// products and amounts, what's already on the table, the order's value and a numbered list of items.
    ///
    /// Order format (OrderPackaging.currentOrderIn[t]):
    /// "index|shopName|...|id_id_id_..." - each product id counts as one item.
    /// </summary>
    internal sealed class WorkTableHandler : ILookHandler
    {
        /// <summary>
        /// Grey used for secondary notes throughout the text.
        /// </summary>
        private const string Muted = "#B0B0B0";

        // Payout range is the market value times 3.25x-3.5x; tripled during bad weather with the perk.
        private const float PayoutMinFactor = 3.25f;
        /// <summary>
        /// Example: a market total of 100 gives a value range of 325 to 350, or 975 to 1050 when
        /// WeatherFactor returns 3.
        /// </summary>
        private const float PayoutMaxFactor = 3.5f;
        private const float BadWeatherFactor = 3.0f;
        /// <summary>
        /// In WeatherFactor, a weatherIndex at or above this value counts as bad weather.
        /// </summary>
        private const int BadWeatherIndex = 4;
        /// <summary>
        /// Index into the upgrades manager's extraUpgrades array; it is checked against the array
        /// length before use.
        /// </summary>
        private const int BadWeatherPerk = 43;

        // If the ray misses the tables on the way through, take the nearest of the
        // item spawn pivots - but only within this radius around the first solid hit.
        private const float ProximityRadius = 1.3f;
        /// <summary>
        /// TableFromHierarchy inspects the hit object and at most seven of its ancestors.
        /// </summary>
        private const int MaxHierarchyDepth = 8;

        /// <summary>
        /// Working buffers shared by every build; each is cleared before use, so contents from one
        /// build never carry into the next.
        /// </summary>
        private readonly StringBuilder _sb = new StringBuilder(512);
        /// <summary>
        /// Filled twice per build: first with the order's ids, then overwritten with the table's
        /// ids once _needed and _distinct already hold the order counts.
        /// </summary>
        private readonly List<int> _orderItems = new List<int>();
        private readonly List<int> _distinct = new List<int>();
        private readonly Dictionary<int, int> _needed = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _onTable = new Dictionary<int, int>();

        /// <summary>
        /// Cache keys for the last built text; _lastText stays null until the first build, which
        /// forces that build.
        /// </summary>
        private int _lastTable = -1;
        private string _lastOrder;
        private string _lastTableItems;
        private bool _lastActive;
        private int _lastWaiting = -1;
        private float _lastWeatherFactor = -1f;
        private OrderValueMode _lastMode;
        private int _lastMaxLines = -1;
        private string _lastText;

        public string Name => "WorkTable";
        public bool Enabled => ModConfig.WorkTableEnabled.Value;

        public bool TryHandle(LookContext context, out string text, out GameObject highlightTarget)
        {
            text = null;
            highlightTarget = null;

            OrderPackaging packaging = OrderPackaging.Instance;
            if (packaging == null || packaging.currentOrderIn == null) return false;

            int table = FindLookedAtTable(context, packaging);
            // Rejects both the not-found result (-1) and any index beyond the order array.
            if (table < 0 || table >= packaging.currentOrderIn.Length) return false;

            // Null entries become empty strings, so they compare equal in the cache check and fall
            // into the "No order assigned" branch.
            string order = packaging.currentOrderIn[table] ?? "";
            string items = TableItemsData(packaging, table) ?? "";
            bool active = packaging.isOrderDepartmentActivated;
            // The waiting count is part of the cache key because the no-order text displays it.
            int waiting = CountWaitingOrders(packaging);
            float weatherFactor = WeatherFactor();
            OrderValueMode mode = ModConfig.WorkTableValueMode.Value;
            int maxLines = ModConfig.WorkTableMaxItemLines.Value;

            // Recompute only when something changes.
            if (_lastText != null && table == _lastTable && order == _lastOrder && items == _lastTableItems
                && active == _lastActive && waiting == _lastWaiting && weatherFactor == _lastWeatherFactor
                && mode == _lastMode && maxLines == _lastMaxLines)
            {
                text = _lastText;
                return true;
            }

            // Resets the shared builder; BuildOrderText appends to the same instance.
            _sb.Length = 0;
            // Tables are shown 1-based, so index 0 reads as #1.
            _sb.Append("<b>Packing table #").Append(table + 1).Append("</b>\n");

            if (!active)
                _sb.Append("<color=").Append(Muted).Append(">Online order department is closed</color>\n");

            string[] parts = order.Split('|');
            // With fewer than four fields the id list at parts[3] is absent, so the order cannot
            // be read.
            if (order.Length == 0 || parts.Length < 4)
            {
                _sb.Append("<color=#FF7070>No order assigned</color>");
                _sb.Append("\n<size=85%><color=").Append(Muted).Append(">Orders waiting: ").Append(waiting).Append("</color></size>");
            }
            else
            {
                BuildOrderText(parts, items, mode, maxLines, weatherFactor);
            }

            _lastTable = table;
            _lastOrder = order;
            _lastTableItems = items;
            _lastActive = active;
            _lastWaiting = waiting;
            _lastWeatherFactor = weatherFactor;
            _lastMode = mode;
            _lastMaxLines = maxLines;
            _lastText = _sb.ToString();
            text = _lastText;
            return true;
        }

        private void BuildOrderText(string[] parts, string tableItems, OrderValueMode mode, int maxLines, float weatherFactor)
        {
            // parts[0] is shown as the order number and parts[1] after it; parts[2] is not used.
            _sb.Append("<color=#7CFC7C>Order #").Append(parts[0]).Append("</color>  ").Append(parts[1]).Append('\n');

            // ParseIds drops non-numeric and invalid product ids, so they add nothing to counts or
            // prices.
            ParseIds(parts[3], '_', _orderItems);
            _needed.Clear();
            _distinct.Clear();
            float marketTotal = 0f;
            float shelfTotal = 0f;
            // Example: ids 5_5_7 give _needed {5:2, 7:1} and _distinct [5, 7] in first-seen order,
            // and the prices of product 5 are added twice.
            foreach (int id in _orderItems)
            {
                if (!_needed.ContainsKey(id))
                {
                    _needed[id] = 0;
                    _distinct.Add(id);
                }
                _needed[id]++;
                marketTotal += GameInfo.MarketPrice(id);
                shelfTotal += GameInfo.ShelfPrice(id);
            }

            _onTable.Clear();
            // Table items are separated by '|', unlike the '_' used inside the order.
            ParseIds(tableItems, '|', _orderItems);
            int done = 0;
            foreach (int id in _orderItems)
            {
                _onTable.TryGetValue(id, out int count);
                _onTable[id] = count + 1;
            }
            // Placed items count only up to the needed amount and only for products in the order;
            // e.g. a table of 5|5|5|9 against the order above gives done = 2.
            foreach (int id in _distinct)
                if (_onTable.TryGetValue(id, out int count))
                    done += Mathf.Min(count, _needed[id]);

            int total = 0;
            foreach (int id in _distinct) total += _needed[id];
            // Zero occurs when no order id parsed as a valid product.
            if (total == 0)
            {
                _sb.Append("All items packed");
                return;
            }

            _sb.Append("Items left: <b>").Append(total).Append("</b>");
            if (done > 0) _sb.Append("  <color=").Append(Muted).Append(">(").Append(done).Append(" on table)</color>");
            _sb.Append('\n');

            if (mode == OrderValueMode.Payout || mode == OrderValueMode.All)
            {
                float min = marketTotal * PayoutMinFactor * weatherFactor;
                float max = marketTotal * PayoutMaxFactor * weatherFactor;
                _sb.Append("Value: <b><color=#FFD700>").Append(GameInfo.Price(min)).Append(" - ").Append(GameInfo.Price(max)).Append("</color></b>");
                // weatherFactor is either 1 or 3, so this note appears exactly when the range was
                // tripled.
                if (weatherFactor > 1f) _sb.Append(" <size=80%>(bad weather x3)</size>");
                _sb.Append('\n');
            }
            if (mode == OrderValueMode.Market || mode == OrderValueMode.All)
                _sb.Append("Market value: ").Append(GameInfo.Price(marketTotal)).Append('\n');
            if (mode == OrderValueMode.ShelfPrice || mode == OrderValueMode.All)
                _sb.Append("At your prices: ").Append(GameInfo.Price(shelfTotal)).Append('\n');

            // A limit of zero or less turns the product list off.
            if (maxLines > 0)
            {
                _sb.Append("<size=85%>");
                int shown = 0;
                // Products are listed in first-seen order, up to maxLines distinct ones; the rest
                // are summarised in one count line.
                foreach (int id in _distinct)
                {
                    if (shown >= maxLines) break;
                    _sb.Append(_needed[id]).Append("x ").Append(GameInfo.ProductName(id));
                    if (_onTable.TryGetValue(id, out int count) && count > 0)
                        _sb.Append(" <color=#7CFC7C>(").Append(Mathf.Min(count, _needed[id])).Append(" on table)</color>");
                    _sb.Append('\n');
                    shown++;
                }
                if (_distinct.Count > shown)
                    _sb.Append("<color=").Append(Muted).Append(">+").Append(_distinct.Count - shown).Append(" more products</color>\n");
                // The list's last newline goes before the closing tag, which would otherwise sit alone on an empty bottom line.
                _sb.Length--;
                _sb.Append("</size>");
            }

            // When no list was written, this drops the newline left by the last value line or the
            // "Items left" line; after a list the text already ends in the closing size tag.
            if (_sb.Length > 0 && _sb[_sb.Length - 1] == '\n') _sb.Length--;
        }

        private static void ParseIds(string data, char separator, List<int> result)
        {
            result.Clear();
            // Null or empty data leaves the list empty.
            if (string.IsNullOrEmpty(data)) return;
            foreach (string part in data.Split(separator))
                if (int.TryParse(part, out int id) && GameInfo.IsValidProduct(id)) result.Add(id);
        }

        /// <summary>
        /// Only tables 0 to 3 have item fields; any other index reads as having no items.
        /// </summary>
        private static string TableItemsData(OrderPackaging packaging, int table)
        {
            switch (table)
            {
                case 0: return packaging.itemsData0;
                case 1: return packaging.itemsData1;
                case 2: return packaging.itemsData2;
                case 3: return packaging.itemsData3;
                default: return "";
            }
        }

        private static int CountWaitingOrders(OrderPackaging packaging)
        {
            int count = 0;
            // Counts only non-empty entries; a missing array counts as zero.
            if (packaging.ordersData != null)
                foreach (string order in packaging.ordersData)
                    if (!string.IsNullOrEmpty(order)) count++;
            return count;
        }

        private static float WeatherFactor()
        {
            GameData data = GameData.Instance;
            if (data == null || data.weatherIndex < BadWeatherIndex) return 1f;

            // The perk comes from the NPC manager flag first, and the upgrades array is consulted
            // only when that flag is unset or the manager is absent.
            bool perk = (NPC_Manager.Instance != null && NPC_Manager.Instance.orderingExtraCrashOnBadWeather);
            if (!perk)
            {
                UpgradesManager upgrades = data.GetComponent<UpgradesManager>();
                if (upgrades != null && upgrades.extraUpgrades != null && upgrades.extraUpgrades.Length > BadWeatherPerk)
                    perk = upgrades.extraUpgrades[BadWeatherPerk];
            }
            return perk ? BadWeatherFactor : 1f;
        }

        /// <summary>
        /// Which packaging table (0-3) the look ray is targeting: walk the hits (skipping the
        /// player's own colliders) and check each hit's parents for a table part; at the first
        /// non-trigger hit that isn't one, fall back to the nearest table around the hit point.
        /// </summary>
        private static int FindLookedAtTable(LookContext context, OrderPackaging packaging)
        {
            Transform local = context.LocalPlayer.transform;
            for (int i = 0; i < context.AllHitCount; i++)
            {
                RaycastHit hit = context.AllHits[i];
                // Hits on the local player's own colliders are skipped, so the player's body
                // neither blocks nor selects a table.
                if (hit.collider == null || hit.transform.IsChildOf(local)) continue;

                int table = TableFromHierarchy(hit.transform, packaging);
                if (table >= 0) return table;

                // Trigger volumes are passed through, but the first solid hit that is not a table
                // part ends the search, and the proximity check decides from that hit point.
                if (!hit.collider.isTrigger) return TableFromProximity(hit.point, packaging);
            }
            return -1;
        }

        private static int TableFromHierarchy(Transform t, OrderPackaging packaging)
        {
            Transform cameras = packaging.interactableCamerasParentOBJ != null
                ? packaging.interactableCamerasParentOBJ.transform : null;
            Transform crates = packaging.boxContainersParentOBJ != null
                ? packaging.boxContainersParentOBJ.transform : null;
            Transform spawns = packaging.itemSpawnPivotsParentOBJ != null
                ? packaging.itemSpawnPivotsParentOBJ.transform : null;
            Transform tables = packaging.tablesCanvasesParentOBJ != null
                ? packaging.tablesCanvasesParentOBJ.transform : null;

            for (int depth = 0; t != null && depth < MaxHierarchyDepth; depth++, t = t.parent)
            {
                // An OrderPackagingReference component marks a table part directly, and that
                // object's position among its siblings is used as the table index.
                if (t.GetComponent<OrderPackagingReference>() != null) return t.GetSiblingIndex();

                Transform parent = t.parent;
                // Children of these four parents are read in table order: the child's sibling
                // index is taken as the table index.
                if (parent != null && (parent == cameras || parent == crates || parent == spawns || parent == tables))
                    return t.GetSiblingIndex();
            }
            return -1;
        }

        /// <summary>Nearest of the item spawn pivots within ProximityRadius.</summary>
        private static int TableFromProximity(Vector3 point, OrderPackaging packaging)
        {
            if (packaging.itemSpawnPivotsParentOBJ == null) return -1;
            Transform spawns = packaging.itemSpawnPivotsParentOBJ.transform;

            int best = -1;
            // Starting at the radius squared means only pivots strictly closer than 1.3 units
            // qualify.
            float bestSqr = ProximityRadius * ProximityRadius;
            for (int i = 0; i < spawns.childCount; i++)
            {
                Vector3 delta = spawns.GetChild(i).position - point;
                // Height is ignored, so only horizontal distance counts; e.g. a pivot 1.0 away on
                // x and 0.5 on z gives 1.25, which is below 1.69 and accepted whatever its
                // vertical offset.
                delta.y = 0f;
                float sqr = delta.sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = i; }
            }
            // The child index of the nearest pivot serves as the table index, or -1 when no pivot
            // is within range.
            return best;
        }
    }
}
