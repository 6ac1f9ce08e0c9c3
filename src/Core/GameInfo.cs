/*
 * Static lookups into the game's ProductListing and LocalizationManager singletons for a product
 * id. Most of them return a fallback (an empty string, 0 or a placeholder name) when the singleton
 * is missing or the id lies outside the array being read. IsValidProduct is the bounds check on
 * productsData that the brand, market price and box size lookups share.
 */
using UnityEngine;

namespace StorageVision.Core
{
    /// <summary>
    /// Reads the game's own product database so the tag can show a product's real
    /// name, brand and prices.
    /// </summary>
    internal static class GameInfo
    {
        public static bool IsValidProduct(int productId)
        {
            var listing = ProductListing.Instance;
            return listing != null && listing.productsData != null &&
                   productId >= 0 && productId < listing.productsData.Length;
        }

        /// <summary>
        /// Builds the localization key from the id, so id 12 looks up "product12"; without a
        /// localization manager it returns "Product 12".
        /// </summary>
        public static string ProductName(int productId)
        {
            var loc = LocalizationManager.instance;
            if (loc == null)
                return $"Product {productId}";

            return loc.GetLocalizationString($"product{productId}");
        }

        public static string ProductBrand(int productId)
        {
            if (!IsValidProduct(productId))
                return string.Empty;
            return ProductListing.Instance.productsData[productId].productBrand;
        }

        /// <summary>
        /// Single-unit market price with tier inflation applied.
        /// </summary>
        public static float MarketPrice(int productId)
        {
            // A tier outside tierInflation leaves the multiplier at 1; a base price of 2.50 with
            // inflation 1.2 gives 3.00.
            if (!IsValidProduct(productId))
                return 0f;

            var listing = ProductListing.Instance;
            var product = listing.productsData[productId];
            float inflation = 1f;
            if (listing.tierInflation != null &&
                product.productTier >= 0 && product.productTier < listing.tierInflation.Length)
            {
                inflation = listing.tierInflation[product.productTier];
            }

            return product.basePricePerUnit * inflation;
        }

        /// <summary>
        /// Checked against productPlayerPricing's own length rather than through IsValidProduct,
        /// because this method reads a different array.
        /// </summary>
        public static float ShelfPrice(int productId)
        {
            var listing = ProductListing.Instance;
            if (listing == null || listing.productPlayerPricing == null ||
                productId < 0 || productId >= listing.productPlayerPricing.Length)
            {
                return 0f;
            }

            return listing.productPlayerPricing[productId];
        }

        public static int MaxItemsPerBox(int productId)
        {
            if (!IsValidProduct(productId))
                return 0;
            return ProductListing.Instance.productsData[productId].maxItemsPerBox;
        }

        /// <summary>
        /// Uses the game's own formatter when it is available; otherwise rounds to cents, so 3.456
        /// becomes "$3.46".
        /// </summary>
        public static string Price(float value)
        {
            var listing = ProductListing.Instance;
            if (listing != null)
                return listing.ConvertFloatToTextPrice(value);
            return "$" + (Mathf.Round(value * 100f) / 100f).ToString("0.00");
        }

        /// <summary>
        /// Gives RGB hex without alpha or a leading '#', so red becomes "FF0000".
        /// </summary>
        public static string Hex(Color c) => ColorUtility.ToHtmlStringRGB(c);
    }
}
