/*
 * Shows a slideshow of pictures from cloudSync.GetNextSprite in two stacked Image children,
 * switching on clock-aligned cycle boundaries and cross-fading from the visible image to the
 * hidden one. Create attaches and initializes the component; Update then steps through shown and
 * transition states. A click reports cloudSync.CurrentFilePath and whether a fade is in progress
 * to the callback passed in.
 */
using System;
using Mk.Common;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Cycle between available pictures on timer, handle click using parent's.
/// </summary>
public class GveUI_PanelCard : MonoBehaviour, IPointerClickHandler
{
    private static readonly MkLog log = new MkLog(typeof(GveUI_PanelCard));
    private const float TransitionDuration = 1;

    /// <summary>
    /// Transition to next image when done
    /// </summary>
    public AnimTransition Transition;
    /// <summary>
    /// Seconds an image stays before the next cycle boundary; Init overwrites the default from the
    /// cycle duration.
    /// </summary>
    public float ShowDuration = 5;
    public enum AnimTransition
    {
        Dissolve,
        Scroll
    }

    private enum AnimState
    {
        NotSet, // init
        Image0, Image0to1, Image1, Image1to0
    }

    public delegate void OnClickPanel(string filePath, bool isTransition);

    private GveUI_StartGame playController;
    private GveUI_CloudSync cloudSync;
    private OnClickPanel onClickPanel;
    private Image Image0, Image1;

    private AnimState currentAnimState;
    private Sprite currentSprite;
    private long tLastState;

    public static GveUI_PanelCard Create(
        GveUI_StartGame playController, GveUI_CloudSync cloudSync, float CycleDuration, OnClickPanel onClickPanel,
        GameObject gameObject)
    {
        var r = gameObject.AddComponent<GveUI_PanelCard>();
        r.Init(playController, cloudSync, CycleDuration, onClickPanel);
        return r;
    }

    private void Init(
        GveUI_StartGame playController, GveUI_CloudSync cloudSync, float CycleDuration, OnClickPanel onClickPanel)
    {
        this.playController = playController;
        this.cloudSync = cloudSync;
        // Show time is the cycle minus the one-second fade, at least one second: a cycle of 5
        // gives 4, a cycle of 1.5 gives 1, so the full cycle becomes 2.
        this.ShowDuration = Math.Max(TransitionDuration, CycleDuration - TransitionDuration);
        this.onClickPanel = onClickPanel;

        Image0 = GveUtil.FindChildComponent<Image>(gameObject, "Image0");
        Image1 = GveUtil.FindChildComponent<Image>(gameObject, "Image1");

        // If no sprite is ready yet, Image0 keeps its current picture and Update asks again on
        // every frame because currentSprite stays null.
        this.currentSprite = cloudSync.GetNextSprite();
        if (currentSprite != null)
        {
            Image0.overrideSprite = currentSprite;
        }
        SetState(AnimState.Image0);
        Image0.gameObject.SetActive(true);
        Image1.gameObject.SetActive(false);
    }

    private void SetState(AnimState newState)
    {
        this.currentAnimState = newState;
        this.tLastState = MkUtil.TimeElapsedMs;
    }

    private void Update()
    {
        var TimeMs = MkUtil.TimeElapsedMs;
        var t = (TimeMs - tLastState) * 0.001f;

        switch (currentAnimState)
        {
            case AnimState.Image0:
            case AnimState.Image1:
                var currentImageIsImage0 = currentAnimState == AnimState.Image0; // else image1
                Image0.gameObject.SetActive(currentImageIsImage0);
                Image1.gameObject.SetActive(!currentImageIsImage0);
                Image0.color = Color.white;
                Image1.color = Color.white;

                var cycleDurationMs = (long)((ShowDuration + TransitionDuration) * 1000);
                // Next multiple of the cycle length after the state started, on the absolute
                // clock: with a 5000 ms cycle and tLastState 12300, 12300 / 5000 = 2 gives 15000.
                // The first hold can be shorter than ShowDuration, and any cards with the same
                // cycle length switch at the same boundaries.
                var tNextCycle = cycleDurationMs + cycleDurationMs * (tLastState / cycleDurationMs);
                if (TimeMs > tNextCycle || currentSprite == null)
                {
                    var nextSprite = cloudSync.GetNextSprite();
                    if (nextSprite != null)
                    {
                        // The timestamp is not reset here, so a repeated sprite makes the check
                        // pass again on every frame until a different one arrives.
                        if (ReferenceEquals(currentSprite, nextSprite))
                        {
                            // same image, nothing to transition to
                        }
                        else
                        {
                            // animate transition to new
                            currentSprite = nextSprite;
                            // The new picture goes into the hidden image so the visible one can
                            // fade out over it.
                            if (currentAnimState == AnimState.Image0)
                            {
                                Image1.overrideSprite = currentSprite;
                                SetState(AnimState.Image0to1);
                            }
                            else
                            {
                                Image0.overrideSprite = currentSprite;
                                SetState(AnimState.Image1to0);
                            }
                        }
                    }
                }
                break;

            case AnimState.Image0to1:
            case AnimState.Image1to0:
                var is0To1 = currentAnimState == AnimState.Image0to1;
                var imageFrom = is0To1 ? Image0 : Image1;
                var imageTo = is0To1 ? Image1 : Image0;
                // Fraction of the fade done: 0.5 s into a one-second transition gives 0.5, so the
                // outgoing image is drawn at alpha 0.5.
                var pT = t / TransitionDuration;
                if (pT >= 1)
                {
                    imageFrom.gameObject.SetActive(false);
                    imageTo.gameObject.SetActive(true);
                    // The new state restarts tLastState, so the next cycle boundary is counted
                    // from the end of the fade.
                    SetState(is0To1 ? AnimState.Image1 : AnimState.Image0);
                }
                else
                {
                    imageFrom.gameObject.SetActive(true);
                    imageTo.gameObject.SetActive(true);
                    switch (Transition)
                    {
                        case AnimTransition.Dissolve:
                            imageTo.transform.SetAsFirstSibling(); // alpha only OK if behind. If in front of imageFrom, color alpha should be 1 for both and imageTo in foreground.
                            imageTo.color = Color.white;
                            imageFrom.color = new Color(1, 1, 1, 1.0f - pT);
                            break;
                        case AnimTransition.Scroll:
                        default:
                            log.Error("TODO Transition ", Transition);
                            break;
                    }
                }
                break;
            default:
                log.Error("Update TODO state ", currentAnimState);
                break;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // True during either fade, when the image being shown may not match the file path
        // returned.
        bool isTransition = currentAnimState != AnimState.Image0 && currentAnimState != AnimState.Image1;
        var filePath = cloudSync.CurrentFilePath;
        if (onClickPanel != null && filePath != null)
        {
            onClickPanel(filePath, isTransition);
        }
    }
}
