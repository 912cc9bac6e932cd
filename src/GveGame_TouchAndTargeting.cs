using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Mk.Common;
using Mk.Common.Gamecore;

/// <summary>
/// Input, camera and targeting state machine of the battle: UpdateHandleUserInput (GveGame_Input.cs)
/// switches on currentUIMode each frame and calls the UI… steps below, which change the mode, pan
/// and zoom the camera, select units and aim abilities. Every mode has a Targeting twin that is
/// used while an ability button is aiming; the twin keeps the aim through pans and flings.
/// </summary>
public partial class GveGame : IMkAIGameState
{
    /// <summary>
    /// Screen DPI used when the device reports none.
    /// </summary>
    private const float DefaultScreenDPI = 160f;

    /// <summary>
    /// Fling speed lost per second, in inches per second.
    /// </summary>
    private const float FlingDecelerationInches = 10f;

    /// <summary>
    /// The manual camera that pans follow, a clone of the view at the start of the pan.
    /// </summary>
    private GveCamera.GveCameraPinchZoom panCamera;

    private UIMode currentUIMode
    {
        get { return _currentUIMode; }
        set
        {
            if (VerboseTouch && _currentUIMode != value)
            {
                log.Debug("currentUIMode ", _currentUIMode, " -> ", value);
            }
            _currentUIMode = value;
        }
    }

    private static bool IsModeTargeting(UIMode mode)
    {
        switch (mode)
        {
            case UIMode.TargetingIdle:
            case UIMode.TargetingFling:
            case UIMode.TargetingTouch1:
            case UIMode.TargetingPan:
            case UIMode.TargetingZoom:
                return true;
            default:
                return false;
        }
    }

    private Vector2 MousePosition2D
    {
        get { return new Vector2(Input.mousePosition.x, Input.mousePosition.y); }
    }

    private static float GetScreenDPI()
    {
        return Screen.dpi != 0 ? Screen.dpi : DefaultScreenDPI;
    }

    private static bool IsPointerOverUIObject()
    {
        var eventData = new PointerEventData(EventSystem.current);
        eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        return results.Count > 0;
    }

    #region Targeting

    /// <summary>
    /// The ability button starts aiming; a previous aim is ended first.
    /// </summary>
    public void UITargetingStart(GveUI_AttackButton attackButton, MkAttackTargetType targetType)
    {
        if (targetingAttackButton != null)
        {
            UITargetingEnd();
        }
        log.Debug("UITargetingStart ", attackButton.Attack, " ", targetType);
        targetingAttackButton = attackButton;
        uiTargeting.UITargetingStart(attackButton.Character, attackButton.Attack);
        currentUIMode = UIMode.TargetingIdle;
    }

    /// <summary>
    /// Ends the aim: a pan or fling goes on without it, anything else returns to Idle.
    /// </summary>
    private void UITargetingEnd()
    {
        uiTargeting.UITargetingEnd();
        activityButtonHandler.TrackingEnd();
        targetingAttackButton = null;
        currentUIMode = currentUIMode == UIMode.TargetingPan ? UIMode.Pan
            : currentUIMode == UIMode.TargetingFling ? UIMode.Fling : UIMode.Idle;
    }

    /// <summary>
    /// Aims at the terrain under the pointer. Returns whether there is an aim point, this frame's
    /// or an earlier one of this aim.
    /// </summary>
    private bool UIDoTargetingDrag()
    {
        Vector3 hitPoint = Vector3.zero;
        MkVector2 gridCoords = MkVector2.zero;
        if (RayCastTerrain(ref hitPoint, ref gridCoords))
        {
            uiTargeting.SetTargetingUITouchPosition(new Vector3(hitPoint.x, 0, hitPoint.z));
        }
        return uiTargeting.IsTouchPositionSet;
    }

    /// <summary>
    /// Sends the ability of the button to the game: at a target unit, or at a grid position or
    /// direction. The ability stays locked for cast until the model casts it and reports the
    /// count sent here as the ability's UIStateCount (see GveCharacter.IsAbilityLockedForCast).
    /// </summary>
    public void TriggerAbility(GveUI_AttackButton attackButton, MkCharacter target, MkVector2 gridPositionOrDirection)
    {
        GveCharacter caster = attackButton.Character;
        int uiStateCount = caster.SetAbilityLockedForCast(attackButton.Attack);
        game.SendAbility(caster.Character, attackButton.Attack, target, gridPositionOrDirection, uiStateCount);
    }

    #endregion Targeting

    #region Touch and pan

    private void UIGoToIdle()
    {
        currentUIMode = IsModeTargeting(currentUIMode) ? UIMode.TargetingIdle : UIMode.Idle;
    }

