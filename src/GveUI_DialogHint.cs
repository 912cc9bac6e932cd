using System;
using System.Collections.Generic;
using Mk.Common;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows tutorial and help hints (GveHint) one at a time in Panel/PanelDialogHint, on top of the
/// dialog context's canvas: its child PanelHint (TextHint, TextButtonOK) shows while a hint does. A triggered hint waits its turn, shows,
/// and closes when its isDone condition holds, when the player clicks OK, Skip or the overlay, or
/// when it auto-closes; then its onDone runs. How often a hint may show comes from MkHints.
/// </summary>
public class GveUI_DialogHint : MonoBehaviour
{
    private static readonly MkLog log = new MkLog(typeof(GveUI_DialogHint));

    private class PendingHint
    {
        public GveHint Hint;
        public Func<bool> IsDone;
        public Action OnDone;
    }

    private readonly List<PendingHint> pending = new List<PendingHint>();
    private PendingHint current;
    private long tShown;
    private GameObject panelHint;
    private Text textHint;
    private GveUI_TextButton buttonOK;

    public static GveUI_DialogHint Create(GveUI_Dialog.Context dialogContext)
    {
        var instance = GveGameController.GetUIInstance("Panel/PanelDialogHint");
        instance.transform.SetParent(dialogContext.TopCanvas.transform, false);
        var dialogHint = instance.AddComponent<GveUI_DialogHint>();
        dialogHint.panelHint = GveUtil.FindGameObject(instance, "PanelHint");
        dialogHint.textHint = GveUtil.FindComponent<Text>(dialogHint.panelHint, "TextHint");
        dialogHint.buttonOK = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(dialogHint.panelHint, "TextButtonOK"), dialogHint.OnClickClose, null);
        GveUI_OnClick.Add(dialogHint.panelHint, dialogHint.OnClickOverlay);
        dialogHint.panelHint.SetActive(false);
        return dialogHint;
    }

    public bool TriggerHint(GveHint hint, Action onDone)
    {
        return TriggerHint(hint, null, null, onDone);
    }

    public bool TriggerHint(GveHint hint, Func<bool> isDone, Action onDone)
    {
        return TriggerHint(hint, null, isDone, onDone);
    }

    /// <summary>
    /// Returns true when the hint is queued; false when it is already queued or showing, when it
    /// has been shown its maximum number of times or too recently, or when it is a debug hint. The
    /// highlight target names the control the hint is about; it is not drawn.
    /// </summary>
    public bool TriggerHint(GveHint hint, object highlight, Func<bool> isDone, Action onDone = null)
    {
        if (hint.IsDebug || (current != null && current.Hint == hint) || pending.Exists(x => x.Hint == hint))
        {
            return false;
        }
        MkDbHint dbHint = MkHints.Get(hint.Tag);
        if (dbHint.NShown >= hint.MaxNShows || hint.MinTNextShow(dbHint) > MkLogin.GetServerTNow())
        {
            return false;
        }
        log.Debug("TriggerHint ", hint);
        pending.Add(new PendingHint { Hint = hint, IsDone = isDone, OnDone = onDone });
        return true;
    }

    public bool TriggerHintIfNoneShown(GveHint hint, Func<bool> isDone)
    {
        return TriggerHintIfNoneShown(hint, null, isDone);
    }

    public bool TriggerHintIfNoneShown(GveHint hint, object highlight, Func<bool> isDone, Action onDone = null)
    {
        return current == null && pending.Count == 0 && TriggerHint(hint, highlight, isDone, onDone);
    }

    private void Update()
    {
        if (current == null)
        {
            if (pending.Count > 0)
            {
                current = pending[0];
                pending.RemoveAt(0);
                // A hint whose condition already holds has nothing left to say and is not shown.
                if (current.IsDone != null && current.IsDone())
                {
                    Close();
                }
                else
                {
                    Show();
                }
            }
        }
        else if ((current.IsDone != null && current.IsDone()) ||
            (current.Hint.IsAutoClose && MkUtil.TimeElapsedMs - tShown > current.Hint.AutoCloseSeconds * 1000L))
        {
            Close();
        }
    }

    private void Show()
    {
        GveHint hint = current.Hint;
        textHint.text = hint.Text.V;
        buttonOK.gameObject.SetActive(hint.ShowOK || hint.ShowSkip);
        buttonOK.SetText(hint.ShowOK ? Mks.OK : Mks.Skip);
        tShown = MkUtil.TimeElapsedMs;
        MkHints.Shown(hint.Tag, MkLogin.GetServerTNow());
        panelHint.SetActive(true);
    }

    private void Close()
    {
        panelHint.SetActive(false);
        Action onDone = current.OnDone;
        current = null;
        if (onDone != null)
        {
            onDone();
        }
    }

    private void OnClickClose()
    {
        if (current != null)
        {
            Close();
        }
    }

    private void OnClickOverlay()
    {
        if (current != null && current.Hint.IsOverlay)
        {
            Close();
        }
    }
}
