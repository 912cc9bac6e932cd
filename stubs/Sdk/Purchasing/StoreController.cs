// Stands in for Unity IAP (UnityEngine.Purchasing): a store initialised with product ids whose
// purchases answer unpaid, unless a test's own call has set TestPurchasesSucceed.
using System;
using System.Collections.Generic;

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
