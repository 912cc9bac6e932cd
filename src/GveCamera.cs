/*
 * Drives the pose of the GameObject this component sits on from a set of virtual cameras, each of
 * which computes its pose into a hidden, inactive Transform. Persistent cameras are registered in
 * AllCameras. Temporary cameras (IsTmp) are never registered; the current cut or blend owns them
 * and destroys them when they are replaced. CutToCamera and BlendToCamera choose what is shown.
 * Each UpdateAllCameras call advances every camera by Time.deltaTime and copies the blend's or
 * current camera's position and rotation onto this transform. Pinch-zoom cameras share one static
 * zoom value, which must be set before their first update.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mk.Common;

public class GveCamera : MonoBehaviour
{
    /// <summary>
    /// Class-wide logger; nested classes that declare no logger of their own, such as
    /// GveCameraPinchZoomV2, write through this one.
    /// </summary>
    private static readonly MkLog log = new MkLog(typeof(GveCamera));

    #region Private Static/Const
    public const bool Verbose = false;
    public const float FieldOfView = 60.0f;
    /// <summary>
    /// Computed once in the static constructor and read by GveCam.VerticalFOVMeters, which
    /// multiplies it by each camera's CameraTargetRange.
    /// </summary>
    private static float FieldOfViewSin;
    /// <summary>
    /// Used by GveCameraGroup to turn its view direction into the horizontal axis at right angles
    /// to it.
    /// </summary>
    private static readonly Quaternion ROTATE_90_Y = Quaternion.AngleAxis(90, Vector3.up);
    private static readonly Quaternion ROTATE_180_Y = Quaternion.AngleAxis(180, Vector3.up);
    private const float DEFAULT_CAMERA_CUT_EASE_DURATION = 3.0f;
    #endregion

    #region Public Instance Properties
    /// <summary>
    /// Set in Awake from the Camera on the same GameObject; if there is none it stays null and only
    /// an error is logged.
    /// </summary>
    public Camera UnityCamera { get; private set; }
    #endregion

    #region Instance Variables
    // TUNING VARIABLES
    public float SmoothedCameraTension = 6.0f;
    public float CameraCutEaseDuration = 3.0f;

    /// <summary>
    /// Holds only non-temporary cameras, because AddCamera rejects temporary ones; list order is
    /// the update order in UpdateAllCameras.
    /// </summary>
    private readonly List<GveCam> AllCameras = new List<GveCam>();

    /// <summary>
    /// The camera cut to or blended toward. It may be temporary, in which case this component owns
    /// it and destroys it on the next cut or in RemoveAllCameras.
    /// </summary>
    private GveCam currentCamera;
    /// <summary>
    /// Non-null only while a blend runs; when blends are chained, the running blend becomes Camera0
    /// of the new one.
    /// </summary>
    private GveCam cameraBlend;
    #endregion


    static GveCamera()
    {
        // Twice the sine of half of 60 degrees, with the angle scaled by MkUtil.Deg2Rad, stored as
        // a float for VerticalFOVMeters.
        FieldOfViewSin = (float)(2.0f * Math.Sin(0.5f * 60.0f * MkUtil.Deg2Rad));
    }

    private void Awake()
    {
        UnityCamera = GetComponent<Camera>();
        if (UnityCamera == null)
        {
            log.Error("Awake no Camera component");
        }
    }

    #region Public instance API

    /// <summary>
    /// Switches instantly. Any running temporary blend is destroyed first, which also destroys its
    /// temporary endpoints, and then a temporary current camera is destroyed. GveCam.Destroy does
    /// nothing on a second call, so a camera already destroyed as a blend endpoint is not destroyed
    /// twice. The assertion requires that a persistent camera was registered with AddCamera.
    /// </summary>
    public void CutToCamera(GveCam camera)
    {
        log.AssertTrue(camera.IsTmp || AllCameras.Contains(camera),
            "CutToCamera non-temp camera not in AllCameras ", camera);

        if (cameraBlend != null && cameraBlend.IsTmp)
        {
            cameraBlend.Destroy();
        }
        cameraBlend = null;

        if (currentCamera != null && currentCamera.IsTmp)
        {
            currentCamera.Destroy();
        }
        currentCamera = camera;
    }

    /// <summary>
    /// Starts a blend from whatever is shown now. If a blend is running, that blend becomes the
    /// start camera; otherwise the start is currentCamera. When currentCamera is null,
    /// GveCameraBlend shows the target at once. The previous current camera is not destroyed here:
    /// the blend holds it and releases it when the ease completes.
    /// </summary>
    public void BlendToCamera(GveCam camera,
        float blendTime, MkEase.EaseStyle easeStyle)
    {
        log.AssertTrue(camera.IsTmp || AllCameras.Contains(camera),
            "BlendToCamera non-temp camera not in AllCameras ", camera);

        if (cameraBlend != null)
        {
            cameraBlend = new GveCameraBlend(blendTime, easeStyle, cameraBlend, camera);
        }
        else
        {
            cameraBlend = new GveCameraBlend(blendTime, easeStyle, currentCamera, camera);
        }
        currentCamera = camera;
    }

    /// <summary>
    /// During a blend this is the blend's target, not the blended pose.
    /// </summary>
    public GveCam GetCurrentCamera()
    {
        return currentCamera;
    }
    #endregion


    #region Manage camera objects
    /// <summary>
    /// Only persistent cameras can be registered; a temporary one throws ArgumentException.
    /// Duplicates are not checked, and a duplicate is updated twice per UpdateAllCameras call.
    /// </summary>
    public void AddCamera(GveCam camera)
    {
        if (camera.IsTmp)
        {
            throw new ArgumentException("AddCamera cannot add tmp camera");
        }
        AllCameras.Add(camera);
    }

    /// <summary>
    /// Destroys the camera even if it was never registered; List.Remove drops only its first
    /// matching entry.
    /// </summary>
    public void RemoveCamera(GveCam camera)
    {
        camera.Destroy();
        AllCameras.Remove(camera);
    }

    /// <summary>
    /// Clears the temporary cut and blend state first, then destroys every registered camera.
    /// </summary>
    public void RemoveAllCameras()
    {
        if (cameraBlend != null && cameraBlend.IsTmp)
        {
            cameraBlend.Destroy();
        }
        cameraBlend = null;

        if (currentCamera != null && currentCamera.IsTmp)
        {
            currentCamera.Destroy();
        }
        currentCamera = null;

        // Always takes index 0. RemoveCamera removes the first matching entry, which is that
        // element, so the list shrinks by one each pass and the loop ends even with duplicate
        // entries.
        while (AllCameras.Count > 0)
        {
            RemoveCamera(AllCameras[0]);
        }
    }

    /// <summary>
    /// Updates registered cameras first, passing the public SmoothedCameraTension tuning value. It
    /// then updates the blend and a temporary current camera, because temporary cameras are not in
    /// AllCameras. The blend's own LateUpdate also updates its temporary endpoints.
    /// </summary>
    public void UpdateAllCameras()
    {
        foreach (GveCam camera in AllCameras)
        {
            camera.LateUpdate(SmoothedCameraTension);
        }

        // Copied to a local so the same instance is both updated and read below.
        var cb = cameraBlend;
        if (cb != null && cb.IsTmp) cb.LateUpdate(SmoothedCameraTension);

        if (currentCamera != null && currentCamera.IsTmp)
        {
            currentCamera.LateUpdate(SmoothedCameraTension);
        }

        // A running blend's pose takes precedence over the current camera's.
        GveCam updatedCamera = (cb != null) ? cb : currentCamera;
        if (updatedCamera != null)
        {
            Transform cameraTransform = updatedCamera.GetCameraTransform();
            transform.position = cameraTransform.position;
            transform.rotation = cameraTransform.rotation;
        }
    }
    #endregion





    #region public class GveCam
    /// <summary>
    /// Base of all virtual cameras. It owns one inactive GameObject whose Transform holds the
    /// computed pose, plus CameraTargetRange, the distance from the camera to the point it looks
    /// at.
    /// </summary>
    public abstract class GveCam
    {
        protected readonly Transform cameraTransform;

        #region Constructor
        /// <summary>
        /// The GameObject is created inactive, so it only stores a pose. A null parentTransform
        /// leaves it at the scene root, as blends and cloned manual cameras do.
        /// </summary>
        public GveCam(string name, Transform parentTransform)
        {
            var cameraGameObject = new GameObject();
            cameraGameObject.SetActive(false);

            cameraTransform = cameraGameObject.transform;
            cameraGameObject.name = "Cam-" + name;
            cameraGameObject.transform.parent = parentTransform;
        }
        #endregion

        #region Public Instance Properties
        public float CameraTargetRange { get; protected set; }

        /// <summary>
        /// The height in world units covered at CameraTargetRange, scaled linearly with that range.
        /// </summary>
        public float VerticalFOVMeters { get { return FieldOfViewSin * CameraTargetRange; } }

        /// <summary>
        /// Subclasses may override this to expose a different Transform. This base version throws
        /// once Destroy has run.
        /// </summary>
        public virtual Transform GetCameraTransform()
        {
            if (destroyed)
            {
                throw new InvalidOperationException("GetCamera after Destroy");
            }
            return cameraTransform;
        }

        /// <summary>
        /// A temporary camera is owned by a cut or blend rather than by AllCameras; the base
        /// default is persistent.
        /// </summary>
        public virtual bool IsTmp { get { return false; } }

        /// <summary>
        /// Runs the subclass hook before destroying the GameObject. The destroyed flag makes later
        /// calls do nothing, so the same temporary camera can be reached through both a blend and
        /// currentCamera.
        /// </summary>
        public void Destroy()
        {
            if (!destroyed)
            {
                DoDestroy();
                GameObject.Destroy(cameraTransform.gameObject);
                destroyed = true;
            }
        }

        /// <summary>
        /// Hook for subclasses that own extra GameObjects; the overrides in this class call base
        /// first.
        /// </summary>
        protected virtual void DoDestroy() { }

        public bool IsDestroyed { get { return destroyed; } }
        private bool destroyed;

        public abstract void LateUpdate(float smoothedCameraTension);
        #endregion

        /// <summary>
        /// The GameObject name is appended only while the Transform compares non-null.
        /// </summary>
        public override string ToString()
        {
            Transform transform = cameraTransform;
            return base.ToString() +
                ((transform != null) ? " " + transform.name : string.Empty);
        }
    }
    #endregion


    #region class GveCamFixed : GveCam
    /**
     * GveCamFixed() is for fixed, no-animation cameras.
     * It allows blend-to (and away) using GveCameraBlend.
     */
    public class GveCamFixed : GveCam
    {
        /// <summary>
        /// Copies the given pose once; later moves of fixedCameraTransform are not followed. Being
        /// temporary, it can't be registered and is destroyed when a later cut replaces it or a
        /// blend away from it completes. CameraTargetRange is fixed at 50.
        /// </summary>
        public GveCamFixed(Transform parentTransform, Transform fixedCameraTransform)
            : base("Fixed", parentTransform)
        {
            cameraTransform.position = fixedCameraTransform.position;
            cameraTransform.rotation = fixedCameraTransform.rotation;
            CameraTargetRange = 50f;
        }

        public override bool IsTmp { get { return true; } }

        public override void LateUpdate(float smoothedCameraTension)
        {
            // Unchanged after constructor.
        }
    }
    #endregion


    #region public abstract class GveCamSmoothable : GveCam
    /// <summary>
    /// Subclasses write a raw target pose into cameraTransform in LateUpdateComputeCamera. This
    /// class eases a second Transform toward that pose each update, and GetCameraTransform exposes
    /// only the eased one.
    /// </summary>
    public abstract class GveCamSmoothable : GveCam
    {
        private readonly Transform smoothedTransform;
        /// <summary>
        /// False until the first smoothing pass; until then GetCameraTransform returns null.
        /// </summary>
        private bool smoothCameraInitDone;

        #region Constructor
        public GveCamSmoothable(string name, Transform parentTransform)
            : base(name, parentTransform)
        {
            // A second inactive GameObject holds the eased pose; DoDestroy destroys it together
            // with the base one.
            var cameraGameObject = new GameObject();
            cameraGameObject.SetActive(false);

            smoothedTransform = cameraGameObject.transform;
            cameraGameObject.name = "CamSmoothed-" + name;
            cameraGameObject.transform.parent = parentTransform;
        }

        protected override void DoDestroy()
        {
            base.DoDestroy();
            GameObject.Destroy(smoothedTransform.gameObject);
        }
        #endregion


        #region Public Instance API
        protected virtual void LateUpdateComputeSmoothedCamera(float smoothedCameraTension)
        {
            // The first pass snaps to the target, so easing never starts from the origin.
            if (!smoothCameraInitDone)
            {
                smoothedTransform.position = cameraTransform.position;
                smoothedTransform.rotation = cameraTransform.rotation;
                smoothCameraInitDone = true;
            }

            // The computed unsmoothed camera, from the subclass, is cameraTransform.
            // The externally-visible smoothed camera data is in this.smoothedTransform.
            float scale = smoothedCameraTension * Time.deltaTime;
            // Vector3.Lerp and Quaternion.Slerp clamp t to 0..1. With tension 6 and a 1/60 s
            // frame, scale is 0.1, so each frame covers 10% of the remaining gap. A frame long
            // enough to push scale to 1 or more snaps to the target.
            smoothedTransform.position = Vector3.Lerp(
                smoothedTransform.position, cameraTransform.position, scale);
            smoothedTransform.rotation = Quaternion.Slerp(
                smoothedTransform.rotation, cameraTransform.rotation, scale);
        }

        /// <summary>
        /// The target is computed before smoothing. A camera that is not ready keeps its last
        /// smoothed pose, and one that was never ready keeps answering null.
        /// </summary>
        public override void LateUpdate(float smoothedCameraTension)
        {
            LateUpdateComputeCamera();
            if (IsCameraReady())
            {
                LateUpdateComputeSmoothedCamera(smoothedCameraTension);
            }
        }

        protected abstract void LateUpdateComputeCamera();

        public override Transform GetCameraTransform()
        {
            // Until the smoothed camera has been computed once, answer null.
            if (!smoothCameraInitDone)
            {
                return null;
            }
            return smoothedTransform;
        }

        /** Return true if the camera is ready to be used.  If not, then the camera will be
         * ignored until the next update. */
        public abstract bool IsCameraReady();
        #endregion
    }
    #endregion

    /// <summary>
    /// Reads Camera.main's field of view and aspect in its constructor, so a camera tagged
    /// MainCamera must exist. It also scales smoothing tension down as the number of characters
    /// grows.
    /// </summary>
    private class GveCameraGroup : GveCamSmoothable
    {
        private readonly static MkLog log = new MkLog(typeof(GveCameraGroup));

        // Camera tuning:
        private const int SmoothingAdjustMaxNUnits = 4;
        private const float SmoothingAdjustMax = 0.2f;
        private const float TwoPi = (float)(2.0 * System.Math.PI);
        private const float CameraRangeElevationZero = 3.0f;
        private const float CameraRangeElevationFull = 8.0f;
        private const float MinBBoxMaxDimension = 3.0f;

        // Camera setup variables:
        private readonly Vector3 cameraDirection;
        private readonly Vector3 cameraHorizontal;
        private float verticalFieldOfViewDegrees;
        private float horizontalFieldOfViewDegrees;

        private readonly Transform tmpTransform;
        private readonly float smoothingAdjust;


        public GveCameraGroup(Transform parentTransform,
            IEnumerable<GameObject> characters, Vector3 cameraDirection) :
            base("Group", parentTransform)
        {
            // An empty character list throws. Note that the enumerable is read more than once.
            if (!characters.Any())
            {
                throw new ArgumentException("GveCameraGroup empty list");
            }

            this.cameraDirection = cameraDirection;
            this.verticalFieldOfViewDegrees = Camera.main.fieldOfView;
            this.horizontalFieldOfViewDegrees = MkUtil.HorizontalFOVDegrees(
                this.verticalFieldOfViewDegrees, Camera.main.aspect);
            log.Error("xxx GveCameraGroup FOV vertical ",
                this.verticalFieldOfViewDegrees, " horizontal ", this.horizontalFieldOfViewDegrees);

            // The view direction rotated 90 degrees about the world Y axis, a horizontal
            // perpendicular to it.
            this.cameraHorizontal = ROTATE_90_Y * cameraDirection;
            // Helper GameObject at the scene root; DoDestroy destroys it.
            tmpTransform = new GameObject().transform;
            tmpTransform.name = "TmpTransform";
            // Weight is min((n-1)/3, 1) for n characters, blending smoothingAdjust from 1.0 toward
            // 0.2. For n=1 the result is 1.0, for n=2 about 0.733, and for 4 or more 0.2, so
            // larger groups ease more slowly.
            float panUnitsWeight = Math.Min(
                (characters.Count() - 1) / (float)(SmoothingAdjustMaxNUnits - 1), 1.0f);
            smoothingAdjust = (1 - panUnitsWeight) * 1.0f + panUnitsWeight * SmoothingAdjustMax;
        }

        protected override void DoDestroy()
        {
            base.DoDestroy();
            GameObject.Destroy(tmpTransform.gameObject);
        }

        protected override void LateUpdateComputeCamera()
        {
            throw new InvalidOperationException("TODO LateUpdateComputeCamera");
        }

        protected override void LateUpdateComputeSmoothedCamera(float smoothedCameraTension)
        {
            // Passes a reduced tension, so this camera lags its target more than the shared
            // setting alone would.
            base.LateUpdateComputeSmoothedCamera(smoothedCameraTension * smoothingAdjust);
        }

        public override bool IsCameraReady() { return true; }
    }

    #region class GveCameraGroupOrbit : GveCamSmoothable
    /// <summary>
    /// Frames the combined collider bounds of a set of characters from a point on a circle around
    /// the bounds' center. orbitAngle picks that point on the circle, and the radius and height
    /// grow with the group's largest dimension.
    /// </summary>
    public class GveCameraGroupOrbit : GveCamSmoothable
    {
        private readonly static MkLog log = new MkLog(typeof(GveCameraGroupOrbit));

        // Camera tuning:
        private const bool EnableOrbit = false;
        private const int SmoothingAdjustMaxNUnits = 4;
        private const float SmoothingAdjustMax = 0.2f;
        private const float TwoPi = (float)(2.0 * System.Math.PI);
        private const float OrbitDegreesPerSec = 5.0f;
        private const float OrbitRadiansPerSec = MkUtil.Deg2Rad * OrbitDegreesPerSec;
        private const float CameraRangeElevationZero = 3.0f;
        private const float CameraRangeElevationFull = 8.0f;
        private const float MinBBoxMaxDimension = 3.0f;

        /// <summary>
        /// Kept as a set, so each character enters the bounds once. CharactersClear and
        /// AddCharacter edit it, but smoothingAdjust stays as computed in the constructor.
        /// </summary>
        private readonly HashSet<GameObject> characters;

        private readonly Transform tmpTransform;
        private readonly float smoothingAdjust;

        private float orbitAngle = 90f * MkUtil.Deg2Rad; // radians; 0f => views from -z (i.e., front=z camera of default model)
                                            // increases counter-clockwise when viewed from top.

        #region Constructor
        public GveCameraGroupOrbit(Transform parentTransform,
           IEnumerable<GameObject> characters) : base("Group", parentTransform)
        {
            if (!characters.Any())
            {
                throw new ArgumentException("GveCameraGroupOrbit empty list");
            }
            // Duplicates collapse here, but the Count() used for smoothingAdjust below still
            // counts them.
            this.characters = new HashSet<GameObject>(characters);

            tmpTransform = new GameObject().transform;
            tmpTransform.name = "TmpTransform";
            // Same weighting as GveCameraGroup: 1 character gives 1.0, 2 give about 0.733, and 4
            // or more give 0.2.
            float panUnitsWeight = Math.Min(
                (characters.Count() - 1) / (float)(SmoothingAdjustMaxNUnits - 1), 1.0f);
            smoothingAdjust = (1 - panUnitsWeight) * 1.0f + panUnitsWeight * SmoothingAdjustMax;
        }

        protected override void DoDestroy()
        {
            base.DoDestroy();
            GameObject.Destroy(tmpTransform.gameObject);
        }

        public void CharactersClear()
        {
            characters.Clear();
        }

        public void AddCharacter(GameObject character)
        {
            characters.Add(character);
        }
        #endregion


        #region Camera Update API
        protected override void LateUpdateComputeCamera()
        {

            // Subtracts one full turn, keeping the angle below 2π as long as it grows by less than
            // a turn between updates.
            if (orbitAngle >= TwoPi)
            {
                orbitAngle -= TwoPi;
            }

            MkBBox bbox = new MkBBox();
            foreach (GameObject gameObject in characters)
            {
                // Every character needs a Collider component; one without it fails when its bounds
                // are read.
                Collider collider = gameObject.GetComponent<Collider>();
                bbox.Encapsulate(collider.bounds);
            }

            Vector3 center = bbox.Center;
            // A floor of 3 keeps small groups from pulling the camera in very close.
            float maxDimension = Math.Max(bbox.MaxDimension, MinBBoxMaxDimension);

            const float CameraRangeWidthToHeight = 0.8f;
            // Height is 0.8 of the largest dimension, and the range below is 1.2 of that, so range
            // = 0.96 × maxDimension.
            float cameraRangeHeight = maxDimension * CameraRangeWidthToHeight;

            // cameraRange is from the group center to camera.
            float cameraRange = cameraRangeHeight * 1.2f;

            // Mathf.Lerp clamps t to 0..1. With maxDimension 3, range is 2.88, t is negative and
            // clamps to 0, giving elevation 0. With maxDimension 10, height is 8, range 9.6 and t
            // 1.32 clamps to 1, giving elevation 4.
            float cameraElevationRange = UnityEngine.Mathf.Lerp(0.0f, cameraRangeHeight * 0.5f,
                (cameraRange - MinBBoxMaxDimension) / (CameraRangeElevationFull - MinBBoxMaxDimension));
            // The offset (0, elevation, -range) is rotated about world up by an angle derived from
            // orbitAngle, then added to the center.
            Vector3 cameraPosition = center
                + UnityEngine.Quaternion.AngleAxis(
                    57.295776f * orbitAngle, UnityEngine.Vector3.up)
                       * new UnityEngine.Vector3(
                    0, cameraElevationRange, -cameraRange);
            tmpTransform.position = cameraPosition;
            // LookAt supplies the rotation that faces the group center.
            tmpTransform.LookAt(center);

            // Equals sqrt(range² + elevation²); for range 9.6 and elevation 4 that is 10.4.
            CameraTargetRange = (center - cameraPosition).magnitude;
            cameraTransform.position = tmpTransform.position;
            cameraTransform.rotation = tmpTransform.rotation;
        }

        protected override void LateUpdateComputeSmoothedCamera(float smoothedCameraTension)
        {
            base.LateUpdateComputeSmoothedCamera(smoothedCameraTension * smoothingAdjust);
        }

        public override bool IsCameraReady() { return true; }
        #endregion
    }
    #endregion

    #region public abstract class GveCameraPinchZoom : GveCam
    /// <summary>
    /// Follows either a character's UnitCenter or, for manual cameras with no character,
    /// FixedPosition. All instances share the static masterZoom in 0..1. Each LateUpdate eases
    /// SmoothedFollowPosition toward the followed point, and the subclass's ComputeCamera then
    /// places the camera relative to it.
    /// </summary>
    public abstract class GveCameraPinchZoom : GveCam
    {
        #region public const float ZoomInMin = 0.0f, ZoomOutMax = 1.0f;
        public const float ZoomInMin = 0.0f, ZoomOutMax = 1.0f;
        #endregion

        #region public abstract GveCameraPinchZoom CloneManualCamera()
        public abstract GveCameraPinchZoom CloneManualCamera();
        #endregion

        public abstract bool AdjustPan(Vector2 delta);

        protected abstract void ComputeCamera();

        private const float SmoothingAdjustMax = 0.2f;
        private const float SmoothingAdjustMin = 1.0f;

        /// <summary>
        /// NaN until InitMasterZoom or SetMasterZoom runs; LateUpdate throws while it is NaN.
        /// </summary>
        protected static float masterZoom = float.NaN;

        #region Construcor

        /// <summary>
        /// A unit vector in the XZ plane; the constructor forces y to 0.
        /// </summary>
        protected readonly Vector3 LookDirection;

        protected readonly GveCharacter Character;
        protected readonly Vector3 PanBoundsMin;
        protected readonly Vector3 PanBoundsMax;

        /// <summary>
        /// The follow target for manual cameras. Character cameras set it to NaN and don't read it
        /// while Character is set.
        /// </summary>
        protected Vector3 FixedPosition;
        /// <summary>
        /// Left at the zero vector by the character constructor, so a new character camera eases in
        /// from the origin toward the character.
        /// </summary>
        protected Vector3 SmoothedFollowPosition;

        /// <summary>
        /// Character must be non-null, since its name is read in the base call. The LookDirection
        /// parameter is a copy, and y is cleared before the length check: (0.6, 5, 0.8) is
        /// accepted, while (1, 0, 1), length 1.414, is rejected.
        /// </summary>
        protected GveCameraPinchZoom(
            GveCharacter Character,
            Transform parentTransform,
            Vector3 LookDirection,
            Vector3 PanBoundsMin,
            Vector3 PanBoundsMax) :
            base("Follow-" + Character.name, parentTransform)
        {
            LookDirection.y = 0.0f;
            if (Math.Abs(1.0f - LookDirection.magnitude) > 0.001f)
            {
                throw new ArgumentException(
                    "GveCameraPinchZoom lookDirection not normalized in XZ " + LookDirection);
            }

            this.FixedPosition =
                new Vector3(float.NaN, float.NaN, float.NaN);

            this.Character = Character;
            this.LookDirection = LookDirection;

            this.PanBoundsMin = PanBoundsMin;
            this.PanBoundsMax = PanBoundsMax;
        }

        /// <summary>
        /// Builds a manual camera frozen at the other camera's current smoothed point. With no
        /// character it is temporary and manual. CameraTargetRange is copied so AdjustPan scales
        /// correctly before the first update.
        /// </summary>
        protected GveCameraPinchZoom(GveCameraPinchZoom otherCamera)
            : base("Fixed", null)
        {
            this.LookDirection = otherCamera.LookDirection;
            this.PanBoundsMin = otherCamera.PanBoundsMin;
            this.PanBoundsMax = otherCamera.PanBoundsMax;

            this.SmoothedFollowPosition = this.FixedPosition = otherCamera.SmoothedFollowPosition;

            this.Character = null;
            this.CameraTargetRange = otherCamera.CameraTargetRange;
        }

        /// <summary>
        /// Out-of-range values throw, unlike AdjustMasterZoom, which clamps.
        /// </summary>
        public static void InitMasterZoom(float zoom)
        {
            if (zoom < ZoomInMin || zoom > ZoomOutMax)
            {
                throw new ArgumentException("SetMasterZoom out of range " + zoom);
            }
            masterZoom = zoom;
        }

        public static void SetMasterZoom(float zoom)
        {
            if (zoom < ZoomInMin || zoom > ZoomOutMax)
            {
                throw new ArgumentException("SetMasterZoom out of range " + zoom);
            }
            masterZoom = zoom;
        }

        /// <summary>
        /// Returns NaN before the zoom is initialized.
        /// </summary>
        public static float GetCurrentZoom()
        {
            return masterZoom;
        }

        /// <summary>
        /// Clamps to 0..1; for example, 0.9 + 0.3 gives 1.0.
        /// </summary>
        public static void AdjustMasterZoom(float deltaZoom)
        {
            masterZoom = Mathf.Clamp(masterZoom + deltaZoom, ZoomInMin, ZoomOutMax);
        }

        public static GveCameraPinchZoom CreatePinchZoom(Vector3 lookDirection, Transform parentTransform,
            GveCharacter unit, Vector3 PanBoundsMin, Vector3 PanBoundsMax)
        {
            // Every camera made through this factory is a V2 camera.
            return new GveCameraPinchZoomV2(lookDirection, parentTransform, unit, PanBoundsMin, PanBoundsMax);
        }
        #endregion


        #region Public Instance API

        /// <summary>
        /// Temporary exactly when there is no character, as with manual clones; character-following
        /// cameras can be registered.
        /// </summary>
        public override bool IsTmp { get { return Character == null; } }

        public bool IsManual { get { return Character == null; } }

        /// <summary>
        /// Clips only x and z, so y passes through unchanged. Setting both positions moves the view
        /// at once, with no easing.
        /// </summary>
        public virtual void SetLookAtPosition(Vector3 lookAtPosition)
        {
            bool clipped = ClipToPanBounds(ref lookAtPosition);
            FixedPosition = lookAtPosition;
            SmoothedFollowPosition = lookAtPosition;
        }

        /// <summary>
        /// Checks the minimums before the maximums, so if a minimum exceeds its maximum the maximum
        /// wins. With x bounds 0..100, x = -5 becomes 0 and the method returns true.
        /// </summary>
        protected bool ClipToPanBounds(ref Vector3 position)
        {
            bool clipped = false;

            if (position.x < PanBoundsMin.x)
            {
                position.x = PanBoundsMin.x;
                clipped = true;
            }
            if (position.z < PanBoundsMin.z)
            {
                position.z = PanBoundsMin.z;
                clipped = true;
            }
            if (position.x > PanBoundsMax.x)
            {
                position.x = PanBoundsMax.x;
                clipped = true;
            }
            if (position.z > PanBoundsMax.z)
            {
                position.z = PanBoundsMax.z;
                clipped = true;
            }

            return clipped;
        }

        /// <summary>
        /// Zoom 0 gives smoothingAdjust 1.0 and zoom 1 gives 0.2. With tension 6 and a 1/60 s
        /// frame, scale is 0.1 zoomed in and 0.02 zoomed out, so wide views trail more. Lerp clamps
        /// the scale. ComputeCamera runs on every call.
        /// </summary>
        public override void LateUpdate(float smoothedCameraTension)
        {

            if (float.IsNaN(masterZoom))
            {
                throw new InvalidOperationException(
                    "LateUpdateComputeCamera masterZoom not initialized");
            }

            Vector3 followPosition;
            if (Character != null)
            {
                followPosition = Character.UnitCenter;
            }
            else
            {
                followPosition = FixedPosition;
            }

            float zoom = masterZoom;
            float smoothingAdjust = (1 - zoom) * SmoothingAdjustMin
                + zoom * SmoothingAdjustMax;
            float scale = smoothedCameraTension * smoothingAdjust * Time.deltaTime;
            SmoothedFollowPosition = Vector3.Lerp(SmoothedFollowPosition, followPosition, scale);

            ComputeCamera();
        }

        public override string ToString()
        {
            return base.ToString() + " IsTmp " + IsTmp;
        }
        #endregion
    }
    #endregion

    #region public class GveCameraPinchZoomV2 : GveCameraPinchZoom
    /// <summary>
    /// Places the camera back along LookDirection and up by offsets that change linearly with
    /// masterZoom.
    /// </summary>
    public class GveCameraPinchZoomV2 : GveCameraPinchZoom
    {
        private const bool DbgPositionBounds = false;

        // Constants for V2 camera
        private const float AdjustMaxZoomIn = 1.0f;
        private const float AdjustMaxZoomOut = 0.4f;
        private const float ZoomedInOffsetX = 7.2f;
        private const float ZoomedInOffsetY = 4.6f;
        private const float ZoomedOutOffsetX = 12.88f;
        private const float ZoomedOutOffsetY = 30.0f;

        #region Constructor
        public GveCameraPinchZoomV2(Vector3 LookDirection, Transform parentTransform,
            GveCharacter Character, Vector3 PanBoundsMin, Vector3 PanBoundsMax) :
            base(Character, parentTransform, LookDirection, PanBoundsMin, PanBoundsMax) { }

        private GveCameraPinchZoomV2(GveCameraPinchZoomV2 otherCamera)
            : base(otherCamera) { }

        public override GveCameraPinchZoom CloneManualCamera()
        {
            return new GveCameraPinchZoomV2(this);
        }
        #endregion

        #region Camera Update API
        protected override void ComputeCamera()
        {
            // Zoom 0 gives 7.2 back and 4.6 up, zoom 1 gives 12.88 and 30, and zoom 0.5 gives
            // 10.04 and 17.3.
            float distanceBack = Mathf.Lerp(
                ZoomedInOffsetX,
                ZoomedOutOffsetX,
                masterZoom);

            float distanceUp = Mathf.Lerp(
                ZoomedInOffsetY,
                ZoomedOutOffsetY,
                masterZoom);

            Vector3 cameraPosition = SmoothedFollowPosition - distanceBack * LookDirection
                + new Vector3(0, distanceUp, 0);

            // LookDirection is a horizontal unit vector, so this is sqrt(back² + up²); at zoom 0
            // that is sqrt(73) ≈ 8.54.
            base.CameraTargetRange = (SmoothedFollowPosition - cameraPosition).magnitude;
            cameraTransform.position = cameraPosition;
            cameraTransform.LookAt(SmoothedFollowPosition);
        }

        /// <summary>
        /// Manual cameras only. Positive delta.y moves opposite to LookDirection, and delta.x moves
        /// along a horizontal perpendicular. Scale is twice the target range, so delta (0.1, 0) at
        /// zoom 0 moves about 1.71 units. The result is clipped, stored in FixedPosition so
        /// LateUpdate holds it there, and the method reports whether clipping happened.
        /// </summary>
        public override bool AdjustPan(Vector2 delta)
        {
            if (Character != null)
            {
                log.Error("GveCameraPinchZoomV2.AdjustPan for character camera " + this);
                return false;
            }

            // (-z, 0, x) is perpendicular to LookDirection in XZ; for (0, 0, 1) it gives (-1, 0,
            // 0).
            Vector3 refRight = new Vector3(-this.LookDirection.z, LookDirection.y, LookDirection.x);
            float scale = 2 * CameraTargetRange;

            Vector3 unclippedPosition = this.SmoothedFollowPosition
                + (-delta.y) * scale * LookDirection + delta.x * scale * refRight;

            bool clipped = ClipToPanBounds(ref unclippedPosition);
            this.SmoothedFollowPosition = unclippedPosition;

            // Disable later lerp to this Character's position since we're manually panning
            FixedPosition = unclippedPosition;

            return clipped;
        }
        #endregion


        #region Private Instance Data
        private static Vector3 dbgMinPosition =
            new Vector3(float.PositiveInfinity, 0, float.PositiveInfinity);
        private static Vector3 dbgMaxPosition =
            new Vector3(float.NegativeInfinity, 0, float.NegativeInfinity);
        #endregion
    }
    #endregion

    #region class GveCameraPinchZoomV1 : GveCameraPinchZoom
    /// <summary>
    /// Distance comes from interpolating reciprocals between 5 and 60, and the camera sits 1.2 ×
    /// distance above the followed point.
    /// </summary>
    public class GveCameraPinchZoomV1 : GveCameraPinchZoom
    {
        private readonly static MkLog log = new MkLog(typeof(GveCameraPinchZoomV1));

        // Constants for V1 camera
        public const float MinCameraDistance = 5.0f;
        public const float MaxCameraDistance = 60.0f;

        private const float CameraRangeElevationMin = 5.0f;
        private const float CameraRangeElevationFull = 8.0f;

        private const float CameraElevationMinFraction = 0.4f;    // Camera rel char height, pan inactive
        private const float CameraElevationMaxFraction = 1.5f;    // Camera rel char height, pan active
        private const float MinCameraDistanceFractionCharacterHeight = 2.5f;

        #region Constructor
        public GveCameraPinchZoomV1(Vector3 LookDirection, Transform parentTransform,
            GveCharacter Character, Vector3 PanBoundsMin, Vector3 PanBoundsMax) :
            base(Character, parentTransform, LookDirection, PanBoundsMin, PanBoundsMax) { }

        private GveCameraPinchZoomV1(GveCameraPinchZoomV1 otherCamera)
            : base(otherCamera) { }

        public override GveCameraPinchZoom CloneManualCamera()
        {
            return new GveCameraPinchZoomV1(this);
        }
        #endregion


        #region Public Instance API
        /// <summary>
        /// Inverts ComputeCameraDistance when no character minimum applies: a distance of 5 gives 0
        /// and 60 gives 1.
        /// </summary>
        private float GetCurrentZoomDEPRECATED()
        {
            float cameraDistanceToCharacter = ComputeCameraDistance();
            float currentZoom = (MinCameraDistance * MaxCameraDistance / cameraDistanceToCharacter
                - MaxCameraDistance) / (MinCameraDistance - MaxCameraDistance);
            return currentZoom;
        }

        /// <summary>
        /// Unlike V2, the position is not passed through ClipToPanBounds, and the result is always
        /// false.
        /// </summary>
        public override bool AdjustPan(Vector2 delta)
        {
            if (Character != null)
            {
                log.Error("GveCameraPinchZoomV1.AdjustPan for character camera " + this);
                return false;
            }

            Vector3 refRight = new Vector3(-this.LookDirection.z, LookDirection.y, LookDirection.x);
            float cameraDistanceToCharacter = ComputeCameraDistance();
            float scale = 2 * cameraDistanceToCharacter;

            this.SmoothedFollowPosition = this.SmoothedFollowPosition
                + (-delta.y) * scale * LookDirection + delta.x * scale * refRight;

            FixedPosition = SmoothedFollowPosition;
            return false;
        }
        #endregion

        /// <summary>
        /// Lerping 1/5 to 1/60 gives distance 5 at zoom 0, 60 at zoom 1, about 9.23 at 0.5 and
        /// about 28.6 at 0.9, so distance grows fastest near full zoom-out.
        /// </summary>
        private float ComputeCameraDistance()
        {
            float cameraDistanceToCharacter = 1.0f / UnityEngine.Mathf.Lerp(
                1.0f / MinCameraDistance, 1.0f / MaxCameraDistance, masterZoom);

            // A character raises the distance to at least 2.5 × its height; a height of 4 gives
            // 10, which overrides 9.23.
            if (Character != null)
            {
                float characterHeight = Character.UnitHeightWorld;
                float cameraDistanceCharacterMin =
                    MinCameraDistanceFractionCharacterHeight * characterHeight;

                if (cameraDistanceCharacterMin > cameraDistanceToCharacter)
                {
                    cameraDistanceToCharacter = cameraDistanceCharacterMin;
                }
            }

            return cameraDistanceToCharacter;
        }

        /// <summary>
        /// The camera sits d back and 1.2d up, so the range is d × sqrt(2.44) ≈ 1.562d, about 7.81
        /// at d = 5.
        /// </summary>
        protected override void ComputeCamera()
        {
            float cameraDistanceToCharacter = ComputeCameraDistance();
            float cameraHeightZoomOut = cameraDistanceToCharacter * CameraElevationMaxFraction;
            float cameraHeightZoomIn = cameraDistanceToCharacter * CameraElevationMinFraction;

            float cameraHeightZoomMiddle = cameraDistanceToCharacter * 1.2f;

            Vector3 cameraPosition = SmoothedFollowPosition - cameraDistanceToCharacter * LookDirection
                + new Vector3(0, cameraHeightZoomMiddle, 0);

            base.CameraTargetRange = (SmoothedFollowPosition - cameraPosition).magnitude;
            cameraTransform.position = cameraPosition;
            cameraTransform.LookAt(SmoothedFollowPosition);
        }
    }
    #endregion

    #region protected class GveCameraBlend : GveCam
    /// <summary>
    /// Interpolates between two cameras by the MkEase weight W. It owns its temporary endpoints and
    /// destroys them with itself.
    /// </summary>
    protected class GveCameraBlend : GveCam
    {
        public readonly MkEase Blend;
        /// <summary>
        /// camera0 may be null or another blend; camera1 is the target.
        /// </summary>
        public GveCameraBlend(float duration, MkEase.EaseStyle easeStyle, GveCam camera0, GveCam camera1)
            : base("Blend", null)
        {
            Blend = new MkEase(duration, easeStyle);
            this.Camera0 = camera0;
            this.Camera1 = camera1;
        }

        public GveCam Camera0 { get; private set; }
        public GveCam Camera1 { get; private set; }

        public override bool IsTmp { get { return true; } }

        /// <summary>
        /// Destroys only temporary endpoints; persistent ones stay owned by AllCameras.
        /// </summary>
        protected override void DoDestroy()
        {
            base.DoDestroy();
            if (Camera0 != null && Camera0.IsTmp) { Camera0.Destroy(); }
            Camera0 = null;
            if (Camera1 != null && Camera1.IsTmp) { Camera1.Destroy(); }
            Camera1 = null;
        }

        /// <summary>
        /// Camera1 is required. Once Blend.Update reports true, the start camera is released
        /// (destroyed if temporary), and from then on the blend copies Camera1 exactly. Only
        /// temporary endpoints are updated here, since persistent ones are updated through
        /// AllCameras.
        /// </summary>
        public override void LateUpdate(float smoothedCameraTension)
        {
            if (Camera1 == null)
            {
                throw new InvalidOperationException("LateUpdate with null Camera1");
            }

            if (Blend.Update(Time.deltaTime))
            {
                if (Camera0 != null && Camera0.IsTmp) { Camera0.Destroy(); }
                Camera0 = null;
            }

            if (Camera0 != null && Camera0.IsTmp) { Camera0.LateUpdate(smoothedCameraTension); }
            if (Camera1 != null && Camera1.IsTmp) { Camera1.LateUpdate(smoothedCameraTension); }

            if (Camera0 == null)
            {
                var cameraTransform1 = Camera1.GetCameraTransform();
                cameraTransform.position = cameraTransform1.position;
                cameraTransform.rotation = cameraTransform1.rotation;
                CameraTargetRange = Camera1.CameraTargetRange;
            }
            else
            {
                Transform cameraTransform0 = Camera0.GetCameraTransform();
                Transform cameraTransform1 = Camera1.GetCameraTransform();

                // With W = 0.25 the pose lies a quarter of the way from Camera0 to Camera1; Lerp
                // and Slerp clamp W to 0..1.
                cameraTransform.position = Vector3.Lerp(
                    cameraTransform0.position, cameraTransform1.position, Blend.W);
                cameraTransform.rotation = Quaternion.Slerp(
                    cameraTransform0.rotation, cameraTransform1.rotation, Blend.W);
                CameraTargetRange = Mathf.Lerp(
                    Camera0.CameraTargetRange, Camera1.CameraTargetRange, Blend.W);
            }
        }
    }
    #endregion
}
