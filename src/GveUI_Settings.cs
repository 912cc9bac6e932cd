/*
 * Builds and runs the settings overlay: sound, music, notification and invite toggles, volume
 * sliders, the player's screen name, help and feedback links, and a debug panel of cheat and
 * diagnostic switches. Create clones the canvas and calls Init once to wire every widget; Show is
 * called each time the overlay opens and loads the current values through InitSettings. User edits
 * go straight into the static MkSettings values or the static MkGame debug flags. The
 * initSettingsInProgress flag stops those writes while values are being loaded. On close, the
 * settings are compared with the snapshot taken at open, and a silent re-login runs if a
 * server-side setting changed.
 */
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_Settings : MonoBehaviour
{
    static readonly MkLog log = new MkLog(typeof(GveUI_Settings));


    // Debug options
    private const bool ShowDebugOptions = false;
    private const bool Verbose = false;
    private const bool DbgEnableDeleteAccount = false;
    /// <summary>
    /// Slider positions below this value count as fully muted. The rest of the track, from here to
    /// 1, maps linearly onto the decibel range.
    /// </summary>
    private const float SliderMinValue = 0.01f;
    /// <summary>
    /// Width of the decibel range the audible part of the slider covers, from -35 dB at
    /// SliderMinValue up to 0 dB at the right end.
    /// </summary>
    private const float SliderRangeDB = 35f;

    /// <summary>
    /// Frame-rate cap used as the "no limit" marker. InitSettings detects the debug option by
    /// comparing Application.targetFrameRate against this exact value.
    /// </summary>
    private const int targetFrameRateNoLimit = 500;
    private const float TimeScaleSlow = 0.25f;
    private const float TimeScaleNormal = 1.0f;

    /// <summary>
    /// Rebuilt on every Show so the exit-game confirmation dialog belongs to the currently shown
    /// overlay.
    /// </summary>
    GveUI_Dialog.Context dialogContext;

    /// <summary>
    /// Time in ms of the last preview sound played while dragging the sound slider; -1 means none
    /// has played yet.
    /// </summary>
    private long tLastSoundPlayed = -1;
    private Action onExitGameHandler;
    private Action onEditNameHandler;

    private GveGame gameUI;
    private MkGame currentGame;
    private GveUI_TextButton textButtonClose;
    private GameObject PanelWaitCursor;

    private GameObject panelBattle;
    private GveUI_TextButton textButtonExitBattle;
    private GveUI_CheckboxButton checkboxSound;
    private Slider sliderSound;
    private GveUI_CheckboxButton checkboxMusic;
    private Slider sliderMusic;
    private GveUI_CheckboxButton checkboxNotifications;
    private GveUI_CheckboxButton checkboxInvites;

    private Text textScreenName;
    private GveUI_ImageButton imageButtonEditName;

    private GveUI_TextButton textButtonHelp;
    private GveUI_TextButton textButtonFeedback;
    private GveUI_TextButton textButtonPrivacy;
    private GveUI_TextButton textButtonCredits;
    private GveUI_TextButton textButtonDebug;


    private GameObject panelDebug;
    private GveUI_Spinner QualityMenu;
    private Text SystemInfoText;
    private GveUI_TextButton deleteAccountButton;

    private GveUI_CheckboxButton checkboxOneHitKill;
    private GveUI_CheckboxButton checkboxOneHitSuicide;
    private GveUI_CheckboxButton checkboxUnlockAll;
    private GveUI_CheckboxButton checkboxApplyAllSkills;
    private GveUI_CheckboxButton checkboxSlowMo;
    private GveUI_CheckboxButton checkboxNoFPSLimit;
    private GveUI_CheckboxButton checkboxDisableAutoAttack;
    private GveUI_CheckboxButton checkboxHideDebugInfo;
    private GveUI_CheckboxButton checkboxDisableFOWShader;
    private GveUI_CheckboxButton checkboxNetworkStats;

    /// <summary>
    /// True while widget values are being set from code. Slider onValueChanged fires on
    /// programmatic changes too, so every change handler checks this flag to avoid writing the
    /// loaded values back as if the user had made an edit.
    /// </summary>
    bool initSettingsInProgress = false;
    /// <summary>
    /// Snapshot of MkSettings taken when the overlay opens. OnClickClose compares against it to
    /// decide whether the server needs an update.
    /// </summary>
    MkDbSettings initialSettings;

    /// <summary>
    /// Controller the back handler was registered with, kept so OnCloseFinal removes it from that
    /// same instance.
    /// </summary>
    GveGameController onBackController;

    public delegate void OnClickHandler();

    /// <summary>
    /// The instance is deactivated before Init runs, so it stays hidden until Show. The handlers
    /// must be assigned before Init because Init reads onExitGameHandler to decide whether the
    /// battle panel appears. Any exception is logged and the method returns null, so callers must
    /// check the result.
    /// </summary>
    public static GveUI_Settings Create(Action onExitGame, Action onEditName)
    {
        try
        {
            GameObject instance = GveGameController.GetUIInstance("Canvas/CanvasSettings");
            instance.name = "CanvasSettings";
            GveUI_Settings thisSettings = instance.AddComponent<GveUI_Settings>();
            thisSettings.onExitGameHandler = onExitGame;
            thisSettings.onEditNameHandler = onEditName;
            thisSettings.gameObject.SetActive(false);
            thisSettings.Init();
            return thisSettings;
        }
        catch (Exception x)
        {
            log.Error("Create failed: ", x);
            return null;
        }
    }


    /// <summary>
    /// Maps a 0..1 slider position to a linear gain through decibels. Example: 0.505 gives v01 =
    /// (0.505 - 0.01) / 0.99 = 0.5, Lerp gives -17.5 dB, and the converter turns that into linear
    /// gain. A value of 1 gives 0 dB, and anything under 0.01 is exact silence.
    /// </summary>
    public static float VolumeSliderToLinear(float vSlider)
    {
        if (vSlider < SliderMinValue)
        {
            return 0;
        }
        else
        {
            float v01 = (vSlider - SliderMinValue) / (1 - SliderMinValue);
            float dB = Mathf.Lerp(-SliderRangeDB, 0f, v01);
            return MkUtil.dB2Linear(dB);
        }
    }

    /// <summary>
    /// Inverse of VolumeSliderToLinear, used to place the slider from a stored volume. Any level
    /// below -35 dB clamps to 0, the muted end of the slider, and anything at or above 0 dB clamps
    /// to 1. Exactly -35 dB returns SliderMinValue, so the result round-trips with the forward
    /// mapping.
    /// </summary>
    public static float VolumeLinearToSlider(float vLinear)
    {
        float dB = MkUtil.linear2dB(vLinear);
        float v01 = (dB + SliderRangeDB) / SliderRangeDB;
        if (v01 < 0)
        {
            return 0;
        }
        else if (v01 > 1)
        {
            return 1;
        }
        else
        {
            return SliderMinValue + v01 * (1 - SliderMinValue);
        }
    }

    /// <summary>
    /// Without the debug override, mobile platforms are capped at 30 fps and other platforms at 60.
    /// </summary>
    public static void SetNoFPSLimit(bool noLimit)
    {
        Application.targetFrameRate = noLimit ? targetFrameRateNoLimit :
            Application.isMobilePlatform ? 30 : 60;
    }


    /// <summary>
    /// The slow-motion debug flag takes precedence over the game's own play speed. Without a game,
    /// the normal speed of 1 is used.
    /// </summary>
    public static void SetUnityTimeScale(MkGame game)
    {
        Time.timeScale = MkGame.DbgSlowMo ?
           TimeScaleSlow : (game != null ? game.GameInfo.PlaySpeed : TimeScaleNormal);
    }

    /// <summary>
    /// Called once from Create. It finds each widget by name under the canvas and binds it to its
    /// handler. Debug panel setup is wrapped in its own try, so a missing debug widget is only
    /// logged and the normal settings stay usable; in that case some debug fields remain null.
    /// </summary>
    void Init()
    {
        initSettingsInProgress = true;
        textButtonClose =
            GveUI_TextButton.InitInstance(GveUtil.FindGameObject(gameObject, "TextButtonClose"),
            new GveUI_ImageButton.SimpleButtonHandler(OnClickClose),
            null);

        PanelWaitCursor = GveUI_Login.SpinWaitCursor.FindAndInit(gameObject);

        panelBattle = GveUtil.FindGameObject(gameObject, "PanelBattle");
        textButtonExitBattle =
            GveUI_TextButton.InitInstance(GveUtil.FindGameObject(panelBattle, "TextButtonExitBattle"),
            new GveUI_ImageButton.SimpleButtonHandler(OnExitGame),
            null);

        // Only a caller that supplied an exit handler is treated as being in a battle, so only
        // then is the exit-battle panel visible.
        bool inBattle = onExitGameHandler != null;
        panelBattle.SetActive(inBattle);

        checkboxSound = GveUI_CheckboxButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowSound"), "CheckboxButton"), OnCheckboxChanged, false);
        sliderSound = GveUtil.FindComponent<Slider>(GveUtil.FindGameObject(gameObject, "PanelRowSound"), "Slider");
        checkboxMusic = GveUI_CheckboxButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowMusic"), "CheckboxButton"), OnCheckboxChanged, false);
        sliderMusic = GveUtil.FindComponent<Slider>(GveUtil.FindGameObject(gameObject, "PanelRowMusic"), "Slider");

        checkboxNotifications = GveUI_CheckboxButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowNotifications"), "CheckboxButton"), OnCheckboxChanged, false);
        checkboxInvites = GveUI_CheckboxButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowInvites"), "CheckboxButton"), OnCheckboxChanged, false);

        // Only the sound slider passes true, so dragging it plays a throttled preview sound. The
        // music slider just stores its value.
        sliderSound.onValueChanged.AddListener(v => OnSliderChanged(true));
        sliderMusic.onValueChanged.AddListener(v => OnSliderChanged(false));

        textScreenName = GveUtil.FindComponent<Text>(gameObject, "TextScreenName");
        imageButtonEditName = GveUI_ImageButton.InitInstance(GveUtil.FindGameObject(gameObject, "ImageButtonEditName"), false, OnEditName);

        textButtonHelp =
            GveUI_TextButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowHelp"), "TextButton"),
            OnClickHelp, null);

        textButtonFeedback =
            GveUI_TextButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowFeedback"), "TextButton"),
            OnClickFeedback, null);

        textButtonPrivacy =
            GveUI_TextButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowPrivacy"), "TextButton"),
            OnClickPrivacy, null);

        textButtonCredits =
            GveUI_TextButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowCredits"), "TextButton"),
            OnClickCredits, null);

        // Debug
        panelDebug = GveUtil.FindGameObject(gameObject, "PanelDebugSettings");
        textButtonDebug =
            GveUI_TextButton.InitInstance(GveUtil.FindGameObject(GveUtil.FindGameObject(gameObject,
            "PanelRowDebug"), "TextButton"),
            OnClickDebug, null);
        try
        {
            GveUI_TextButton textButtonCloseDebug =
            GveUI_TextButton.InitInstance(GveUtil.FindGameObject(panelDebug, "TextButtonCloseDebug"),
            OnClickCloseDebug, null);

            // The root-object panel starts hidden.
            GameObject tRootObjects = GveUtil.FindChild(panelDebug, "PanelRootObjects");
            tRootObjects.SetActive(false);

            GameObject tPanelQuality = GveUtil.FindChild(panelDebug, "PanelQuality");
            // The spinner lists the project's quality levels and starts at the active one.
            QualityMenu = GveUI_Spinner.Init(GveUtil.FindChild(tPanelQuality, "PanelSpinner"), QualitySettings.names,
                OnSelectQuality, QualitySettings.GetQualityLevel(), null);

            GameObject tLeft = GveUtil.FindChild(panelDebug, "PanelLeft");

            GveUI_TextButton textButtonSaveLog =
                GveUI_TextButton.InitInstance(GveUtil.FindChild(tLeft, "ButtonSaveLog"),
                OnClickSaveLog, null);

            GameObject tRowOneHitKill = GveUtil.FindChild(tLeft, "PanelOneHitKill");
            checkboxOneHitKill = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowOneHitKill, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRowOneHitSuicide = GveUtil.FindChild(tLeft, "PanelOneHitSuicide");
            checkboxOneHitSuicide = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowOneHitSuicide, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRowUnlockAll = GveUtil.FindChild(tLeft, "PanelUnlockAll");
            checkboxUnlockAll = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowUnlockAll, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRowApplyAllSkills = GveUtil.FindChild(tLeft, "PanelApplyAllSkills");
            checkboxApplyAllSkills = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowApplyAllSkills, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRowSlowMo = GveUtil.FindChild(tLeft, "PanelSlowMo");
            checkboxSlowMo = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowSlowMo, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRowNoFPSLimit = GveUtil.FindChild(tLeft, "PanelNoFPSLimit");
            checkboxNoFPSLimit =
            GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowNoFPSLimit, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRight = GveUtil.FindChild(panelDebug, "PanelRight");

            deleteAccountButton = GveUI_TextButton.InitInstance(GveUtil.FindChild(tRight, "ButtonDeleteAccount"),
                OnDeleteAccount, null);

            GameObject tRowDisableAutoAttack = GveUtil.FindChild(tRight, "PanelDisableAutoAttack");
            checkboxDisableAutoAttack = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowDisableAutoAttack, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRowHideDebugInfo = GveUtil.FindChild(tRight, "PanelHideDebugInfo");
            checkboxHideDebugInfo = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowHideDebugInfo, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRowDisableFOWShader = GveUtil.FindChild(tRight, "PanelDisableFOWShader");
            checkboxDisableFOWShader = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowDisableFOWShader, "CheckboxButton"), OnDbgCheckboxChanged, false);

            GameObject tRowNetworkStats = GveUtil.FindChild(tRight, "PanelNetworkStats");
            checkboxNetworkStats = GveUI_CheckboxButton.InitInstance(GveUtil.FindChild(tRowNetworkStats, "CheckboxButton"), OnDbgCheckboxChanged, false);

            SystemInfoText = GveUtil.FindComponent<Text>(panelDebug, "TextSystemInfo");
            // Filled here once and refreshed on each Show.
            UpdateSystemInfo();
        }
        catch (Exception x)
        {
            log.Error("Settings init failed: ", x);
        }


        initSettingsInProgress = false;
    }


    /// <summary>
    /// Stores the game references used by the exit and debug handlers, then shows the overlay with
    /// the debug panel and wait cursor hidden. After that it loads current values and registers
    /// OnBack with the game controller. The edit-name button shows only when a name exists and an
    /// edit handler was supplied.
    /// </summary>
    public void Show(GveGame gameUI, MkGame currentGame)
    {
        this.gameUI = gameUI;
        this.currentGame = currentGame;
        dialogContext = new GveUI_Dialog.Context(gameObject);
        gameObject.SetActive(true);

        if (panelDebug != null)
        {
            panelDebug.SetActive(false);
        }

        PanelWaitCursor.SetActive(false);

        InitSettings();

        IMkUser me = MkLogin.ReadClientMe();
        if (me != null && !MkUtil.IsNullOrEmpty(me.Name))
        {
            textScreenName.text = me.Name;
            textScreenName.gameObject.SetActive(true);
            imageButtonEditName.gameObject.SetActive(onEditNameHandler != null);
        }
        else
        {
            textScreenName.gameObject.SetActive(false);
            imageButtonEditName.gameObject.SetActive(false);
        }

        UpdateSystemInfo();

        onBackController = GveGameController.GetGameController();
        if (onBackController != null)
        {
            onBackController.OnBackHandlerAdd(OnBack);
        }
    }

    /// <summary>
    /// Runs every frame only while the overlay is active, telling the music system to keep the
    /// main-menu track.
    /// </summary>
    private void Update()
    {
        GveGameController.GetGameController().Music.TriggerMainMenu();
    }

    /// <summary>
    /// Snapshots MkSettings and pushes the current values into the widgets with change handling
    /// suppressed. The debug block runs only if debug setup reached the quality spinner and the
    /// controller allows debug UI. Some debug options are disabled for editing while still showing
    /// their current state.
    /// </summary>
    private void InitSettings()
    {
        initSettingsInProgress = true;
        initialSettings = MkSettings.GetCopy();

        checkboxSound.IsChecked = MkSettings.Sound;
        sliderSound.value = VolumeLinearToSlider(MkSettings.SoundVolume);
        checkboxMusic.IsChecked = MkSettings.Music;
        sliderMusic.value = VolumeLinearToSlider(MkSettings.MusicVolume);

        checkboxNotifications.IsChecked = MkSettings.Notifications;
        checkboxInvites.IsChecked = MkSettings.Invites;

        if (QualityMenu != null && GveGameController.ShowDebugUI)
        {

            textButtonDebug.gameObject.SetActive(true);
            QualityMenu.SetDropdownVisible(false);

            bool hasGame = currentGame != null;
            // True only for a real player-versus-player match, not one against a bot. In that case
            // the cheat checkboxes show unchecked whatever their flags hold.
            bool IsPvP = hasGame && currentGame.GameInfo.IsPvPNotBot;

            checkboxOneHitKill.IsEnabled = false;
            checkboxOneHitSuicide.IsEnabled = false;
            checkboxSlowMo.IsEnabled = false;
            deleteAccountButton.IsEnabled = false;
            checkboxDisableAutoAttack.IsEnabled = false;

            checkboxUnlockAll.IsEnabled = false;
            checkboxApplyAllSkills.IsEnabled = false;
            checkboxNoFPSLimit.IsEnabled = true;
            checkboxHideDebugInfo.IsEnabled = true;
            checkboxDisableFOWShader.IsEnabled = false;
            checkboxNetworkStats.IsEnabled = true;

            checkboxOneHitKill.IsChecked = MkGame.DbgOneHitKill && !IsPvP;
            checkboxOneHitSuicide.IsChecked = MkGame.DbgOneHitSuicide && !IsPvP;
            checkboxApplyAllSkills.IsChecked = MkGame.DbgApplyAllSkills && !IsPvP;
            checkboxNetworkStats.IsChecked = MkGame.DbgNetworkStats;

            checkboxUnlockAll.IsChecked = MkGame.DbgUnlockAll;
            checkboxSlowMo.IsChecked = MkGame.DbgSlowMo;
            checkboxNoFPSLimit.IsChecked = Application.targetFrameRate == targetFrameRateNoLimit;
            checkboxHideDebugInfo.IsChecked = MkGame.DbgHideDebugInfo;
            checkboxDisableFOWShader.IsChecked = MkGame.DbgDisableFOWShader;
            checkboxDisableAutoAttack.IsChecked = MkGame.DbgDisableAutoAttack;
        }
        else if (textButtonDebug != null)
        {
            textButtonDebug.gameObject.SetActive(false);
        }

        initSettingsInProgress = false;
    }


    /// <summary>
    /// Registered with the game controller's back handling. It closes like the close button, and
    /// returning true reports the back press as handled.
    /// </summary>
    bool OnBack()
    {
        OnClickClose();

        return true; // close activity
    }

    /// <summary>
    /// Saves nothing itself, because every edit already went into MkSettings. If a server-relevant
    /// setting differs from the open-time snapshot, it starts a silent login to push the change.
    /// The overlay closes at once without waiting for that login; a failed status is only logged.
    /// </summary>
    private void OnClickClose()
    {
        MkDbSettings newSettings = MkSettings.GetCopy();

        if (initialSettings != null && initialSettings.IsServerStateDifferent(newSettings))
        {
            log.Info("OnClickClose server settings changed, updating: ", initialSettings, " != ", newSettings);

            MkLogin.Login(true, status =>
            {
                if (status != MkServerStatus.OK)
                {
                    log.Warn("OnClickClose server silentUI update failed");
                }
            });
        }

        OnCloseFinal();
    }


    /// <summary>
    /// Clears the game reference, hides the overlay and unregisters the back handler so a hidden
    /// overlay no longer consumes back presses.
    /// </summary>
    void OnCloseFinal()
    {
        currentGame = null;
        gameObject.SetActive(false);

        if (onBackController != null)
        {
            onBackController.OnBackHandlerRemove(OnBack);
            onBackController = null;
        }
    }


    /// <summary>
    /// Closes first, so any pending server update starts before control passes to the name editor.
    /// The button is only visible when onEditNameHandler is set.
    /// </summary>
    private void OnEditName()
    {
        OnClickClose();

        onEditNameHandler();
    }

    private void OnExitGame()
    {
        GveUI_Dialog.Create(dialogContext, Mks.QuitGame, Mks.Cancel, OnExitGameConfirm, Mks.ConfirmQuitGame);
    }



    /// <summary>
    /// A cancelled dialog leaves the overlay open. On confirm, the overlay closes before the exit
    /// handler runs, and the quit is logged against gameUI, which closing does not clear.
    /// </summary>
    private void OnExitGameConfirm(bool isOk)
    {
        if (isOk)
        {
            OnClickClose();

            onExitGameHandler();
            if (gameUI != null)
            {
                GveAnalytics.LogEventGame(gameUI.GameInfo, "Quit");
            }
        }
    }

    private void OnCheckboxChanged(GveUI_CheckboxButton button, bool isChecked)
    {
        if (!initSettingsInProgress)
        {
            OnSettingsChanged();
        }
    }


    /// <summary>
    /// Rate-limits the preview sound during drags to at most one per 500 ms. Example: moves at
    /// 1000, 1300 and 1600 ms play sounds at 1000 and 1600 only, because 1300 - 1000 = 300 is not
    /// over 500.
    /// </summary>
    private void OnSliderChanged(bool playSound)
    {
        if (!initSettingsInProgress)
        {
            OnSettingsChanged();
            long t = MkUtil.TimeElapsedMs;
            if (playSound)
            {
                if (tLastSoundPlayed == -1 || (t - tLastSoundPlayed) > 500)
                {
                    tLastSoundPlayed = t;
                    GveGameController.SoundPlayGeneral("AssignDrop", 0f);
                }
            }
        }
    }


    private void OnDropdownMenuChanged(int selection, string label)
    {
        if (!initSettingsInProgress)
        {
            OnSettingsChanged();
        }
    }

    /// <summary>
    /// Copies every debug checkbox into its static flag whenever any one changes, not just the one
    /// clicked. In a PvP match, any debug change therefore writes the unchecked state of the masked
    /// cheat boxes back as false.
    /// </summary>
    private void OnDbgCheckboxChanged(GveUI_CheckboxButton button, bool isChecked)
    {
        if (!initSettingsInProgress)
        {

            MkGame.DbgOneHitKill = checkboxOneHitKill.IsChecked;
            MkGame.DbgOneHitSuicide = checkboxOneHitSuicide.IsChecked;
            MkGame.DbgUnlockAll = checkboxUnlockAll.IsChecked;
            MkGame.DbgApplyAllSkills = checkboxApplyAllSkills.IsChecked;
            MkGame.DbgSlowMo = checkboxSlowMo.IsChecked;
            MkGame.DbgHideDebugInfo = checkboxHideDebugInfo.IsChecked;
            MkGame.DbgDisableFOWShader = checkboxDisableFOWShader.IsChecked;
            MkGame.DbgNetworkStats = checkboxNetworkStats.IsChecked;
            MkGame.DbgDisableAutoAttack = checkboxDisableAutoAttack.IsChecked;

            SetNoFPSLimit(checkboxNoFPSLimit.IsChecked);

            if (gameUI != null)
            {
                // Applies the network-stats overlay at once while a game UI exists.
                gameUI.DbgShowNetworkStats(MkGame.DbgNetworkStats);
            }
        }
    }

    /// <summary>
    /// Copies every regular widget into MkSettings, converting slider positions to linear volume.
    /// </summary>
    private void OnSettingsChanged()
    {
        MkSettings.Sound = checkboxSound.IsChecked;
        MkSettings.SoundVolume = VolumeSliderToLinear(sliderSound.value);

        MkSettings.Music = checkboxMusic.IsChecked;
        MkSettings.MusicVolume = VolumeSliderToLinear(sliderMusic.value);
        MkSettings.Notifications = checkboxNotifications.IsChecked;
        MkSettings.Invites = checkboxInvites.IsChecked;

        // The server state will be updated at next login.
    }



    private void OnClickHelp()
    {
        Application.OpenURL("http://game-site.example/help/");
    }

    /// <summary>
    /// Uploads an error report and, if the id is nonzero, appends it in hex to the email subject so
    /// feedback can be matched to the report. The wait cursor covers the delay. The worker thread
    /// posts the cursor reset and mail launch back to the Unity main thread, because Unity objects
    /// must be touched there.
    /// </summary>
    private void OnClickFeedback()
    {
        long errId = MkLog.UploadErrorReport("Feedback");

        string subject = Mks.EmailSubjectFeedback.V;
        if (errId != 0)
        {
            subject +=  " ("+ MkUtil.LongToHex(errId) + ")";
        }

        PanelWaitCursor.SetActive(true);
        new Thread(() =>
        {
            Thread.Sleep(3000);   // Sleep(3000) - race condition on upload error report
            GveGameController.QueueUnityMainThreadActionStatic(() =>
            {
                PanelWaitCursor.SetActive(false);
                GveUtil.LaunchMailTo("support@game-site.example", subject, null);
            });
        }).Start();
    }

    private void OnClickPrivacy()
    {
        Application.OpenURL("http://game-site.example/privacy/");
    }

    private void OnClickCredits()
    {

    }
    private void OnClickDebug()
    {
        panelDebug.SetActive(true);
    }

    private void OnClickCloseDebug()
    {
        panelDebug.SetActive(false);
    }


    /// <summary>
    /// Ignores selections made while values load. Passing true also applies the expensive changes
    /// of the new quality level, such as anti-aliasing. An exception is logged, not rethrown.
    /// </summary>
    private void OnSelectQuality(int selection, string label)
    {
        if (initSettingsInProgress)
        {
            return;
        }
        log.Info("Set quality ", label, " selection ", selection);
        try
        {
            QualitySettings.SetQualityLevel(selection, true);
        }
        catch (Exception x)
        {
            log.Error("SetQualityLevel threw ", x);
        }
    }

    /// <summary>
    /// Toggles a root object and colours its label red while hidden, black while shown.
    /// </summary>
    private void OnClickRootObject(Text buttonText, GameObject rootObject)
    {
        if (rootObject.activeSelf)
        {
            rootObject.SetActive(false);
            buttonText.color = Color.red;
        }
        else
        {
            rootObject.SetActive(true);
            buttonText.color = Color.black;
        }
    }


    /// <summary>
    /// Shows GPU name, video memory and system memory. In debug builds it also counts every loaded
    /// texture and sums their runtime sizes in bytes, converted to MB with one decimal; for
    /// example, 3,145,728 bytes shows as 3.0 MB.
    /// </summary>
    private void UpdateSystemInfo()
    {
        if (SystemInfoText == null)
        {
            return;
        }
        string text = SystemInfo.graphicsDeviceName + " VRAM " + SystemInfo.graphicsMemorySize + " MB, system " + SystemInfo.systemMemorySize + " MB";
        if (Debug.isDebugBuild)
        {
            int textureMemoryLen = 0;
            int nTextures = 0;
            foreach (Texture t in Resources.FindObjectsOfTypeAll(typeof(Texture)))
            {
                nTextures++;
                textureMemoryLen += UnityEngine.Profiling.Profiler.GetRuntimeMemorySize(t);
            }
            text += ", " + nTextures + " textures " + ((float)textureMemoryLen / (float)(1024 * 1024)).ToString("0.0") + " MB";

        }

        SystemInfoText.text = text;
    }


    /// <summary>
    /// Uploads the current log as an error report tagged as a user request; the returned id is not
    /// used here.
    /// </summary>
    private void OnClickSaveLog()
    {
        MkLog.UploadErrorReport("User OnClickSaveLog");
    }


    private void OnDeleteAccount()
    {
    }

    private void OnDropdownMenuShown(GveUI_Spinner spinner)
    {
    }





}
