/*
 * Draws a flat arrow in the world, made of a line piece and a head piece, that can also act as an
 * off-screen pointer. SetScale sizes both pieces from a width and length, and every late update
 * re-applies it when Width, Length or head visibility change. Once SetPointToIfOffScreen names a
 * target, each late update checks whether the target is outside a pixel border of the screen,
 * blinks the arrow only while it is, and moves it toward the matching screen edge on the ground
 * plane, rotated to face the target.
 */
using System;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using UnityEngine;

public class GveUI_Arrow : GveUI_Indicator
{
    private const float MinWidth = 1.0f;
    private const float MinLength = 3.0f;
    private const float ArrowHeadLengthScaleCutoff = 3.0f;
    private const float ArrowHeadLengthScaleFactor = 0.5f;
    private static readonly MkLog log = new MkLog(typeof(GveUI_Arrow));

    private GameObject ArrowLine;
    private GameObject ArrowHead;
    public bool ShowArrowHead = true;

    public bool IsOffScreen { get; private set; }

    public float Width;
    private float currentWidth;
    public float Length;
    private float currentLength;

    private Transform pointToIfOffScreen;
    private float pointToIfOffScreenBorderPixels;

    protected override void OnAwake()
    {
        ArrowLine = GveUtil.FindChild(gameObject, "ArrowLine");
        ArrowHead = GveUtil.FindChild(gameObject, "ArrowHead");
    }

