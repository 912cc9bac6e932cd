using System;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

/// <summary>
/// One of these is put by prefab in each button in Game Canvas >Controls >Left/Right Buttons
/// It can also be made by a factory to create buttons for slots etc.
/// It also AddComponent()s to other buttons to handle them.
/// </summary>
public class GveUI_ImageButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
    IPointerExitHandler, IDragHandler
{
    private const Boolean Verbose = false;

    private static readonly MkLog log = new MkLog(typeof (GveUI_ImageButton));
    private static Material _luminanceHighContrast = null;

    public object Data;

    /// <summary>
    /// Publicly turn this true to trace logging at handy times. Temporary checkin.
    /// </summary>
    public Boolean dbgTraceOn;

    // --------------- instance state ---------------
    private Image iconImage; // to show the pressed state
    private Color iconImageColor; // image color saved to multiply into color filter
    private Image borderImage; // the actual button
    private Sprite enabledSprite;
    private Sprite highlightSprite;
    private Sprite stickyPressSprite;
    private Sprite disabledSprite;

    private Image lockIconImage; // to show an 'slot is locked' icon on it
    private Image exclamationIconImage; // to show an '!' attention icon on it
    private Color lockIconColor; // image color saved to multiply into color filter
    private Color exclamationIconColor; // image color saved to multiply into color filter

    private String textOverlayText = null; // what we want the label to show if filter currently enabled

    private Image imageDropFlag; // to show a 'drop here' (double arrow) image on it, or visible or not
    private const String ImageDropFlagName = "ImageDropFlag";

    // --------------- hold-down detection ---------------
    private const long LongTouchDurationMs = 300;
    private long tPointerDown;
    private Boolean allTouchInBounds; // until it is not, set clear to send a long-press click event
    private Boolean longPressDone; // set when we have sent a long-press click event

    /// <summary>Indicate whether button interaction is enabled or not.</summary>
    private Boolean _isInteractionEnabled; // read-only
    /// <summary>Enabled when this goes true</summary>
    private bool _isEnabled;
    /// <summary>Button appears sticky-pressed when this goes true</summary>
    private Boolean _isStickyPressed;
    /// <summary>Vanishingly disabled when this goes true</summary>
    private Boolean _isSilentDisabled;
    /// <summary>Button is shown as pressed while the pointer is down</summary>
    private Boolean _isPointerDown;
    /// <summary>Fake 'hard' button highlight after Guide stuff</summary>
    private bool _isForceHighlight;

    // --------------- methods ---------------

    public static GveUI_ImageButton CreateInstance(GameObject parent, Sprite iconSprite, ButtonHandler handler,
        object Data = null)
    {
        var buttonGameObject = GveGameController.GetUIInstance("Buttons/ImageButton2");
        buttonGameObject.name = ((iconSprite != null) ? "Button-" + iconSprite.name : "Button");
        buttonGameObject.transform.SetParent(parent.transform, false);
        var button = buttonGameObject.AddComponent<GveUI_ImageButton>();
        button.Init(iconSprite, true, handler, Data);
        return button;
    }

    /// <summary>Makes a new GveUI_ImageButton instance by hooking up to an already-built fixture.</summary>
    /// <param name="buttonGameObject">fixture to be hooked up by this factory. Fixture controls the button art.</param>
    /// <param name="iconSprite">if not null will override to show image on top of button. Fixture controls the button symbol art.</param>
    /// <param name="handler">receives OnPointerDown etc calls from new button. If null you need to custom hook button events.</param>
    /// <param name="Data">opaque data</param>
    /// <returns>the new button instance</returns>
    public static GveUI_ImageButton InitInstance(GameObject buttonGameObject, Sprite iconSprite, ButtonHandler handler,
        object Data = null)
    {
        var button = buttonGameObject.AddComponent<GveUI_ImageButton>();
        button.Init(iconSprite, true, handler, Data);
        return button;
    }

    /// <summary>Makes a new GveUI_ImageButton instance by hooking up to an already-built fixture.</summary>
    /// <param name="buttonGameObject">fixture to be hooked up by this factory. Fixture controls the button art.</param>
    /// <param name="overrideBorder">TRUE iff it should have the standard-silver border instead of using the fixture as-is.</param>
    /// <param name="handler">receives OnPointerDown etc calls from new button. If null you need to custom hook button events.</param>
    /// <param name="Data">opaque data</param>
    /// <returns>the new button instance</returns>
    public static GveUI_ImageButton InitInstance(GameObject buttonGameObject, Boolean overrideBorder,
        ButtonHandler handler, object Data = null)
    {
        var button = buttonGameObject.AddComponent<GveUI_ImageButton>();
        button.Init(null, overrideBorder, handler, Data);
        return button;
    }

    /// <param name="onClick">invoked for click'n'release</param>
    /// <inheritdoc cref="InitInstance(UnityEngine.GameObject,bool,GveUI_ImageButton.ButtonHandler,object)"/>
    public static GveUI_ImageButton InitInstance(GameObject buttonGameObject, Boolean overrideBorder, Action onClick,
        object Data = null)
    {
        return InitInstance(buttonGameObject, overrideBorder, (onClick != null) ? new SimpleButtonHandler(onClick) : null, Data);
    }

    /// <summary>Gets a shared Uber2/LuminanceUIHighContrast material, used on buttons
    /// to show the image instead of border in high contrast mode, which is an optional SettingsUI mode..</summary>
    /// <returns>the shared material.</returns>
    public static Material GetLuminanceHighContrast()
    {
        // Loaded once on first use and shared by every button afterwards.
        if (ReferenceEquals(_luminanceHighContrast, null))
        {
            _luminanceHighContrast = GveGameController.GetUIAsset<Material>("Materials/LuminanceUIHighContrast");
        }

        return _luminanceHighContrast;
    }

    /// <summary>
    /// Set from Init by instance creators, or assigned in instance editor.
    /// </summary>
    public ButtonHandler Handler { get; protected set; }

    protected Text textOverlay { get; private set; }

    protected Slider hpBar { get; private set; }

    protected Image imageBackground { get; private set; }

    protected Text textLabel { get; private set; }

    protected virtual String GetBorderSpriteTagEnabled()
    {
        return "Buttons/Button2/Button2_enabled";
    }

    protected virtual String GetBorderSpriteTagDisabled()
    {
        return "Buttons/Button2/Button2_disabled";
    }

    protected virtual String GetBorderSpriteTagHighlighted()
    {
        return "Buttons/Button2/Button2_highlighted";
    }

    protected virtual String GetBorderSpriteTagStickyPress()
    {
        return GetBorderSpriteTagHighlighted();
    }

    protected virtual Color ImageEnabledColor { get { return new Color(1f, 1f, 1f, 1f); } }

    protected virtual Color ImageDisabledColor { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

    public Boolean IsLongPress
    {
        get { return longPressDone; }
    }

    /// <summary>
    /// Called by instance creators, or by a fixture builder for custom button setup.
    /// </summary>
    /// <param name="iconSprite"></param>
    /// <param name="overrideBorder"></param>
    /// <param name="handler"></param>
    /// <param name="Data"></param>
    protected virtual void Init(Sprite iconSprite, Boolean overrideBorder, ButtonHandler handler, object Data)
    {
        // Each optional child is looked up by name and left null when the fixture lacks it; the
        // matching Show or Set methods then throw when called.
        try
        {
            iconImage = gameObject.FindComponent<Image>("Image");
            iconImageColor = iconImage.color;
        }
        catch (ArgumentException)
        {
            iconImage = null;
        }

        if (iconSprite != null)
        {
            SetIconImage(iconSprite);
        }

        // Border is not optional: without it FindComponent throws out of Init.
        borderImage = gameObject.FindComponent<Image>("Border");

        try
        {
            textOverlay = gameObject.FindComponent<Text>("TextOverlay");
            textOverlay.gameObject.SetActive(false);
        }
        catch (ArgumentException)
        {
            textOverlay = null;
        }

        try
        {
            hpBar = gameObject.FindComponent<Slider>("HPBar");
            hpBar.gameObject.SetActive(false);
        }
        catch (ArgumentException)
        {
            hpBar = null;
        }

        try
        {
            imageBackground = gameObject.FindComponent<Image>("ImageBackground");
            ShowImageBackground(false);
        }
        catch (ArgumentException)
        {
            imageBackground = null;
        }

        try
        {
            textLabel = gameObject.FindComponent<Text>("TextLabel");
        }
        catch (ArgumentException)
        {
            textLabel = null;
        }

        try
        {
            lockIconImage = gameObject.FindComponent<Image>("ImageLockIcon");
            lockIconColor = lockIconImage.color;
            lockIconImage.gameObject.SetActive(false); // default off
        }
        catch (ArgumentException)
        {
            lockIconImage = null;
        }

        try
        {
            exclamationIconImage = gameObject.FindComponent<Image>("ImageExclamationIcon");
            exclamationIconColor = exclamationIconImage.color;
            exclamationIconImage.gameObject.SetActive(false); // default off
        }
        catch (ArgumentException)
        {
            exclamationIconImage = null;
        }

        // The three state sprites must be loaded before SetBorderImage, because that call
        // refreshes the border using them.
        highlightSprite = GveGame.GetUISpriteCached(GetBorderSpriteTagHighlighted());
        stickyPressSprite = GveGame.GetUISpriteCached(GetBorderSpriteTagStickyPress());
        disabledSprite = GveGame.GetUISpriteCached(GetBorderSpriteTagDisabled());

        if (overrideBorder)
        {
            SetBorderImage(GveGame.GetUISpriteCached(GetBorderSpriteTagEnabled()));
        }
        else
        {
            // Refresh button to start with border from fixture or code default
            SetBorderImage(borderImage.sprite); // does a refresh/reset
        }

        try
        {
            imageDropFlag = gameObject.FindComponent<Image>(ImageDropFlagName);
            imageDropFlag.gameObject.SetActive(false); // default off
        }
        catch (ArgumentException)
        {
            imageDropFlag = null;
        }

        // Setting true from the default false runs the refresh and computes the first
        // interaction-enabled state.
        IsEnabled = true;

        Handler = handler;

        // ReSharper disable once RedundantThisQualifier
        this.Data = Data;
    }

    /// <summary>Sets transform.localScale and the LayoutElement.preferred size.</summary>
    /// <param name="widthHeight">Desired size on screen as physical width or height. Assuming the image is square.</param>
    /// <param name="LayoutPreferredWidthHeight">
    /// LayoutElement.preferredHeight and .preferredWidth,
    /// and estimate of the expected on-screen width and height,
    /// knowing the CanvasScaler used the CurrentDevice resolution, with the design metrics the fixture uses,
    /// assuming it's a square shoved into UI_Main with no other distortions applied.
    /// This function scales transform.localScale to adjust from the obtained value to a desired value.
    /// The hard part is that these calcs seems to be resolution-dependent, so if you hard-code it
    /// you get bad results on other than the dev phone.
    /// </param>
    public void SetButtonWidthHeight(float widthHeight, float LayoutPreferredWidthHeight)
    {
        // Scale is desired size over layout size; for example 150 wanted over a 100 layout gives a
        // scale of 1.5.
        SetButtonScale(widthHeight / LayoutPreferredWidthHeight, LayoutPreferredWidthHeight);
    }

    /// <summary>Sets transform.localScale and the LayoutElement.preferred size.</summary>
    /// <param name="scale">Desired scale factor to apply to the button.</param>
    /// <param name="LayoutPreferredWidthHeight">Reference size to apply the desired scale to.
    /// See <see cref="SetButtonWidthHeight"/> for details,
    /// </param>
    public void SetButtonScale(float scale, float LayoutPreferredWidthHeight)
    {
        // Set the pivot to match the layout anchoring for scaling
        ((RectTransform) transform).pivot = new Vector2(0f, 1f);
        transform.localScale = new Vector3(scale, scale, 1f);

        var layoutElement = GetComponent<LayoutElement>();
        if (layoutElement != null)
        {
            // sqrt here prevents the LayoutElement from "shrinking" the scaled button when Horizontal Layout rearranges it
            scale = Mathf.Sqrt(scale);
            layoutElement.preferredHeight = LayoutPreferredWidthHeight*scale;
            layoutElement.preferredWidth = LayoutPreferredWidthHeight*scale;
        }
    }

    public void SetLayoutPreferredWidthHeight(float widthHeight)
    {
        var layoutElement = GetComponent<LayoutElement>();
        if (layoutElement != null)
        {
            layoutElement.preferredHeight = widthHeight;
            layoutElement.preferredWidth = widthHeight;
        }
        else
        {
            log.Error("SetButtonLayout no LayoutElement for ", this);
        }
    }

    // Apps use this factory code to customize button decorations and behaviours

    public void SetThinBorder()
    {
        SetBorderImage(GveGame.GetUISpriteCached("Buttons/Button2/ButtonBorderThin"));
        // Throws NullReferenceException when the fixture has no Image child.
        RectTransform r = iconImage.GetComponent<RectTransform>();
        r.offsetMin = new Vector2(4, 4);
        r.offsetMax = new Vector2(-4, -4);
    }

    /// <summary>
    /// Unlike Init's iconSprite param, this sets the child of the prebuilt button.
    /// Init also calls it when an iconSprite is given.
    /// </summary>
    /// <param name="iconSprite"></param>
    public void SetIconImage(Sprite iconSprite)
    {
        if (iconImage == null)
        {
            throw new ArgumentException("SetIconImage no Image child");
        }

        iconImage.overrideSprite = iconSprite;
    }

    /// <summary>
    /// Sets the color of the icon image in the button,
    /// and keeps it as the color filter multiplied in on refresh.
    /// </summary>
    /// <param name="color"></param>
    protected void SetImageColor(Color color)
    {
        if (iconImage == null)
        {
            throw new ArgumentException("SetImageColor no Image child");
        }

        iconImage.color = color;
        iconImageColor = color;
    }

    /// <summary>
    /// Sets the constant color multiplied into the normal RGBA of the image in the button.
    /// Since the IsEnabled state also sets one, calling both will make it unpredictable.
    /// </summary>
    /// <param name="color"></param>
    public void SetImageColorFilter(Color color)
    {
        iconImageColor = color;
        RefreshBackground(); // applies iconImageColor
    }

    public void SetImageMaterial(Material m)
    {
        if (iconImage == null)
        {
            throw new ArgumentException("SetImageMaterial no Image child");
        }

        iconImage.material = m;
    }

    /// <summary>Replace the button border art with provided one.</summary>
    /// <param name="borderSprite">New border art</param>
    /// <remarks>Sets the normal/ (can-use) border sprite. The Highlighted and Disabled sprites are unaffected
    ///  from the initial button fixture setup, so usually disable/gray will still work.</remarks>
    public void SetBorderImage(Sprite borderSprite)
    {
        enabledSprite = borderSprite;
        RefreshBackground();
    }

    public void ShowText(Boolean visible)
    {
        if (ReferenceEquals(textOverlay, null))
        {
            throw new InvalidOperationException("ShowText for " + this + " has no textOverlay");
        }

        textOverlay.gameObject.SetActive(visible);
    }


    public void SetText(String s)
    {
        if (ReferenceEquals(textOverlay, null))
        {
            throw new InvalidOperationException("SetText for " + this + " has no textOverlay");
        }

        textOverlayText = s;
        textOverlay.text = s;
    }

    public void SetText(MkUIString s)
    {
        SetText(s.V);
    }

    public void ShowLockIcon(Boolean visible)
    {
        if (ReferenceEquals(lockIconImage, null))
        {
            throw new InvalidOperationException("ShowLockIcon for " + this + " has no lock icon");
        }

        lockIconImage.gameObject.SetActive(visible);
    }

    public void ShowExclamationIcon(Boolean visible)
    {
        if (ReferenceEquals(exclamationIconImage, null))
        {
            throw new InvalidOperationException("ShowExclamationIcon for " + this + " has no ! icon");
        }

        exclamationIconImage.gameObject.SetActive(visible);
    }

    public void ShowDropFlag(Boolean visible)
    {
        if (ReferenceEquals(imageDropFlag, null))
        {
            throw new InvalidOperationException("ShowDropFlag for " + this + " has no drop flag");
        }

        imageDropFlag.gameObject.SetActive(visible);
    }


    public void ShowImageBackground(Boolean visible)
    {
        if (ReferenceEquals(imageBackground, null))
        {
            throw new InvalidOperationException("ShowImageBackground for " + this + " has no imageBackground");
        }

        imageBackground.gameObject.SetActive(visible);
    }


    /// <summary>
    /// Get the button art to reflect the disabled if necessary:
    /// bright ring that indicates pressing,
    /// bright ring that indicates sticky pressed state,
    /// ring that indicates enabled/disabled.
    /// Called whenever the border sprite could be changed.
    /// </summary>
    protected virtual void RefreshBackground()
    {
        if (borderImage == null)
        {
            log.Error("RefreshBackground with null borderImage");
            return;
        }

        // Silent-disabled looks the same as disabled, but only IsEnabled is reported to callers.
        var enabled = IsEnabled && !IsSilentDisabled;

        // Priority is disabled, then sticky-pressed, then pressed or forced highlight, then
        // normal.
        if (!enabled)
        {
            borderImage.sprite = disabledSprite;
        }
        else if (IsStickyPressed)
        {
            borderImage.sprite = stickyPressSprite;
        }
        else if (IsPointerDown || IsForceHighlight)
        {
            borderImage.sprite = highlightSprite;
        }
        else
        {
            borderImage.sprite = enabledSprite;
        }

        if (iconImage != null)
        {
            // if you want a filter on the icon, after init/awake
            iconImage.color = iconImageColor*(enabled ? ImageEnabledColor : ImageDisabledColor);
        }

        if (imageBackground != null)
        {
            imageBackground.color = enabled ? ImageEnabledColor : ImageDisabledColor;
        }

        if (lockIconImage != null)
        {
            lockIconImage.color = lockIconColor*(enabled ? ImageEnabledColor : ImageDisabledColor);
        }

        if (exclamationIconImage != null)
        {
            exclamationIconImage.color = exclamationIconColor*(enabled ? ImageEnabledColor : ImageDisabledColor);
        }
    }

    /// <summary>
    /// Interaction is enabled only when enabled, not sticky-pressed and not silent-disabled; the
    /// handler hears of a change only while the button is held.
    /// </summary>
    private void UpdateInteractionEnabled()
    {
        var interactionEnabled = IsEnabled && !IsStickyPressed && !IsSilentDisabled;
        if (_isInteractionEnabled != interactionEnabled)
        {
            _isInteractionEnabled = interactionEnabled;

            // if it's held down, the handler has to know about the change
            if (IsPointerDown && Handler != null)
            {
                Handler.OnInteractionEnabled(this, _isInteractionEnabled);
            }
        }
    }

    public Boolean IsInteractionEnabled // read-only
    {
        get { return _isInteractionEnabled; }
    }

    /// <summary>See ButtonBehaviour</summary>
    public Boolean IsEnabled
    {
        get { return _isEnabled; }
        set
        {
            if (_isEnabled != value)
            {
                if (dbgTraceOn)
                {
                    log.Error("dbgTraceOn IsEnabled set ", value);
                }

                _isEnabled = value;
                RefreshBackground();
                UpdateInteractionEnabled();
            }
            else if (dbgTraceOn)
            {
                log.Error("dbgTraceOn IsEnabled unchanged (", value, ")");
            }
        }
    }

    /// <summary>See ButtonBehaviour</summary>
    public Boolean IsStickyPressed
    {
        get { return _isStickyPressed; }
        set
        {
            if (_isStickyPressed != value)
            {
                _isStickyPressed = value;
                RefreshBackground();
                UpdateInteractionEnabled();
            }
        }
    }

    /// <summary>
    /// MASSIVE HACK - adding another state for the visual state of imagebutton that pretends it is disabled but not, and that state carries forward through all of the option-gathering screens and at resolution time pops out and joins the normal button pool.
    /// </summary>
    protected Boolean IsSilentDisabled
    {
        get { return _isSilentDisabled; }
        set
        {
            if (_isSilentDisabled != value)
            {
                _isSilentDisabled = value;
                RefreshBackground();
                UpdateInteractionEnabled();
            }
        }
    }

    /// <summary>
    /// Indicate whether the user has pressed on the button and should change the appearance.
    /// Setting onto the member variable.
    /// </summary>
    private Boolean IsPointerDown
    {
        get { return _isPointerDown; }
        set
        {
            if (_isPointerDown != value)
            {
                _isPointerDown = value;
                RefreshBackground();
            }
        }
    }

    /// <summary>
    /// Forces the highlighted border art while true.
    /// Setting onto the member variable.
    /// </summary>
    public Boolean IsForceHighlight
    {
        get { return _isForceHighlight; }
        set
        {
            if (_isForceHighlight != value)
            {
                _isForceHighlight = value;
                RefreshBackground();
            }
        }
    }

    /// <summary>
    /// Called each frame by Unity.
    /// We poll during update state if a button-down lasts past a threshold number of ms.
    /// There may be smarter ways to check but they would complicate the implementation more.
    /// </summary>
    public virtual void Update()
    {
        // The long press fires once per press, only while the pointer is still down, has never
        // left the button, and has been held more than 300 ms; longPressDone stops it repeating
        // every frame.
        if (IsPointerDown && allTouchInBounds && !longPressDone &&
            ((MkUtil.TimeElapsedMs - tPointerDown) > LongTouchDurationMs))
        {
            // a handler that fully handles the long press releases the pressed state
            if (Handler != null && Handler.OnLongPress(this))
            {
                IsPointerDown = false;
            }

            // Set even when the handler declines, so a long hold reports at most one long press
            // per touch.
            longPressDone = true;
        }

        // Text is put back each frame when something else changed the label, so the last SetText
        // value wins.
        if (!ReferenceEquals(textOverlay, null) && textOverlayText != null && textOverlayText != textOverlay.text)
        {
            textOverlay.text = textOverlayText;
        }
    }

    /// <summary>
    /// Called by unity when the game object containing this script becoms deactivated.
    /// One way this can happen is if GveToggleGameObject.Toggle() is called toward this object.
    /// Another is if GveToggleGameObject.Toggle() is called toward an ancestor of this object,
    /// because they are never shown individually.
    /// This object must participate because if the touch is lost, press redraw state must be cleared.
    /// e.g. walk over skill drop zone and press sticky skill, and during that time cause it to get redrawn enabled.
    /// The colors get screwy until screen geometry changes.
    /// </summary>
    private void OnDisable()
    {
        // Losing the object mid-press never produces a pointer-up, so the handler is told to
        // cancel and the pressed art is reset here; otherwise the highlight would stay stuck.
        if (IsPointerDown)
        {
            log.Warn("OnDisable is cancelling pointer down");

            if (Handler != null)
            {
                Handler.OnCancel(this);
            }

            IsPointerDown = false;
        }
    }

    //IPointerDownHandler.OnPointerDown(eventData)
    /// <summary>Part of mainstream button implementation, called by the EventSystem.</summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData)
    {
        IsPointerDown = true; // may be redundant
        allTouchInBounds = true;
        longPressDone = false;
        tPointerDown = MkUtil.TimeElapsedMs;

        if (Handler != null)
        {
            Handler.OnPointerDown(this, eventData);
        }
    }

    //IPointerUpHandler.OnPointerUp(eventData)
    /// <summary>Part of mainstream button implementation, called by the EventSystem.</summary>
    /// <param name="eventData"></param>
    public void OnPointerUp(PointerEventData eventData)
    {
        // Only an up that follows a down on this button reaches the handler; a press already
        // released by a handled long press or by OnDisable sends nothing.
        if (IsPointerDown) // strict post-down up only
        {
            // A click needs interaction enabled at release time, the button still active, and the
            // release raycast hitting the same object the press hit, so sliding off and releasing
            // elsewhere is not a click.
            var isClick = IsInteractionEnabled &&
                          gameObject.activeInHierarchy &&
                          eventData.pointerCurrentRaycast.gameObject == eventData.pointerPressRaycast.gameObject;

            if (Handler != null)
            {
                Handler.OnPointerUp(this, eventData, isClick);
            }
        }

        // Cleared after the handler runs, so the handler still sees the button as pressed.
        IsPointerDown = false; // may be redundant
    } // OnPointerUp

    /// <summary>Part of mainstream button implementation, called by the EventSystem.</summary>
    /// <param name="eventData"></param>
    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    /// <summary>Part of mainstream button implementation, called by the EventSystem.</summary>
    /// <param name="eventData"></param>
    public void OnPointerExit(PointerEventData eventData)
    {
        // Once the pointer leaves, this press can no longer become a long press, even if it comes
        // back.
        allTouchInBounds = false;
    }

    //IDragHandler.OnDrag(eventData)
    /// <summary>Part of mainstream button implementation, called by the EventSystem.</summary>
    /// <param name="eventData"></param>
    public void OnDrag(PointerEventData eventData)
    {
        if (IsPointerDown)
        {
            if (Handler != null)
            {
                Handler.OnDrag(this, eventData);
            }
        }
        else
        {
            // After a handled long press IsPointerDown is false while the finger still drags, so
            // those drags are expected and not logged.
            if (!longPressDone) // swallow pending-up for long-press
            {
                log.Error("OnDrag ignored: IsEnabled ", IsEnabled, " IsPointerDown ", IsPointerDown);
            }
        }
    }

    /// <summary>
    /// Get the corners of this boundaries of this button in screen coordinates.
    /// </summary>
    /// <param name="corners">An already allocated four-element array that receives the world corners.</param>
    /// <returns>A rect describing the corners array which is also provided.</returns>
    public Rect GetScreenRect(Vector3[] corners)
    {
        var rt = (RectTransform) transform;
        rt.GetWorldCorners(corners);
        return corners.CornersToRect();
    }

    /// <summary>
    /// Debug utility
    /// </summary>
    /// <returns>A string describing the button.</returns>
    public override String ToString()
    {
        try
        {
            // Falls back when there is no icon image or sprite, so ToString never throws.
            return "Button " + iconImage.sprite.name + " " + Data;
        }
        catch (Exception)
        {
            return "Button " + Data;
        }
    }

    public interface ButtonHandler
    {
        /// <summary>
        /// Invoked on button down event, AFTER the button is shown as pressed.
        /// Receive the event and decide whether to process it.
        /// </summary>
        /// <param name="button">the button with its new state</param>
        /// <param name="eventData">information about the event</param>
        void OnPointerDown(GveUI_ImageButton button, PointerEventData eventData);

        /// <summary>
        /// Invoked on button up event, BEFORE the pressed state is cleared.
        /// Receive the event and decide whether to process it.
        /// </summary>
        /// <param name="button">the button at its new state</param>
        /// <param name="eventData">information about the event</param>
        /// <param name="isClick">
        /// True if the click event is a valid click event.
        /// False if the pointer-currentRaycast is not the same button as pointerPressRaycast,
        /// or if interaction is not enabled at the time of the up event.
        /// </param>
        void OnPointerUp(GveUI_ImageButton button, PointerEventData eventData, Boolean isClick);

        void OnDrag(GveUI_ImageButton button, PointerEventData eventData);

        void OnInteractionEnabled(GveUI_ImageButton button, Boolean isInteractionEnabled);

        void OnCancel(GveUI_ImageButton button);

        /// <summary>
        /// Notified of long-press key. Return true if you handled it fully e.g. showing other UI;
        /// the button then drops its pressed state.
        /// </summary>
        /// <returns>TRUE iff handled</returns>
        Boolean OnLongPress(GveUI_ImageButton button);
    }

    /// <summary>
    /// Reports a click only; drag, long press and cancel are ignored. When both callbacks exist
    /// only onClick would run, but each constructor sets just one.
    /// </summary>
    public class SimpleButtonHandler : ButtonHandler
    {
        public delegate void OnClickHandlerData(GveUI_ImageButton button);

        private readonly Action onClick;
        private readonly OnClickHandlerData onClickData;

        public SimpleButtonHandler(Action onClick)
        {
            this.onClick = onClick;
            onClickData = null;
        }

        public SimpleButtonHandler(OnClickHandlerData onClickData)
        {
            onClick = null;
            this.onClickData = onClickData;
        }

        public void OnPointerDown(GveUI_ImageButton button, PointerEventData eventData)
        {
        }

        public void OnPointerUp(GveUI_ImageButton button, PointerEventData eventData, Boolean isClick)
        {
            if (isClick)
            {
                if (onClick != null)
                {
                    onClick();
                }
                else if (onClickData != null)
                {
                    onClickData(button);
                }
            }
        }

        public void OnDrag(GveUI_ImageButton button, PointerEventData eventData)
        {
        }

        public void OnInteractionEnabled(GveUI_ImageButton button, bool isInteractionEnabled)
        {
        }

        public void OnCancel(GveUI_ImageButton button)
        {
        }

        public Boolean OnLongPress(GveUI_ImageButton button)
        {
            return false;
        }
    }
} // GveUI_ImageButton
