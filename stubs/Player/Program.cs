// Stands in for the Unity player: starts the game server stand-in on this machine (unless
// MK_SERVER_URL names a server), loads the first scene (Scenes/SceneBoot.layout), runs the frame
// loop in real time, and plays the commands read from standard input, one a line, through the
// engine stand-in's input (Dispatch, Input):
//   click PATH        press, release and click on the active object at PATH, as a finger would
//   click PATH at X Y the same at screen point X Y (a 3D view that picks by position: the skill tree)
//   hold PATH SECONDS press on the object at PATH, run frames for that long, then release (a long press)
//   drag FROM to TO   a finger down at FROM, moved to TO over the next frames (a third of a second),
//                     then up; FROM and TO are each a PATH (at its object's point, as for click) or
//                     X Y. From a PATH the UI takes the drag (the finger is over FROM's object, then
//                     once it moves over TO's, none for a point); from a point the scene takes it,
//                     through the mouse (as tap)
//   type PATH TEXT    type TEXT into the InputField at PATH, a character at a time
//   tap X Y           mouse button 0 down at screen point X Y for one frame, up the next
//   wheel AMOUNT      the mouse wheel (axis "Mouse ScrollWheel") turned by AMOUNT for one frame
//   key NAME          a key down for one frame (Escape is the back button)
//   pause SECONDS     the app goes to the background for that long (OnApplicationPause; no frames run)
//   wait SECONDS      run frames for that long
//   screen            each active object that shows text or can be clicked: path, text, interactable;
//                     then each unit and orb the main camera sees: name, hero and team, the point to tap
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
    /** The frames a drag's finger takes to move, a third of a second. */
    private const int DragFrames = PlayerLoop.FrameRate / 3;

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
                ShowSeen();
                Console.WriteLine("== end");
                return true;
            case "click":
                string[] pathAt = rest.Split(" at ");
                float[] at = pathAt.Length > 1 ? pathAt[1].Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray() : null;
                GameObject clicked = Find(pathAt[0]);
                if (clicked != null) Dispatch.Click(clicked, at != null ? new Vector2(at[0], at[1]) : null);
                break;
            case "hold":
                int last = rest.LastIndexOf(' ');
                GameObject held = Find(rest.Substring(0, Math.Max(0, last)));
                if (held == null) break;
                Dispatch.Press(held);
                PlayerLoop.Run(float.Parse(rest.Substring(last + 1), CultureInfo.InvariantCulture));
                Dispatch.Release(held);
                break;
            case "drag":
                string[] fromTo = rest.Split(" to ");
                if (fromTo.Length != 2) Console.WriteLine("== drag FROM to TO");
                else if (Place(fromTo[0], out GameObject from, out Vector2 start) && Place(fromTo[1], out GameObject to, out Vector2 end)) Drag(from, start, to, end);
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
            case "wheel":
                Input.SetAxis("Mouse ScrollWheel", float.Parse(rest, CultureInfo.InvariantCulture));
                break;
            case "pause":
                PlayerLoop.ApplicationPause(true);
                Thread.Sleep(TimeSpan.FromSeconds(float.Parse(rest, CultureInfo.InvariantCulture)));
                PlayerLoop.ApplicationPause(false);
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

    /** Where a finger goes: X Y (no object), or the active object at PATH and its position; false if there is none. */
    private static bool Place(string place, out GameObject go, out Vector2 at) {
        string[] xy = place.Split(' ');
        go = null;
        at = Vector2.zero;
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) {
            at = new Vector2(x, y);
            return true;
        }
        go = Find(place);
        if (go != null) at = Dispatch.Position(go);
        return go != null;
    }

    /** A finger down at start, moved to end over DragFrames frames, then up: on from's UI object (then
     * over to's: none for a point), or with no object on the scene, through the mouse. */
    private static void Drag(GameObject from, Vector2 start, GameObject to, Vector2 end) {
        if (from != null) Dispatch.Press(from, start);
        else { Input.mousePosition = start; Input.SetMouseButton(0, true); }
        for (int i = 1; i <= DragFrames; i++) {
            PlayerLoop.Run(1f / PlayerLoop.FrameRate);
            if (from != null) Dispatch.Drag(to, (end - start) * (1f / DragFrames));
            else Input.mousePosition = Vector3.Lerp(start, end, (float)i / DragFrames);
        }
        PlayerLoop.Run(1f / PlayerLoop.FrameRate);
        if (from != null) Dispatch.Release(to);
        else Input.SetMouseButton(0, false);
    }

    private static GameObject Find(string path) {
        GameObject go = GameObject.Find(path);
        if (go == null) Console.WriteLine("== no active object at " + path);
        return go;
    }

    /** Prints each unit and orb that the main camera sees (a unit not in the fog): its name (and a unit's
     * hero and team), and the screen point to tap. */
    private static void ShowSeen() {
        Camera camera = Camera.main;
        if (camera == null) return;
        foreach (GveCharacter unit in UnityEngine.Object.FindObjectsOfType<GveCharacter>()) {
            string at = SeenAt(camera, unit.gameObject);
            if (at != null && unit.IsRendered) Console.WriteLine("unit " + unit.name + " " + unit.Character.UnityName + " (" + unit.Team + ")" + at);
        }
        foreach (GveDrop orb in UnityEngine.Object.FindObjectsOfType<GveDrop>()) {
            string at = SeenAt(camera, orb.gameObject);
            if (at != null) Console.WriteLine("orb " + orb.name + at);
        }
    }

    /** " at X Y", go's screen point, when the camera sees go (in its view, on a layer it draws); else null. */
    private static string SeenAt(Camera camera, GameObject go) {
        Vector3 p = camera.WorldToScreenPoint(go.transform.position);
        bool seen = (camera.cullingMask & 1 << go.layer) != 0 && p.z > 0 && p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
        return seen ? string.Format(CultureInfo.InvariantCulture, " at {0:F0} {1:F0}", p.x, p.y) : null;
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