    protected override void OnLateUpdate(bool hidden)
    {
        // The head is shown only when ShowArrowHead is set and the indicator is not hidden.
        bool headVisible = ShowArrowHead && !hidden;

        // Width and Length are public fields, so outside changes are caught here by comparing them
        // with the values SetScale last applied.
        if (Width != currentWidth || Length != currentLength || headVisible != ArrowHead.gameObject.activeSelf)
        {
            // SetScale stores its flag in ShowArrowHead, so the flag is saved and restored;
            // otherwise hiding the indicator for one frame would permanently clear ShowArrowHead.
            bool showArrowHead = ShowArrowHead;
            SetScale(headVisible, Width, Length);
            ShowArrowHead = showArrowHead;
        }

        if (pointToIfOffScreen != null)
        {
            // Without a main camera no screen position can be computed, so this frame's off-screen
            // handling is skipped.
            if (Camera.main == null)
            {
                return;
            }

            Vector3 toScreenPos = Camera.main.WorldToScreenPoint(pointToIfOffScreen.transform.position);
            float borderXLow = pointToIfOffScreenBorderPixels;
            float borderXHigh = Screen.width - pointToIfOffScreenBorderPixels;
            float borderYLow = pointToIfOffScreenBorderPixels;
            float borderYHigh = Screen.height - pointToIfOffScreenBorderPixels;
            // The target counts as off screen if it lies in the border band, not only fully
            // outside, so a border of 20 pixels flags positions with x below 20.
            IsOffScreen = toScreenPos.x < borderXLow || toScreenPos.x > borderXHigh || toScreenPos.y < borderYLow ||
                          toScreenPos.y > borderYHigh;

            // The remainder cycles over 600; values 210 to 599 show the arrow, so it is visible
            // 390 of every 600 and hidden the rest.
            bool blink = MkUtil.TimeElapsedMs % 600 > 209;
            ArrowLine.SetActive(IsOffScreen && blink);
            ArrowHead.SetActive(IsOffScreen && blink);

            if (IsOffScreen)
            {
                Ray centerRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
                // A horizontal plane at height zero stands in for the ground, and screen rays are
                // intersected with it.
                Plane groundPlane = new Plane(Vector3.up, 0.0f);

                float rayDistance;
                if (groundPlane.Raycast(centerRay, out rayDistance))
                {
                    Vector3 pointOnPlaneAtCenter = centerRay.GetPoint(rayDistance);

                    // cast rays at right/top screen bounds to see how much they are from the middle of the screen.  This lets us 
                    // determine the edge in u,v space
                    Ray rightEdgeRay = Camera.main.ViewportPointToRay(new Vector3(1, 0.5f, 0));
                    Ray topEdgeRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 1, 0));

                    // If an edge ray misses the plane, for example when looking above the horizon,
                    // a fixed offset of 7 is used for that axis.
                    float xErrorFactor = 7;
                    float yErrorFactor = 7;
                    if (groundPlane.Raycast(rightEdgeRay, out rayDistance))
                    {
                        // The arrow is placed at 30 percent of the ground distance from the screen
                        // center to the screen edge.
                        xErrorFactor = 0.3f * (pointOnPlaneAtCenter - rightEdgeRay.GetPoint(rayDistance)).magnitude;
                    }

                    if (groundPlane.Raycast(topEdgeRay, out rayDistance))
                    {
                        yErrorFactor = 0.3f * (pointOnPlaneAtCenter - topEdgeRay.GetPoint(rayDistance)).magnitude;
                    }

                    // Only the horizontal direction matters, so height is dropped before
                    // normalizing.
                    Vector3 LocalTarget = pointToIfOffScreen.transform.position - pointOnPlaneAtCenter;
                    LocalTarget.y = 0;
                    LocalTarget.Normalize();

                    Vector3 LocalTargetScaled = new Vector3(LocalTarget.x * xErrorFactor, 0,
                            LocalTarget.z * yErrorFactor);

                    Vector3 EdgePoint = pointOnPlaneAtCenter + LocalTargetScaled;
                    // Height 1 keeps the arrow slightly above the ground plane.
                    transform.position = new Vector3(EdgePoint.x, 1, EdgePoint.z);

                    float angle = MkUtil.rotationXZTo(Vector3.forward, LocalTarget);
                    transform.rotation = Quaternion.AngleAxis(angle, Vector3.down);
                }
                else
                {
                    log.Error("No groundplane intersect? ", groundPlane, " ", centerRay);
                }
            }
        }
    }

    public void SetPointToIfOffScreen(Transform target, float borderPixels)
    {
        // Setting a target switches this arrow into off-screen pointer mode for all following late
        // updates.
        pointToIfOffScreen = target;
        pointToIfOffScreenBorderPixels = borderPixels;

        // Treated as off screen until the next late update measures it.
        IsOffScreen = true;
    }

    /// <summary>
    /// Sizes the line and head and records the values so OnLateUpdate sees no pending change.
    /// </summary>
    public void SetScale(bool newShowArrowHead, float newWidth, float newLength)
    {
        Width = currentWidth = newWidth;
        Length = currentLength = newLength;
        ShowArrowHead = newShowArrowHead;

        float clampedWidth = Mathf.Clamp(newWidth, MinWidth, MaxMapRange);
        float clampedLength = Mathf.Clamp(newLength, MinLength, MaxMapRange);

        ArrowHead.gameObject.SetActive(ShowArrowHead);

        float headLength;
        if (ShowArrowHead)
        {
            //when we are very wide, the head grows less in length than in width
            float actualHeadImageWidth;
            if (clampedWidth > ArrowHeadLengthScaleCutoff)
            {
                // Example: width 5 gives 3 + 0.5 × 2 = 4, so the head is 5 wide and 4 deep.
                actualHeadImageWidth = ArrowHeadLengthScaleCutoff + ArrowHeadLengthScaleFactor *
                                       (clampedWidth - ArrowHeadLengthScaleCutoff);
            }
            else
            {
                actualHeadImageWidth = clampedWidth;
            }

            // With that head depth of 4 the head length is 5.32, so a length of 10 leaves a line
            // of 4.68.
            headLength = 1.33f * actualHeadImageWidth;
            ArrowHead.transform.localScale = new Vector3(clampedWidth, 1, actualHeadImageWidth);
        }
        else
        {
            headLength = 0;
        }

        // The line never shrinks below MinLength, so a short arrow can end up longer than the
        // requested length.
        float lineLength = Mathf.Max(clampedLength - headLength, MinLength);

        ArrowLine.transform.localScale = new Vector3(clampedWidth, 1, lineLength);
        // The head sits at the end of the line, so it moves whenever the line length changes.
        ArrowHead.transform.localPosition = new Vector3(0, 0, lineLength);
    }
}
