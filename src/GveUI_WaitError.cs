/*
 * Shows a modal overlay while server requests are pending, then hides it or switches it to an
 * error view once they all finish. Callers get one observer per request from RegisterObserver,
 * which adds it to a shared list and shows the wait cursor. The observer's OnResult records its
 * final status once and notifies the dialog, which only logs consistency checks. Each frame,
 * Update scans the list under the same lock and makes all display and clearing decisions. Create
 * must build the component, because Init looks up the child panels that the mode methods use.
 */
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Server;
using Mk.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Generic "please wait" / "server error" overlay.
///
/// Client calls the RegisterObserver method to register a server request.
/// The panel foreground becomes active to indicate an outstanding server
/// request.
///
/// Each returned WaitErrorObserver responds to exactly one request.
///
/// When one or more requests are outstanding, the dialog is active.
///
/// After all requests respond OK, the dialog is hidden.
/// If a response was an error, the error panel is shown.
///
/// This implementation limits the lifetime of outstanding requests to
/// MasterTimeoutMs.
/// </summary>
public class GveUI_WaitError : MonoBehaviour, IMkServerObserver {
    /// <summary>
    /// Five minutes. Update compares it against the age of the youngest still-pending request, not
    /// the oldest.
    /// </summary>
    private const long MasterTimeoutMs = 300000;
    private GameObject PanelError;
    private GameObject PanelWaitCursor;

    private readonly MkAtomicInt listenerCount = new MkAtomicInt(0);

    private static readonly MkLog log = new MkLog(typeof(GveUI_WaitError));

    /// <summary>
    /// Holds one request's status, which starts as REQUEST and is set to a final value at most
    /// once.
    /// </summary>
    public class WaitErrorObserver : IMkServerObserverRequest {
        private readonly GveUI_WaitError waitErrorDialog;
        public readonly string dbgName;
        public readonly long TCreate;

        public WaitErrorObserver(GveUI_WaitError waitErrorDialog, string dbgName) {
            this.waitErrorDialog = waitErrorDialog;
            this.dbgName = dbgName;
            this.TCreate = MkUtil.TimeElapsedMs;
            this.Status = MkServerStatus.REQUEST;
        }

        public MkServerStatus Status { get; private set; }

        /// <summary>
        /// The lock makes the first reported status win, so a duplicate response cannot turn an
        /// error into OK. Exceptions are logged instead of propagating into the caller's response
        /// path.
        /// </summary>
        public void OnResult(MkServerStatus status) {
            try {
                lock (this) {
                    if (Status != MkServerStatus.REQUEST) {
                        log.Error("OnResult Status already set ", Status, " ignore extra call ", status);
                        return;
                    }
                    this.Status = status;
                }

                // This call is made after the observer's lock is released, so that lock is never
                // held while the dialog's list lock is taken.
                waitErrorDialog.OnResult(this);
            }
            catch (Exception e) {
                log.Error("OnResult caught ", e);
            }
        }

        public override string ToString() {
            // For example, a name of "login" with an OK status gives "login: OK".
            return (dbgName != null ? dbgName + ": " : string.Empty) + Status;
        }
    }

    // Use a list to indicate the order in which observers were created.
    private readonly List<WaitErrorObserver> outstandingObservers = new List<WaitErrorObserver>();

    /// <summary>
    /// Builds the overlay under the given parent and initialises it. Calling AddComponent directly
    /// would skip Init and leave the panel fields null.
    /// </summary>
    public static GveUI_WaitError Create(GameObject parent) {
        GameObject wc = GveGameController.GetUIInstance("Panel/PanelWaitError");
        wc.transform.SetParent(parent.transform, false);
        GveUI_WaitError t = wc.AddComponent<GveUI_WaitError>();
        t.Init();
        return t;
    }

    private void Init() {
        PanelError = this.gameObject.FindChild("PanelError");
        PanelWaitCursor = GveUI_Login.SpinWaitCursor.FindAndInit(this.gameObject);

        // The overlay starts hidden until the first RegisterObserver call.
        this.gameObject.SetActive(false);
    }

    public IMkServerObserverRequest RegisterObserver(string dbgName = null) {
        // Adding the observer and switching to wait mode happen under the same lock that Update
        // holds. This keeps a frame from clearing the list between the two steps.
        lock (outstandingObservers) {
            WaitErrorObserver observer = new WaitErrorObserver(this, dbgName);
            outstandingObservers.Add(observer);
            log.Debug("RegisterObserver ", observer);

            SetModeWaiting();
            return observer;
        }
    }

    private void SetModeWaiting() {
        log.Debug("SetModeWaiting");
        this.gameObject.SetActive(true);
        PanelError.SetActive(false);
        PanelWaitCursor.SetActive(true);
    }

    /// <summary>
    /// The status is only logged; the error panel looks the same for every failure.
    /// </summary>
    private void SetModeError(MkServerStatus error) {
        log.Debug("SetModeError ", error);
        this.gameObject.SetActive(true);
        PanelError.SetActive(true);
        PanelWaitCursor.SetActive(false);
    }

    private void Hide() {
        log.Debug("Hide");
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only diagnostic. An observer missing from the list usually means Update already cleared it,
    /// for example after a timeout, before this late response arrived.
    /// </summary>
    private void OnResult(WaitErrorObserver observer) {
        lock (outstandingObservers) {
            log.Debug("OnResult ", observer, " active ", outstandingObservers.Join(", ", true));
            if (!outstandingObservers.Contains(observer)) {
                log.Error("OnResult ", observer, " is not active ", outstandingObservers.Join(", ", true));
            }
            if (!this.gameObject.activeSelf) {
                log.Error("OnResult ", observer, " panel is not active; stale request?");
            }
        }
    }

    private void Update() {
        lock (outstandingObservers) {
            if (outstandingObservers.Count == 0) {
                return;
            }
            int nWaiting = 0;
            MkServerStatus reportError = MkServerStatus.OK;
            // The starting value is large enough that any real request age replaces it.
            long minWaitDuration = 1000L * 60 * 60 * 24 * 365; // One year
            long now = MkUtil.TimeElapsedMs;
            foreach (var observer in outstandingObservers) {
                switch (observer.Status) {
                    case MkServerStatus.REQUEST:
                        ++nWaiting;
                        // Taking the minimum age gives the age of the most recently created
                        // pending request.
                        minWaitDuration = Math.Min(minWaitDuration, now - observer.TCreate);
                        break;
                    case MkServerStatus.OK:
                        break;
                    default:
                        // When several requests failed, the last error in creation order is the
                        // one reported.
                        reportError = observer.Status;
                        break;
                }
            }

            if (nWaiting == 0) {
                log.Debug("Update nWaiting == 0 ", outstandingObservers.Join(", ", true));
                // Once the list is cleared, any response arriving later is logged by OnResult as
                // not active.
                outstandingObservers.Clear();
                if (reportError == MkServerStatus.OK) {
                    Hide();
                }
                else {
                    SetModeError(reportError);
                }
            }
            else if (minWaitDuration > MasterTimeoutMs) {
                log.Error("Update minWaitDuration ", minWaitDuration, " > MasterTimeoutMs ", MasterTimeoutMs, "; force clear");
                outstandingObservers.Clear();
                SetModeError(MkServerStatus.TIMEOUT);
            }
        }
    }
}
