using Mk.Common;
using UnityEngine;

/// <summary>
/// The effect at a team's drop return point (Tech_Objects/DropReturn/DropReturnOrbN). Its children
/// are the effect: hidden at start, shown for EffectDurationMs each time a drop is returned.
/// </summary>
public class GveDropReturn : MonoBehaviour
{
    private const long EffectDurationMs = 2000;

    private long tEffectEnd = -1;

    public static GveDropReturn Init(GameObject returnOb)
    {
        var dropReturn = returnOb.AddComponent<GveDropReturn>();
        dropReturn.SetEffectActive(false);
        return dropReturn;
    }

    public void PlayDropReturnEffect()
    {
        // Turned off first, so an effect still showing starts over.
        SetEffectActive(false);
        SetEffectActive(true);
        tEffectEnd = MkUtil.TimeElapsedMs + EffectDurationMs;
    }

    private void Update()
    {
        if (tEffectEnd != -1 && MkUtil.TimeElapsedMs > tEffectEnd)
        {
            tEffectEnd = -1;
            SetEffectActive(false);
        }
    }

    private void SetEffectActive(bool active)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(active);
        }
    }
}
