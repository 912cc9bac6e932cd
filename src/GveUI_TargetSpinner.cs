using System;
using Mk.Common;
using Mk.Common.Gamecore;
using UnityEngine;

/// <summary>
/// Circle, maybe dashed. Follows the unit to follow when one is set.
/// Does other stuff in other similar subclasses.
/// </summary>
public class GveUI_Circle : GveUI_Indicator
{
    private const float MinRadius = 1f;

    private static readonly MkLog log = new MkLog(typeof (GveUI_Circle));
    public float Radius;
    private float currentRadius;

    // The UICircle indicator fixtures create the gameobject and the MeshFilter;
    // this script builds the circle mesh into it.

    public void Init(Boolean dashed)
    {
        var m = GetComponent<MeshFilter>();
        var mesh = new Mesh();
        mesh.name = "UICircle";
        m.mesh = mesh;

        if (dashed)
        {
            // These get an inner ring to get the dashed look

            /* Larger circles look much better with a dashed mesh */
            var uiCircle = GveUI_Mesh.CreateCircle(null, mesh, Vector3.zero, 1f, 20, true, true, false, true, 0.9f);
        }
        else
        {
            /* Drawing them as a solid looks fine for smaller circles */
            var uiCircle = GveUI_Mesh.CreateCircle(null, mesh, Vector3.zero, 1f, 40, true, true, true, false, 0f);
        }
    }

    protected override void OnLateUpdate(bool hidden)
    {
        // Writing the public Radius field, for example from the inspector, is applied on the next
        // LateUpdate.
        if (Radius != currentRadius)
        {
            SetRadius(Radius);
        }
    }

    public void SetRadius(float newRadius)
    {
        Radius = currentRadius = newRadius;
        // The stored Radius keeps the requested value; only the shown scale is clamped between 1
        // and MaxMapRange 270, so asking for 500 shows as 270.
        var clampedNewRadius = Mathf.Clamp(newRadius, MinRadius, MaxMapRange);
        transform.localScale = new Vector3(clampedNewRadius, 1.0f, clampedNewRadius);
    }
}

/// <summary>
/// Two-ring spinner dashies. Follows the unit to follow when one is set.
/// Does other stuff in other similar subclasses.
/// </summary>
public class GveUI_TargetSpinner : GveUI_Indicator
{
    private const float MinRadius = 1f;

    private static readonly MkLog log = new MkLog(typeof (GveUI_TargetSpinner));
    public float Radius;
    private float currentRadius;
    public bool EnableInnerRing = true;

    private GameObject circleOuter;
    private GameObject circleInner;

    // Builds two counter-rotating dashed rings under this object.

    public void Init()
    {
        // Both rings are dashed and spin opposite ways at 20 and 30 degrees per second about Y.
        circleOuter = CreateUICircleDashed(gameObject, "Outer", 1.000f, 0.87f);
        circleInner = CreateUICircleDashed(gameObject, "Inner", 0.850f, 0.84705882f);

        var rotOuter = circleOuter.gameObject.AddComponent<GveRotateThis>();
        var rotInner = circleInner.gameObject.AddComponent<GveRotateThis>();
        rotOuter.RotationSpeed = new Vector3(0f, 20f, 0f);
        rotInner.RotationSpeed = new Vector3(0f, -30f, 0f);
    }

    protected override void OnLateUpdate(bool hidden)
    {
        if (Radius != currentRadius)
        {
            SetRadius(Radius);
        }

        // The inner ring is also switched here, so ShowInnerRing(false) keeps it off even after
        // the base class activates all children.
        var enableInnerRing = EnableInnerRing && !hidden;
        if (enableInnerRing != circleInner.activeSelf)
        {
            circleInner.SetActive(enableInnerRing);
        }
    }

    public void SetRadius(float newRadius)
    {
        Radius = currentRadius = newRadius;
        var clampedNewRadius = Mathf.Clamp(newRadius, MinRadius, MaxMapRange);
        transform.localScale = new Vector3(clampedNewRadius, 1.0f, clampedNewRadius);
    }

    public void ShowInnerRing(bool innerRingEnabled)
    {
        EnableInnerRing = innerRingEnabled;
    }
}
