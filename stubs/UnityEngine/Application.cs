// Stands in for the Unity engine: Application (a Linux player), Screen, SystemInfo and QualitySettings.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {

public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, WindowsPlayer = 2, Android = 11, LinuxPlayer = 13 }

public class Application {
    public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
    public static bool isEditor { get { return false; } }
    public static bool isPlaying { get { return true; } }
    public static bool isMobilePlatform { get { return false; } }
    public static string version { get { return "1.0"; } }
    /** Kept as set; the frame loop runs at PlayerLoop.FrameRate. */
    public static int targetFrameRate { get; set; } = -1;

    /** The folder "persistent" under the working directory, made when first asked for. */
    public static string persistentDataPath {
        get { return Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "persistent")).FullName; }
    }

    public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
}

public sealed class Screen {
    public static int width { get { return 1920; } }
    public static int height { get { return 1080; } }
    public static float dpi { get { return 160; } }
}

public sealed class SystemInfo {
    /** A hash of the machine and user names, the same on every run. */
    public static string deviceUniqueIdentifier {
        get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant(); }
    }
    public static string graphicsDeviceName { get { return "Null Device"; } }
    public static int graphicsMemorySize { get { return 0; } }
    public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
}

public sealed class QualitySettings {
    private static int level = 3;

    public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
    public static int GetQualityLevel() { return level; }
    public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
}
}
