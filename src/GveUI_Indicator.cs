using System;
using Mk.Common;
using Mk.Common.Gamecore;
using UnityEngine;

public class GveUI_Indicator : MonoBehaviour
{
    // ReSharper disable once InconsistentNaming
    protected const float MaxMapRange = 270.0f;

    private static readonly MkLog log = new MkLog(typeof (GveUI_Indicator));

    private bool enableChildren = true;


    //
    // Create the pre-canned indicators from the UI Indicators prefabs.
    //
    // With a second generic instance creator for ad-hoc circles, see GveUI_Mesh/CreateCircle.

    public static GveUI_Circle CreateUICircleGreen(GameObject parent, String name)
    {
        var indicator = GveGameController.GetUIInstance("Indicators/UICircleGreen");
        indicator.transform.SetParent(parent.transform, false);
        indicator.name = name;

        var circle = indicator.AddComponent<GveUI_Circle>();
        circle.Init(false);
        return circle;
    }

    public static GveUI_Circle CreateUICircleRed(GameObject parent, String name)
    {
        var indicator = GveGameController.GetUIInstance("Indicators/UICircleRed");
        indicator.transform.SetParent(parent.transform, false);
        indicator.name = name;

        var circle = indicator.AddComponent<GveUI_Circle>();
        circle.Init(false);
        return circle;
    }

    /// <summary>The template doesn't have a UICircle in it.
    /// This method allocates its own UICircle under the indicator, and sets up everything.
    /// </summary>
    /// <param name="parent">parent for indicator placement</param>
    /// <param name="name">name for indicator object</param>
    /// <param name="radius">how to scale it when shown</param>
    /// <param name="innerRadiusFraction">passed to the UICircle meshness, control dash density</param>
    /// <returns>the dashed indictor</returns>
    public static GameObject CreateUICircleDashed(GameObject parent, String name, float radius,
        float innerRadiusFraction)
    {
        var indicator = GveGameController.GetUIInstance("Indicators/UICircleDashed");
        indicator.transform.SetParent(parent.transform, false);
        indicator.name = name;

        var m = indicator.GetComponent<MeshFilter>();
        var mesh = new Mesh();
        mesh.name = "UICircle";
        m.mesh = mesh;

        // These get an inner ring to get the dashed look
        /* Larger circles look much better with a dashed mesh */
        var uiCircle = GveUI_Mesh.CreateCircle(null, mesh, Vector3.zero, radius, 16, true, true, false, true,
            innerRadiusFraction);
        return indicator;
    }

    /// <summary>Unlike placement circles, we keep this one alive and make it indicate movability rather than size-1=filled in.</summary>
    /// <param name="parent"></param>
    /// <param name="name"></param>
    /// <param name="unitToFollow"></param>
    /// <param name="adjustGlobalScale"></param>
    /// <returns></returns>
    public static GveUI_TargetSpinner CreateUnitTargetSpinner(GameObject parent, String name, GveCharacter unitToFollow,
        float adjustGlobalScale)
    {
        var indicator = new GameObject(name);
        indicator.transform.SetParent(parent.transform, false);
        var spinner = indicator.AddComponent<GveUI_TargetSpinner>();
        spinner.Init();

        // Without a unit to follow, the spinner is scaled once here and stays put
        if (unitToFollow != null)
        {
            spinner.Init(true, true, adjustGlobalScale, unitToFollow);
        }
        else
        {
            spinner.Init(false, false, 0f, null);
            // Y stays 1 because the ring lies flat in the XZ plane.
            spinner.transform.localScale = new Vector3(adjustGlobalScale, 1f, adjustGlobalScale);
        }

        return spinner;
    }

    /// <summary>
    /// Make an arrow.
    /// For sticky command mode
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static GveUI_Arrow CreateUIArrow(GameObject parent, String name)
    {
        var indicator = GveGameController.GetUIInstance("Indicators/UIArrow");
        indicator.transform.SetParent(parent.transform, false);
        indicator.name = name;
        var uiArrow = indicator.AddComponent<GveUI_Arrow>();
        return uiArrow;
    }

    private void Awake()
    {
        OnAwake();
    }


    /// <summary>
    /// called from a passthrough from unity-specifc Awake.
    /// </summary>
    protected virtual void OnAwake()
    {
    }

    //
    // Optional calls to configure centralized behaviours on built indicators

    private bool IsHiddenByUntargetableInvisibleFOW;
    private bool IsScaledByGlobalScale;
    private float AdjustGlobalScale;
    private GveCharacter UnitToFollow;

    public void Init(bool IsHiddenByUntargetableInvisibleFOW, bool IsScaledByGlobalScale, float AdjustGlobalScale,
        GveCharacter UnitToFollow)
    {
        this.IsHiddenByUntargetableInvisibleFOW = IsHiddenByUntargetableInvisibleFOW;
        this.IsScaledByGlobalScale = IsScaledByGlobalScale;
        this.AdjustGlobalScale = AdjustGlobalScale;
        this.UnitToFollow = UnitToFollow;
    }


    public void SetUnitToFollow(GveCharacter UnitToFollow)
    {
        this.UnitToFollow = UnitToFollow;
    }

    private void LateUpdate()
    {
        // Hidden when the followed unit is not rendered, or is untargetable or invisible
        var hiddenByFOW = IsHiddenByUntargetableInvisibleFOW &&
                          (!UnitToFollow.IsRendered || UnitToFollow.StatSnapshot.IsConditionSet(
                              MkSpecialConditionFlags.UNTARGETABLE | MkSpecialConditionFlags.Invisible));

        // Only a change of state toggles children, so per-frame calls cost nothing.
        SetEnableRendering(!hiddenByFOW);

        if (IsScaledByGlobalScale)
        {
            // Rescaled every frame, so changes to the global zoom reach indicators already shown.
            var globalScale = AdjustGlobalScale*GveGame.IndicatorGlobalZoom;
            transform.localScale = new Vector3(globalScale, 1.0f, globalScale);
        }

        if (UnitToFollow != null)
        {
            transform.position = UnitToFollow.GetIndicatorPlanePoint();
        }

        OnLateUpdate(hiddenByFOW);
    }

    protected virtual void OnLateUpdate(bool hidden)
    {
    }


    /// <summary>
    /// Activates or deactivates all children when the state changes.
    /// </summary>
    /// <param name="enabled"></param>
    private void SetEnableRendering(bool enabled)
    {
        if (enabled != enableChildren)
        {
            enableChildren = enabled;
            // This covers every direct child, so ring children follow the hidden state as well.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(enabled);
            }
        }
    }
}
