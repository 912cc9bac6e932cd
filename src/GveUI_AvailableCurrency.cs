using Mk.Common;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the signed-in player's gold (TextGold) and BP (TextSilver), kept current every frame;
/// blank while nobody is signed in.
/// </summary>
public class GveUI_AvailableCurrency : MonoBehaviour
{
    private Text textGold, textSilver;

    public static GveUI_AvailableCurrency Init(GameObject panel)
    {
        var currency = panel.AddComponent<GveUI_AvailableCurrency>();
        currency.textGold = GveUtil.FindComponent<Text>(panel, "TextGold");
        currency.textSilver = GveUtil.FindComponent<Text>(panel, "TextSilver");
        return currency;
    }

    private void Update()
    {
        IMkUser me = MkLogin.ReadClientMe();
        textGold.text = me != null ? GveUI.IntToUI(me.NGold) : "";
        textSilver.text = me != null ? GveUI.IntToUI(me.NSilver) : "";
    }
}
