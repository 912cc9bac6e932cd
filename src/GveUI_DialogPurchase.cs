/*
 * Shows one product with a given price in gold and silver, the player's balance after buying, and
 * buttons to buy with either currency or to buy more gold. Create hands its construction to
 * GveGameController.QueueUnityMainThreadActionStatic and sets the context, user id, product, price
 * and callback fields right after AddComponent; Unity's Start runs later and reads them to fill
 * the view. A buy button shows the wait cursor and calls MkStore.BuyProduct. OnPurchaseDone plays
 * a sound on success and shows an OK dialog with the outcome, and closing that dialog calls
 * OnClose. GetProductDetail and GetProductIcon are static, so the products dialog reuses them for
 * its panels.
 */
using System;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using Mk.Common.Json;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// A dialog which shows a Product and a Buy or Upgrade buttons (depending on whether you already owns it), and
/// Buy/Upgrade using Gold and Silver.
///   * Gold: Available balance; Purchase price; Balance after Purchase/Upgrade;
///       Conditionally enabled Purchase/Upgrade buttom; conditionally enabled Purchase Gold link.
///   * Silver: same as for Gold.
/// Purchasing updated Client Me March on back to the source screen (e.g., Unit selection dialog), and show
/// again.
/// 
/// Show as Open/Close, and not as Selectable to reduce complexity, i.e., now it is open/closed/owned.
/// 
/// HierarchyRoot/PanelDialogPurchase
/// </summary>
public class GveUI_DialogPurchase : MonoBehaviour {
  private static readonly MkLog log = new MkLog(typeof(GveUI_DialogPurchase));

  private GveUI_Dialog.Context context;
  private GveUI_Dialog.OnDialogClosed onDialogClosed;
  /// <summary>
  /// User id captured at creation; RefreshCurrency updates balances only while the client user
  /// still has this id.
  /// </summary>
  private long myUserId;
  private MkDbProduct product;
  /// <summary>
  /// Price passed in by the caller and never re-read here, so costs and balances use the price the
  /// caller computed.
  /// </summary>
  private MkDbProduct.Price price;

  private GameObject panelWaitCursor;
  private GveUI_TextButton TextButtonClose;
  private GveUI_TextButton UnlockGold;
  private Text TextGoldAvailable;
  private Text TextGoldBalance;
  private GveUI_TextButton UnlockSilver;
  private Text TextSilverAvailable;
  private Text TextSilverBalance;
  private GveGameController onBackController;

  /// <summary>
  /// All assignments happen inside the queued delegate, after AddComponent and before Start,
  /// because Start needs product and price. If the top canvas is not active and enabled when the
  /// delegate runs, it throws and no dialog is built.
  /// </summary>
  public static void Create(
      GveUI_Dialog.Context context,
      long myUserId,
      MkDbProduct product,
      MkDbProduct.Price price,
      GveUI_Dialog.OnDialogClosed onDialogClosed)
  {
    GveGameController.QueueUnityMainThreadActionStatic(delegate {
      if (!context.TopCanvas.isActiveAndEnabled) {
        throw new InvalidOperationException(
            "Create purchase dialog, Canvas is not active");
      }
      GameObject o = GveGameController.GetUIInstance("Panel/PanelDialogPurchase");
      o.transform.SetParent(context.TopCanvas.gameObject.transform, false);
      GveUI_DialogPurchase dialog = o.AddComponent<GveUI_DialogPurchase>();
      dialog.context = context;
      dialog.myUserId = myUserId;
      dialog.product = product;
      dialog.price = price;
      dialog.onDialogClosed = onDialogClosed;
    });
  }  

  /// <summary>
  /// Returns the summary text for a product, or null, which callers treat as a signal to hide the
  /// text. A Skill product must hold exactly one inventory entry whose game object is an MkSkill;
  /// any other shape logs an error and returns null, as do types without a case.
  /// </summary>
  public static string GetProductDetail(MkDbProduct product) {
    switch (product.ItemType) {
    case MkDbProduct.MkDbItemType.Character:
      MkCharacter baseCharacter = product.GetBaseCharacter();
      return baseCharacter.UIName;
    case MkDbProduct.MkDbItemType.Skill:
      MkGameObject skillGameObject = product.Inventory.Count == 1 ?
          product.Inventory[0].Id.GameObject : null;
      if (skillGameObject is MkSkill) {
        MkSkill skill = (MkSkill)skillGameObject;
        // The description from the out parameter is not used; only the returned skill text is.
        return GveUI_PanelSkillInfo.GetSkillText(skill, 0, out MkUIString desc);
      } else {
        log.Error("Start Skill product ", product, " invalid skillGameObject ",
            skillGameObject);
        return null;
      }
    case MkDbProduct.MkDbItemType.Boost:
      return Mks.ProductDetailBoost.V;
    default:
      log.Error("GetProductDetail TODO ItemTtype ", product.ItemType, " ", product);
      return null;
    }
  }

