// Stands in for the Unity engine: SceneManager, which loads a scene from Scenes/<name>.layout beside
// the assembly (see Layout) at the start of the next frame.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement {

public class SceneManager {
    /** At the start of the next frame: destroys the objects that DontDestroyOnLoad did not keep, builds the scene and sends OnLevelWasLoaded(its index among the scene files). */
    public static void LoadScene(string sceneName) {
        PlayerLoop.pendingLoad = () => {
            string folder = Path.Combine(AppContext.BaseDirectory, "Scenes"), file = Path.Combine(folder, sceneName + ".layout");
            if (!File.Exists(file)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: there is no " + file);
                return;
            }
            foreach (GameObject go in PlayerLoop.SceneObjects().ToArray()) {
                if (go.transform.parent == null && !go.kept) PlayerLoop.DestroyNow(go);
            }
            Layout.Build(file, false);
            string[] scenes = Directory.GetFiles(folder, "*.layout").Select(Path.GetFileNameWithoutExtension).OrderBy(s => s, StringComparer.Ordinal).ToArray();
            PlayerLoop.Broadcast("OnLevelWasLoaded", Array.IndexOf(scenes, sceneName));
        };
    }
}
}
