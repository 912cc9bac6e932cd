/*
 * Renders a character preview inside a UI panel. Create instantiates an environment panel on a
 * dedicated layer whose lights affect only that layer, and attaches this component to the panel's
 * camera. Each frame the camera's pixel rect follows the screen rect of a UI RectTransform, and
 * the camera yaws so the unit at the origin appears at horizontal viewport fraction unitXPosition.
 * LoadCharacter shows one character at a time, reusing the current one, an LRU-cached one or a
 * newly created one. Evicted characters are destroyed, and ClearCache destroys them all.
 */
using UnityEngine;
using UnityEngine.UI;
using Mk.Common;
using Mk.Common.Util;
using Mk.Common.Gamecore;
using Mk.Common.Gve;



public class GveUI_UnitCamera : MonoBehaviour
{
	private static readonly MkLog log = new MkLog(typeof(GveUI_UnitCamera));
	private const bool Verbose = false;

	private const bool AdjustCameraDistance = false;
	private const bool AdjustCameraPan = true;
	private const bool SmallCharactersLookSmall = true;
	private const bool BigCharactersLookBig = true;
	private const bool CameraPixelRoundDown = false;    // Otherwise camera will include border lines (int) results in truncation of floats
	private const bool VerboseCache = false;

	private UnityEngine.Vector3 unitPosition;
	RectTransform targetRectTransform;
	Rect targetScreenRect;
	float cameraBaseRange;
	Vector3 cameraBasePosition;
	Quaternion cameraBaseRotation;
	Vector3 cameraBaseForward;

	float unitHeight;

	GveGame game;
	MkLRU<MkCharacter, GveCharacter> characterLRU;
	GveCharacter currentRenderUnit;

    public float unitXPosition = 0.3f;

    public static GveUI_UnitCamera Create(GveGame game, RectTransform targetRectTransform, int CharacterCacheSize)
    {
    	var panelEnv = GveGameController.GetUIInstance("Panel/PanelCharacterEnv");
        panelEnv.transform.position = Vector3.zero;
        panelEnv.transform.rotation = Quaternion.identity;
        panelEnv.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
        GveUtil.SetLayerRecursive(panelEnv.transform, GveGameController.LayerPanelCharacter);
        var lights = panelEnv.GetComponentsInChildren<Light>();
        foreach (var light in lights)
        {
            light.cullingMask = GveGameController.LayerPanelCharacterMask;
        }
		var camera = GveUtil.FindComponent<Camera>(panelEnv, "Camera");
	    camera.transparencySortMode = TransparencySortMode.Orthographic;
        var uiUnitCamera = camera.gameObject.AddComponent<GveUI_UnitCamera>();
	    // Init needs only the transform. Unity calls Start and Update later, after
	    // targetRectTransform and UnityCamera below are assigned.
	    uiUnitCamera.Init(CharacterCacheSize, game);

	    uiUnitCamera.targetRectTransform = targetRectTransform;
	    uiUnitCamera.PanelEnv = panelEnv;
	    uiUnitCamera.UnityCamera = camera;

		return uiUnitCamera;
    }

    public GameObject PanelEnv { get; private set; }
    public Camera UnityCamera { get; private set; }

    /// <summary>
    /// The base range is the distance to the unit along the camera's forward. A camera at (0,1,-5)
    /// facing +z gives dot((0,0,1),(0,-1,5)) = 5.
    /// </summary>
    private void Init(int CharacterCacheSize, GveGame game)
    {
	    this.game = game;
		unitPosition = Vector3.zero;  // Unit in Camera location
		cameraBasePosition = transform.position;
		cameraBaseRotation = transform.rotation;
		cameraBaseForward  = transform.forward;
		var vectorToUnit = unitPosition - cameraBasePosition;
		cameraBaseRange = Vector3.Dot(cameraBaseForward, vectorToUnit);

		characterLRU = new MkLRU<MkCharacter, GveCharacter>(CharacterCacheSize);
	}

	private void Start()
	{
		UpdateScreenRect();
	}

	public void SetAllActive(bool enabled)
	{
		PanelEnv.SetActive(enabled);
	}

	public void SetUnitHeight(float unitHeight)
	{
		this.unitHeight = unitHeight;
	}

