// Stands in for the Unity player: starts the game server stand-in on this machine (unless
// MK_SERVER_URL names a server), loads the first scene (Scenes/SceneBoot.layout), runs the frame
// loop in real time, and plays the commands read from standard input, one a line, through the
// engine stand-in's input (Dispatch, Input):
//   click PATH        press, release and click on the active object at PATH, as a finger would
//   click PATH at X Y the same at screen point X Y (a 3D view that picks by position: the skill tree)
//   type PATH TEXT    type TEXT into the InputField at PATH, a character at a time
//   tap X Y           mouse button 0 down at screen point X Y for one frame, up the next
//   key NAME          a key down for one frame (Escape is the back button)
//   wait SECONDS      run frames for that long
//   screen            each active object that shows text or can be clicked: path, text, interactable
//   quit              (or end of input)
// PATH is an object's name, or a/b/c under a root object. The log goes to standard output.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using GameServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player {
    public static void Main() {
        StartServer();
        var commands = new BlockingCollection<string>();
        new Thread(() => {
            string read;
            while ((read = Console.ReadLine()) != null) commands.Add(read);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        SceneManager.LoadScene("SceneBoot");
        while (!commands.IsCompleted) {
            if (!commands.TryTake(out string line)) {
                PlayerLoop.Run(1f / PlayerLoop.FrameRate);
            } else if (!Play(line.Trim())) {
                break;
            }
        }
        Environment.Exit(0);
    }

    /** Starts the server stand-in on this machine, unless MK_SERVER_URL names a server. */
    public static void StartServer() {
        if (Environment.GetEnvironmentVariable("MK_SERVER_URL") == null) {
            Environment.SetEnvironmentVariable("MK_SERVER_URL", GameServerStandIn.Start().Url);
        }
    }

    /** Plays one command; false for quit. */
    public static bool Play(string line) {
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0]) {
            case "":
                return true;
            case "quit":
                return false;
            case "wait":
                PlayerLoop.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                return true;
            case "screen":
                Console.WriteLine("== screen");
                foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(go => go.transform.parent == null)) Show(root.transform, root.name);
                Console.WriteLine("== end");
                return true;
            case "click":
                string[] pathAt = rest.Split(" at ");
                float[] at = pathAt.Length > 1 ? pathAt[1].Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray() : null;
                GameObject clicked = Find(pathAt[0]);
                if (clicked != null) Dispatch.Click(clicked, at != null ? new Vector2(at[0], at[1]) : null);
                break;
            case "type":
                string[] pathText = rest.Split(' ', 2);
                GameObject field = Find(pathText[0]);
                if (field != null && !Dispatch.Type(field, pathText.Length > 1 ? pathText[1] : "")) Console.WriteLine("== " + pathText[0] + " takes no text");
                break;
            case "tap":
                float[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                Input.SetMouseButton(0, true);
                PlayerLoop.Run(1f / PlayerLoop.FrameRate);
                Input.SetMouseButton(0, false);
                break;
            case "key":
                if (Enum.TryParse(rest, true, out KeyCode key)) Input.PressKey(key);
                else Console.WriteLine("== no key " + rest);
                break;
            default:
                Console.WriteLine("== unknown command: " + line);
                return true;
        }
        PlayerLoop.Run(1f / PlayerLoop.FrameRate);
        return true;
    }

    private static GameObject Find(string path) {
        GameObject go = GameObject.Find(path);
        if (go == null) Console.WriteLine("== no active object at " + path);
        return go;
    }

    /** Prints t and the active objects below it that show text or can be clicked. */
    private static void Show(Transform t, string path) {
        Component[] components = t.gameObject.GetComponents<Component>().Where(c => !(c is Behaviour b) || b.enabled).ToArray();
        string text = components.OfType<InputField>().Select(f => f.text).FirstOrDefault()
            ?? components.OfType<Text>().Select(x => x.text).FirstOrDefault(x => !string.IsNullOrEmpty(x));
        bool clickable = components.Any(c => c is IPointerClickHandler || c is IPointerDownHandler);
        if (text != null || clickable) {
            bool interactable = components.OfType<Selectable>().All(s => s.interactable)
                && components.OfType<GveUI_ImageButton>().All(b => b.IsInteractionEnabled);
            Console.WriteLine(path + (text != null ? " \"" + text.Replace("\n", "\\n") + "\"" : "")
                + (clickable ? " [click]" : "") + (interactable ? "" : " (not interactable)"));
        }
        foreach (Transform child in t) {
            if (child.gameObject.activeSelf) Show(child, path + "/" + child.name);
        }
    }
}
