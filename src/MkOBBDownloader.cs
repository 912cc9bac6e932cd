/*
 * Runs a boot screen that, on Android, drives a Java-side expansion-file downloader and then loads
 * the launch scene. Start creates the Java object with the current activity and licensing key.
 * Update then polls its status and byte counts every frame, and maps each status to a status text,
 * a Restart button state, or a follow-up Java call. Ok, licence failures, unknown statuses and
 * exceptions end in LaunchAppAndDispose. That method releases the Java object and loads the scene
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Util;

// -----------------------------------------------------------------------------
// When app is launched via OBBDownloader, it will first download the OBB main
// and patch expansion files.
//
// !IMPORTANT! When OBB Main file is updated, the app is restarted.
//
// Download and license checking is handled on the Java side.
// -----------------------------------------------------------------------------

public class MkOBBDownloader : MonoBehaviour
{
    private static readonly MkLog log = new MkLog(typeof(MkOBBDownloader));

    private const bool DbgEnableOBBForDevBuild = false;
    /// <summary>
    /// Consulted only in the OkMainUpdated case; when true the Java side is asked to restart the
    /// app instead of the scene being launched.
    /// </summary>
    private const bool RestartOnMainObbDownload = true;
    private const string LaunchSceneName = "SceneLaunch";
    private const string GPlayLicensingPublicKeyBase64 = "YOUR_GOOGLE_PLAY_LICENSING_PUBLIC_KEY";
    /// <summary>
    /// Status texts for the TextStatus label; the error ones are paired with a visible Restart
    /// button in Update.
    /// </summary>
    private const string StatusUIChecking = "Checking for game files...";
    private const string StatusUIDownloading = "Downloading game files...";
    private const string StatusUILaunching = "Loading...";
    private const string StatusUILicenseRetry = "No connection, please check network then Restart App";
    private const string StatusUIErrorExternalStorageNotMounted = "External media in use, cannot download files! Please check then Restart App";
    private const string StatusUIErrorDownloadNetwork = "Download failed, please check network connection then Restart App";
    private const string StatusUIErrorDownloadWriteFile = "Could not save files, is storage full? Please check then Restart App";

    // Method names implemented on Java side
    private const string MethodInit = "init";
    /// <summary>
    /// Each name below must match a method on the Java downloader class, since Call resolves
    /// methods by name at runtime.
    /// </summary>
    private const string MethodCheckLicense = "checkLicense";
    private const string MethodStartDownload = "startDownload";
    private const string MethodGetStatus = "getStatus";
    private const string MethodGetDownloadTotalBytes = "getDownloadTotalBytes";
    private const string MethodGetDownloadTotalFileSize = "getDownloadTotalFileSize";
    private const string MethodDispose = "dispose";
    private const string MethodRestartApp = "restartApp"; 
    
    private const string MethodGetExpansionFileMainURL = "getExpansionFileMainURL";
    private const string MethodGetExpansionFileMainName = "getExpansionFileMainName";
    private const string MethodGetExpansionFileMainSize = "getExpansionFileMainSize";
    private const string MethodGetExpansionFilePatchURL = "getExpansionFilePatchURL";
    private const string MethodGetExpansionFilePatchName = "getExpansionFilePatchName";
    private const string MethodGetExpansionFilePatchSize = "getExpansionFilePatchSize";
    
    /// <summary>
    /// Set by the first LaunchAppAndDispose call so the scene load happens once, even though Update
    /// keeps calling it every frame after the Java object is released.
    /// </summary>
    private readonly MkAtomicBool isLaunchDone = new MkAtomicBool(false);
    
    /// <summary>
    /// Values must stay numerically equal to the Java constants because Update casts the int from
    /// getStatus; an int with no member falls to the default branch.
    /// </summary>
    public enum MkOBBStatus // Mirrored in Java MkOBBDownloader
    {
        NotSet = 0,
        LicenseCheck = 1,
        LicenseCheckForced = 2,
        LicenseRetry = 3,
        LicenseDontAllow = 4,
        ErrorLicense = 5,
        
        DownloadRequired = 10,
        Downloading = 11,
        DownloadCancel = 12,
        
        ErrorExternalStorageNotMounted = 20,
        ErrorDownloadNetwork = 21,
        ErrorDownloadWriteFile = 22,
        
        Ok = 30,
        OkMainUpdated = 31,
    }

    MkOBBStatus status = MkOBBStatus.NotSet;
    long downloadTotalBytes = 0;
    long downloadTotalFileSize = 0;
    MkOBBStatus priorStatus = MkOBBStatus.NotSet;
    Text TextStatus;
    Button ButtonRestart;
    /// <summary>
    /// Created in Start and cleared by Dispose; while it is null, Update launches the app.
    /// </summary>
    AndroidJavaObject javaMkOBBDownloader = null;

    bool IsExpansionEnabled()
    {
        return true;
    }
    
    // Start is called before the first frame update
    void Start()
    {
        GveGameController.OnAppAwake();

        // Child lookups may fail; the fields then stay null, and SetStatusString and
        // ShowButtonRestart check for null.
        try {
            TextStatus = this.gameObject.FindChildComponent<Text>("TextStatus");
            ButtonRestart = this.gameObject.FindChildComponent<Button>("ButtonRestart");
            ButtonRestart.onClick.AddListener(OnClickRestart);            
        } catch (System.Exception e) {
            log.Error("Start UI init failed: ", e);
        }

        SetStatusString(StatusUIChecking);
        ShowButtonRestart(false);
        
        // Only Android uses the Java downloader; elsewhere the scene is launched directly from
        // Start.
        if (Application.platform == RuntimePlatform.Android && IsExpansionEnabled())
        {
            try
            {
                using (var javaUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject javaCurrentActivity = javaUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        javaMkOBBDownloader = new AndroidJavaObject("com.wellelin.mkobbdownloader.MkOBBDownloader");
                        // init receives the activity and the licensing key; any failure here
                        // abandons the download flow and launches directly.
                        javaMkOBBDownloader.Call(MethodInit, javaCurrentActivity, GPlayLicensingPublicKeyBase64);
                        log.Info("Start init success");
                    }
                }
            }
            catch (System.Exception e)
            {
                log.Error("Start init Java MkOBBDownloader failed, launch; ", e);
                LaunchAppAndDispose();
            }
        }
        else
        {
            LaunchAppAndDispose();
        }
    }

    private void LaunchAppAndDispose()
    {
        // Releasing first means later Update calls see a null Java object and come back through
        // this method, which is harmless because of the launch flag below.
        Dispose();
        SetStatusString(StatusUILaunching);
        ShowButtonRestart(false);

        if (!isLaunchDone.GetAndSet())
        {
            log.Info("LaunchApp");
            SceneManager.LoadScene(LaunchSceneName);
        }
    }

    void SetStatusString(string s)
    {
        if (TextStatus != null)
        {
            TextStatus.text = s;
        }
    }

    void SetStatusStringDownloading()
    {
        // Integer percentage, multiplied before dividing so it does not truncate to zero:
        // 25,000,000 of 100,000,000 bytes gives 2,500,000,000 / 100,000,000 = 25%. A size of zero
        // shows no percentage and avoids division by zero.
        if (downloadTotalFileSize > 0)
        {
            SetStatusString(StatusUIDownloading + " " + downloadTotalBytes * 100 / downloadTotalFileSize + "%");    
        }
        else
        {
            SetStatusString(StatusUIDownloading);
        }
    }

    void ShowButtonRestart(bool visible)
    {
        if (ButtonRestart != null)
        {
            ButtonRestart.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Restart is delegated to Java; after Dispose the object is null and the button does nothing.
    /// </summary>
    void OnClickRestart()
    {
        log.Debug("OnClickRestart");
        if (javaMkOBBDownloader != null)
        {
            javaMkOBBDownloader.Call(MethodRestartApp);
        }
    }

    void Update()
    {
        // Reached on every frame after launch or a failed init, so LaunchAppAndDispose must
        // tolerate repeated calls.
        if (javaMkOBBDownloader == null)
        {
            LaunchAppAndDispose();
            return;
        }

        try
        {
            // Three Java calls per frame; any exception from them or from the switch below
            // abandons the download flow and launches.
            status = (MkOBBStatus) javaMkOBBDownloader.Call<int>(MethodGetStatus);
            downloadTotalBytes = javaMkOBBDownloader.Call<long>(MethodGetDownloadTotalBytes);
            downloadTotalFileSize = javaMkOBBDownloader.Call<long>(MethodGetDownloadTotalFileSize);

            if (priorStatus != status)
            {
                log.Debug("Update ", priorStatus, " > ", status);
                priorStatus = status;
            }
            
            switch (status) // Mirrored in Java MkOBBDownloader
            {
                // Licensing
                case MkOBBStatus.NotSet:
                {
                    // checkLicense(false) is sent again on each frame for as long as Java still
                    // reports NotSet.
                    javaMkOBBDownloader.Call(MethodCheckLicense, false);
                    SetStatusString(StatusUIChecking);
                    ShowButtonRestart(false);
                    break;
                }
                case MkOBBStatus.LicenseCheck:
                case MkOBBStatus.LicenseCheckForced:
                {
                    SetStatusString(StatusUIChecking);
                    ShowButtonRestart(false);
                    break;
                }
                // A denied or failed licence check still launches the app rather than blocking the
                // player.
                case MkOBBStatus.LicenseDontAllow:
                {
                    log.Warn("LicenseDontAllow? Attempt launch");
                    LaunchAppAndDispose();
                    break;
                }
                // Retry and the error statuses wait on the user: no launch, just a message and the
                // Restart button.
                case MkOBBStatus.LicenseRetry:
                {
                    SetStatusString(StatusUILicenseRetry);
                    ShowButtonRestart(true);
                    break;
                }
                case MkOBBStatus.ErrorLicense:
                {
                    log.Error("ErrorLicense? Attempt launch");
                    LaunchAppAndDispose();
                    break;
                }
                
                // Download
                case MkOBBStatus.DownloadRequired:
                {
                    // startDownload is issued on each frame while the status stays
                    // DownloadRequired.
                    javaMkOBBDownloader.Call(MethodStartDownload);
                    SetStatusStringDownloading();
                    ShowButtonRestart(false);
                    break;
                }
                case MkOBBStatus.Downloading:
                {
                    SetStatusStringDownloading();
                    ShowButtonRestart(false);
                    break;
                }
                
                // Errors
                case MkOBBStatus.ErrorExternalStorageNotMounted:
                {
                    SetStatusString(StatusUIErrorExternalStorageNotMounted);
                    ShowButtonRestart(true);
                    break;
                }
                case MkOBBStatus.ErrorDownloadNetwork:
                {
                    SetStatusString(StatusUIErrorDownloadNetwork);
                    ShowButtonRestart(true);
                    break;
                }
                case MkOBBStatus.ErrorDownloadWriteFile:
                {
                    SetStatusString(StatusUIErrorDownloadWriteFile);
                    ShowButtonRestart(true);
                    break;
                }
                
                // Ok
                case MkOBBStatus.Ok:
                {
                    LaunchAppAndDispose();
                    break;
                }
                case MkOBBStatus.OkMainUpdated:
                {
                    // The scene is not loaded here; the screen keeps its last text until Java
                    // restarts the app.
                    if (RestartOnMainObbDownload)
                    {
                        javaMkOBBDownloader.Call(MethodRestartApp);
                    }
                    break;
                }
                // Any status value with no member here launches the app.
                default:
                {
                    log.Error("Update unknown status ", status);
                    LaunchAppAndDispose();
                    break;
                }
            }
        }
        catch (System.Exception e)
        {
            log.Error("Update threw ", e);
            LaunchAppAndDispose();
        }
    }

    /// <summary>
    /// The field is cleared in finally, so it ends null whether or not the Java dispose call
    /// succeeds, and later calls skip it.
    /// </summary>
    private void Dispose()
    {
        if (javaMkOBBDownloader != null)
        {
            try
            {
                log.Debug("Dispose javaMkOBBDownloader");
                javaMkOBBDownloader.Call(MethodDispose);
            }
            catch (System.Exception)
            {
                // Don't crash at this point, the Java object might have been destroyed already.
            }
            finally
            {
                javaMkOBBDownloader = null;
            }
        }
    }

    /// <summary>
    /// Releases the Java object if this component is destroyed without having launched; after a
    /// launch Dispose has already cleared it.
    /// </summary>
    void OnDestroy()
    {
        Dispose();
    }
}
