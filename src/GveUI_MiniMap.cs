using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Gamecore;
using System.Collections.ObjectModel;

/// <summary>
/// Display a minimap in the GveUI.
/// 
/// * Dragging the minimap sets the camera position.
/// </summary>
public class GveUI_MiniMap : MonoBehaviour,
        IPointerDownHandler, IPointerUpHandler, IDragHandler {

    public enum BasePosition : int {
        NotSet = 0,
        Left = 1,
        Right = 2
    }

    private enum UIMode : int {
        Idle,
        PointerDown,
        Drag,
        LongPressZoomIn,
        LongPressZoomOut,
        AutoZoomIn,
        AutoZoomOut
    }


    private static readonly MkLog log = new MkLog(typeof(GveUI_MiniMap));

    /// <summary>
    /// Gets a value indicating whether to use mouse wheel to zoom in and out.
    /// </summary>
    /// <value>
    ///   <c>true</c> if zoom is enabled; otherwise, <c>false</c>.
    /// </value>
    private const bool EnableZoom = false;
    
    /// <summary>
    /// Gets the duration of a single click in pointer up and down state change 
    /// </summary>
    /// <value>
    /// The long touch duration in ms.
    /// </value>
    private const long LongTouchDurationMs = 600;

    /// <summary>
    /// Gets the duration of a long press zoom in/out action
    /// </summary>
    /// <value>
    /// The t long press zoom duration ms.
    /// </value>
    private const long TLongPressZoomDurationMs = 1500;

    /// <summary>
    /// Gets the time to treat two single clicks as a double-click
    /// </summary>
    /// <value>
    /// The t automatic zoom duration ms.
    /// </value>
    private const long TAutoZoomDurationMs = 500;

    /// <summary>
    /// AutoZoomInMin
    /// still need zoom in, but not as much;
    /// to avoid always maxing zoom-in when only one cell away.
    /// </summary>
    private static readonly float AutoZoomInMin = Mathf.Lerp(0.0f, 1.0f, 0.49f);

    /// <summary>
    /// The drop window marker color
    /// </summary>
    private static readonly Color ColorGold = new Color(1.0f, 220.0f / 255.0f, 15.0f / 255.0f, 1.0f); // gold: 0xFFDC0FFF

    /// <summary>
    /// The depth offset for unit markers
    /// </summary>
    private const float UnitMarker_Z = 0.0f;

    /// <summary>
    /// The depth offset for drop window X markers
    /// </summary>
    private const float XMarker_Z = 1.0f;
    /// <summary>
    /// Midpoints of the four viewport edges; their ground hits bound the camera rectangle drawn on
    /// the minimap.
    /// </summary>
    private static readonly Vector3 viewportL = new Vector3(0.0f, 0.5f, 0.0f);
    private static readonly Vector3 viewportR = new Vector3(1.0f, 0.5f, 0.0f);
    private static readonly Vector3 viewportT = new Vector3(0.5f, 1.0f, 0.0f);
    private static readonly Vector3 viewportB = new Vector3(0.5f, 0.0f, 0.0f);
    private static readonly ReadOnlyCollection<Vector3> viewportEdges = new List<Vector3>{ viewportL, viewportR, viewportT, viewportB }.AsReadOnly();

    /// <summary>
    /// MiniMapUnit
    /// Render state of a unit on the minimap
    /// </summary>
    private class MiniMapUnit {

        private const bool DbgTestAnimation = false;

        private const long TAttackMarkerHoldMs = 5000; // hold blink animation for five seconds from last under attack

        private const long TZoomDurationMs = 800;
        private const long TBlinkPeriodMs = 200; // blink period
        private const float ZoomMax = 20.0f;
        private const float ZoomMin = 2.0f;

        private const long TOnScreenHysterisisMs = 2000; // hysteresis for the on-screen state

        public readonly GveCharacter Character;
        public readonly GameObject GameObject;
        public readonly Image Image;
        public readonly RectTransform AttackMarker;
        public readonly Image AttackMarkerImage;
        private bool showAttackMarker; // the final decision whether to show this attack marker or not
        private long tElapsedAttackStart; // nowTime in ms when the animation shold start
        private long tRenderAttackLast = -1;
        private long tElapsedOnScreenLast = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniMapUnit"/> class.
        /// </summary>
        /// <param name="Character">The character.</param>
        /// <param name="GameObject">The game object.</param>
        /// <param name="AttackMarker">The attack marker or null if not supported</param>
        public MiniMapUnit(GveCharacter Character, GameObject GameObject, RectTransform AttackMarker) {
            this.Character = Character;
            this.GameObject = GameObject;
            this.AttackMarker = AttackMarker;
            this.Image = GameObject.GetComponent<Image>();
            // Only own-team units get an attack marker, so the image is looked up only when a
            // marker exists.
            this.AttackMarkerImage = AttackMarker != null ? AttackMarker.GetComponent<Image>() : null; // some units (e.g. "other" team will NPE if we call GetComponent)

            if (Image == null) {
                throw new System.ArgumentException("MiniMapUnit missing Image");
            }
            if (AttackMarker != null && AttackMarkerImage == null) {
                throw new System.ArgumentException("MiniMapUnit missing AttackMarkerImage");
            }
            
            Image.color = Character.Team.Color;
        }

        /// <summary>
        /// Updates the attack marker state.
        /// </summary>
        /// <param name="tElapsedNow">The current elapsed time in ms.</param>
        /// <param name="tRender">The render time in ms.</param>
        /// <param name="isUnderAttack">if set to <c>true</c> [is under attack].</param>
        /// <param name="isDeadOrOffMap">if set to <c>true</c> [is dead or off map].</param>
        /// <param name="isOnScreen">if set to <c>true</c> [is on screen].</param>
        public void UpdateAttackMarker(long tElapsedNow, long tRender, bool isUnderAttack, bool isDeadOrOffMap, bool isOnScreen) {

            // save last time under attack
            if (isUnderAttack) {
                tRenderAttackLast = tRender;
            }

            // save last time on screen
            if (isOnScreen) {
                tElapsedOnScreenLast = tElapsedNow;
            }
            if (isDeadOrOffMap) {
                // Dead or off-map resets the on-screen time, so a unit that comes back isn't
                // treated as recently seen.
                tElapsedOnScreenLast = -1;
            }

            // Uses render time, so the five-second hold follows game time, while the blink and the
            // on-screen state use elapsed time.
            bool wantAttackMarker = tRenderAttackLast != -1 && ((tRender - tRenderAttackLast) < TAttackMarkerHoldMs);

            // hysteresis to deny most common tracked unit off-screen event
            if (tElapsedNow - tElapsedOnScreenLast < TOnScreenHysterisisMs) {
                isOnScreen = true;
            }

            if (isDeadOrOffMap || isOnScreen) {
                wantAttackMarker = false;
            }

            // The animation clock restarts only when the marker turns on, not on every new hit.
            if (showAttackMarker != wantAttackMarker) {
                if (wantAttackMarker) {
                    tElapsedAttackStart = tElapsedNow;
                }
                showAttackMarker = wantAttackMarker;
            }
            
            if (showAttackMarker) {
                long tAttack = tElapsedNow - tElapsedAttackStart;
                // 0.00125 per ms makes the shrink from 20 to 2 last 800 ms; at 400 ms the scale is
                // 11.
                float fraction = tAttack * 0.00125f;
                float scale = Mathf.Lerp(ZoomMax, ZoomMin, fraction);
                bool isBlinkOn = (((tElapsedNow - tElapsedAttackStart) / TBlinkPeriodMs) & 1) == 0;

                // Shown steadily while shrinking, then blinking with a 200 ms on and 200 ms off
                // cycle.
                AttackMarker.gameObject.SetActive(fraction < 1.0f || isBlinkOn);
                AttackMarker.localScale = new Vector3(scale,  scale,  scale);
            } else {
                AttackMarker.gameObject.SetActive(false);
            }
        }
    }


    private GveUI_MiniMap.UIMode uiMode;
    private long tStartUIMode = -1;
    private GveGame game;
    private List<MiniMapUnit> units;
    private List<Vector3> tmpPositions;
    private List<GameObject> dropMarkers;
    private RectTransform imageCameraRect;
    private Image imageMap;
    private float zoomStartValue;
    private long tLastClick = -1;
    private Camera gameCamera;

    public static GveUI_MiniMap Create(GameObject gameObject, GveUI_MiniMap.BasePosition myBasePosition) {
        GveUI_MiniMap rtn = gameObject.AddComponent<GveUI_MiniMap>();
        rtn.Init(myBasePosition);
        return rtn;
    }

    private void Init(GveUI_MiniMap.BasePosition myBasePosition) {
        units = new List<MiniMapUnit>();
        tmpPositions = new List<Vector3>();
        dropMarkers = new List<GameObject>();
        imageCameraRect = GveUtil.FindChildComponent<RectTransform>(this.gameObject, "ImageCameraRect");
        imageMap = GveUtil.FindChildComponent<Image>(this.gameObject, "ImageMap");
        string mapSpriteName = (myBasePosition == GveUI_MiniMap.BasePosition.Left) ? "MiniMap_HomeBase_Left" : "MiniMap_HomeBase_Right";
        imageMap.sprite = GveGameController.GetUIAsset<Sprite>("MiniMap/" + mapSpriteName);

        Hide();
    }
    
    /// <summary>
    /// Create the markers for all units and show the UI
    /// </summary>
    public void InitAllUnits(GveGame game, Camera gameCamera, IEnumerable<GveCharacter> allUnits) {
        this.game = game;
        this.gameCamera = gameCamera;
        foreach (GveCharacter unit in allUnits) {
            GameObject minimapUnitGameObject = GveGameController.GetUIInstance("MiniMap/ImageMiniMapUnit");
            minimapUnitGameObject.name = "Unit-" + unit.Character.UnityName;
            minimapUnitGameObject.transform.SetParent(transform, false);
            ((RectTransform)minimapUnitGameObject.transform).anchoredPosition3D = new Vector3(0.0f, 0.0f, UnitMarker_Z);

            RectTransform attackMarker = unit.IsThisTeam ? CreateAttackMarker(unit, minimapUnitGameObject) : null;
            units.Add(new MiniMapUnit(unit, minimapUnitGameObject, attackMarker));
        }
        Show();
    }

    private RectTransform CreateAttackMarker(GveCharacter unit, GameObject unitGameObject) {
        GameObject attackMarkerGameObject = GveGameController.GetUIInstance("MiniMap/ImageMiniMapAttack");
        attackMarkerGameObject.name = "Attack-" + unit.Character.UnityName;
        attackMarkerGameObject.transform.SetParent(unitGameObject.transform, false);
        return attackMarkerGameObject.GetComponent<RectTransform>();
    }

    private long SetUIMode(GveUI_MiniMap.UIMode mode) {
        return SetUIMode(mode, MkUtil.TimeElapsedMs);
    }

    private long SetUIMode(GveUI_MiniMap.UIMode mode, long tNow) {
        uiMode = mode;
        tStartUIMode = tNow;
        return tNow;
    }

    /// <summary>
    /// Hide the UI
    /// </summary>
    public void Hide() {
        SetUIMode(UIMode.Idle);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Show the UI
    /// </summary>
    public void Show() {
        SetUIMode(UIMode.Idle);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Zoom values of 0.5 or below count as zoomed in, which decides the double-tap direction.
    /// </summary>
    private bool IsZoomedIn(float zoom) {
        return zoom <= 0.5f;
    }

    /// <summary>
    /// Updates the refresh ui.
    /// </summary>
    /// <param name="isMainMapVisible">if set to <c>true</c> [is main map visible].</param>
    public void UpdateRefreshUI(long tRender, bool isMainMapVisible) {
        long tNow = MkUtil.TimeElapsedMs;
        long tUIMode = (tNow - tStartUIMode);
        if (uiMode == UIMode.AutoZoomIn || uiMode == UIMode.AutoZoomOut) {
            // Eases from the zoom at the double tap to its target over the duration, then idles.
            float zoomTarget = (uiMode == UIMode.AutoZoomIn) ? AutoZoomInMin : GveCamera.GveCameraPinchZoom.ZoomOutMax;
            GveCamera.GveCameraPinchZoom.SetMasterZoom(Mathf.Lerp(zoomStartValue, zoomTarget, (float)tUIMode / TAutoZoomDurationMs));
            if (tUIMode >= TAutoZoomDurationMs) {
                SetUIMode(UIMode.Idle, tNow);
            }
        }
        RectTransform rt = this.GetComponent<RectTransform>();
        Rect rc = rt.rect;

        // Turns world units into a 0..1 fraction of the map; e.g. 100 cells of size 2 gives 1/200.
        float grid2NormX = 1.0f / (game.AStar.Width * game.AStar.GridUnitSize);
        float grid2NormY = 1.0f / (game.AStar.Height * game.AStar.GridUnitSize);

        float width = rc.width * grid2NormX;
        float height = rc.height * grid2NormY;

        foreach (MiniMapUnit miniMapUnit in units) {
            bool isOnScreen = false;
            if (miniMapUnit.Character.IsRendered) {
                RectTransform rectTransform = (RectTransform)miniMapUnit.GameObject.transform;
                MkAStarUnitPosition unitPosition = miniMapUnit.Character.UnitPosition;
                MkVector2 grid = unitPosition.Grid;
                // Subtracting the height puts grid y=0 at the bottom, which assumes the marker
                // pivot sits at the top of the minimap rect.
                rectTransform.anchoredPosition = new Vector2(grid.x * width, grid.y * height - rc.height);
                miniMapUnit.GameObject.SetActive(true);

                Vector3 miniMapUnitPos = gameCamera.WorldToViewportPoint(miniMapUnit.Character.transform.position); // returned point is in normalized viewport coordinates.
                // The inner 80% of the viewport counts as on screen, so units near the edge still
                // get a marker.
                isOnScreen = miniMapUnitPos.x > 0.1f && miniMapUnitPos.x < 0.9f && miniMapUnitPos.y > 0.1f && miniMapUnitPos.y < 0.9f;
            } else {
                miniMapUnit.GameObject.SetActive(false);
            }

            if (miniMapUnit.Character.IsThisTeam) {
                // Off screen counts whenever the main map isn't visible, so markers show over
                // other screens.
                miniMapUnit.UpdateAttackMarker(tNow, tRender, miniMapUnit.Character.StatSnapshot.IsUnderAttack, miniMapUnit.Character.IsDead || !miniMapUnit.Character.StatSnapshot.IsOnMap, isOnScreen && isMainMapVisible);
            }
        }

        // Drop markers are pooled by index; unused ones are hidden after the loop.
        GveDrop.GetActiveDropPositions(tmpPositions);
        int iMarker = 0;
        foreach (Vector3 v in tmpPositions) {
            GameObject marker = GetDropMarker(iMarker++);
            MkVector2 grid = game.AStar.WorldToGrid(v);
            marker.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(grid.x * width, grid.y * height - rc.height);
            marker.SetActive(true);
        }

        bool valid = true;
        MkVector2 gridMin = new MkVector2(float.PositiveInfinity, float.PositiveInfinity);
        MkVector2 gridMax = new MkVector2(float.NegativeInfinity, float.NegativeInfinity);
        foreach (Vector3 viewportEdge in viewportEdges) {
            Ray ray = gameCamera.ViewportPointToRay(viewportEdge);
            float hitDistance;
            if (game.AStar.WorldPlane.Raycast(ray, out hitDistance)) {
                Vector3 worldEdge = ray.GetPoint(hitDistance);
                MkVector2 thisGridEdge = game.AStar.WorldToGridNoClip(worldEdge);
                gridMin = MkVector2.Min(gridMin, thisGridEdge);
                gridMax = MkVector2.Max(gridMax, thisGridEdge);
            } else {
                // A ray that misses the ground plane, e.g. one at or above the horizon, hides the
                // camera rectangle for this frame.
                valid = false;
            }
        }
        if (valid) {
            // A view narrower than tall gets its top edge lowered or raised to make the rectangle
            // square; the height must not be zero.
            float ratio = (gridMax.x - gridMin.x) / (gridMax.y - gridMin.y);
            if (ratio < 1)
                gridMax = new MkVector2(gridMax.x, gridMin.y + (gridMax.x - gridMin.x)) ;

            // The camera bounds use the unclipped grid so points off the map still stretch the
            // rectangle before clipping.
            gridMin = game.AStar.ClipGridPoint(gridMin);
            gridMax = game.AStar.ClipGridPoint(gridMax);
            imageCameraRect.anchorMin = new Vector2(gridMin.x * grid2NormX, gridMin.y * grid2NormY);
            imageCameraRect.anchorMax = new Vector2(gridMax.x * grid2NormX, gridMax.y * grid2NormY);
            imageCameraRect.gameObject.SetActive(true);
        } else {
            imageCameraRect.gameObject.SetActive(false);
        }

        while (iMarker < dropMarkers.Count) {
            dropMarkers[iMarker++].SetActive(false);
        }
    }

    private GameObject GetDropMarker(int i) {
        GameObject rtn;
        if (i < dropMarkers.Count) {
            rtn = dropMarkers[i];
        } else {
            rtn = GveGameController.GetUIInstance("MiniMap/ImageMiniMapXCircle");
            rtn.name = "X_" + i;
            rtn.transform.SetParent(transform, false);
            ((RectTransform)rtn.transform).anchoredPosition3D = new Vector3(0.0f, 0.0f, XMarker_Z);
            Image image = rtn.GetComponent<Image>();
            if (image == null) {
                throw new System.ArgumentException("MiniMapX missing Image");
            }
            image.color = ColorGold;
            dropMarkers.Add(rtn);
        }
        return rtn;
    }

    private Vector2 ScreenToNormalized(Vector2 position) {

        // convert screen position to a local point on the minimap 
        RectTransform rectTransform = (RectTransform)transform;
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, position, null, out localPoint);

        // get normalized postion of minimap
        float xNormalized = localPoint.x / rectTransform.rect.width;
        float yNormalized = localPoint.y / rectTransform.rect.height;
        return new Vector2(xNormalized, yNormalized);
    }

    private MkVector2 ScreenToMap(Vector2 position) {

        Vector2 xy = ScreenToNormalized(position);

        // Clamped, so drags outside the minimap pan to the map edge.
        if (xy.x < 0.0f) xy.x = 0.0f;
        if (xy.y < 0.0f) xy.y = 0.0f;
        if (xy.x > 1.0f) xy.x = 1.0f;
        if (xy.y > 1.0f) xy.y = 1.0f;

        return new MkVector2(game.AStar.Width * game.AStar.GridUnitSize * xy.x, game.AStar.Height * game.AStar.GridUnitSize * xy.y);
    }

    /// <summary>
    /// Called when [pointer down].
    /// </summary>
    /// <param name="eventData">The event data.</param>
    public void OnPointerDown(PointerEventData eventData) {
        SetUIMode(UIMode.PointerDown);
        game.UIMapPanStart(ScreenToMap(eventData.position));
    }

    public void OnDrag(PointerEventData eventData) {
        SetUIMode(UIMode.Drag);
        game.UIMapPanUpdate(ScreenToMap(eventData.position), false);
    }
    
    /// <summary>
    /// Called when [pointer up].
    /// </summary>
    /// <param name="eventData">The event data.</param>
    public void OnPointerUp(PointerEventData eventData) {
        long tNow = MkUtil.TimeElapsedMs;
        if (eventData.eligibleForClick) {
            // click or hold
            bool doubleClick = (tNow - tLastClick) <= TAutoZoomDurationMs;
            tLastClick = tNow;
            if (doubleClick) {
                zoomStartValue = GveCamera.GveCameraPinchZoom.GetCurrentZoom();
                // The zoom value at the double tap decides the direction: zoomed in goes out,
                // otherwise in.
                SetUIMode(IsZoomedIn(zoomStartValue) ? UIMode.AutoZoomOut : UIMode.AutoZoomIn, tNow);
            } else {
                SetUIMode(UIMode.Idle, tNow);
            }
        } else {
            // press, drag, drop, ...
            SetUIMode(UIMode.Idle, tNow);
        }
        // Sent last with the final flag, after the mode change, so every press ends the pan.
        game.UIMapPanUpdate(ScreenToMap(eventData.position), true);
    }

}
