/*
 * Shows up to four purchasable products side by side in a dialog under the context's top canvas,
 * and hands a chosen product and its current price to the purchase dialog. Create instantiates the
 * prefab and calls Init. Init truncates the list, builds one ProductPanel for each child of
 * PanelHLayout, fills the first panels, hides the rest and registers OnBack with the game
 * controller. A panel's unlock button calls back into OnUnlock, which opens GveUI_DialogPurchase.
 * The close button, the back handler and the purchase dialog's close all end in OnClose, which
 * destroys the object, fires onDialogClosed once and unregisters the back handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using Mk.Common.Json;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// A panel showing Products for sell.
/// 
/// HierarchyRoot/Panel
/// </summary>
public class GveUI_DialogProducts : MonoBehaviour {
  private static readonly MkLog log = new MkLog(typeof(GveUI_DialogProducts));
  /// <summary>
  /// Upper bound on products shown; Init logs an error and keeps only the first ones when given
  /// more, e.g. six products become products 0 to 3.
  /// </summary>
  private const int MaxNProducts = 4;

  private GveUI_Dialog.Context context;
  private GveUI_Dialog.OnDialogClosed onDialogClosed;

  /// <summary>
  /// The list after any truncation in Init; entry i is shown by ProductPanels[i].
  /// </summary>
  private ReadOnlyCollection<MkDbProduct> products;

  private Text TextSummary;
  private GameObject panelWaitCursor;
  private GveUI_TextButton TextButtonClose;
  private ReadOnlyCollection<ProductPanel> ProductPanels;
  private GveGameController onBackController;

  /// <summary>
  /// Instantiates the PanelDialogProducts prefab under the context's top canvas, where passing
  /// false to SetParent keeps the prefab's local layout instead of its world position. Init runs
  /// right away, so the dialog is filled before Create returns.
  /// </summary>
  public static void Create(
      GveUI_Dialog.Context context,
      List<MkDbProduct> products,
      string heading,
      GveUI_Dialog.OnDialogClosed onDialogClosed)
  {
    GameObject o = GveGameController.GetUIInstance("Panel/PanelDialogProducts");
    o.transform.SetParent(context.TopCanvas.gameObject.transform, false);
    GveUI_DialogProducts dialog = o.AddComponent<GveUI_DialogProducts>();
    dialog.Init(context, onDialogClosed, products, heading);
  }

  void Init(
      GveUI_Dialog.Context context,
      GveUI_Dialog.OnDialogClosed onDialogClosed,
      List<MkDbProduct> productsToShow,
      string heading)
  {
    if (productsToShow.Count > MaxNProducts) {
      log.Error("Init > ", MaxNProducts, " products, truncating: ",
          MkUtil.Join(productsToShow, ", ", true));
      // GetRange returns a new list, so the caller's list keeps all its entries.
      productsToShow = productsToShow.GetRange(0, MaxNProducts);
    }
    
    this.context = context;
    this.onDialogClosed = onDialogClosed;

    this.products = productsToShow.AsReadOnly();

    TextSummary = GveUtil.FindChildComponent<Text>(gameObject, "TextSummary");
    TextButtonClose = GveUI_TextButton.InitInstance(
        GveUtil.FindGameObject(gameObject, "TextButtonClose"),
        OnClose);
    panelWaitCursor = GveUI_Login.SpinWaitCursor.FindAndInit(gameObject);
    GameObject PanelHLayout = GveUtil.FindChild(gameObject, "PanelHLayout");
    List<ProductPanel> productPanels = new List<ProductPanel>();
    // The number of slots comes from the prefab's children, not from MaxNProducts; products beyond
    // the panel count get no panel and are not shown.
    foreach (Transform t in PanelHLayout.transform) {
      productPanels.Add(new ProductPanel(this, t.gameObject)); 
    }
    ProductPanels = productPanels.AsReadOnly();
    log.Debug("Init created ", ProductPanels.Count, " ProductPanels");
    
    TextSummary.text = heading; 
    // Example: with two products and four panels, panels 0 and 1 get SetProduct and are shown, and
    // panels 2 and 3 are hidden.
    for (int i = 0; i < ProductPanels.Count; i++) {
      // Fill panels with products; Disable extra panels.
      ProductPanel panel = ProductPanels[i];
      if (i < products.Count) {
        panel.SetProduct(products[i]);
        panel.SetActive(true);
      } else {
        panel.SetActive(false);
      }
    }
    
    // The controller is kept so OnClose can remove the same OnBack handler from it; with no
    // controller, nothing is registered and OnClose skips the removal.
    onBackController = GveGameController.GetGameController();
    if (onBackController != null) {
      onBackController.OnBackHandlerAdd(OnBack);
    }
  }

  /// <summary>
  /// Called from a ProductPanel's unlock button with that panel's product and the price it computed
  /// when it was displayed. It needs a client user whose id is set, and passes that id to the
  /// purchase dialog; otherwise it logs and opens nothing.
  /// </summary>
  private void OnUnlock(MkDbProduct product, MkDbProduct.Price price) {
    IMkUser me = MkLogin.ReadClientMe();
    if (me == null || !me.IsUserIdSet) {
      log.Error("OnUnlock canceling due to invalid clientMe ", me);
      return;
    }
    GveUI_DialogPurchase.Create(context,
        me.UserId,
        product,
        price,
        OnPurchaseDialogClosed);
  }

  /// <summary>
  /// isOk is ignored: whether the purchase dialog closed after a buy or without one, this product
  /// list closes as well.
  /// </summary>
  private void OnPurchaseDialogClosed(bool isOk) {
    // Remove this window, in full context of the purchased thing.
    OnClose();
  }

  /// <summary>
  /// Registered with the game controller in Init; it closes the dialog and reports true.
  /// </summary>
  private bool OnBack() {
    OnClose();
    return true;
  }
  
  /// <summary>
  /// Destroy takes effect only at the end of the frame, so the cleanup below still runs. Clearing
  /// both fields means a second call, such as back and close in the same frame, neither fires the
  /// callback again nor removes the handler twice. The callback always receives true.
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

  /// <summary>
  /// A single ProductPanel which holds and shows one MkDbProduct.
  /// 
  /// HierarchyRoot/PanelDialogProducts/PanelHLayout/ProductPanel
  /// </summary>
  /// <see cref="GveUI_DialogProducts"/>
  private class ProductPanel {
    private readonly GveUI_DialogProducts dialogProducts;
    private readonly GameObject panel;
    private readonly Text TextName;
    private readonly Text TextDetail1;
    private readonly Text TextDetail2;
    private readonly Image ImageProductIcon;
    private readonly GameObject PanelRowPriceGold;
    private readonly GameObject PanelRowPriceSilver;
    private readonly Text TextPriceGold;
    private readonly GameObject LabelOr;
    private readonly Text TextPriceSilver;
    private readonly GveUI_TextButton ButtonUnlock;
    
    private MkDbProduct product;
    private MkDbProduct.Price price;
    
    /// <summary>
    /// Looks up the panel's child widgets once by name; the unlock button's click goes to this
    /// panel's OnUnlock, which forwards to the owning dialog.
    /// </summary>
    public ProductPanel(GveUI_DialogProducts dialogProducts, GameObject panel) {
      this.dialogProducts = dialogProducts;
      this.panel = panel;
      
      TextName = GveUtil.FindChildComponent<Text>(panel, "TextName");
      TextDetail1 = GveUtil.FindChildComponent<Text>(panel, "TextDetail1");
      TextDetail2 = GveUtil.FindChildComponent<Text>(panel, "TextDetail2");
      ImageProductIcon = GveUtil.FindChildComponent<Image>(panel, "ImageProductIcon");
      
      GameObject PanelBuyWith = GveUtil.FindChild(panel, "PanelPrice");
      PanelRowPriceGold = GveUtil.FindChild(PanelBuyWith, "PanelRowPriceGold");
      PanelRowPriceSilver = GveUtil.FindChild(PanelBuyWith, "PanelRowPriceSilver");
      TextPriceGold = GveUtil.FindChildComponent<Text>(PanelRowPriceGold, "TextPriceGold");
      // LabelOr sits inside the gold row, so hiding that row hides the label too.
      LabelOr = GveUtil.FindChild(PanelRowPriceGold, "LabelOr");
      TextPriceSilver = GveUtil.FindChildComponent<Text>(PanelRowPriceSilver, "TextPriceSilver");
      ButtonUnlock = GveUI_TextButton.InitInstance(
          GveUtil.FindGameObject(panel, "TextButtonUnlock"),
          OnUnlock);
    }

    public void SetActive(bool active) {
      panel.SetActive(active);
    }

    /// <summary>
    /// Fills the panel from one product and caches the price that OnUnlock later sends. TextDetail1
    /// is filled only for Boost products, with the expiry duration shown in a single unit; for
    /// every other type it is hidden.
    /// </summary>
    public void SetProduct(MkDbProduct product) {
      this.product = product;
      TextName.text = Mks.GetLabel(product.ItemType).V;
      switch (product.ItemType) {
      case MkDbProduct.MkDbItemType.Boost:
        TextDetail1.text = Mks.TimeSpanToOneUnit(product.GetExpirationDurationMs(), false);
        break;
      default:
        log.Error("SetProduct TODO detail1 for ", product.ItemType);
        TextDetail1.gameObject.SetActive(false);
        break;
      }
      Sprite icon = GveUI_DialogPurchase.GetProductIcon(product);
      ImageProductIcon.overrideSprite = icon;
      // The icon and TextDetail2 are hidden when the shared lookups in GveUI_DialogPurchase return
      // null; a Skill product, for instance, never gets an icon.
      ImageProductIcon.gameObject.SetActive(icon != null);
      string detail = GveUI_DialogPurchase.GetProductDetail(product);
      TextDetail2.text = detail;
      TextDetail2.gameObject.SetActive(detail != null);

      // The price is chosen by server time, and the stored result is reused unchanged when the
      // player unlocks.
      long tNow = MkLogin.GetServerTNow();
      price = product.GetPrice(tNow);
      // With no price, the gold row shows an error text and the silver row is hidden; the stored
      // null price then makes OnUnlock stop.
      if (price == null) {
        log.Error("SetProduct null price for ", product, " at ", tNow);
        PanelRowPriceGold.SetActive(true);
        TextPriceGold.text = "<error>";
        LabelOr.SetActive(false);
        PanelRowPriceSilver.SetActive(false);
      } else {
        // Each currency row shows only when its price is positive, and the "or" label only when
        // both are. For example, Gold 0 and Silver 50 show just the silver row, and zero in both
        // hides both rows.
        PanelRowPriceGold.SetActive(price.Gold > 0);
        PanelRowPriceSilver.SetActive(price.Silver > 0);
        LabelOr.SetActive(price.Gold > 0 && price.Silver > 0);
        TextPriceGold.text = "" + price.Gold;
        TextPriceSilver.text = "" + price.Silver;
      }
    }

    /// <summary>
    /// Stops on the null price case from SetProduct before forwarding the product and price to the
    /// dialog's OnUnlock.
    /// </summary>
    private void OnUnlock() {
      if (price == null) {
        log.Error("OnUnlock canceling due to null price for ", product);
        return;
      }
      dialogProducts.OnUnlock(product, price);
    }
  }
}
