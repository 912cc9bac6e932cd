using Mk.Common;
using UnityEngine;
/// <summary>Flash a partially transparent and colored overlay image controlled by IsFlashing,
/// using up to 80% image opacity, fading out over the first 20% of each IntervalMs period.
/// 
/// HierarchyRoot/PanelMe/ImageFlasher</summary>
public class GveUI_Flasher : MonoBehaviour {
  private static readonly MkLog log = new MkLog(typeof(GveUI_Flasher));
  
  private const float FractionOn = 0.0f;
  private const float FractionOff = 0.8f;
  private const float PeakBrightness = 0.8f;
  
  private UnityEngine.UI.Image imageFlasher;
  
  /// <summary>Time between flashes. Can change when on. We use a fixation
  /// to an overall point in time, to get more steady/stable synchronized to the
  /// seconds clock. Flash for 20% of this duration.</summary>
  public int IntervalMs = 1200;
  private bool _IsFlashing;
  /// <summary>Original period starting point synchronized to seconds.</summary>
  private long tStartFlash = -1;

  public static GveUI_Flasher Create(GameObject parent) {
    GameObject gameObject = GveGameController.GetUIInstance("Panel/ImageFlasher");
    gameObject.transform.SetParent(parent.transform, false);
    GveUI_Flasher gveUIFlash = gameObject.AddComponent<GveUI_Flasher>();
    gveUIFlash.Init();
    return gveUIFlash;
  }

  private void Init() {
    imageFlasher = GetComponent<UnityEngine.UI.Image>();
    if (imageFlasher == null) {
      log.Error("Missing Image component?");
    }
    _IsFlashing = false;
    gameObject.SetActive(false);
  }

  public bool IsFlashing {
    get => _IsFlashing;
    set {
      if (_IsFlashing != value) {
        _IsFlashing = value;
        if (_IsFlashing) {
          // Restarting the phase only on a false-to-true change keeps repeated true assignments
          // from resetting the flash.
          tStartFlash = MkUtil.TimeElapsedMs;
        }
        gameObject.SetActive(_IsFlashing);
      }
    }
  }

  private void Update() {
    // The phase is counted down from tStartFlash: relMs is IntervalMs at the start of each period
    // and falls toward 1 just before the next one.
    long relMs = IntervalMs - ((MkUtil.TimeElapsedMs - tStartFlash) % IntervalMs);
    float intervalAlpha = Mathf.Clamp01(((float) relMs) / ((float) IntervalMs));
    if (intervalAlpha > 1) {
      intervalAlpha = 1;
    } else if (intervalAlpha > FractionOff) {
      intervalAlpha = (intervalAlpha - FractionOff) / (1 - FractionOff);
    } else {
      intervalAlpha = 0;
    }
    
    if (imageFlasher != null) {
      imageFlasher.color =
          new Color(1,
              1,
              1,
              PeakBrightness * intervalAlpha);
    }
  }
}
