using System;
using System.IO;
using System.Net.Http;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/** The game run as the Player runs it, for the job tests: the server stand-in on this machine, the first
 * scene, then the Player's own commands (click, type, tap, key, wait). */
public static class PlayerSession {
    /** The server all sessions use; it keeps its users between boots. */
    public static readonly GameServerStandIn Server = GameServerStandIn.Start();
    private static readonly HttpClient http = new HttpClient();

    /** Starts the game afresh as the account named user: signed in to nothing yet, unless this account signed in before. */
    public static void Boot(string user) {
        Environment.SetEnvironmentVariable("USER", user);
        Environment.SetEnvironmentVariable("MK_SERVER_URL", Server.Url);
        PlayerLoop.Reset();
        SceneManager.LoadScene("SceneBoot");
        PlayerLoop.Run(1f);
    }

    /** Boots as a new account, signs in with Facebook and takes a new name; returns the account, with Home shown. */
    public static string SignIn() {
        string user = "job-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string login = "GameController/CanvasStartGame/PanelLogin";
        Boot(user);
        Play("click " + login + "/PanelSelectLogin/PanelSignInWithFacebook");
        WaitFor(() => Text(login + "/InputFieldScreenName") != null);
        Play("type " + login + "/InputFieldScreenName W" + user.Substring(4), "click " + login + "/TextButtonOK");
        WaitFor(() => GameObject.Find(login) == null);
        return user;
    }

    public static void Play(params string[] lines) {
        foreach (string line in lines) {
            Player.Play(line);
        }
    }

    /** Plays the lines and returns what the game logged meanwhile. */
    public static string Logged(params string[] lines) {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try {
            Play(lines);
        } finally {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /** A call of the server's HTTP API as the user's other device would make it (or another user's) */
    public static JObject Post(long userId, string call, object request) {
        JObject body = JObject.FromObject(request ?? new object());
        body["SessionUserId"] = userId;
        string url = Environment.GetEnvironmentVariable("MK_SERVER_URL").TrimEnd('/') + "/" + call;
        return JObject.Parse(http.PostAsync(url, new StringContent(body.ToString())).Result.Content.ReadAsStringAsync().Result);
    }

    /** Runs frames until condition holds; fails after seconds. */
    public static void WaitFor(Func<bool> condition, float seconds = 10f) {
        for (float t = 0; !condition(); t += 0.1f) {
            Assert.True(t < seconds, "timed out");
            PlayerLoop.Run(0.1f);
        }
    }

    /** The text shown by the active object at path, or null. */
    public static string Text(string path) {
        GameObject go = GameObject.Find(path);
        return go == null ? null : go.GetComponent<InputField>()?.text ?? go.GetComponent<Text>()?.text;
    }

    /** A Player test's class: the game ends after each test (a battle is quit), signed out, so no other test finds it running. */
    public abstract class Test : IDisposable {
        public void Dispose() {
            GveGame.EndMultiplayerGame(); // the client runs one battle at a time
            Environment.SetEnvironmentVariable("USER", null);
            PlayerLoop.Reset();
        }
    }
}
