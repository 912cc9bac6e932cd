using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Gamecore;
using UnityEngine;
using UnityEngine.UI;

/// Creates a billboard sprite and attaches to unit to identify (when zoomed out).
public class GveUI_UnitMarkerWorld:MonoBehaviour {
	private static readonly MkLog log=new MkLog(typeof(GveUI_UnitMarkerWorld));

	private static readonly Color hpColorHighlighted = new Color(1, 0.85490196f, 0.145098047f); // Yellow.

	public const bool HideMarkerOnceDead=true;
	private const bool IsScaledByGlobalScale = true;

	private const bool MoveMarkerNearCamera=true;
	private const float MarkerScale=0.3f;
	private const float MinFov = 5f; // Just under VeryClose* FOV.
	private const float MaxFov = 30f;

	// Range [0,VertFieldOfView]: closer towards 0 moves the hithering plane further away.
	// Closer to VertFieldOfView moves the hithering plane closer to the camera.
	private const float HitherPlaneCompression=30;

	private const float HitherPlanePaddingOffset=0.1f; // Offset hithering plane by a bit so billboard always considered in front.

	public GveCharacter Character { private set; get; }

	private bool thisTeam;
	private Vector3 baseScale;
	private Vector3 baseHpBarScale;
	private Canvas canvas;
	private Text text;
	private Image HPBarBackBorder;
	private Image HpBarFillArea;
	private Image HpBarFill;

	public static GveUI_UnitMarkerWorld Create(GveCharacter character, string name, GameObject parent, bool thisTeam) {
		var ui = GveGameController.GetUIInstance("Canvas/CanvasUnitMarker");
		ui.name=name;
		ui.transform.SetParent(parent.transform, false);
		var instance = ui.AddComponent<GveUI_UnitMarkerWorld>();
		instance.Character=character;
		instance.thisTeam=thisTeam;
		return instance;
	}
	
	void Awake() {
		canvas=GetComponent<Canvas>();
		baseScale = transform.localScale;
		HPBarBackBorder=GveUtil.FindComponent<Image>(this, "HPBarBackBorder");
		HpBarFillArea=GveUtil.FindComponent<Image>(this, "HpBarFillArea");
		HpBarFill=GveUtil.FindComponent<Image>(this, "HpBarFill");
		baseHpBarScale = HpBarFill.gameObject.transform.localScale;
		// Initial fill width of 0.8 is shown only until Start sets the bar to 0.
		HpBarFill.gameObject.transform.localScale=new Vector3(0.8f, baseHpBarScale.y, baseHpBarScale.z);
		highlighted = false;
		// NaN never equals any value, so the first SetHpBar call always applies its scale.
		hpBarFraction = float.NaN;
	}

	void Start() {
		UpdateColor();
		SetHpBar(0);
	}

	private float hpBarFraction;
	private void SetHpBar(float fraction) {
		// Skips the transform write when the fraction is unchanged, since this is called every
		// refresh.
		if( fraction != hpBarFraction ) {
			hpBarFraction = fraction;
			HpBarFill.gameObject.transform.localScale=new Vector3(fraction, baseHpBarScale.y, baseHpBarScale.z);
		}
	}

	private bool highlighted;

	public bool IsHighlighted {
		get { return highlighted; }
		set {
			if( value != highlighted ) {
				highlighted=value;
				UpdateColor();
			}
		}
	}

	private void UpdateColor() {
		HpBarFill.color = highlighted ? hpColorHighlighted : Character.Team.Color;
	}

	public void UpdateRefreshUI(long tRender) {

		if( Character.IsRendered && ! Character.IsDead ) {
			gameObject.SetActive(true);
			int maxHp = Character.StatSnapshot.MaxHp;
			// A zero MaxHp gives an empty bar instead of a division by zero.
			float fraction = maxHp > 0 ? (float)Character.StatSnapshot.Hp / maxHp : 0;
			SetHpBar(fraction);
		} else {
			gameObject.SetActive(false);
		}
	}

	void LateUpdate() {
		// Place at top of character in its center.
		Camera cam = Camera.main; 
		if( ReferenceEquals(cam, null) ) {
			return;
		}

		// In [0,1]: closeness to very close.
		float fov = GveGame.VerticalFOVMeters;
		// Maps FOV linearly onto [0,1] over [5,30]; e.g. fov 17.5 gives 0.5. Values outside that
		// range are not clamped, so Lerp clamps them later.
		float vcRatio = (fov - MinFov) * (1 / (MaxFov - MinFov));

		Vector3 position;
		// Lifts the marker above the unit by 0.1 when zoomed in up to 1.2 when zoomed out.
		float markerPlaneOff= Mathf.Lerp(HitherPlanePaddingOffset, 1.2f, vcRatio);
		position = Character.gameObject.transform.position + new Vector3(0, Character.UnitHeightWorld, 0)
			+ cam.transform.up * markerPlaneOff;

		Vector3 camPos = cam.transform.position;
		Vector3 camFwd = cam.transform.forward;
		float near = Camera.main.nearClipPlane;

		Vector3 toMarker = position-camPos;
		float toMarkerProjF = Vector3.Dot( camFwd, toMarker );
		float hitherPlaneF = near + HitherPlanePaddingOffset;
		float hitherOffF = toMarkerProjF - hitherPlaneF;

		// Marker is behind the hither plane; it keeps its raw position and the scale check below
		// zeroes it.
		if( hitherOffF < 0 ) {
			// Don't worry about passing the camera plane, just hide rest of this frame.
		} else {
			// Move forward-or-stay to hither plane.
			float onHitherF = hitherPlaneF + hitherOffF * (1 / HitherPlaneCompression);

			// Moving along the camera ray keeps the marker on the same screen point while pulling
			// it closer.
			float lerpF = onHitherF / toMarkerProjF;
			position = Vector3.Lerp(camPos, position, lerpF);
		}

		// Face camera. Center+rotate on top of unit.
		transform.position = position;
		// Copying the camera forward makes the canvas face the camera as a billboard.
		transform.forward = camFwd;

		Vector3 camToMarker = transform.position - camPos;
		float projF2 = Vector3.Dot(camFwd, camToMarker);
		if( projF2> near ) {
			// Scaling by depth cancels perspective shrink, so markers keep a constant screen size.
			float markerScale = MarkerScale*projF2;

			// the look when up close.
			markerScale *= Mathf.Lerp(1.5f, 0.8f, vcRatio);

			transform.localScale = markerScale * baseScale;
		} else {
			// A zero scale hides the marker without deactivating it, so UpdateRefreshUI keeps
			// control of active state.
			transform.localScale = Vector3.zero;
		}

	}

}