    /// <summary>
    /// A press on the UI is left to the UI; while aiming it does not end the aim.
    /// </summary>
    private void UIStartMouseDown()
    {
        bool isTargeting = IsModeTargeting(currentUIMode);
        startMouseDownPosition = MousePosition2D;
        tStartMouseDown = MkUtil.TimeElapsedMs;
        if (IsPointerOverUIObject())
        {
            currentUIMode = isTargeting ? UIMode.TargetingIdle : UIMode.UI;
        }
        else if (isModeSweepSelectUnits)
        {
            currentUIMode = UIMode.SweepSelectTouch1;
        }
        else
        {
            mouseVelocitySample.Clear();
            UIAddMouseVelocitySample();
            currentUIMode = isTargeting ? UIMode.TargetingTouch1 : UIMode.Touch1;
            if (isTargeting)
            {
                UIDoTargetingDrag();
            }
        }
    }

    private void UIAddMouseVelocitySample()
    {
        mouseVelocitySample.AddSample(MousePosition2D, MkUtil.TimeElapsedMs);
    }

    /// <summary>
    /// A manual camera cloned from the current camera, or from a unit's camera when the current
    /// one is not a pinch-zoom camera (the all-units camera, a fixed one).
    /// </summary>
    private GveCamera.GveCameraPinchZoom CloneCurrentCamera()
    {
        var current = trackCamera.GetCurrentCamera() as GveCamera.GveCameraPinchZoom;
        if (current == null)
        {
            current = (GveCamera.GveCameraPinchZoom)(selectedUnits.Count > 0 ? selectedUnits[0] : thisTeamUnits[0]).UnitCamera;
        }
        return current.CloneManualCamera();
    }

    /// <summary>
    /// Makes the pan camera current, cloning the view unless the pan camera still is.
    /// </summary>
    private void UIStartPan()
    {
        if (panCamera == null || panCamera.IsDestroyed || trackCamera.GetCurrentCamera() != panCamera)
        {
            panCamera = CloneCurrentCamera();
            trackCamera.CutToCamera(panCamera);
        }
        priorMousePositionPan = MousePosition2D;
        currentUIMode = IsModeTargeting(currentUIMode) ? UIMode.TargetingPan : UIMode.Pan;
    }

    private void UIResumePan()
    {
        UIStartPan();
        mouseVelocitySample.Clear();
    }

    /// <summary>
    /// The view follows the finger: a drag of a screen height moves it by twice the camera range.
    /// </summary>
    private void UIDoPan()
    {
        Vector2 mousePosition = MousePosition2D;
        panCamera.AdjustPan((mousePosition - priorMousePositionPan) * (1f / Screen.height));
        priorMousePositionPan = mousePosition;
        UIAddMouseVelocitySample();
    }

    /// <summary>
    /// A release is a fling when the finger moved at least MinFlingThresholdInches over the last
    /// VelocitySamplePreferredDurationMs; the release speed is kept for the fling.
    /// </summary>
    private bool UIEndTouchIsFling()
    {
        UIAddMouseVelocitySample();
        Vector2 velocity = mouseVelocitySample.GetVelocity(MkUtil.TimeElapsedMs, VelocitySampleMinDurationMs, VelocitySamplePreferredDurationMs);
        float minVelocity = MinFlingThresholdInches * GetScreenDPI() * 1000f / VelocitySamplePreferredDurationMs;
        bool isFling = velocity.magnitude >= minVelocity;
        panDeltaVelocity = isFling ? velocity : Vector2.zero;
        return isFling;
    }

    private void UIGoToFling()
    {
        UIStartPan();
        tPriorPositionPanFling = MkUtil.TimeElapsedMs;
        currentUIMode = IsModeTargeting(currentUIMode) ? UIMode.TargetingFling : UIMode.Fling;
    }

    /// <summary>
    /// Moves the view on at the fling speed, which slows by FlingDecelerationInches per second.
    /// Returns true once the fling has stopped or reached the edge of the pan area.
    /// </summary>
    private bool UIDoPanFling()
    {
        if (panCamera == null || panCamera.IsDestroyed)
        {
            return true;
        }
        long tNow = MkUtil.TimeElapsedMs;
        float dt = (tNow - tPriorPositionPanFling) * 0.001f;
        tPriorPositionPanFling = tNow;
        bool clipped = panCamera.AdjustPan(panDeltaVelocity * (dt / Screen.height));
        float speed = panDeltaVelocity.magnitude;
        float newSpeed = Mathf.Max(speed - FlingDecelerationInches * GetScreenDPI() * dt, 0);
        panDeltaVelocity = newSpeed > 0 ? panDeltaVelocity * (newSpeed / speed) : Vector2.zero;
        return clipped || newSpeed == 0;
    }

    /// <summary>
    /// One notch of the wheel (0.1) zooms a tenth of the way; up zooms in.
    /// </summary>
    private void UIDoScrollWheelZoom(float scrollWheel)
    {
        GveCamera.GveCameraPinchZoom.AdjustMasterZoom(-scrollWheel);
    }

    private void UIGoToMultiTouch()
    {
        currentUIMode = UIMode.MultiTouch;
    }

    #endregion Touch and pan

    #region Two fingers: select rectangle or pinch zoom

