// Stands in for Unity IAP (UnityEngine.Purchasing): a store initialised with product ids, listing
// the ones its catalogue (store.json beside the assembly, the prices set in the store's console)
// sells, whose purchases answer unpaid, unless a test's own call has set TestPurchasesSucceed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine.Purchasing {
    public enum PurchaseFailureReason {
        /** No failure: the purchase was paid. */
        None,
        ProductUnavailable,
        PaymentDeclined,
        UserCancelled
    }

    /** Answers a purchase: the product, whether it was paid, its transaction id when paid, else why it failed. */
    public delegate void PurchaseResult(string productId, bool success, string transactionId, PurchaseFailureReason failureReason);

    /** The store's listing of a product, in the player's currency. */
    public class ProductMetadata {
        public string localizedPriceString { get; set; }
        public string isoCurrencyCode { get; set; }
        public decimal localizedPrice { get; set; }
    }

    public class StoreController {
        /** Set only by a test's own call: purchases of known products are then paid. PlayerLoop.Reset clears it. */
        public static bool TestPurchasesSucceed { get; set; }

        static StoreController() {
            PlayerLoop.Resetting += () => TestPurchasesSucceed = false;
        }

        private readonly HashSet<string> productIds;

        public StoreController(IEnumerable<string> productIds) {
            this.productIds = new HashSet<string>(productIds);
        }

        /** The listing of a product the store was initialised with, or null when the catalogue does not sell it. */
        public ProductMetadata Metadata(string productId) {
            var catalogue = JsonSerializer.Deserialize<Dictionary<string, ProductMetadata>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "store.json")));
            return productIds.Contains(productId) ? catalogue.GetValueOrDefault(productId) : null;
        }

        /** Answers at once: an unknown product is unavailable; a known one is declined, unpaid, unless TestPurchasesSucceed is set. */
        public void InitiatePurchase(string productId, PurchaseResult onResult) {
            if (!productIds.Contains(productId)) {
                onResult(productId, false, null, PurchaseFailureReason.ProductUnavailable);
            } else if (TestPurchasesSucceed) {
                onResult(productId, true, Guid.NewGuid().ToString(), PurchaseFailureReason.None);
            } else {
                onResult(productId, false, null, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}
