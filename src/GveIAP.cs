using System;
using System.Linq;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The platform store for real-money gold, a component of the game controller. It opens the store
/// with the gold products of MkProductIAP and buys them: a paid purchase is credited to the player
/// through the server and logged; the caller hears whether the gold was credited and, when the
/// store refused, why.
/// </summary>
public class GveIAP : MonoBehaviour
{
    private static readonly MkLog log = new MkLog(typeof(GveIAP));

    private StoreController store;

    private void Awake()
    {
        store = new StoreController(MkProductIAP.AllGoldProducts.Select(x => x.ProductId));
        // The store fills in what it sells and at what price.
        foreach (MkProductIAP product in MkProductIAP.AllGoldProducts)
        {
            ProductMetadata metadata = store.Metadata(product.ProductId);
            product.IsAvailableToPurchase = product.IsLocalized = metadata != null;
            product.LocalizedPrice = metadata?.localizedPriceString;
            product.ISOCurrencyCode = metadata?.isoCurrencyCode;
            product.NominalPrice = metadata?.localizedPrice ?? 0;
        }
    }

    public void Buy(MkProductIAP product, Action<string, bool, PurchaseFailureReason> onBuyGoldDone)
    {
        store.InitiatePurchase(product.ProductId, (productId, success, transactionId, failureReason) =>
        {
            if (!success)
            {
                log.Info("Buy ", productId, " not paid: ", failureReason);
                onBuyGoldDone(productId, false, failureReason);
                return;
            }
            // The server credits the product's gold and bonus to the signed-in player and answers
            // with the player's new balance.
            MkStore.RedeemGold(product, transactionId, status =>
            {
                bool isCredited = status == MkServerStatus.OK;
                if (isCredited)
                {
                    GveAnalytics.LogCurrencyPurchase(product, transactionId);
                }
                else
                {
                    log.Error("Buy ", productId, " paid as ", transactionId, " but not credited: ", status);
                }
                onBuyGoldDone(productId, isCredited, failureReason);
            });
        });
    }
}
