/*
 * Turns the storage-shelf slot under the crosshair into an outline target and, when enabled, a
 * rich-text HUD line. TryHandle climbs from the hit slot two parents up to the shelf's
 * Data_Container, reads that slot's product and amount pair, and formats the name, how full the
 * box is and the prices. The last result and every input to it are kept in fields, so a steady
 * look reuses one string until something changes.
 */
using System.Text;
using StorageVision.Core;
using UnityEngine;

namespace StorageVision.Handlers
{
    internal sealed class StorageShelfHandler : ILookHandler
    {
        // Muted text colour for secondary info.
        private static readonly string Muted = "#B0B0B0";

        private readonly StringBuilder _sb = new StringBuilder(256);

        // Cached text. It is only rebuilt when the box or anything that feeds the text changes.
        private Data_Container _lastContainer; // game type: per-shelf product and amount data ([2g]=productID, [2g+1]=amount)
        private int _lastSlot = -1;
        private int _lastProduct = int.MinValue;
        private int _lastAmount = int.MinValue;
        private float _lastShelfPrice = -1f;
        private float _lastMarketPrice = -1f;
        private bool _lastPanelVisible;
        private bool _lastShowPrices;
        private string _lastText;

        public string Name { get { return "Storage"; } }

        /// <summary>
        /// True if either feature is on, so the runner still calls TryHandle for the outline while
        /// the amount text is switched off.
        /// </summary>
        public bool Enabled { get { return ModConfig.StorageEnabled.Value || ModConfig.HighlightEnabled.Value; } }

        public bool TryHandle(LookContext context, out string text, out GameObject highlightTarget)
        {
            text = null;
            highlightTarget = null;
            if (!context.HasInteractableHit) return false;

            Transform hit = context.InteractableHit.transform;
            InteractableContainer container = hit.GetComponent<InteractableContainer>();
            // Only plain storage slots pass: manufacturing containers are excluded, and the data
            // lookup below needs a grandparent to exist.
            if (container == null || !container.isStorageShelf || container.isManufacturing || hit.parent == null || hit.parent.parent == null) return false;

            Data_Container data = hit.parent.parent.GetComponent<Data_Container>(); // per-shelf product and amount data
            if (data == null || data.productInfoArray == null) return false;

            // The slot's sibling index picks its pair: slot 3 reads info[6] as product and info[7]
            // as amount, and is rejected unless info.Length is at least 8.
            int slot = hit.GetSiblingIndex();
            int[] info = data.productInfoArray;             // game data: [2g] = productID, [2g+1] = amount
            if (slot * 2 + 1 >= info.Length) return false;

            int productId = info[slot * 2];
            int amount = info[slot * 2 + 1];

            // Outline the box in this slot.
            if (hit.childCount > 0) highlightTarget = hit.GetChild(0).gameObject;

            // Returning true with null text still passes the outline target and stops the runner's
            // handler loop before any later handler runs.
            if (!ModConfig.StorageEnabled.Value) return true;

            bool valid = GameInfo.IsValidProduct(productId);
            float shelf = valid ? GameInfo.ShelfPrice(productId) : 0f;
            float market = valid ? GameInfo.MarketPrice(productId) : 0f;
            bool showPrices = ModConfig.StorageShowPrices.Value;

            // Reuse cached text while the box and everything that feeds it are unchanged.
            if (_lastText != null && data == _lastContainer && slot == _lastSlot && productId == _lastProduct
                && amount == _lastAmount && shelf == _lastShelfPrice && market == _lastMarketPrice
                && context.GamePanelVisible == _lastPanelVisible && showPrices == _lastShowPrices)
            {
                // Every input to the text, including both settings and the panel visibility, is in
                // the check above, so any change forces a rebuild.
                text = _lastText;
                return true;
            }

            _sb.Length = 0;
            if (!valid)
            {
                _sb.Append("<color=").Append(Muted).Append(">Empty storage slot</color>");
            }
            else
            {
                // Name and brand are added only when the game's panel isn't centered and visible;
                // otherwise that panel already shows them.
                if (!context.GamePanelVisible)
                {
                    _sb.Append("<b>").Append(GameInfo.ProductName(productId)).Append("</b>");
                    string brand = GameInfo.ProductBrand(productId);
                    if (!string.IsNullOrEmpty(brand)) _sb.Append("  <size=80%><color=").Append(Muted).Append('>').Append(brand).Append("</color></size>");
                    _sb.Append("\n");
                }

                if (amount < 0)
                {
                    _sb.Append("<color=").Append(Muted).Append(">No box (slot labeled for this product)</color>");
                }
                else
                {
                    int max = GameInfo.MaxItemsPerBox(productId);
                    // Empty is red, full is green and anything else is white. With a max of 20,
                    // amount 0 is red, 20 or more is green and 12 is white; a max of 0 never
                    // counts as full.
                    string color = amount == 0 ? "#FF7070" : (max > 0 && amount >= max ? "#7CFC7C" : "#FFFFFF");
                    _sb.Append("Box: <b><color=").Append(color).Append('>').Append(amount).Append("</color></b>");
                    if (max > 0) _sb.Append(" / ").Append(max);
                }

                if (showPrices)
                {
                    _sb.Append("\n<size=85%>Your price ").Append(GameInfo.Price(shelf))
                       .Append("  <color=").Append(Muted).Append(">Market ").Append(GameInfo.Price(market)).Append("</color></size>");
                }
            }

            // Stored after building so the next call can compare against exactly these inputs.
            _lastContainer = data;
            _lastSlot = slot;
            _lastProduct = productId;
            _lastAmount = amount;
            _lastShelfPrice = shelf;
            _lastMarketPrice = market;
            _lastPanelVisible = context.GamePanelVisible;
            _lastShowPrices = showPrices;
            _lastText = _sb.ToString();

            text = _lastText;
            return true;
        }
    }
}
