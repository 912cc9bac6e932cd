/*
 * Builds and fills a UI row that shows a label next to a value, created from the "Stats/StatRow"
 * UI instance under a given parent. CreateInstance runs Init, which finds both Text children and
 * stores their shared font size. Each Show call rescales that size to the screen aspect, sets the
 * texts, then activates the row. The typed overloads format numbers and leave the value blank for
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using Mk.Common;
using Mk.Common.Gve;

public class GveUI_StatRow : MonoBehaviour
{
    private static readonly MkLog log = new MkLog(typeof(GveUI_StatRow));
    private const bool AutoAdjustAspectRatio = true;

    private Text textLabel;
    private Text textValue;
    private int defaultFontSize;

    public GveUI_StatRow() { }

    public static GveUI_StatRow CreateInstance(GameObject parent, string name)
    {
        GameObject go = GveGameController.GetUIInstance("Stats/StatRow");
        go.name = name;
        go.transform.SetParent(parent.transform, false);

        GveUI_StatRow s = go.AddComponent<GveUI_StatRow>();
        s.Init();
        return s;
    }

    /// <summary>
    /// Shows fewer decimals as the value grows: 3.456 gives "3.46", 42.37 gives "42.4", 123.6 gives
    /// "124". Negative values always take the first branch.
    /// </summary>
    public static string StatFloatToString(float v)
    {
        if (v < 9.995f)
            return v.ToString("0.##");
        if (v < 99.95f)
            return v.ToString("0.#");
        return v.ToString("0.");
    }

    public static string StatToString(Mk.Common.Gamecore.MkStatKey statKey, float v)
    {
        // Percent stats are held as fractions, so 0.25 becomes "+25%". Negatives get their minus
        // sign from formatting.
        if (statKey.Info().IsPercent)
            return ((v >= 0) ? "+" : "") + StatFloatToString(100 * v) + "%";
        return StatFloatToString(v);
    }

    private void Init()
    {
        textLabel = gameObject.FindComponent<Text>("Text label");
        textValue = gameObject.FindComponent<Text>("Text value");
        // The label's size is the base for both texts; a mismatch is only logged.
        defaultFontSize = textLabel.fontSize;
        if (defaultFontSize != textValue.fontSize)
            log.Error("Awake expects textLabel and textValue to have same font size");
    }

    private void AdjustToScreenSize()
    {
        float width = Screen.width;
        float height = Screen.height;

        float aspect = width / height;
        float targetAspect = 1920f / 1080f;
        // A 4:3 screen gives 1.333 / 1.778 = 0.75, so a base size of 20 becomes 15. The stored
        // base never changes, so repeated calls do not compound.
        float sizeAdjust = aspect / targetAspect;
        int newSize = (int)Mathf.Round(sizeAdjust * defaultFontSize);

        textLabel.fontSize = newSize;
        textValue.fontSize = newSize;
    }

    public void Show(string label, string value)
    {
        AdjustToScreenSize();

        textLabel.text = label;
        textValue.text = value;
        gameObject.SetActive(true);
    }

    public void Show(string label, int value)
    {
        // Zero shows as an empty value rather than "0".
        Show(label, value == 0 ? "" : value.ToString());
    }

    public void Show(string label, float value)
    {
        Show(label, value == 0 ? "" : StatFloatToString(value));
    }

    public void ShowPercent(string label, float value)
    {
        Show(label, value == 0 ? "" : StatFloatToString(100 * value) + "%");
    }

    public void ShowPerSecond(string label, float value)
    {
        Show(label, value == 0 ? "" : StatFloatToString(value) + " /s");
    }

    public void ShowPercentPerSecond(string label, float value)
    {
        Show(label, value == 0 ? "" : StatFloatToString(100 * value) + "% /s");
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
    
};
