/*
 * Lists the purchasable gold products as buttons in a dialog and runs an in-app purchase when one
 * is clicked. Create queues a main-thread action that instantiates the prefab under the canvas and
 * hands it the context, the close callback and the purchase controller. Start then builds one row
 * per product and registers a back handler. A purchase shows a wait cursor until the result
 * callback arrives. On success that callback plays a sound, and unless the user cancelled it shows
 * an OK dialog whose closing also closes this one.
 */
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class GveUI_DialogBuyGold : MonoBehaviour
{
    private static readonly MkLog log = new MkLog(typeof(GveUI_DialogBuyGold));

    private const bool DbgForceAuthError = false;

    private GveUI_Dialog.Context context;
    private GveUI_Dialog.OnDialogClosed onDialogClosed;

    private GveIAP IAPController;
    private GameObject panelWaitCursor;

    private GveUI_TextButton TextButtonClose;
    private GameObject PanelProducts;

    private GveGameController onBackController;

    public static void Create(GveUI_Dialog.Context context, GveUI_Dialog.OnDialogClosed onDialogClosed)
    {
        GveGameController.QueueUnityMainThreadActionStatic(new MkLogin.MkUnityQueuedAction(() =>
        {
            if (!context.TopCanvas.isActiveAndEnabled) {
                throw new System.InvalidOperationException("Create purchase dialog, Canvas is not active");
            }

            var instance = GveGameController.GetUIInstance("Panel/PanelDialogBuyGold");
            instance.transform.SetParent(context.TopCanvas.gameObject.transform, false);

            var dialog = instance.AddComponent<GveUI_DialogBuyGold>();
            dialog.context = context;
            dialog.onDialogClosed = onDialogClosed;
            dialog.IAPController = GveGameController.GetGameController().IAPController;
        }));
    }

    void Start()
    {
        TextButtonClose = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(gameObject, "TextButtonClose"), OnClose, null);
        PanelProducts = GveUtil.FindGameObject(gameObject, "PanelProducts");

        panelWaitCursor = GveUI_Login.SpinWaitCursor.FindAndInit(gameObject);

        GveUtil.DestroyChildren(PanelProducts.transform);
        // Products that are not available to buy, or that lack localized data, get no row.
        foreach (var product in MkProductIAP.AllGoldProducts) {
            if (!product.IsAvailableToPurchase || !product.IsLocalized)
                continue;

            var instance = GveGameController.GetUIInstance("Panel/PanelCurrencyProduct");
            instance.transform.SetParent(PanelProducts.transform, false);

            var TextProduct = GveUtil.FindComponent<Text>(instance, "TextProduct");
            var TextDiscount = GveUtil.FindComponent<Text>(instance, "TextDiscount");
            var TextPrice = GveUtil.FindComponent<Text>(instance, "TextPrice");
            // Each button's lambda captures its own copy, so each button buys its own product.
            var buttonProduct = product;
            var TextButtonBuy = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(instance, "TextButtonBuy"), () => OnBuy(buttonProduct), null);

            TextProduct.text = GveUI.IntToUI(product.Gold);
            TextDiscount.text = product.Bonus + " Extra!";
            // The bonus label shows only when Bonus is positive.
            TextDiscount.gameObject.SetActive(product.Bonus > 0);

            TextPrice.text = product.LocalizedPrice;
        }

        onBackController = GveGameController.GetGameController();
        if (onBackController != null) {
            onBackController.OnBackHandlerAdd(OnBack);
        }
    }

    private bool OnBack()
    {
        OnClose();
        return true;
    }

    private void OnBuy(MkProductIAP product) {
        log.Info("OnBuy ", product);
        panelWaitCursor.SetActive(true);

        IAPController.Buy(product, OnBuyGoldDone);
    }

    private void OnBuyGoldDone(string productId, bool success, PurchaseFailureReason failureReason) {
        log.Info("OnBuyGoldDone ", productId, " success ", success);
        // Hiding the cursor is queued to the Unity main thread, while the sound and the follow-up
        // dialog are started directly from here.
        GveGameController.QueueUnityMainThreadActionStatic(new MkLogin.MkUnityQueuedAction(() =>
        {
            panelWaitCursor.SetActive(false);
        }));

        if (success) {
            GveGameController.SoundPlayGeneral("AcquireGold", 0);
        }

        // A user cancel leaves this dialog open with no message. Success or any other failure
        // shows a message dialog, and closing that dialog also closes this one.
        if (success || failureReason != PurchaseFailureReason.UserCancelled) {
            GveUI_Dialog.CreateOk(context, isOk => OnClose(), success ? Mks.BuyGoldSuccess : Mks.ErrorTryAgainLater);
        }
        else {
            // user clicked on cancel dialog, dont bother
        }
    }

    private void OnClose() {
        // Destroy takes effect at the end of the frame, so the lines below still run. The callback
        // is cleared after its single call, so a repeated OnClose does not report again.
        Object.Destroy(gameObject);
        if (onDialogClosed != null) {
            onDialogClosed(true);
            onDialogClosed = null;
        }

        // Unregistering keeps the back key from reaching a destroyed dialog.
        if (onBackController != null) {
            onBackController.OnBackHandlerRemove(OnBack);
            onBackController = null;
        }
    }
}
