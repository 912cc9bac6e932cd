// Stands in for Unity IAP (UnityEngine.Purchasing): a store initialised with product ids, listing
// the ones its catalogue (store.json beside the assembly, the prices set in the store's console)
// sells, whose purchases answer unpaid, unless a test's own call has set TestPurchasesSucceed; it
// tells the server stand-in, in the same process, which purchases it answered as paid.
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

        /** The purchases answered as paid, as product id and transaction id */
        private static readonly HashSet<(string, string)> paid = new HashSet<(string, string)>();

        static StoreController() {
            PlayerLoop.Resetting += () => TestPurchasesSucceed = false;
        }

        /** Whether the store answered this purchase as paid, as the platform tells a game's server that checks a receipt. */
        public static bool IsPaid(string productId, string transactionId) {
            lock (paid) {
                return paid.Contains((productId, transactionId));
            }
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
                string transactionId = Guid.NewGuid().ToString();
                lock (paid) {
                    paid.Add((productId, transactionId));
                }
                onResult(productId, true, transactionId, PurchaseFailureReason.None);
            } else {
                onResult(productId, false, null, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}