  /// <summary>
  /// Returns the icon for a product, or null, which callers use to hide the icon; Skill products
  /// never get one here.
  /// </summary>
  public static Sprite GetProductIcon(MkDbProduct product) {
    switch (product.ItemType) {
    case MkDbProduct.MkDbItemType.Character:
      MkCharacter baseCharacter = product.GetBaseCharacter();
      return GveGame.GetIconImage(baseCharacter);
    case MkDbProduct.MkDbItemType.Skill:
      return null;
    case MkDbProduct.MkDbItemType.Boost:
      return GveGame.GetUISpriteCached("Icons/Products/BP_Boost");
    default:
      log.Error("GetProductIcon TODO ItemTtype ", product.ItemType, " ", product);
      return null;
    }
  }

  /// <summary>
  /// Runs after Create's delegate has set the fields. The summary panel is hidden when the product
  /// has no detail text, and the icon panel when it has no icon.
  /// </summary>
  private void Start() {
    TextButtonClose = GveUI_TextButton.InitInstance(
        GveUtil.FindGameObject(gameObject, "TextButtonClose"),
        OnClose);
    GameObject PanelPurchaseSummary
        = GveUtil.FindGameObject(gameObject, "PanelPurchaseSummary");
    Text TextPurchaseSummary = GveUtil.FindComponent<Text>(PanelPurchaseSummary,
        "TextPurchaseSummary");
    GameObject PanelItemIcon = GveUtil.FindGameObject(PanelPurchaseSummary, "PanelItemIcon");
    Image ImagePurchaseSummary = GveUtil.FindComponent<Image>(PanelPurchaseSummary,
        "ImagePurchaseSummary");
    Sprite icon = GetProductIcon(product);
    ImagePurchaseSummary.overrideSprite = icon;
    PanelItemIcon.SetActive(icon != null);
    string detail = GetProductDetail(product);
    TextPurchaseSummary.text = detail;
    PanelPurchaseSummary.SetActive(detail != null);

    panelWaitCursor = GveUI_Login.SpinWaitCursor.FindAndInit(gameObject);

    // Hide gold panel when price is zero gold.
    GameObject goldPanel = GveUtil.FindGameObject(gameObject, "PanelBuyWithGold");
    TextGoldAvailable = GveUtil.FindComponent<Text>(goldPanel, "TextAvailable");
    Text TextGoldCost = GveUtil.FindComponent<Text>(goldPanel, "TextCost");
    TextGoldBalance = GveUtil.FindComponent<Text>(goldPanel, "TextBalance");
    UnlockGold = GveUI_TextButton.InitInstance(
        GveUtil.FindGameObject(goldPanel, "TextButtonUnlock"),
        OnBuyWithGold);
    // Costs are written once; only the available amounts and balances change later, in
    // RefreshCurrency.
    TextGoldCost.text = GveUI.IntToUI(price.Gold);
    // BuyCurrency is kept only as a local; its click opens the buy gold dialog through OnBuyGold.
    GveUI_TextButton BuyCurrency = GveUI_TextButton.InitInstance(
        GveUtil.FindGameObject(goldPanel, "TextButtonBuyCurrency"),
        OnBuyGold);

    // Hide silver panel when price is zero silver.
    GameObject silverPanel = GveUtil.FindGameObject(gameObject, "PanelBuyWithSilver");
    TextSilverAvailable = GveUtil.FindComponent<Text>(silverPanel, "TextAvailable");
    Text TextSilverCost = GveUtil.FindComponent<Text>(silverPanel, "TextCost");
    TextSilverBalance = GveUtil.FindComponent<Text>(silverPanel, "TextBalance");
    UnlockSilver = GveUI_TextButton.InitInstance(
        GveUtil.FindGameObject(silverPanel, "TextButtonUnlock"),
        OnBuyWithSilver);
    TextSilverCost.text = GveUI.IntToUI(price.Silver);

    GameObject textOr = GveUtil.FindGameObject(gameObject, "TextOr");
    // The gold panel shows only for a positive gold price, the silver panel only for a positive
    // silver price, and TextOr only when both are positive.
    goldPanel.SetActive(price.Gold > 0);
    silverPanel.SetActive(price.Silver > 0);
    textOr.SetActive(price.Gold > 0 && price.Silver > 0);

    // Must come after the lookups above, because it writes into the Text fields and buttons they
    // set.
    RefreshCurrency();
    
    onBackController = GveGameController.GetGameController();
    if (onBackController != null) {
      onBackController.OnBackHandlerAdd(OnBack);
    }
  }

  private bool OnBack() {
    OnClose();
    return true;
  }

