/*
 * Runs the navigation bar of four image buttons: Home, Heroes, Skills and Friends. Each click
 * first checks that the game is ready, otherwise retrying login, and then switches the
 * controller's UI mode. Each frame Update reads the panel width and rescales the buttons only when
 * it has changed. UpdateUIMode marks the button matching the controller's current mode as
 * sticky-pressed. The Skills button's RectTransform is exposed so hints can highlight it.
 */
using System.Collections.ObjectModel;
using Mk.Common;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// UI-2.0 for navigation buttons
/// <see cref="GveUI_StartGame"/> for a description
/// <see cref="GveUI_PanelHeroes"/> for the Heroes page
/// <see cref="GveUI_PanelHome"/> for the "home" page
/// </summary>
public class GveUI_PanelNav: MonoBehaviour {
    private static readonly MkLog log = new MkLog(typeof(GveUI_PanelNav));

    private const bool Verbose = false;

    /// <summary>
    /// Panel width at which the buttons have scale 1.
    /// </summary>
    private const float panelDefaultWidth = 142.2f;
    /// <summary>
    /// Preferred layout width and height of a button at scale 1.
    /// </summary>
    private const float buttonLayoutSizeDefault = 120f;

    private GveUI_StartGame playController;

    private GameObject panelButtonScale;
    private GveUI_ImageButton buttonHome;
    private GveUI_ImageButton buttonHeroes;
    private GveUI_ImageButton buttonSkills;
    private GveUI_ImageButton buttonFriends;
    private ReadOnlyCollection<GveUI_ImageButton> allButtons;

    /// <summary>
    /// Starts at 0, so the first Update with a non-zero width applies a scale.
    /// </summary>
    private float layoutWidth;

    /// <summary>
    /// Used by the home page's first-skill hint as the element to highlight.
    /// </summary>
    public RectTransform buttonSkillsHintHighlight;

    public static GveUI_PanelNav Create(GveUI_StartGame playController, GameObject gameObject) {
        GveUI_PanelNav panel = gameObject.AddComponent<GveUI_PanelNav>();
        panel.playController = playController;
        panel.Init();
        return panel;
    }

    private void Init() {
        panelButtonScale = GveUtil.FindChild(gameObject, "PanelButtonScale");

        buttonHome = GveUI_ImageButton.InitInstance(GveUtil.FindChild(panelButtonScale, "ImageButtonHome"), false, OnClickHome);
        buttonHeroes = GveUI_ImageButton.InitInstance(GveUtil.FindChild(panelButtonScale, "ImageButtonHeroes"), false, OnClickHeroes);
        buttonSkills = GveUI_ImageButton.InitInstance(GveUtil.FindChild(panelButtonScale, "ImageButtonSkills"), false, OnClickSkillTree);
        buttonFriends = GveUI_ImageButton.InitInstance(GveUtil.FindChild(panelButtonScale, "ImageButtonFriends"), false, OnClickFriends);

        allButtons = MkUtil.NewList(buttonHome, buttonHeroes, buttonSkills, buttonFriends).AsReadOnly();
        foreach (GveUI_ImageButton button in allButtons) {
            button.ShowImageBackground(true);
        }
        buttonSkillsHintHighlight = buttonSkills.GetComponent<RectTransform>();
    }

    private void OnClickHome() {
        // When the game is not ready, the mode is left unchanged.
        if (!playController.IsGameReadyElseRetryLogin()) { return; }
        playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
    }

    private void OnClickHeroes() {
        if (!playController.IsGameReadyElseRetryLogin()) { return; }
        playController.SetUIMode(GveUI_StartGame.PlayUIMode.Heroes);
    }

    private void OnClickSkillTree() {
        if (!playController.IsGameReadyElseRetryLogin()) { return; }
        playController.SetUIMode(GveUI_StartGame.PlayUIMode.SkillTree);
    }

    private void OnClickFriends() {
        if (!playController.IsGameReadyElseRetryLogin()) { return; }
        playController.SetUIMode(GveUI_StartGame.PlayUIMode.Friends);
    }

    void Update() {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        UpdateLayout(rt.rect.width);
    }

    /// <summary>
    /// Example: a width of 284.4 gives scale 2.0 for every button.
    /// </summary>
    private void UpdateLayout(float newWidth) {
        if (layoutWidth != newWidth) {
            float scale = newWidth / panelDefaultWidth;
            foreach (GveUI_ImageButton button in allButtons) {
                SetButtonScale(button, scale);
            }
            layoutWidth = newWidth;
        }
    }

    /// <summary>
    /// The transform takes the full scale, but the layout slot grows only by its square root so the
    /// buttons overlap less. Example: scale 2 gives localScale 2 and a preferred size of about
    /// 1.414 × 120 ≈ 169.7.
    /// </summary>
    private void SetButtonScale(GveUI_ImageButton button, float scale) {
        button.transform.localScale = new Vector3(scale, scale, 1);
        LayoutElement layout = button.GetComponent<LayoutElement>();
        if (layout != null) {
            scale = Mathf.Sqrt(scale);
            layout.preferredHeight = scale * buttonLayoutSizeDefault;
            layout.preferredWidth = scale * buttonLayoutSizeDefault;
        }
    }

    /// <summary>
    /// Home stays pressed through the StartQuest and RewardQuest modes as well. Modes not listed
    /// here leave every button unpressed.
    /// </summary>
    public void UpdateUIMode() {
        buttonHome.IsStickyPressed = (playController.UIMode == GveUI_StartGame.PlayUIMode.Home ||
            playController.UIMode == GveUI_StartGame.PlayUIMode.StartQuest || playController.UIMode == GveUI_StartGame.PlayUIMode.RewardQuest);
        buttonHeroes.IsStickyPressed = (playController.UIMode == GveUI_StartGame.PlayUIMode.Heroes);
        buttonSkills.IsStickyPressed = (playController.UIMode == GveUI_StartGame.PlayUIMode.SkillTree);
        buttonFriends.IsStickyPressed = (playController.UIMode == GveUI_StartGame.PlayUIMode.Friends);
    }
}
