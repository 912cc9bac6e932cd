/*
 * Drives the start-game menu: it takes over the start canvas, builds the login, queue, navigation
 * and content panels, and switches content panels by a mode value. Create must attach it with a
 * game controller and a Photon connection before Unity calls Start, which throws if either is
 * missing. Content panels derive from MainPanel and decide which modes they appear in, so
 * SetUIMode just loops over them and notifies navigation. Launching runs in steps: the Photon join
 * target is set and polled, and once the same game is joined and the user is ready, the game
 * controller takes over and the canvas is hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mk.Common;
using Mk.Common.Server;
using Mk.Common.Gve;
using Mk.Common.Json;

public class GveUI_StartGame : MonoBehaviour {
    static readonly MkLog log = new MkLog(typeof(GveUI_StartGame));
    const bool Verbose = false;
    const bool UseQueueUI = true;
    public enum PlayUIMode { NotSet, Home, CreateGame, CreateInviteGame, StartQuest, RewardQuest, SkillTree, Friends, Settings, Heroes }

    /// <summary>
    /// Base for a content panel that SetUIMode shows or hides. A panel may support several modes
    /// and receives the new mode in DoShow.
    /// </summary>
    public abstract class MainPanel : MonoBehaviour {
        protected GveUI_StartGame playController;

        public abstract bool IsSupportedUIMode(PlayUIMode mode);

        public void Show(PlayUIMode newUIMode) {
            // The object is activated before DoShow, so subclass code runs on an active hierarchy.
            gameObject.SetActive(true);
            DoShow(newUIMode);
        }

        public void Hide() {
            gameObject.SetActive(false);
            DoHide();
        }

        protected virtual void DoShow(PlayUIMode newUIMode) {}
        protected virtual void DoHide() {}
    }

    GvePhoton2 photon;
    bool registerAuthorityWillForceUpdateUser = false;
    Canvas canvasStartGame;
    /// <summary>
    /// Starts at NotSet, so the first SetUIMode call in Start always counts as a change.
    /// </summary>
    PlayUIMode _uiMode;

    int selectedUnitsPerTeam = 0;  // 0 means not yet set
    bool createGameVsAi = false;  // create game mode

    List<MainPanel> allPanels;
    GveUI_PanelSkillTree panelSkillTree;
    GveUI_PanelHeroes panelHeroes;
    GameObject panelWaitCursor;
    GveUI_Dialog.Context dialogContext;


    public static GveUI_StartGame Create(GveGameController gameController, GvePhoton2 photon, bool registerAuthorityWillForceUpdateUser) {
        GveUI_StartGame instance = gameController.gameObject.AddComponent<GveUI_StartGame>();
        instance.GameController = gameController;
        instance.photon = photon;
        instance.registerAuthorityWillForceUpdateUser = registerAuthorityWillForceUpdateUser;
        return instance;
    }

    public GveGameController GameController {get;private set;}
    public GveUI_Login PanelLogin {get;private set;}
    public GveUI_PanelCreateGame PanelCreateGame {get;private set;}
    public GveUI_PanelHome PanelHome {get;private set;}
    public GveUI_QuestReward PanelRewardQuest {get;private set;}
    public GveUI_PanelNav PanelNav {get;private set;}
    public GveUI_PanelQueue PanelQueue { get; private set;}
    public GveUI_PanelFriends PanelFriends { get; private set;}
    public GveUI_DialogHint DialogHint {get;private set;}
    public GveUI_Settings SettingsCanvas {get;private set;}

    public void Start() {
        if (ReferenceEquals(GameController, null)) {
            throw new InvalidOperationException("StartGame has null gameController");
        }
        if (ReferenceEquals(photon, null)) {
            throw new InvalidOperationException("StartGame has null photon");
        }
        MkServerQueue.CancelQueue();
        GameObject newCanvasStartGame = GameObject.Find("CanvasStartGame");
        // If the scene has no canvas of that name, one is loaded from the UI resources and renamed
        // to match the name that was searched for.
        if (newCanvasStartGame == null) {
            newCanvasStartGame = GveGameController.GetUIInstance("Canvas/CanvasStartGame");
            newCanvasStartGame.name = "CanvasStartGame";
            log.Error("Did not find ", "CanvasStartGame", " in scene; loading...");
        } else {
            log.Debug("Awake using pre-existing ", "CanvasStartGame");
        }
        // The canvas is reparented under this component's object with worldPositionStays false, so
        // its local layout values are kept.
        newCanvasStartGame.transform.SetParent(gameObject.transform, false);
        this.canvasStartGame = newCanvasStartGame.GetComponent<Canvas>();
        this.dialogContext = new GveUI_Dialog.Context(canvasStartGame);
        GveGame.SetDragThreshold();
        // Panels
        PanelLogin = new GveUI_Login(GveUtil.FindGameObject(newCanvasStartGame, "PanelLogin"), this.GameController);
        // When the flag is true, this forced user check is skipped here.
        if (!this.registerAuthorityWillForceUpdateUser) {
            PanelLogin.ForceUpdateUserCheckIfReady();
        }

        GameObject panelPlay = GveUtil.FindChild(canvasStartGame.gameObject, "PanelPlay");
        GameObject panelNavLeft = GveUtil.FindChild(panelPlay, "PanelNavLeft");
        GameObject panelMatchFound = GveUtil.FindChild(panelPlay, "PanelMatchFound");

        PanelQueue = GveUI_PanelQueue.Create(this, GveUtil.FindChild(panelPlay, "PanelQueue"), panelMatchFound);
        PanelCreateGame = GveUI_PanelCreateGame.Create(this, GveUtil.FindChild(panelNavLeft, "PanelCreateGame"));
        PanelHome = GveUI_PanelHome.Create(this, GveUtil.FindChild(panelNavLeft, "PanelHome"));
        PanelRewardQuest = GveUI_QuestReward.Create(this, GveUtil.FindChild(panelNavLeft, "PanelQuestReward"));
        panelSkillTree = GveUI_PanelSkillTree.Create(this, GveUtil.FindChild(panelNavLeft, "PanelSkillTree"));
        panelHeroes = GveUI_PanelHeroes.Create(this, GveUtil.FindChild(panelNavLeft, "PanelHeroes"));
        PanelFriends = GveUI_PanelFriends.Create(this, GveUtil.FindChild(panelNavLeft, "PanelFriends"));
        // The currency panel lives inside the queue panel and needs no further reference, so its
        // result is only kept locally.
        GveUI_AvailableCurrency panelAvailableCurrency = GveUI_AvailableCurrency.Init(GveUtil.FindChild(PanelQueue.gameObject, "PanelAvailableCurrency"));
        PanelNav = GveUI_PanelNav.Create(this, GveUtil.FindChild(panelPlay, "PanelNav"));
        // These are the panels SetUIMode switches; the navigation and queue panels are not in this
        // list and are not switched by mode.
        allPanels = new List<MainPanel>() { PanelCreateGame, PanelHome, PanelRewardQuest, panelSkillTree, panelHeroes, PanelFriends };
        panelWaitCursor = GveUI_Login.SpinWaitCursor.FindAndInit(panelPlay);
        panelPlay.SetActive(true);
        PanelQueue.gameObject.SetActive(true);
        ShowWaitCursor(false);
        // This must follow the list above, because SetUIMode iterates over allPanels.
        SetUIMode(PlayUIMode.Home);
        DialogHint = GveUI_DialogHint.Create(dialogContext);
        SettingsCanvas = GveUI_Settings.Create(null, OnChangeName);
    }


    void OnDestroy() {
        // The field is nulled after destroying, so the canvas is destroyed at most once.
        if (canvasStartGame != null) {
            log.Debug("OnDestroy destroying canvasStartGame");
            Destroy(canvasStartGame.gameObject);
            canvasStartGame = null;
        }
    }


    public Canvas GetCanvas() {
        return canvasStartGame;
    }


    private void OnChangeName() {
        log.Info("OnChangeName");
        PanelLogin.ShowChangeScreenName();
    }

    public PlayUIMode UIMode { get { return _uiMode;  } }

    public void SetUIMode(PlayUIMode newUIMode) {
        GameObject tooltip = this.gameObject;
        // Requesting the current mode again does nothing, so music and navigation are not
        // re-triggered.
        if (_uiMode != newUIMode) {
            log.Debug("SetUIMode ", _uiMode, " > ", newUIMode);
            _uiMode = newUIMode;
            foreach(MainPanel panel in allPanels) {
                if (panel.IsSupportedUIMode(newUIMode)) {
                    panel.Show(newUIMode);
                } else {
                    panel.Hide();
                }
            }
            PanelNav.UpdateUIMode();
            GveGameController.GetGameController().Music.TriggerMainMenu();
        }
    }


    public void ShowWaitCursor(bool isActive) {
        panelWaitCursor.SetActive(isActive);
    }

    public void ShowHero(string unitTag) {
        SetUIMode(PlayUIMode.Heroes);
        // The mode is switched before selecting, so the heroes panel is already shown when the
        // unit is picked.
        panelHeroes.SelectUnit(unitTag);
    }


    // Launch Game Step 1B
    // Once we have ready credentials, go to game.
    public void LaunchGame(MkDbGame game) {
        // Returns without launching if login has no ready user, and the menu stays shown.
        IMkUser user = PanelLogin.CheckIfUserReady();
        if (user == null) {
            log.Error("LaunchGame CheckLogin not ready");
            return;
        }
        GameController.LaunchGame(game, user);
        // The menu canvas is hidden only after the game controller has been given the game.
        Hide();
    }

    void Update() {
    }


    void OnSelectUnitsPerTeam(int selection, string label) {
        // Converts the zero-based spinner index into a count, so the first entry (0) means one
        // unit per team and 0 stays free for "not yet set".
        selectedUnitsPerTeam = selection + 1;
    }


    // Launch Game Step 2 - See if we can move on to launch game
    public bool CheckPhotonLaunchGame(MkDbGame gameToJoin) {
        // A bot game is only logged here; the Photon join still proceeds.
        if (gameToJoin.IsBot) {
            log.Error("CPLG should not be called for bot game ", gameToJoin);
        }
        // The join target is set on every call. The launch happens only once Photon reports the
        // target state and the joined game matches the requested one; otherwise false is returned
        // so the call can be repeated.
        photon.SetTargetStateJoinGame(gameToJoin);
        if (photon.IsTargetState) {
            MkDbGame joinedGame = photon.JoinedGame;
            if (joinedGame != null && gameToJoin.IsSameGame(joinedGame)) {
                LaunchGame(gameToJoin);
                return true;
            }
        }
        return false;
    }

    public void CancelPhotonLaunchGame() {
        photon.CancelTargetStateJoinGame();
    }

    // Launch Game Step 3 - Called to make sure we are synced.
    public bool IsGameReadyElseRetryLogin() {
        // Returns true when login has a ready user; the false path only logs.
        if (PanelLogin.CheckIfUserReady() != null) {
            return true;
        }
        log.Debug("IsReadyElseRetryLogin failed, retrying login + sync");
        return false;
    }


    public void Hide() {
        // Toggles only the whole canvas and leaves _uiMode untouched, so Show returns to the same
        // mode.
        canvasStartGame.gameObject.SetActive(false);
    }


    public void Show() {
        canvasStartGame.gameObject.SetActive(true);
    }


    public void RefreshFriends() {
        MkServerUsers.UserService.Service.RefreshNow();
    }

    public void DbgForceException() {
        DbgForceException2();
    }


    private void DbgForceException2() {
        throw new ArgumentException("xxx forced exception from GveUI_StartGame.DbgForceException");
    }
}
