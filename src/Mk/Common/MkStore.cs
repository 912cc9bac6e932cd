using System;
using System.Linq;
using Mk.Common.Gve;
using Mk.Common.Server;

namespace Mk.Common {
    /** The store: the server's product catalogue, the user's items, and buying with gold or BP. */
    public static class MkStore {
        private static readonly MkLog log = new MkLog(typeof(MkStore));
        private static readonly MkAtomicBool isUpdating = new MkAtomicBool(false);
        private static MkCloudSync<MkDbProduct> productSnapshot;
        private static MkCloudSync<MkDbItem> itemSnapshot;

        public static MkCloudSync<MkDbProduct> GetProductSnapshot() {
            return productSnapshot;
        }

        public static MkCloudSync<MkDbItem> GetItemInventorySnapshot() {
            return itemSnapshot;
        }

        internal static void SetItemInventorySnapshot(MkCloudSync<MkDbItem> items) {
            itemSnapshot = items;
        }

        public static bool IsProductSnapshotValidNow() {
            MkCloudSync<MkDbProduct> products = productSnapshot;
            return products != null && !products.IsInvalid();
        }

        public static void UpdateStoreProducts(bool force, Action<MkServerStatus> onDone) {
            MkServerHttp.Post("products", null, (status, answer) => {
                if (status == MkServerStatus.OK) {
                    productSnapshot = answer["Products"].ToObject<MkCloudSync<MkDbProduct>>();
                }
                isUpdating.Clear();
                onDone(status);
            });
        }

        /** Brings the products up to date in the background once they are no longer valid. */
        public static void CheckStoreProductsSilent() {
            if (!IsProductSnapshotValidNow() && MkLogin.ReadClientMe() != null && !isUpdating.GetAndSet()) {
                UpdateStoreProducts(false, status => log.Debug("CheckStoreProductsSilent ", status));
            }
        }

        public static MkDbProduct FindProduct(string productId, MkCloudSync<MkDbProduct> products) {
            return products != null ? products.Data.FirstOrDefault(x => x.ProductId == productId) : null;
        }

        public static MkDbItem FindItemInventory(string productId, MkCloudSync<MkDbItem> items) {
            return items != null ? items.Data.FirstOrDefault(x => x.ProductId == productId) : null;
        }

        /** Credits the gold of a pack the platform store has been paid for; the user comes back with the answer. */
        public static void RedeemGold(MkProductIAP product, string transactionId, Action<MkServerStatus> onDone) {
            MkServerHttp.Post("redeemGold", new { product.ProductId, TransactionId = transactionId }, MkServerHttp.StatusOnly(onDone));
        }

        /** Pays the price in gold or else in BP, logged; the user and the items come back with the answer. */
        public static void BuyProduct(MkDbProduct product, MkDbProduct.Price price, bool withGold, Action<MkServerStatus, string> onDone) {
            MkServerHttp.Post("buyProduct", new { product.ProductId, price.Gold, price.Silver, WithGold = withGold }, (status, answer) => {
                if (status == MkServerStatus.OK) {
                    GveAnalytics.LogEventProductPurchase(product, price, withGold);
                }
                onDone(status, product.ProductId);
            });
        }
    }
}
