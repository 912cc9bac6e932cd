/*
 * Boots the Player from its first scene, either as a new user or as a known one, and checks
 * sign-in, screen names, the unlock code, the settings and a server that cannot be reached. Tests
 * that change Server.UnlockCodeRequired or the MK_SERVER_URL variable set them back themselves,
 * because both outlive the test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Mk.Common;
using UnityEngine;
using Xunit;
using static PlayerSession;

/** Start-up and account jobs, run from the Player. */
public class JobsStartTests : PlayerSession.Test {
    private const string Login = "GameController/CanvasStartGame/PanelLogin/";

    private static string NewUser() {
        // A fresh user for each boot: "job-" plus the first 8 of the GUID's 32 hex digits, so no
        // earlier sign-in is known.
        return "job-" + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    [Fact]
    public void OffAndroidTheBootSceneLaunchesTheGame() {
        Boot(NewUser());
        // No downloader object is created off Android.
        Assert.Null(GameObject.Find("MkOBBDownloader"));
        WaitFor(() => Text(Login + "TextStatusTop") == Mks.SignInHeading.V);
    }

    [Fact]
    public void SignInWithFacebookThenChooseScreenName() {
        Boot(NewUser());
        // Only Facebook is offered here; the Google and Apple panels are absent.
        Assert.Null(GameObject.Find(Login + "PanelSelectLogin/PanelSignInWithGoogle"));
        Assert.Null(GameObject.Find(Login + "PanelSelectLogin/PanelSignInWithApple"));
        Play("click " + Login + "PanelSelectLogin/PanelSignInWithFacebook");
        WaitFor(() => Text(Login + "InputFieldScreenName") != null);
        // The terms-of-use link is checked through the URL that the click logs.
        Assert.Contains("OpenURL: http://www.game-terms.example/tos/", Logged("click " + Login + "TextTermsOfUse"));
        // A two-letter name is refused with the too-short error.
        Play("type " + Login + "InputFieldScreenName ab", "click " + Login + "TextButtonOK");
        Assert.Equal(Mks.ScreenNameTooShort.V, Text(Login + "TextError"));
        string name = "M" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Play("type " + Login + "InputFieldScreenName " + name, "click " + Login + "TextButtonOK");
        // The null-conditional covers the time before the client has a user.
        WaitFor(() => MkLogin.ReadClientMe()?.Name == name);
    }

    [Fact]
    public void SecondStartSignsTheKnownUserInAtOnce() {
        // SignIn returns the user that Boot then reuses, so the second start finds a known user.
        string user = SignIn();
        string name = MkLogin.ReadClientMe().Name;
        Boot(user);
        // The login panel must be gone, with the same user signed in.
        WaitFor(() => GameObject.Find(Login) == null && MkLogin.ReadClientMe()?.Name == name);
        Assert.NotNull(GameObject.Find("GameController/CanvasStartGame/PanelPlay/PanelNavLeft/PanelHome"));
    }

    [Fact]
    public void TheServerRefusesTheBetaUnlockCode() {
        // Set only while booting and signing in; the finally block resets it so that other tests
        // are not asked for a code.
        Server.UnlockCodeRequired = true;
        try {
            Boot(NewUser());
            Play("click " + Login + "PanelSelectLogin/PanelSignInWithFacebook");
            WaitFor(() => Text(Login + "TextStatusTop") == Mks.PromptEnterUnlockCode.V);
        } finally {
            Server.UnlockCodeRequired = false;
        }
        Play("type " + Login + "InputFieldScreenName Beta-1");
        // The field keeps only "beta" of the typed "Beta-1".
        Assert.Equal("beta", Text(Login + "InputFieldScreenName"));
        Play("click " + Login + "TextButtonOK");
        // An empty field with OK shown again means the code was refused and the prompt stays open.
        WaitFor(() => Text(Login + "InputFieldScreenName") == "" && GameObject.Find(Login + "TextButtonOK") != null);
        Assert.True(MkLogin.ReadClientMe().IsUnlockCodeRequired());
        Assert.Equal(Mks.PromptEnterUnlockCode.V, Text(Login + "TextStatusTop"));
    }

    [Fact]
    public void ChangeTheScreenNameFromSettings() {
        SignIn();
        Play("click GameController/CanvasStartGame/PanelPlay/PanelQueue/ButtonSettings", "click CanvasSettings/ImageButtonEditName");
        WaitFor(() => Text(Login + "InputFieldScreenName") == MkLogin.ReadClientMe().Name);
        string name = "R" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Play("type " + Login + "InputFieldScreenName " + name, "click " + Login + "TextButtonOK");
        WaitFor(() => MkLogin.ReadClientMe().Name == name && GameObject.Find(Login) == null);
    }

    [Fact]
    public void AnUnreachableServerShowsTheErrorAndSignInIsRetried() {
        Boot(NewUser());
        // Port 0 lets the system pick a free port, and stopping the listener at once leaves
        // nothing listening there, so the client's connections fail.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // The client is then pointed at that dead port.
        Environment.SetEnvironmentVariable("MK_SERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
        probe.Stop();
        Play("click " + Login + "PanelSelectLogin/PanelSignInWithFacebook");
        WaitFor(() => Text(Login + "TextError") == Mks.ErrorNoInternetConnection.V);
        // Restored before the retry, so the next sign-in reaches the test server.
        Environment.SetEnvironmentVariable("MK_SERVER_URL", Server.Url);
        // OK dismisses the error, and a click on Heroes leads to a new sign-in attempt, which now
        // reaches the screen-name field.
        Play("click " + Login + "TextButtonOK", "click GameController/CanvasStartGame/PanelPlay/PanelNav/PanelButtonScale/ImageButtonHeroes");
        WaitFor(() => Text(Login + "InputFieldScreenName") != null);
    }
}
