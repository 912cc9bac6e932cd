using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/** The game run as the Player runs it, for the job tests: the server stand-in on this machine, the first
 * scene, then the Player's own commands (click, type, tap, key, wait). */
public static class PlayerSession {
    /** Starts the game afresh, signed in to nothing yet, as the account named user. */
    public static void Boot(string user) {
        Environment.SetEnvironmentVariable("USER", user);
        Player.StartServer();
        PlayerLoop.Reset();
        SceneManager.LoadScene("SceneBoot");
        PlayerLoop.Run(1f);
    }

    public static void Play(params string[] lines) {
        foreach (string line in lines) {
            Player.Play(line);
        }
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

    /** A Player test's class: the game ends after each test, signed out, so no other test finds it running. */
    public abstract class Test : IDisposable {
        public void Dispose() {
            GveGame.EndMultiplayerGame(); // the client runs one battle at a time
            PlayerLoop.Reset();
        }
    }
}
