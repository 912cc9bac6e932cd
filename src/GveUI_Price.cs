using Mk.Common;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a product price (PanelPrice): its gold part in PanelGold/TextGold, its BP part in
/// PanelSilver/TextSilver, or TextUnlocked for a null price, meaning the item is already owned.
/// </summary>
public class GveUI_Price : MonoBehaviour
{
    private GameObject panelGold, panelSilver;
    private Text textGold, textSilver, textUnlocked;

    public static GveUI_Price Init(GameObject panel)
    {
        var price = panel.AddComponent<GveUI_Price>();
        price.panelGold = GveUtil.FindGameObject(panel, "PanelGold");
        price.panelSilver = GveUtil.FindGameObject(panel, "PanelSilver");
        price.textGold = GveUtil.FindComponent<Text>(price.panelGold, "TextGold");
        price.textSilver = GveUtil.FindComponent<Text>(price.panelSilver, "TextSilver");
        price.textUnlocked = GveUtil.FindComponent<Text>(panel, "TextUnlocked");
        price.SetPrice(null);
        return price;
    }

    public void SetPrice(MkDbProduct.Price price)
    {
        textUnlocked.text = Mks.Unlocked.V;
        textUnlocked.gameObject.SetActive(price == null);
        panelGold.SetActive(price != null && price.HasPriceGold);
        panelSilver.SetActive(price != null && price.HasPriceSilver);
        if (price != null)
        {
            textGold.text = GveUI.IntToUI(price.Gold);
            textSilver.text = GveUI.IntToUI(price.Silver);
        }
    }
}
