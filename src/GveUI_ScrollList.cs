using Mk.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.EventSystems;

/**
 * Add to a vertical or horizontal scroll list of buttons to make select only one
 */
public class GveUI_ScrollList : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler
{
	private static readonly MkLog log = new MkLog(typeof(GveUI_ScrollList));
	private const bool Verbose = false;

	// when clicking, max distance finger moves for click compared to dragging
	private const float MaxClickDragThresholdScreenFraction = 0.025f; // iPad 264ppi 2048x1536, 1.9cm touch? so 2% screen 33px ~53px ~ 1cm

	private static float GetMaxClickDragThreshold()
	{
		// Rounded up to whole pixels. Example: a screen height of 1536 gives ceil(38.4) = 39 px.
		return Mathf.Ceil(Screen.height * MaxClickDragThresholdScreenFraction);
	}

	// callback to do something when a button is clicked. this includes clicking a second time on a highlighted (selected) button
	public delegate void OnClickButton(GveUI_ImageButton button, bool WasAlreadySelected);

	public ReadOnlyCollection<GveUI_ImageButton> Buttons;
	public GveUI_ImageButton CurrentSelection { get; private set; }

	// callback when clicking a button to start something
	private OnClickButton onClickButton;

	// state
	private bool mayBeClick;
	private Vector2 touchStartPosition;
	private GveUI_ImageButton touchStartButton;

	// from MkButton, register clicks to each item's script component
	public void Init(IEnumerable<GveUI_ImageButton> allButtons, OnClickButton onClickButton)
	{
		if (onClickButton == null) throw new ArgumentException("Init null onClickButton");
		this.onClickButton = onClickButton;
		// The list is copied, so later changes to allButtons have no effect here.
		Buttons = new List<GveUI_ImageButton>(allButtons).AsReadOnly();
		CurrentSelection = null;
	}

	public void AddButton(GveUI_ImageButton button)
	{
		// A new read-only list is built, so any copy of Buttons held by a caller stays unchanged.
		List<GveUI_ImageButton> list = new List<GveUI_ImageButton>(Buttons);
		list.Add(button);
		Buttons = list.AsReadOnly();
	}

	// call to set the buttons that are disabled
	public void SetDisabledButtons(ICollection<GveUI_ImageButton> buttonsToDisable)
	{
		foreach (GveUI_ImageButton button in Buttons)
		{
			// Buttons not in the collection are enabled again. Passing an empty collection enables
			// them all.
			button.IsEnabled = !buttonsToDisable.Contains(button);
		}
	}

	// highlight select button if started over a button
	public void OnPointerDown(PointerEventData eventData)
	{
		// The press position is used as the start point for measuring how far the finger has
		// moved.
		touchStartPosition = eventData.pressPosition;
		touchStartButton = FindButton(eventData);
		mayBeClick = true;
		if (touchStartButton != null)
		{
			// The pressed button is highlighted right away as touch feedback. It is reset by
			// RefreshSelectButtonHighlight.
			touchStartButton.IsForceHighlight = true;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
	}

	// select click on button
	public void OnPointerClick(PointerEventData eventData)
	{
		// OnDrag is not always called, so check on drag last
		CheckDragThreshold(eventData.position);
		if (mayBeClick)
		{
			GveUI_ImageButton button = FindButton(eventData);
			// Only counts as a click if the finger is released over the same button it pressed.
			if (button != null && button == touchStartButton)
			{
				if (button == CurrentSelection)
				{
					onClickButton(button, true /* WasAlreadySelected */);
				}
				else
				{
					onClickButton(button, false);
				}
			}
		}
		// Resets any pressed-button highlight back to showing only the current selection.
		RefreshSelectButtonHighlight();
	}

	// select the current selection button
	public void SetCurrentSelection(GveUI_ImageButton button)
	{
		CurrentSelection = button;
		RefreshSelectButtonHighlight();
	}

	public void RefreshSelectButtonHighlight()
	{
		foreach (GveUI_ImageButton button in Buttons)
		{
			button.IsForceHighlight = button == CurrentSelection;
		}
	}

	// unhighlight select button if dragged onto another button
	public void OnDrag(PointerEventData eventData)
	{
		CheckDragThreshold(eventData.position);
	}

	private void CheckDragThreshold(Vector2 position)
	{
		if (mayBeClick)
		{
			// Once the finger moves past the threshold, the touch is treated as a drag until the
			// next press.
			if ((position - touchStartPosition).magnitude > GetMaxClickDragThreshold())
			{
				mayBeClick = false;
				RefreshSelectButtonHighlight();
			}
		}
	}

	// find button on top of finger
	private GveUI_ImageButton FindButton(PointerEventData eventData)
	{
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, results);
		// Raycast results come back ordered front to back, so the topmost matching button is the
		// one returned.
		foreach (RaycastResult result in results)
		{
			GveUI_ImageButton button = FindButtonParent(result.gameObject);
			if (button != null)
			{
				return button;
			}
		}
		return null;
	}

	// dragging over child text component, get parent
	// also check if button is enabled or we're iterating over all canvas objects
	private GveUI_ImageButton FindButtonParent(GameObject go)
	{
		// Walks up from the hit object, so a tap on a child such as a label finds its button. A
		// disabled button, or one not in this list, is never returned.
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			GveUI_ImageButton button = t.gameObject.GetComponent<GveUI_ImageButton>();
			if (button != null && button.IsEnabled && Buttons.Contains(button))
			{
				return button;
			}
		}
		return null;
	}
}