  /// <summary>
  /// Recomputes available amounts and balances from the current client user, with balance equal to
  /// available minus price. For example, 30 gold against a price of 50 gives -20, shown in red with
  /// the gold button disabled, while 80 gold gives 30, shown in white with the button enabled. A
  /// missing user, or one with a different id, leaves the previous texts on screen.
  /// </summary>
  private void RefreshCurrency() {
    IMkUser me = MkLogin.ReadClientMe();
    if (me == null || me.UserId != myUserId) {
      log.Error("RefreshCurrency null/wrong clientMe ", me, " myUserId ",
          myUserId);
      return;
    }
    TextGoldAvailable.text = GveUI.IntToUI(me.NGold);
    int nGoldBalance = me.NGold - price.Gold;
    TextGoldBalance.text = GveUI.IntToUI(nGoldBalance);
    TextGoldBalance.color = nGoldBalance >= 0 ? Color.white : Color.red;
    UnlockGold.IsEnabled = nGoldBalance >= 0;

    TextSilverAvailable.text = GveUI.IntToUI(me.NSilver);
    int nSilverBalance = me.NSilver - price.Silver;
    TextSilverBalance.text = GveUI.IntToUI(nSilverBalance);
    TextSilverBalance.text = GveUI.IntToUI(nSilverBalance);
    TextSilverBalance.color = nSilverBalance >= 0 ? Color.white : Color.red;
    UnlockSilver.IsEnabled = nSilverBalance >= 0;
  }

  /// <summary>
  /// The wait cursor stays up until OnPurchaseDone; the third argument is true here and false in
  /// OnBuyWithSilver, the only difference between the two handlers.
  /// </summary>
  private void OnBuyWithGold() {
    log.Info("OnBuyWithGold ", product);
    panelWaitCursor.SetActive(true);
    MkStore.BuyProduct(product, price, true, OnPurchaseDone);
  }

  private void OnBuyWithSilver() {
    log.Info("OnBuyWithSilver ", product);
    panelWaitCursor.SetActive(true);
    MkStore.BuyProduct(product, price, false, OnPurchaseDone);
  }
  
  /// <summary>
  /// Receives the store's result, where only MkServerStatus.OK counts as success. Hiding the wait
  /// cursor is queued through the game controller, while the rest runs in this call.
  /// </summary>
  private void OnPurchaseDone(MkServerStatus status, string productId) {
    log.Info("OnPurchaseDone ", status, " ", productId);
    GveGameController.QueueUnityMainThreadActionStatic(delegate {
      panelWaitCursor.SetActive(false);
    });
    bool isSuccess = status == MkServerStatus.OK;
    MkUIString message;
    string sound = null;
    // The item type picks the success message and sound; an unknown type logs an error, falls back
    // to the unit message and plays no sound.
    switch (product.ItemType) {
    case MkDbProduct.MkDbItemType.Character:
      message = Mks.UnlockUnitSuccess;
      sound = "AcquireCharacter";
      break;
    case MkDbProduct.MkDbItemType.Skill:
      message = Mks.UnlockSkillSuccess;
      sound = "AcquireSkillSmall";
      break;
    case MkDbProduct.MkDbItemType.Boost:
      message = Mks.UnlockBoostSuccess;
      sound = "AcquireSkillSmall";
      break;
    default:
      log.Error("OnPurchaseDone TODO ItemType for ", product);
      message = Mks.UnlockUnitSuccess;
      break;
    }
    // A sound plays only on success, and only for the three known types.
    if (isSuccess && sound != null) {
      GveGameController.SoundPlayGeneral(sound, 0f);
    }
    // On failure the OK dialog shows the generic try-again message; either way, dismissing it
    // calls OnClose, which fires onDialogClosed.
    GveUI_Dialog.CreateOk(context, delegate {
      OnClose();
    }, isSuccess ?  message : Mks.ErrorTryAgainLater);
  }
  
  /// <summary>
  /// Opens the buy gold dialog; when it closes, the balances are re-read so the buy buttons can
  /// become enabled after a gold purchase.
  /// </summary>
  private void OnBuyGold() {
    GveUI_DialogBuyGold.Create(context, delegate {
      RefreshCurrency();
    });
  }

  /// <summary>
  /// Destroy is deferred to the end of the frame, so the callback and handler removal still run,
  /// and clearing both fields keeps a repeated call from doing either again. The callback always
  /// gets true, even after a failed purchase.
  /// </summary>
  private void OnClose() {
    Destroy(gameObject);
    if (onDialogClosed != null) {
      onDialogClosed.Invoke(true);
      onDialogClosed = null;
    }
    if (onBackController != null) {
      onBackController.OnBackHandlerRemove(OnBack);
      onBackController = null;
    }
  }
}