    readonly Vector3[] corners = new Vector3[4];
	/// <summary>
	/// Snaps the rect outward to whole pixels: xMin 10.4 and xMax 99.2 become 10 and 100, a width
	/// of 90. pixelRect is assigned only when the rect changes.
	/// </summary>
	private void UpdateScreenRect()
	{
        if (targetRectTransform == null) { return; }

        targetRectTransform.GetWorldCorners(corners);
        var r = GveUtil.CornersToRect(corners);
		var xMin = Mathf.Floor(r.xMin);
		var xMax = Mathf.Ceil(r.xMax);
		var yMin = Mathf.Floor(r.yMin);
		var yMax = Mathf.Ceil(r.yMax);
		var t = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		if (!t.Equals(targetScreenRect))
		{
			targetScreenRect = t;
			UnityCamera.pixelRect = t;
		}
	}

	/// <summary>
	/// Casts a ray through viewport point (unitXPosition, 0.5) and projects it and the direction to
	/// the unit onto the XZ plane. The camera then turns about world up by the angle
	/// MkUtil.rotationTo returns, so the unit sits at that horizontal fraction; 0.3 places it left
	/// of centre.
	/// </summary>
	private void UpdateCameraPosition()  // Called on update Frame by update loop to reposition camera to a sensible vantage.
	{
		var viewportRay = UnityCamera.ViewportPointToRay(new Vector3(unitXPosition, 0.5f, 0f));
		var directionToUnit = (unitPosition - transform.position).normalized;
		var viewportRayV2 = new Vector2(viewportRay.direction.x, viewportRay.direction.z).normalized;
		var directionToUnitV2 = new Vector2(directionToUnit.x, directionToUnit.z).normalized;
		var rotationDegreesXZ = MkUtil.rotationTo(directionToUnitV2, viewportRayV2);
		transform.Rotate(Vector3.up, rotationDegreesXZ);
	}

	public void Update()
	{
		UpdateScreenRect();         // Called on Frame updates to keep camera rect positioned relative to its host.
		UpdateCameraPosition();
	}


	/// <summary>
	/// Only hides the object; it stays in the cache for reuse.
	/// </summary>
	public void DisableCharacter()
	{
		if (currentRenderUnit != null)
		{
			currentRenderUnit.gameObject.SetActive(false);
		}
		if (VerboseCache) { log.Debug("UnloadCharacter"); }
	}

    public void LoadCharacter(MkCharacter character)
    {
		if (currentRenderUnit != null && currentRenderUnit.Character == character)
		{
			currentRenderUnit.gameObject.SetActive(true);
			if (VerboseCache) { log.Debug("LoadCharacter re-use current"); }
			return;
		}

		// The previous unit is hidden before any switch, so only one character is ever visible.
		DisableCharacter();
		var cachedUnit = characterLRU.Read(character);
		if (cachedUnit != null)
		{
			currentRenderUnit = cachedUnit;
			currentRenderUnit.gameObject.SetActive(true);
			if (VerboseCache) { log.Debug("LoadCharacter re-use cached"); }
		}
		else
		{
			currentRenderUnit = GveCharacter.Create
			(
				game, 
				character, 
				Vector3.zero, 
				Quaternion.AngleAxis(0, Vector3.up), 
				"PanelCharacterUnit_" + character.UnityName, 
				parent:PanelEnv.transform, 
				team:null,
				layer:GveGameController.LayerPanelCharacter,
				isCharacterPreview: true
			);
			// When the cache is full, Write hands back the evicted unit, which is destroyed
			// because nothing references it any longer.
			var retired = characterLRU.Write(character, currentRenderUnit);
			if (retired != null)
			{
				Destroy(retired.gameObject);
			}
			if (VerboseCache) { log.Debug("LoadCharacter create new"); }
		}
		// Reached on the cached and newly created paths; the re-use-current path returns early
		// with the height already set.
		SetUnitHeight(currentRenderUnit.UnitHeightWorld);
	}

    /// <summary>
    /// Mounts both hands from the snapshot; does nothing when no unit is loaded.
    /// </summary>
    public void SetUnitWeapons(MkUnitSnapshot stats)
    {
		if (currentRenderUnit != null)
		{
			currentRenderUnit.SetMountedWeapon(MkMountPoint.RightHand, stats.WeaponMountPointRight);
			currentRenderUnit.SetMountedWeapon(MkMountPoint.LeftHand, stats.WeaponMountPointLeft);
		}
    }

	/// <summary>
	/// currentRenderUnit is dropped first so later DisableCharacter or LoadCharacter calls never
	/// touch a destroyed object.
	/// </summary>
	public void ClearCache()
	{
		currentRenderUnit = null;
		foreach (var e in characterLRU.ToList())
		{
			Destroy(e.gameObject);
		}
		characterLRU.Clear();
		if (VerboseCache) { log.Debug("ClearCache() destroyed all chached characters."); }
	}
}
