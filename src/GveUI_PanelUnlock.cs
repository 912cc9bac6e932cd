using System;
using Mk.Common;
using Mk.Common.Gve;
using UnityEngine;

/// <summary>
/// Offers the product of the unit being looked at (PanelUnlock: PanelPrice and TextButtonUnlock).
/// Hidden when there is nothing to buy; the unlock button opens the purchase dialog, whose result
/// goes to onUnlockDialogClosed.
/// </summary>
public class GveUI_PanelUnlock : MonoBehaviour
{
    private static readonly MkLog log = new MkLog(typeof(GveUI_PanelUnlock));

    private MkDbGame gameInfo;
    private Action<bool> onUnlockDialogClosed;
    private GveUI_Price price;
    private MkDbProduct product;

    public static GveUI_PanelUnlock Init(GameObject panel, MkDbGame gameInfo, Action<bool> onUnlockDialogClosed)
    {
        var unlock = panel.AddComponent<GveUI_PanelUnlock>();
        unlock.gameInfo = gameInfo;
        unlock.onUnlockDialogClosed = onUnlockDialogClosed;
        unlock.price = GveUI_Price.Init(GveUtil.FindGameObject(panel, "PanelPrice"));
        GveUI_TextButton.InitInstance(GveUtil.FindGameObject(panel, "TextButtonUnlock"), unlock.OnClickUnlock, null);
        unlock.SetProduct(null);
        return unlock;
    }

    private MkDbProduct.Price GetCurrentPrice()
    {
        return product != null ? product.GetPrice(MkDbProduct.GetTPrice(gameInfo)) : null;
    }

    /// <summary>
    /// A null product, as for a unit not sold, an owned product or a free price hides the panel.
    /// </summary>
    public void SetProduct(MkDbProduct product)
    {
        this.product = product;
        var currentPrice = GetCurrentPrice();
        bool isForSale = currentPrice != null && !currentPrice.IsFree
            && MkStore.FindItemInventory(product.ProductId, MkStore.GetItemInventorySnapshot()) == null;
        if (isForSale)
        {
            price.SetPrice(currentPrice);
        }
        gameObject.SetActive(isForSale);
    }

    private void OnClickUnlock()
    {
        var currentPrice = GetCurrentPrice();
        var clientMe = MkLogin.ReadClientMe();
        if (currentPrice == null || currentPrice.IsFree || clientMe == null || !clientMe.IsUserIdSet)
        {
            log.Error("OnClickUnlock canceled, price ", currentPrice, " clientMe ", clientMe);
            return;
        }
        GveUI_DialogPurchase.Create(new GveUI_Dialog.Context(gameObject), clientMe.UserId, product, currentPrice, onUnlockDialogClosed.Invoke);
    }
}
