/*
 * Runs the login screen as a state machine over LoginUIMode. UpdateLoginUIMode checks the
 * readiness conditions in a fixed order: authority sign-in, cached user, unlock code, account
 * lock, store products, inventory and screen name. The first unmet condition picks a mode and
 * usually starts a server request. Each request's callback checks that the mode is still the one
 * that started it, then either queues another UpdateLoginUIMode on the Unity main thread or moves
 * to an error mode. Update only turns the panel's children on and off to match uIModeDisplayed,
 * and the click and input handlers read the same field to decide what to submit or ignore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;

/// <summary>
/// A plain object rather than a MonoBehaviour, so Unity never calls its Update. Its owner must call
/// Update for mode changes to appear on screen.
/// </summary>
public class GveUI_Login : System.Object {
  /// <summary>
  /// Server* modes and UpdateStoreProducts wait on a pending request with the wait cursor shown.
  /// Enter* modes take text input. Hidden means the panel is off, and IsUserReady reports true.
  /// </summary>
  public enum LoginUIMode {
    Uninitialized,
    Hidden,
    ShowSelectLogin,
    WaitForAuthorityLogin,
    ServerUpdateUser,
    ServerUpdateInventory,
    UpdateStoreProducts,
    EnterScreenName,
    ServerScreenName,
    EnterUnlockCode,
    ServerUnlockCode,
    ShowError,
    LoginFailed
  };

  private static readonly MkLog log = new MkLog(typeof(GveUI_Login));
  private const bool Verbose = true;

  // TEST
  private const MkServerStatus DbgForceError = MkServerStatus.OK;

  /// <summary>
  /// Used to run work on the Unity main thread, to defer the start of an authority sign-in, and to
  /// start the region check once login succeeds.
  /// </summary>
  private readonly GveGameController gameController;

  private readonly GameObject panelLogin; // root UI
  private readonly Text textStatusTop;
  private readonly GameObject panelSelectLogin;
  /// <summary>
  /// Keys are authority tags. Each key is looked up with MkLogin.FindAuthority and is also attached
  /// as click data to its panel, so a click hands its tag to OnClickLoginSelectPanel.
  /// </summary>
  private readonly IDictionary<string, GameObject> loginAuthorityPanels;
  private readonly GameObject textTermsOfUse;
  private readonly GameObject imageWaitCursor;
  private readonly Text textError;
  private readonly InputField inputFieldScreenName;
  private readonly GveText inputFieldPlaceholder;
  /// <summary>
  /// Trimmed text from the last end-edit. The screen-name and unlock-code flows share it because
  /// they share one input field, and it is the value OK submits.
  /// </summary>
  private string enteredScreenNameOrPromoCode;
  private readonly GveUI_TextButton buttonOk;
  private readonly GveUI_TextButton buttonCancel;

  // Login State:
  private LoginUIMode uIModeDisplayed = LoginUIMode.Uninitialized;
  /// <summary>
  /// Written only together with the ShowError mode. Update reads it to choose both the message and
  /// the OK button label.
  /// </summary>
  private MkServerStatus currentErrorStatus;

  /// <summary>
  /// True while the cursor object and all its parents are active. That holds in Uninitialized and
  /// in the server-wait modes, once Update has applied them.
  /// </summary>
  public bool IsWaitCursor { get { return imageWaitCursor.activeInHierarchy; } }

  /// <summary>
  /// Finds every widget by name under the login panel and wires its handlers. It ends by calling
  /// Update, so the panel starts in the Uninitialized look: a loading heading and the wait cursor.
  /// </summary>
  public GveUI_Login(GameObject panelLogin, GveGameController gameController) {
    this.panelLogin = panelLogin;
    this.gameController = gameController;

    textStatusTop = GveUtil.FindComponent<Text>(panelLogin, "TextStatusTop");
    panelSelectLogin = GveUtil.FindGameObject(panelLogin, "PanelSelectLogin");

    loginAuthorityPanels = new Dictionary<string, GameObject>();
    // Only panels whose tag resolves to a registered authority are shown later, by
    // ShowSelectLogin.
    loginAuthorityPanels.Add("A:", GveUtil.FindGameObject(panelSelectLogin, "PanelSignInWithApple"));
    loginAuthorityPanels.Add("F:", GveUtil.FindGameObject(panelSelectLogin, "PanelSignInWithFacebook"));
    loginAuthorityPanels.Add("G:", GveUtil.FindGameObject(panelSelectLogin, "PanelSignInWithGoogle"));
    foreach (KeyValuePair<string, GameObject> kv in loginAuthorityPanels) {
      Text textSignInWith = GveUtil.FindComponent<Text>(kv.Value, "TextSignIn"); // DEBUG temp
      // The key becomes the click data, which OnClickLoginSelectPanel casts back to a string tag.
      GveUI_OnClick.Add(kv.Value, kv.Key, OnClickLoginSelectPanel);
    }

    imageWaitCursor = GveUtil.FindGameObject(panelLogin, "ImageWaitCursor");
    // The spinner added here stays invisible for its first second of activity, so short waits show
    // no cursor.
    imageWaitCursor.AddComponent<SpinWaitCursor>();

    inputFieldScreenName = GveUtil.FindComponent<InputField>(panelLogin, "InputFieldScreenName");
    // The InputField calls this for each typed character before inserting it, and a returned '\0'
    // drops the character.
    inputFieldScreenName.onValidateInput = OnValidateScreenNameInput;
    inputFieldScreenName.onValueChanged.AddListener(OnScreenNameValueChange);
    // End-edit trims the text and writes it back, so leading and trailing spaces never reach the
    // submit step.
    inputFieldScreenName.onEndEdit.AddListener(OnScreenNameEndEdit);

    this.textTermsOfUse = GveUtil.FindGameObject(panelLogin, "TextTermsOfUse");
    // The click data is null because this handler ignores it.
    GveUI_OnClick.Add(textTermsOfUse, null, delegate(GameObject gameObject, object data) { OnClickTermsOfUse(); });

    inputFieldPlaceholder = GveUtil.FindChildComponent<GveText>(inputFieldScreenName.gameObject, "Placeholder");
    textError = GveUtil.FindComponent<Text>(panelLogin, "TextError");

    buttonOk = GveUI_TextButton.InitInstance(
      GveUtil.FindGameObject(panelLogin, "TextButtonOK"),
      new GveUI_ImageButton.SimpleButtonHandler(OnClickOK),
      null
    );
    buttonCancel = GveUI_TextButton.InitInstance(
      GveUtil.FindGameObject(panelLogin, "TextButtonCancel"),
      new GveUI_ImageButton.SimpleButtonHandler(OnClickCancel),
      null
    );

    Update();
  }

  /// <summary>
  /// Returns the character to insert, possibly changed, or '\0' to reject it. In unlock-code mode
  /// letters are lowercased and everything else is dropped: 'Q' becomes 'q', while '7' or '-' is
  /// rejected.
  /// </summary>
  private char OnValidateScreenNameInput(string text, int charIndex, char addedChar) {
    string curText = text;
    string newText = text.Insert(charIndex, addedChar.ToString());

    // PROMO stuff
    if (uIModeDisplayed == LoginUIMode.EnterUnlockCode) {
      addedChar = Char.ToLowerInvariant(addedChar);
      if (addedChar >= 'a' && addedChar <= 'z') {
        return addedChar;
      }
      return '\0';
    }

    // Forbid having only one leading or trailing space,
    // this allows user to add a character after removing a space successfully
    bool curValid = MkUser.IsValidIgnoreMinLengthScreenName(curText);
    // Both checks ignore the minimum length, so a short name can still grow. A character is
    // refused only when it turns valid text invalid. Text that is already invalid still accepts
    // characters, so the user can edit it back into shape.
    bool newValid = MkUser.IsValidIgnoreMinLengthScreenName(newText);
    if (curValid && !newValid) {
      return '\0';
    }
    return addedChar;
  }

  /// <summary>
  /// Runs on each text change. For screen names, OK is enabled only when the name is fully valid,
  /// and the error label is refreshed as a side effect. For unlock codes, OK needs at least 4
  /// characters: "abc" keeps it disabled, "abcd" enables it.
  /// </summary>
  private void OnScreenNameValueChange(string text) {
    switch (uIModeDisplayed) {
    case LoginUIMode.EnterScreenName:
      buttonOk.IsEnabled = !ShowScreenNameError(text);
      break;
    case LoginUIMode.EnterUnlockCode:
      buttonOk.IsEnabled = text.Length >= 4;
      break;
    default:
      log.Error("OnScreenNameValueChange TODO mode ", uIModeDisplayed);
      break;
    }
  }

  /// <summary>
  /// SetModeEnterScreenName also calls this to seed the field, so the stored value, the shown text
  /// and the OK state are all set in one step.
  /// </summary>
  private void OnScreenNameEndEdit(string text) {
    enteredScreenNameOrPromoCode = text.Trim();
    inputFieldScreenName.text = enteredScreenNameOrPromoCode;
    OnScreenNameValueChange(enteredScreenNameOrPromoCode);
  }

  /// <summary>
  /// Returns true when the name is invalid, after writing the most specific message: too short, too
  /// long, or otherwise invalid by MkUser rules. A valid name clears the label and returns false.
  /// </summary>
  private bool ShowScreenNameError(string text) {
    if (MkUser.IsValidScreenName(text)) {
      textError.text = string.Empty;
      return false;
    } else {
      if (text.Length < MkUser.MinScreenNameLength)
        textError.text = Mks.ScreenNameTooShort.V;
      else if (text.Length > MkUser.MaxScreenNameLength)
        textError.text = Mks.ScreenNameTooLong.V;
      else
        textError.text = Mks.ScreenNameInvalid.V;
    }
    return true;
  }

  /// <summary>
  /// Maps a server status to the text shown in ShowError mode. ErrorRetry yields null. Any status
  /// not listed is logged and falls back to the try-again text.
  /// </summary>
  private string GetErrorString(MkServerStatus errorStatus) {
    switch (errorStatus) {
    case MkServerStatus.ErrorAccountLocked:
      long tLocked = MkLogin.GetAccountLockoutTRemaining();
      const long dayMillis = 24L * 60 * 60 * 1000;
      // Rounds the remaining lockout up to whole days. 1 ms gives 1 day, 86,400,000 ms gives 1,
      // and 86,400,001 ms gives 2. Zero remaining gives 0, which selects the message without a day
      // count.
      long days = (tLocked + dayMillis - 1) / dayMillis; // round up
      return days != 0 ? Mks.ErrorAccountLockedXDays.Format(days) : Mks.ErrorAccountLocked.V;
    case MkServerStatus.ErrorNetwork:
      return Mks.ErrorNoInternetConnection.V;
    case MkServerStatus.ErrorUpdateApp:
      return Mks.ErrorMustUpgrade.V;
    case MkServerStatus.ErrorTryAgainLater:
    case MkServerStatus.ErrorCrash:
      return Mks.ErrorTryAgainLater.V;
    case MkServerStatus.ErrorRetry:
      return null;
    default:
      log.Error("ShowError TODO status ", errorStatus);
      return Mks.ErrorTryAgainLater.V;
    }
  }

  /// <summary>
  /// Applies the current mode by setting each widget's active state. No previous mode is kept, so
  /// every visible branch sets every widget it relies on. The mode setters elsewhere only assign
  /// uIModeDisplayed, so the screen changes only when this runs next.
  /// </summary>
  public void Update() {
    switch (uIModeDisplayed) {
    case LoginUIMode.Uninitialized:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(true);
      textStatusTop.text = Mks.Loading.V;
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(true);
      inputFieldScreenName.gameObject.SetActive(false);
      textTermsOfUse.SetActive(false);
      textError.gameObject.SetActive(false);
      buttonOk.gameObject.SetActive(false);
      buttonCancel.gameObject.SetActive(false);
      break;
    case LoginUIMode.Hidden:
      panelLogin.SetActive(false);
      break;
    case LoginUIMode.ShowSelectLogin:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(true);
      textStatusTop.text = Mks.SignInHeading.V;
      panelSelectLogin.SetActive(true);
      imageWaitCursor.SetActive(false);
      inputFieldScreenName.gameObject.SetActive(false);
      textTermsOfUse.SetActive(false);
      textError.gameObject.SetActive(false);
      buttonOk.gameObject.SetActive(false);
      buttonCancel.gameObject.SetActive(false);
      break;
    // Shows a blank panel with no status text and no cursor while the authority's own sign-in
    // runs.
    case LoginUIMode.WaitForAuthorityLogin:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(false);
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(false);
      inputFieldScreenName.gameObject.SetActive(false);
      textTermsOfUse.SetActive(false);
      textError.gameObject.SetActive(false);
      buttonOk.gameObject.SetActive(false);
      buttonCancel.gameObject.SetActive(false);
      break;
    case LoginUIMode.ServerUpdateUser:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(true);
      textStatusTop.text = Mks.SigningIn.V;
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(true);
      inputFieldScreenName.gameObject.SetActive(false);
      textTermsOfUse.SetActive(false);
      textError.gameObject.SetActive(false);
      buttonOk.gameObject.SetActive(false);
      buttonCancel.gameObject.SetActive(false);
      break;
    case LoginUIMode.ServerUpdateInventory:
    case LoginUIMode.UpdateStoreProducts:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(true);
      textStatusTop.text = Mks.SyncingInventory.V;
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(true);
      inputFieldScreenName.gameObject.SetActive(false);
      textTermsOfUse.SetActive(false);
      textError.gameObject.SetActive(false);
      buttonOk.gameObject.SetActive(false);
      buttonCancel.gameObject.SetActive(false);
      break;
    case LoginUIMode.EnterScreenName:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(true);
      textStatusTop.text = Mks.ChooseScreenName.V;
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(false);
      inputFieldScreenName.gameObject.SetActive(true);
      textTermsOfUse.SetActive(true);
      // The field is editable here. The matching server mode keeps the same text visible but
      // disabled while the request runs.
      inputFieldScreenName.enabled = true;
      inputFieldPlaceholder.SetUIString(Mks.EnterScreenName);
      textError.gameObject.SetActive(true);
      buttonOk.gameObject.SetActive(true);
      buttonOk.SetText(Mks.OK);
      buttonCancel.gameObject.SetActive(true);
      break;
    case LoginUIMode.ServerScreenName:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(true);
      textStatusTop.text = Mks.ChooseScreenName.V;
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(true);
      inputFieldScreenName.gameObject.SetActive(true);
      textTermsOfUse.SetActive(true);
      // Disabling the field keeps the submitted name on screen and stops edits to it until the
      // server answers.
      inputFieldScreenName.enabled = false;
      inputFieldPlaceholder.SetUIString(Mks.EnterScreenName);
      textError.gameObject.SetActive(true);
      buttonOk.gameObject.SetActive(false);
      buttonCancel.gameObject.SetActive(false);
      break;
    case LoginUIMode.EnterUnlockCode:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(true);
      textStatusTop.text = Mks.PromptEnterUnlockCode.V;
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(false);
      inputFieldScreenName.gameObject.SetActive(true);
      textTermsOfUse.SetActive(true);
      inputFieldScreenName.enabled = true;
      inputFieldPlaceholder.SetUIString(Mks.EnterUnlockCode);
      textError.gameObject.SetActive(true);
      buttonOk.gameObject.SetActive(true);
      buttonOk.SetText(Mks.OK);
      // There is no Cancel in unlock-code mode, and OnClickCancel also rejects this mode.
      buttonCancel.gameObject.SetActive(false);
      break;
    case LoginUIMode.ServerUnlockCode:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(true);
      textStatusTop.text = Mks.PromptEnterUnlockCode.V;
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(true);
      inputFieldScreenName.gameObject.SetActive(true);
      textTermsOfUse.SetActive(true);
      inputFieldScreenName.enabled = false;
      inputFieldPlaceholder.SetUIString(Mks.EnterUnlockCode);
      textError.gameObject.SetActive(true);
      buttonOk.gameObject.SetActive(false);
      buttonCancel.gameObject.SetActive(false);
      break;
    case LoginUIMode.LoginFailed:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(false);
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(false);
      inputFieldScreenName.gameObject.SetActive(false);
      textTermsOfUse.SetActive(false);
      textError.gameObject.SetActive(true);
      // This mode always shows the same fixed text, whatever caused the failure.
      textError.text = Mks.SignInCanceledFailed.V;
      buttonOk.gameObject.SetActive(true);
      buttonOk.SetText(Mks.OK);
      buttonCancel.gameObject.SetActive(false);
      break;
    case LoginUIMode.ShowError:
      panelLogin.SetActive(true);
      textStatusTop.gameObject.SetActive(false);
      panelSelectLogin.SetActive(false);
      imageWaitCursor.SetActive(false);
      inputFieldScreenName.gameObject.SetActive(false);
      textTermsOfUse.SetActive(false);
      textError.gameObject.SetActive(true);
      textError.text = GetErrorString(currentErrorStatus);
      buttonOk.gameObject.SetActive(true);
      // For ErrorUpdateApp the OK button reads Update, and OnClickOK then opens the store page
      // instead of dismissing.
      buttonOk.SetText(currentErrorStatus == MkServerStatus.ErrorUpdateApp ? Mks.Update : Mks.OK);
      buttonCancel.gameObject.SetActive(false);
      break;
    // An unlisted mode switches to the crash error, which is drawn on the following call.
    default:
      log.Error("UpdateUI TODO ", uIModeDisplayed);
      ShowError(MkServerStatus.ErrorCrash);
      break;
    }
  }

  /// <summary>
  /// For debugging Server Code, do not use otherwise, because it always forces a user refresh
  /// from the server.
  /// </summary>
  public IMkUser ForceUpdateUserCheckIfReady() {
    log.Debug("ForceUpdateUserCheckIfReady");
    // Passing forceRefreshUser sends it into ServerUpdateUser even when a user is cached, so it
    // returns null and starts a login request.
    return UpdateLoginUIMode(true, false);
  }
  /// <summary>
  /// Returns the user only when every check passes. Otherwise it returns null, and the first unmet
  /// check's mode is set and its request started.
  /// </summary>
  public IMkUser CheckIfUserReady() {
    log.Debug("CheckIfUserReady");
    return UpdateLoginUIMode(false, false);
  }
  /// <summary>
  /// Runs the same checks without changing mode, starting requests or debug logging, so it can be
  /// polled. It still sets ShowDebugUI and logs the analytics funnel events when it reaches those
  /// steps.
  /// </summary>
  public IMkUser CheckIfUserReadySilent() {
    return UpdateLoginUIMode(false, true);
  }

  /// <summary>
  /// Hidden is also reached by dismissing an error, by Cancel and by ErrorRetry, so this can be
  /// true without a passed check.
  /// </summary>
  public bool IsUserReady { get { return uIModeDisplayed == LoginUIMode.Hidden; } }

  /// <summary>
  /// The work is queued to the main-thread action queue. It acts only while the panel is Hidden;
  /// during an active login flow the error is logged as a warning and dropped.
  /// </summary>
  public void ShowServerError(MkServerStatus errorStatus) {
    // Server may return error at any time, must be corrected on Unity Main Thread
    gameController.QueueUnityMainThreadAction(delegate {
      if (uIModeDisplayed == LoginUIMode.Hidden) {
        log.Debug("ShowServerError ", errorStatus);
        ShowError(errorStatus);
      } else {
        log.Warn("ShowServerError ", errorStatus, " ignored in mode ", uIModeDisplayed);
      }
    });
  }

  /// <summary>
  /// Reruns the checks in non-silent mode. If they all pass, it switches to name entry prefilled
  /// with the current name. If any check fails, that check's mode is shown instead.
  /// </summary>
  public void ShowChangeScreenName() {
    if (uIModeDisplayed != LoginUIMode.Hidden) {
      log.Error("ShowChangeScreenName wrong mode ", uIModeDisplayed);
      return;
    }
    IMkUser user = UpdateLoginUIMode(false, false);
    if (user != null) {
      SetModeEnterScreenName(user.Name);
    }
  }

  /// <summary>
  /// Each check assumes the earlier ones passed; for example, the inventory check needs the user
  /// read from the stored client data. Only the final step returns the user, and only a non-silent
  /// run sets Hidden on success.
  /// </summary>
  private IMkUser UpdateLoginUIMode(bool forceRefreshUser, bool silent) {

    // There are multiple authorities, some of which may not be logged in yet
    if (!MkLogin.IsAuthorityLoggedIn()) {
      if (!silent) {
        log.Debug("UpdateLoginUIMode IsAuthorityLoggedIn is false");
      }
      if (!silent) {
        // All authorities are initialized, so show panel with all
        if (MkLogin.IsAllLoginAuthoritiesInitialized()) {
          // Stores null as the client user before the authority choice is shown.
          MkLogin.WriteClientMe(null);
          ShowSelectLogin();
        } else {
          // Not every authority has finished initializing, so the choice panel cannot be built,
          // and this is shown as a network error.
          ShowError(MkServerStatus.ErrorNetwork);
        }
      }
      return null;
    }

    // Check for User data in file
    IMkUser user = MkLogin.ReadClientMe();
    if (user == null || forceRefreshUser) {
      if (!silent) {
        SetModeServerUpdateUser();
      }
      return null;
    }
    GveGameController.ShowDebugUI = user.IsTester || MkUtil.IsTestDevice;

    // PROMO unlock code
    if (user.IsUnlockCodeRequired()) {
      if (!silent) {
        SetModeEnterUnlockCode();
      }
      return null;
    }

    // if locked show error
    long tNow = MkLogin.GetServerTNow();
    // A server time of 0 skips the lock check, so a lock is enforced only once server time is
    // known.
    if (tNow != 0 && user.IsAccountLocked(tNow)) {
      if (!silent) {
        log.Debug("UpdateLoginUIMode account locked");
      }
      if (!silent) {
        ShowError(MkServerStatus.ErrorAccountLocked);
      }
      return null;
    }

    // Need valid store states, else purchases and subscription may fail
    if (!MkStore.IsProductSnapshotValidNow()) {
      if (!silent) {
        SetModeUpdateStoreProducts();
      }
      return null;
    }
    if (!silent) {
      // Once the snapshot is valid, a non-silent run also refreshes products in the background
      // without changing mode.
      MkStore.CheckStoreProductsSilent();
    }

    // Need up to date inventory and achievments
    if (!MkLogin.IsItemInventoryCurrent(user)) {
      if (!silent) {
        SetModeServerUpdateInventory();
      }
      return null;
    }
    GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.LoginReady);

    // Need screen name
    if (!MkUser.IsValidScreenName(user.Name)) {
      if (!silent) {
        // A blank name gets a generated random name to accept or edit. A non-blank invalid name is
        // offered back for editing.
        if (MkUtil.IsBlank(user.Name)) {
          string randomName = MkLogin.GetRandomName();
          SetModeEnterScreenName(randomName);
          log.Debug("UpdateLoginUIMode generate random name ", randomName);
        } else {
          SetModeEnterScreenName(user.Name);
        }
      }
      return null;
    }
    GveAnalytics.LogFunnel(GveAnalytics.FunnelEvents.LogIn);

    if (!silent) {
      // The region check starts only on a non-silent success, just before the panel hides.
      gameController.Photon.CheckFindBestRegion();
    }
    if (!silent) {
      uIModeDisplayed = LoginUIMode.Hidden;
    }
    return user;
  }

  /// <summary>
  /// Shows only panels whose tag maps to a registered authority. If none match, the error is logged
  /// but the mode is still set, which leaves an empty choice panel.
  /// </summary>
  private void ShowSelectLogin() {
    log.Debug("ShowSelectLogin");

    int nEnabled = 0;
    foreach (KeyValuePair<string, GameObject> kv in loginAuthorityPanels) {
      bool enabled = MkLogin.FindAuthority(kv.Key) != null;
      kv.Value.SetActive(enabled);
      if (enabled) {
        ++nEnabled;
      }
    }
    if (nEnabled == 0) {
      log.Error("ShowSelectLogin zero registered authories match panels; ",
        MkUtil.Join(loginAuthorityPanels.Select((x) => x.Key), ", ", true));
    }

    uIModeDisplayed = LoginUIMode.ShowSelectLogin;
  }

  /// <summary>
  /// The finally block sends every path that misses WaitForAuthorityLogin to LoginFailed: an
  /// unknown tag, a null authority, or an exception such as a failed cast of the data. An exception
  /// still propagates afterwards.
  /// </summary>
  private void OnClickLoginSelectPanel(GameObject gameObject, object data) {
    if (uIModeDisplayed != LoginUIMode.ShowSelectLogin) {
      log.Error("onClickLoginSelectPanel wrong uIModeDisplayed ", uIModeDisplayed);
      return;
    }
    try {
      string authorityTag = (string)data;
      MkLoginAuthority authority = MkLogin.FindAuthority(authorityTag);
      if (authority != null) {
        // StartLogin is deferred through DelayOnMainThread, and the mode is set after scheduling
        // it. OnAuthorityLoginDone accepts a result only in WaitForAuthorityLogin.
        gameController.DelayOnMainThread(delegate {
          authority.StartLogin(OnAuthorityLoginDone);
        });
        uIModeDisplayed = LoginUIMode.WaitForAuthorityLogin;
      } else {
        log.Error("onClickLoginSelectPanel authorityTag ", authorityTag, " authority ", authority);
      }
    } finally {
      if (uIModeDisplayed != LoginUIMode.WaitForAuthorityLogin) {
        log.Error("onClickLoginSelectPanel failed to start authority login, > LoginFailed");
        uIModeDisplayed = LoginUIMode.LoginFailed;
      }
    }
  }

  private void OnClickTermsOfUse() {
    // Opens the terms-of-use page through the platform URL handler.
    Application.OpenURL("http://www.game-terms.example/tos/");
  }

  /// <summary>
  /// On success the checks rerun on the main thread. On failure a connection test separates the
  /// cases: a refused or canceled sign-in with working network goes to LoginFailed, and no network
  /// goes to ShowError with ErrorNetwork.
  /// </summary>
  private void OnAuthorityLoginDone(bool success) {
    log.Debug("onAuthorityLoginDone success ", success);
    if (uIModeDisplayed != LoginUIMode.WaitForAuthorityLogin) {
      log.Error("onAuthorityLoginDone wrong uIModeDisplayed ", uIModeDisplayed);
      return;
    }
    if (success) {
      gameController.QueueUnityMainThreadAction(delegate {
        log.Debug("onAuthorityLoginDone success, UpdateLoginUIMode");
        UpdateLoginUIMode(false, false);
      });
    } else {
      log.Debug("onAuthorityLoginDone failed > LoginFailed");
      MkServerConnectionTest.CheckNetworkConnection(delegate(MkServerConnectionTest test) {
        log.Debug("onAuthorityLoginDone connection test ", test.Result);
        if (test.Result == MkServerConnectionTest.TestResult.ResultOK) {
          uIModeDisplayed = LoginUIMode.LoginFailed;
        } else {
          currentErrorStatus = MkServerStatus.ErrorNetwork;
          uIModeDisplayed = LoginUIMode.ShowError;
        }
      });
    }
  }

  private void SetModeServerUpdateUser() {
    // The mode is set before the request starts so the callback's mode check passes.
    uIModeDisplayed = LoginUIMode.ServerUpdateUser;
    MkLogin.Login(false, OnServerLoginDone);
  }

  /// <summary>
  /// Serves both the user refresh and the unlock-code submit, so both modes are accepted. Success
  /// reruns the checks, which move on to the next unmet step. Failure goes through ShowError, where
  /// ErrorRetry hides the panel.
  /// </summary>
  private void OnServerLoginDone(MkServerStatus status) {
    log.Debug("onServerLoginDone status ", status);
    if (uIModeDisplayed != LoginUIMode.ServerUpdateUser && uIModeDisplayed != LoginUIMode.ServerUnlockCode) {
      log.Error("onServerLoginDone wrong uIModeDisplayed ", uIModeDisplayed);
      return;
    }
    // Server may return error at any time, must be corrected on Unity Main Thread
    if (status == MkServerStatus.OK) {
      gameController.QueueUnityMainThreadAction(delegate {
        log.Debug("onServerLoginDone success, UpdateLoginUIMode");
        UpdateLoginUIMode(false, false);
      });
    } else {
      ShowError(status);
    }
  }

  private void SetModeUpdateStoreProducts() {
    // The mode is set first because OnUpdateStoreProducts ignores results that arrive in any other
    // mode.
    uIModeDisplayed = LoginUIMode.UpdateStoreProducts;
    MkStore.UpdateStoreProducts(false, OnUpdateStoreProducts);
  }

  private void OnUpdateStoreProducts(MkServerStatus status) {
    log.Debug("OnUpdateStoreProducts status ", status);
    if (uIModeDisplayed != LoginUIMode.UpdateStoreProducts) {
      log.Error("OnUpdateStoreProducts wrong uIModeDisplayed ", uIModeDisplayed);
      return;
    }
    // Server may return error at any time, must be corrected on Unity Main Thread
    if (status == MkServerStatus.OK) {
      gameController.QueueUnityMainThreadAction(delegate {
        log.Debug("OnUpdateStoreProducts success, UpdateLoginUIMode");
        UpdateLoginUIMode(false, false);
      });
    } else {
      ShowError(status);
    }
  }

  private void SetModeServerUpdateInventory() {
    // The mode is set first because OnServerInventoryDone accepts only ServerUpdateInventory.
    uIModeDisplayed = LoginUIMode.ServerUpdateInventory;
    MkLogin.Sync(false, OnServerInventoryDone);
  }

  private void OnServerInventoryDone(MkServerStatus status) {
    log.Debug("onServerInventoryDone status ", status);
    if (uIModeDisplayed != LoginUIMode.ServerUpdateInventory) {
      log.Error("onServerInventoryDone wrong uIModeDisplayed ", uIModeDisplayed);
      return;
    }
    // Server may return error at any time, must be corrected on Unity Main Thread
    if (status == MkServerStatus.OK) {
      gameController.QueueUnityMainThreadAction(delegate {
        log.Debug("onServerInventoryDone success, UpdateLoginUIMode");
        UpdateLoginUIMode(false, false);
      });
    } else {
      ShowError(status);
    }
  }

  /// <summary>
  /// Clears the error and disables OK, then seeds the field through OnScreenNameEndEdit, which
  /// enables OK again if the seeded name is valid. A null initial value is treated as empty text.
  /// </summary>
  private void SetModeEnterScreenName(string initialValue) {
    uIModeDisplayed = LoginUIMode.EnterScreenName;
    textError.text = string.Empty;
    buttonOk.IsEnabled = false;
    OnScreenNameEndEdit(initialValue != null ? initialValue : string.Empty);
  }

  private void SetModeServerScreenName(string newScreenName) {
    uIModeDisplayed = LoginUIMode.ServerScreenName;
    // The name comes from enteredScreenNameOrPromoCode, which the Unavailable branch of the
    // callback reuses.
    MkLogin.SetScreenName(newScreenName, OnServerScreenNameDone);
  }

  /// <summary>
  /// Clears both the field and the stored value, so a screen name typed earlier cannot be submitted
  /// as a code.
  /// </summary>
  private void SetModeEnterUnlockCode() {
    uIModeDisplayed = LoginUIMode.EnterUnlockCode;
    inputFieldScreenName.text = string.Empty;
    enteredScreenNameOrPromoCode = string.Empty;
    textError.text = string.Empty;
    buttonOk.IsEnabled = false;
  }

  /// <summary>
  /// Stores the code with MkLogin, then runs a full login. The result arrives in OnServerLoginDone,
  /// which accepts ServerUnlockCode.
  /// </summary>
  private void SetModeServerUnlockCode(string promoCode) {
    uIModeDisplayed = LoginUIMode.ServerUnlockCode;
    MkLogin.SetBetaUnlockCode(promoCode);
    MkLogin.Login(false, OnServerLoginDone);
  }

  /// <summary>
  /// ErrorUnavailable returns to name entry with the name-taken message. A generated random name is
  /// replaced by a fresh one, and a typed name is kept for editing. The message is set after
  /// SetModeEnterScreenName because that call clears it.
  /// </summary>
  private void OnServerScreenNameDone(MkServerStatus status) {
    log.Debug("OnServerScreenNameDone status ", status);
    if (uIModeDisplayed != LoginUIMode.ServerScreenName) {
      log.Error("OnServerScreenNameDone wrong uIModeDisplayed ", uIModeDisplayed);
      return;
    }
    // Server may return error at any time, must be corrected on Unity Main Thread
    if (status == MkServerStatus.OK) {
      gameController.QueueUnityMainThreadAction(delegate {
        log.Debug("OnServerScreenNameDone success, UpdateLoginUIMode");
        UpdateLoginUIMode(false, false);
      });
    } else if (status == MkServerStatus.ErrorUnavailable) {
      gameController.QueueUnityMainThreadAction(delegate {
        log.Debug("OnServerScreenNameDone Unavailable");
        if (MkLogin.IsRandomName(enteredScreenNameOrPromoCode)) {
          string newName = MkLogin.GetRandomName();
          SetModeEnterScreenName(newName);
          log.Debug("OnServerScreenNameDone replace unavailable random name ", newName);
        } else {
          SetModeEnterScreenName(enteredScreenNameOrPromoCode);
        }
        textError.text = Mks.ErrorScreenNameNotAvailable.V;
      });
    } else {
      ShowError(status);
    }
  }

  /// <summary>
  /// OK is not an error and throws. ErrorRetry hides the panel without a message. Any other status
  /// is stored for Update to render.
  /// </summary>
  private void ShowError(MkServerStatus errorStatus) {
    if (errorStatus == MkServerStatus.OK) {
      throw new ArgumentException("ShowError invalid errorStatus " + errorStatus);
    } else if (errorStatus != MkServerStatus.ErrorRetry) {
      currentErrorStatus = errorStatus;
      uIModeDisplayed = LoginUIMode.ShowError;
    } else {
      // ErrorRetry usually means to try again, but (for now) can also mean try something else
      log.Debug("ShowError errorStatus ", errorStatus, " > Hidden");
      uIModeDisplayed = LoginUIMode.Hidden;
    }
  }

  /// <summary>
  /// OK acts according to the mode. It submits the name or the code, opens the store page for
  /// ErrorUpdateApp (staying in ShowError), or otherwise dismisses to Hidden.
  /// </summary>
  private void OnClickOK() {
    log.Debug("OnClickOK");
    if (uIModeDisplayed != LoginUIMode.ShowError && uIModeDisplayed != LoginUIMode.LoginFailed
      && uIModeDisplayed != LoginUIMode.EnterScreenName
      && uIModeDisplayed != LoginUIMode.EnterUnlockCode
    ) {
      log.Error("OnClickOK wrong uIModeDisplayed ", uIModeDisplayed);
      return;
    }
    if (uIModeDisplayed == LoginUIMode.EnterScreenName) {
      SetModeServerScreenName(enteredScreenNameOrPromoCode);
    } else if (uIModeDisplayed == LoginUIMode.EnterUnlockCode) {
      SetModeServerUnlockCode(enteredScreenNameOrPromoCode);
    } else if (uIModeDisplayed == LoginUIMode.ShowError
      && currentErrorStatus == MkServerStatus.ErrorUpdateApp
    ) {
      Application.OpenURL(Mks.GetURLOnDeviceAppStore());
    } else {
      uIModeDisplayed = LoginUIMode.Hidden;
    }
  }

  /// <summary>
  /// Update shows Cancel only in EnterScreenName, but error modes are also accepted here. Every
  /// accepted mode dismisses to Hidden without submitting.
  /// </summary>
  private void OnClickCancel() {
    log.Debug("OnClickCancel");
    if (uIModeDisplayed != LoginUIMode.ShowError && uIModeDisplayed != LoginUIMode.LoginFailed
      && uIModeDisplayed != LoginUIMode.EnterScreenName
    ) {
      log.Error("OnClickCancel wrong uIModeDisplayed ", uIModeDisplayed);
      return;
    }
    uIModeDisplayed = LoginUIMode.Hidden;
  }

  /// <summary>
  /// Spins its image using unscaled time, so it keeps turning even when the game's time scale is
  /// zero. It stays invisible for 1 s after activation, then fades in over 0.1 s together with an
  /// optional background panel.
  /// </summary>
  public class SpinWaitCursor : MonoBehaviour {
    private const float rotationRate = -360.0f; // degrees/second
    private static readonly Color colorInvisible = new Color(0f, 0f, 0f, 0f);
    private const float tFadeInStart = 1.0f;
    private const float tFadeInDuration = 0.1f;

    private Image background;
    private Color backgroundColor;
    private Image cursor;
    private float tActive;

    /// <summary>
    /// Sets up a cursor that sits inside a PanelWaitCursor child. The panel is returned inactive,
    /// so its owner must activate it to show a wait.
    /// </summary>
    public static GameObject FindAndInit(GameObject panelWaitCursorParent) {
      GameObject panelWaitCursor = GveUtil.FindGameObject(panelWaitCursorParent, "PanelWaitCursor");
      GameObject imageWaitCursorChild = GveUtil.FindGameObject(panelWaitCursor, "ImageWaitCursor");
      imageWaitCursorChild.AddComponent<SpinWaitCursor>();
      panelWaitCursor.SetActive(false);
      return panelWaitCursor;
    }

    private void Awake() {
      try {
        // The background is looked up from the image's parent, and its design color is saved so
        // the fade-in can restore it.
        background = GveUtil.FindComponent<Image>(this.gameObject.transform.parent.gameObject, "PanelWaitCursor");
        backgroundColor = background.color;
      } catch (ArgumentException) { // background is cosmetic, tolerate not having it
        background = null;
      }
      cursor = this.gameObject.GetComponent<Image>();
      if (cursor == null) log.Error("SpinWaitCursor cursor not found");
    }

    /// <summary>
    /// Resets the timer and hides both images each time the object is activated, so every wait
    /// starts invisible.
    /// </summary>
    private void OnEnable() {
      tActive = 0.0f;
      if (cursor != null) {
        cursor.enabled = false;
      }
      if (background != null) {
        background.color = colorInvisible;
      }
    }
    private void OnDisable() { }

    private void Update() {
      RectTransform rt = (RectTransform)this.transform;
      rt.Rotate(Vector3.forward, Time.unscaledDeltaTime * rotationRate); // z axis is rotatable
      tActive += Time.unscaledDeltaTime;

      // fade in after latency
      float alpha = Mathf.Clamp01((tActive - tFadeInStart) / tFadeInDuration);
      if (alpha > 0.0f) {
        if (cursor != null) {
          cursor.enabled = true;
          cursor.color = new Color(1f, 1f, 1f, alpha);
        }
        if (background != null) {
          background.color = Color.Lerp(colorInvisible, backgroundColor, alpha);
        }
      } else {
        if (cursor != null) {
          cursor.enabled = false;
        }
        if (background != null) {
          background.color = colorInvisible;
        }
      }
    }
  }
}