    /// <summary>
    /// With a second finger down, the pointer spans a rectangle, from where it went down to where
    /// it is, that selects this team's units in it; or, without MultiTouchUnitSweepSelect, its
    /// distance from where it went down sets the zoom.
    /// </summary>
    private void UIStartTouchSelectRect()
    {
        sweepRectTouch0 = startMouseDownPosition;
        sweepRectTouch1 = MousePosition2D;
        if (MultiTouchUnitSweepSelect)
        {
            sweepSelectImage.SetActive(true);
            currentUIMode = UIMode.SelectRect;
        }
        else
        {
            startPinchZoomSeparation = (sweepRectTouch1 - sweepRectTouch0).magnitude;
            startPinchZoomZoom = GveCamera.GveCameraPinchZoom.GetCurrentZoom();
            currentUIMode = UIMode.Zoom;
        }
    }

    private void UIDoSelectRect()
    {
        sweepRectTouch1 = MousePosition2D;
    }

    /// <summary>
    /// Moving away from the press by a screen height zooms all the way in.
    /// </summary>
    private void UIDoPinchZoom()
    {
        float separation = (MousePosition2D - startMouseDownPosition).magnitude;
        GveCamera.GveCameraPinchZoom.SetMasterZoom(Mathf.Clamp01(startPinchZoomZoom - (separation - startPinchZoomSeparation) / Screen.height));
    }

    private void UIStartSweepDrag()
    {
        sweepRectTouch0 = startMouseDownPosition;
        sweepRectTouch1 = MousePosition2D;
        sweepSelectImage.SetActive(true);
        currentUIMode = UIMode.SweepSelectDrag;
    }

    private void UIDoSweepDrag()
    {
        sweepRectTouch1 = MousePosition2D;
    }

    /// <summary>
    /// An empty rectangle keeps the selection.
    /// </summary>
    private void UISweepSelectUpdateSelectedUnits()
    {
        List<GveCharacter> units = FindUnitsInRect(thisTeamUnits, sweepRectTouch0, sweepRectTouch1);
        if (units.Count > 0 && !IsTutorialDisableUnitSelect)
        {
            SetSelectedUnits(units);
        }
    }

    private void UIEndSweepSelect()
    {
        sweepSelectImage.SetActive(false);
    }

    #endregion Two fingers: select rectangle or pinch zoom

    #region Minimap

    /// <summary>
    /// A press on the minimap turns the view to that point of the map.
    /// </summary>
    public void UIMapPanStart(MkVector2 gridPosition)
    {
        panCamera = CloneCurrentCamera();
        panCamera.SetLookAtPosition(AStar.GridToWorld(gridPosition));
        trackCamera.BlendToCamera(panCamera, CameraBlendTimeStartMiniMapPan, MkEase.EaseStyle.Cubic);
    }

    /// <summary>
    /// Dragging on the minimap moves the view with it, up to the release (isEnd).
    /// </summary>
    public void UIMapPanUpdate(MkVector2 gridPosition, bool isEnd)
    {
        if (VerboseTouch)
        {
            log.Debug("UIMapPanUpdate ", gridPosition, " isEnd ", isEnd);
        }
        panCamera.SetLookAtPosition(AStar.GridToWorld(gridPosition));
    }

    #endregion Minimap

    #region Per-frame camera and UI refresh

    /// <summary>
    /// Indicators grow from MinTargetingIndicatorZoom zoomed in to MaxTargetingIndicatorZoom
    /// zoomed out.
    /// </summary>
    private void UIUpdateIndicatorGlobalZoom()
    {
        GlobalCameraZoom = GveCamera.GveCameraPinchZoom.GetCurrentZoom();
        IndicatorGlobalZoom = Mathf.Lerp(MinTargetingIndicatorZoom, MaxTargetingIndicatorZoom, GlobalCameraZoom);
    }

    /// <summary>
    /// A touch may miss a unit by HitTestScreenTouchErrorInches on screen, in world units at the
    /// current view.
    /// </summary>
    private void UIUpdateHitTestGlobalZoom()
    {
        GlobalHitTestTouchErrorRadius = VerticalFOVMeters / Screen.height * GetScreenDPI() * HitTestScreenTouchErrorInches;
    }

    private void UpdateCameras(long tRender)
    {
        trackCamera.UpdateAllCameras();
        GveCamera.GveCam current = trackCamera.GetCurrentCamera();
        if (current != null)
        {
            VerticalFOVMeters = current.VerticalFOVMeters;
        }
    }

    /// <summary>
    /// Refreshes the battle UI from the units' snapshots, once all units are in the game.
    /// </summary>
    private void UpdateRefreshUI(long tRender)
    {
        if (!CharactersAreReady)
        {
            return;
        }
        foreach (GveUI_UnitButton unitButton in unitButtons)
        {
            unitButton.UpdateRefreshUI(tRender);
        }
        foreach (GveUI_UnitMarkerWorld unitMarker in unitMarkers)
        {
            unitMarker.UpdateRefreshUI(tRender);
        }
        foreach (GveUI_AttackButton abilityButton in abilityButtons)
        {
            abilityButton.UpdateRefreshUI(tRender);
        }
        miniMap.UpdateRefreshUI(tRender, !unitStatDialog.IsVisible);
        stashInventory.UpdateRefreshUI(tRender);
    }

    #endregion Per-frame camera and UI refresh
}
