using Mk.Common;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Combat announcement banner (PanelAnnounce with TextAnnounce): a line of text shown for
/// DurationMs, green for good news and red for bad.
/// </summary>
public class GveUI_Announce : MonoBehaviour
{
    private const long DurationMs = 3000;

    public enum Style
    {
        Good,
        Bad,
    }

    private Text textAnnounce;
    private long tHide;

    public static GveUI_Announce Init(GameObject panel)
    {
        var announce = panel.AddComponent<GveUI_Announce>();
        announce.textAnnounce = GveUtil.FindComponent<Text>(panel, "TextAnnounce");
        panel.SetActive(false);
        return announce;
    }

    /// <summary>
    /// A new announcement replaces the one showing and restarts the time.
    /// </summary>
    public void Show(Style style, string text)
    {
        textAnnounce.text = text;
        textAnnounce.color = style == Style.Good ? Color.green : Color.red;
        tHide = MkUtil.TimeElapsedMs + DurationMs;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (MkUtil.TimeElapsedMs > tHide)
        {
            gameObject.SetActive(false);
        }
    }
}
