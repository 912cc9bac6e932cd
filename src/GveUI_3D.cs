using System.Collections.ObjectModel;
using Mk.Common;
using Mk.Common.Gve;
using UnityEngine;

/// <summary>
/// Placed by prefab on a UI element that shows a 3D model: its child Model holds the model, either
/// as built in the prefab or replaced by SetPrefab with an instance of UI/UI3D/&lt;name&gt;. Play
/// asks the model's Animator for a state and remembers what was asked and when.
/// </summary>
public class GveUI_3D : MonoBehaviour
{
    private static readonly MkLog log = new MkLog(typeof(GveUI_3D));

    private Animator animator;
    private ReadOnlyCollection<string> allStateNames;
    private long tPlay;

    public GameObject Model { get; private set; }

    public string PrefabName { get; private set; }

    public string RequestedPlayState { get; private set; }

    public void Init()
    {
        Model = GveUtil.FindChild(gameObject, "Model");
        animator = Model.GetComponent<Animator>();
    }

    /// <summary>
    /// allStateNames lists the states the prefab's Animator has, in its order; null for a prefab
    /// with no states.
    /// </summary>
    public void SetPrefab(string prefabName, ReadOnlyCollection<string> allStateNames)
    {
        GveUtil.DestroyChildren(Model.transform);
        var instance = GveGameController.GetUIInstance("UI3D/" + prefabName);
        instance.transform.SetParent(Model.transform, false);
        animator = instance.GetComponent<Animator>();
        PrefabName = prefabName;
        this.allStateNames = allStateNames;
        RequestedPlayState = null;
    }

    /// <summary>
    /// Asking again for the state already asked for changes nothing, so callers may ask every
    /// frame.
    /// </summary>
    public void Play(string state)
    {
        if (state == RequestedPlayState)
        {
            return;
        }
        if (allStateNames == null || !allStateNames.Contains(state))
        {
            log.Error("Play ", state, " not a state of ", PrefabName);
            return;
        }
        RequestedPlayState = state;
        tPlay = MkUtil.TimeElapsedMs;
        animator.Play(state);
    }

    public bool IsRequestedStateAnimDone()
    {
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        return info.IsName(RequestedPlayState) && info.normalizedTime >= 1f;
    }

    public long GetRequestedStatePlayTimeMs()
    {
        return MkUtil.TimeElapsedMs - tPlay;
    }
}
