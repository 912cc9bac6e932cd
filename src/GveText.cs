/*
 * Keeps a UI Text component's string and font size in sync with this component's public fields.
 * Start finds the Text once, and Update does nothing while no Text is found. When the tag changes,
 * Update looks up the localized string. When ScaledFontSize or the screen size changes, it
 * rescales the font. The last applied values are cached, so unchanged frames cost nothing.
 */
using Mk.Common;
using Mk.Common.GveInterface;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GveText : MonoBehaviour
{
    /// <summary>
    /// 16:9, the aspect ratio at which ScaledFontSize is used unchanged.
    /// </summary>
    private const float NominalScreenAspectRatio = 1.7777778f;

    /// <summary>
    /// UIString tag displayed by this Text.
    /// Empty string if you prefer to assign text manually.
    /// </summary>
    public string UIStringTag;

    /// <summary>
    /// Zero turns off font scaling and leaves the Text's own fontSize alone.
    /// </summary>
    public int ScaledFontSize;

    private Text text;
    private string currentTag;
    private int currentScreenWidth;
    private int currentScreenHeight;
    private int currentFontSize;

    void Start()
    {
        FindText();
    }

    /// <summary>
    /// Assigns the tag of the specified UIString to UIStringTag and requests update.
    /// </summary>
    public void SetUIString(MkUIString uiString)
    {
        this.UIStringTag = uiString.Tag;
        // Applies the new text at once rather than next frame, provided a Text has already been
        // found.
        Update();
    }

    void Update()
    {
        var text = this.text;
        if (text != null)
        {
            var uiStringTag = this.UIStringTag;
            // A null or empty tag leaves the current text untouched, so text assigned by hand is
            // kept.
            if (uiStringTag != null && uiStringTag.Length > 0 && uiStringTag != currentTag)
            {
                currentTag = uiStringTag;
                if (MkUtil.IsNullOrEmpty(currentTag))
                {
                    text.text = string.Empty;
                }
                else
                {
                    var uiString = MkUIString.FindByTag(currentTag);
                    if (uiString != null)
                    {
                        text.text = uiString.V;
                    }
                    else
                    {
                        // An unknown tag is shown in angle brackets, for example "<Title>", so it
                        // stands out on screen.
                        text.text = "<" + currentTag + ">";
                    }
                }
            }

            var scaledFontSize = this.ScaledFontSize;
            if (scaledFontSize != 0)
            {
                var screenWidth = Screen.width;
                var screenHeight = Screen.height;
                if (scaledFontSize != currentFontSize || screenWidth != currentScreenWidth || screenHeight != currentScreenHeight)
                {
                    currentScreenWidth = screenWidth;
                    currentScreenHeight = screenHeight;
                    currentFontSize = scaledFontSize;
                    var aspectRatio = (float)currentScreenWidth / (float)currentScreenHeight;
                    // At 4:3 the ratio is 1.333 / 1.778 = 0.75, so a ScaledFontSize of 40 becomes
                    // 30. Screens wider than 16:9 are capped at 1, so the font is never enlarged.
                    var ratio = Mathf.Min(aspectRatio / NominalScreenAspectRatio, 1);
                    var actualFontSizeF = currentFontSize * ratio;
                    text.fontSize = Mathf.RoundToInt(actualFontSizeF);
                }
            }
        }
    }

    void FindText()
    {
        var value = gameObject.GetComponent<Text>();
        if (!object.ReferenceEquals(text, value))
        {
            text = value;
            // Clearing the cached tag and size forces Update to reapply both to the newly found
            // component.
            currentTag = null;
            currentFontSize = 0;
        }
    }
}
