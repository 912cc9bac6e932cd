/*
 * Plays a one-shot halo flare that follows a target RectTransform on the overlay canvas. Create
 * instantiates the prefab under a parent, and Init finds the three flare images and leaves the
 * object inactive. Play stores the target and delay, makes the images transparent, resets the
 * clock and activates the object. LateUpdate then places the flare at the target's centre every
 * frame, animates fade, scale and rotation, and deactivates the object once the animation ends.
 */
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// A transient flash periodic halo flare starting at a UI object (such as a stash item) to draw
/// the players attention.
/// 
/// Assumes Canvas rendering mode is Overlay.
/// 
/// HierarchyRoot/PanelFlare/ImageFlare_Base
/// </summary>
public class GveUI_Flare : MonoBehaviour {
  private static readonly MkLog log = new MkLog(typeof(GveUI_Flare));
  private static readonly Color Invisible = new Color(0, 0, 0, 0);

  private GveUI_Dialog.Context context;
  private RectTransform rtPlayPosition;
  private float delaySeconds;
  
  private Image ImageStashFlare_Base;
  private Image ImageStashFlare_Brighten;
  private Image ImageStashFlare_Crisp;
  private float tPlay = 0;
  /// <summary>
  /// Reused buffer for the target's four corners, filled on every LateUpdate.
  /// </summary>
  private readonly Vector2[] localCorners = new Vector2[4];

  public static GveUI_Flare Create(GveUI_Dialog.Context context, GameObject parent) {
    GameObject gameObject = GveGameController.GetUIInstance("Panel/PanelFlare");
    gameObject.transform.SetParent(parent.transform, false);
    GveUI_Flare gveUIFlare = gameObject.AddComponent<GveUI_Flare>();
    gveUIFlare.Init(context);
    return gveUIFlare;
  }

  private void Init(GveUI_Dialog.Context context) {
    this.context = context;
    ImageStashFlare_Base = GveUtil.FindChildComponent<Image>(gameObject, "ImageStashFlare_Base");
    ImageStashFlare_Brighten = GveUtil.FindChildComponent<Image>(gameObject,
        "ImageStashFlare_Brighten");
    ImageStashFlare_Crisp = GveUtil.FindChildComponent<Image>(gameObject,
        "ImageStashFlare_Crisp");
    gameObject.SetActive(false);
  }
  
  /// <summary>
  /// Play, with the flare moving in the coordinate system of rtPlayPosition.
  /// </summary>
  public void Play(RectTransform rtPlayPosition, float delaySeconds) {
    // A null target is refused, and the flare keeps whatever state it had.
    if (rtPlayPosition == null) {
      log.Error("Play with null rt");
      return;
    }
    this.rtPlayPosition = rtPlayPosition;
    this.delaySeconds = delaySeconds;

    ImageStashFlare_Base.color = Invisible;
    ImageStashFlare_Brighten.color = Invisible;
    ImageStashFlare_Crisp.color = Invisible;

    // Resetting tPlay restarts the animation, so calling Play again while it runs starts over from
    // the delay.
    tPlay = 0;
    gameObject.SetActive(true);
  }

  private void LateUpdate() {
    // The target's rect is converted to canvas space each frame, so the flare follows a target
    // that moves.
    if (rtPlayPosition != null) {
      Rect overlayRect;
      Rect overlayBoundsRect;
      context.OverlayRectTransformCornersToCanvasLocal(rtPlayPosition, localCorners,
          out overlayRect, out overlayBoundsRect);
      ((RectTransform) transform).anchoredPosition = overlayRect.center;
    } else {
      // error
      gameObject.SetActive(false);
    }
    
    const float flyDurationSeconds = 1f;
    // Progress runs from 0 to 1 over one second after the delay and stays 0, which makes the flare
    // invisible, during the delay. It uses unscaled time, so timeScale does not slow it. For
    // example, with a 0.5 s delay, tPlay 1.0 gives 0.5. It is computed before tPlay advances, so
    // the first frame always has progress 0.
    float tFlyFlatAlpha = Mathf.Clamp01((tPlay - delaySeconds) / flyDurationSeconds);
    tPlay += Time.unscaledDeltaTime;

    // Alpha rises linearly over the first 30% of progress and falls over the remaining 70%:
    // progress 0.15 gives 0.5, 0.3 gives 1, 0.65 gives 0.5 and 1 gives 0.
    float tAlpha = tFlyFlatAlpha < 0.3f ? tFlyFlatAlpha / 0.3f : ((1 - tFlyFlatAlpha) / 0.7f);
    ImageStashFlare_Base.color = new Color(1, 1, 1, tAlpha);
    // Both halo layers grow from 2.5 to 3 times their scale with the alpha, while Brighten turns
    // to -90 degrees and Crisp to -180 degrees over the whole progress.
    float scale = Mathf.Lerp(2.5f, 3f, tAlpha);
    ImageStashFlare_Brighten.transform.localScale = new Vector3(scale, scale, scale);
    ImageStashFlare_Brighten.transform.localRotation 
        = Quaternion.AngleAxis(Mathf.Lerp(0, -90, tFlyFlatAlpha), new Vector3(0, 0, 1));
    ImageStashFlare_Brighten.color = new Color(1, 1, 1, tAlpha);
    ImageStashFlare_Crisp.transform.localScale = new Vector3(scale, scale, scale);
    ImageStashFlare_Crisp.transform.localRotation 
        = Quaternion.AngleAxis(Mathf.Lerp(0, -180, tFlyFlatAlpha), new Vector3(0, 0, 1));
    ImageStashFlare_Crisp.color = new Color(1, 1, 1, tAlpha);

    // Clamp01 returns exactly 1 once the second is over, so this equality is reached and the flare
    // stays off until the next Play.
    if (tFlyFlatAlpha == 1) {
      gameObject.SetActive(false);
    }
  }
}
