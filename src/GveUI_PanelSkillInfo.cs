/*
 * Shows the details of one selected skill: a category title, its stat lines, and a price with an
 * unlock button. A parent calls the static Init, which adds the component to an existing panel,
 * finds the child widgets by name and clears the display. After that, each SetSkill call stores
 * the skill and product, and Refresh rebuilds the text and the price and button state. Clicking
 * unlock checks the price and the logged-in client again, then opens a purchase dialog that
 * reports back through the callback given at creation.
 */
using System.Text;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.GveInterface;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_PanelSkillInfo : MonoBehaviour {
    private static readonly MkLog log = new MkLog(typeof(GveUI_PanelSkillInfo));
 
    private MkDbGame gameInfo;
    private Text textTitle;
    private Text textDetails;
    private GveUI_Price UnlockPrice;
    private GveUI_TextButton TextButtonUnlock;
    private GveUI_Dialog.OnDialogClosed onPurchaseDialogClosed;
    
    public static GveUI_PanelSkillInfo Init(GameObject panel, MkDbGame gameInfo, GveUI_Dialog.OnDialogClosed onPurchaseDialogClosed) {
        var self = panel.AddComponent<GveUI_PanelSkillInfo>();
        self.Init(gameInfo, onPurchaseDialogClosed);
        return self;
    }
    
    /// <summary>
    /// Adds one line for each nonzero stat, in MkStatKey enumeration order, written as the label, a
    /// space and the formatted value. categoryLabel starts as the generic skill label and ends as
    /// the category of the last nonzero stat, so a null or all-zero skill keeps the generic label.
    /// </summary>
    public static string GetSkillText(MkSkill skill, int minLines, out MkUIString categoryLabel) {
        var text = new StringBuilder();
        categoryLabel = Mks.Skill;
        int n = 0;
        if (skill != null) {
            foreach(var stat in MkUtil.GetValues<MkStatKey>()) {
                var v = skill.GetStat(stat);
                if (v != 0) {
                    categoryLabel = Mks.GetLabel(MkUtil.Info(stat).Category);
                    var label = Mks.GetLabel(stat);
                    var valueString = GveUI_StatRow.StatToString(stat, v);
                    // The separator goes only between lines, so the text never starts with a
                    // newline.
                    if (text.Length > 0) {
                        text.Append("\n");
                    }
                    text.Append(label.V + " " + valueString);
                    ++n;
                }
            }
        }
        // Pads with newlines so the layout keeps a steady height. With two stats and minLines 3, n
        // is 2, so one newline is added and the text has three lines. With no stats, minLines
        // newlines are added.
        for (; n++ < minLines;) {
            text.Append("\n");
        }
        return text.ToString();
    }

    public MkDbProduct Product { get; private set; }
    public GveSkillTree.GveSkill Skill { get; private set; }

    private void Init(MkDbGame gameInfo, GveUI_Dialog.OnDialogClosed onPurchaseDialogClosed) {
        this.gameInfo = gameInfo;
        this.onPurchaseDialogClosed = onPurchaseDialogClosed;
        textTitle = GveUtil.FindComponent<Text>(gameObject, "TextTitle");
        textDetails = GveUtil.FindComponent<Text>(gameObject, "TextDetails");
        this.UnlockPrice = GveUI_Price.Init(GveUtil.FindGameObject(gameObject, "PanelPrice"));
        this.TextButtonUnlock = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(gameObject, "TextButtonUnlock"), OnClickUnlock, null);

        // Starts with no skill and no product, so Refresh hides both the price and the button.
        SetSkill(null, null);
    }

    public void SetSkill(GveSkillTree.GveSkill skill, MkDbProduct product) {
        Product = product;
        Skill = skill;
        Refresh();
    }

    /// <summary>
    /// The price variant comes from MkDbProduct.GetTPrice for the stored gameInfo. The result is
    /// null when there is no product.
    /// </summary>
    private MkDbProduct.Price GetCurrentPrice(MkDbProduct product) {
        var tPrice = MkDbProduct.GetTPrice(gameInfo);
        return (product != null) ? product.GetPrice(tPrice) : null;
    }
    
    private void Refresh() {
        var skillBase = (Skill != null) ? MkSkill.GetBaseSkill(Skill.SkillNumber) : null;
        MkUIString categoryLabel;
        textDetails.text = GetSkillText(skillBase, 3, out categoryLabel);
        textTitle.text = categoryLabel.V;

        // store item
        var price = GetCurrentPrice(Product);
        // There are three cases. An acquired skill shows the price panel with a cleared price and
        // no button. A non-free price shows the price and the button. Anything else, such as no
        // product or a free price, hides both.
        if (Skill != null && Skill.ModeState == GveSkillTreeData.GveSkillState.Acquired) {
            UnlockPrice.SetPrice(null);
            UnlockPrice.gameObject.SetActive(true);
            TextButtonUnlock.gameObject.SetActive(false);
        } else if (price != null && !price.IsFree) {
            UnlockPrice.SetPrice(price);
            UnlockPrice.gameObject.SetActive(true);
            var clientMe = MkLogin.ReadClientMe();
            // A gold price counts as affordable without checking any balance. A silver price needs
            // a known client whose silver is at least the price.
            var canAfford = price.HasPriceGold || (price.HasPriceSilver && clientMe != null && clientMe.NSilver >= price.Silver);
            TextButtonUnlock.gameObject.SetActive(true);
            TextButtonUnlock.IsEnabled = (Skill != null && Skill.ModeState == GveSkillTreeData.GveSkillState.Available && canAfford);
        } else {
            UnlockPrice.gameObject.SetActive(false);
            TextButtonUnlock.gameObject.SetActive(false);
        }
    }

    private void Update() {
    }    

    private void OnClickUnlock() {
        var product = Product;
        var price = GetCurrentPrice(product);
        // The price is read again here rather than cached, and a null or free price is logged and
        // ignored, so no purchase dialog opens for it.
        if (price == null || price.IsFree) {
            log.Error("OnClickUnlock canceling due to invalid price ", price, " for ", Product);
            return;
        }
        var clientMe = MkLogin.ReadClientMe();
        // The purchase needs a user id, so a missing client or an unset id stops here with a log
        // entry.
        if (clientMe == null || !clientMe.IsUserIdSet) {
            log.Error("OnClickUnlock canceling due to invalid clientMe ", clientMe);
            return;
        }
        GveUI_DialogPurchase.Create(new GveUI_Dialog.Context(gameObject), clientMe.UserId, product, price, onPurchaseDialogClosed);
    }
}
