/*
 * A button that shows a text label over the Button2 border sprites. The label is white when the
 * button is enabled and not silently disabled, and gray otherwise. InitInstance attaches the
 * component to an existing object, sets the handler and initializes it.
 */
using UnityEngine;
using UnityEngine.UI;
using Mk.Common;
using System;
using Facebook.Unity;
using Mk.Common.Gve;

public class GveUI_TextButton : GveUI_ImageButton
{
	static readonly MkLog log = new MkLog(typeof(GveUI_TextButton));
	const bool overrideBorder = false;
	const bool overrideBackground = false;

	public static GveUI_TextButton InitInstance(GameObject buttonObject, GveUI_ImageButton.ButtonHandler handler, object Data = null)
	{
		var button = buttonObject.AddComponent<GveUI_TextButton>();
		button.Handler = handler;
		button.Init(handler, Data);
		return button;
	}
	public static GveUI_TextButton InitInstance(GameObject buttonObject, Action onClick, object Data = null)
	{
		// Wraps the callback in SimpleButtonHandler; a null onClick gives a null handler.
		return InitInstance(buttonObject, onClick != null ? new SimpleButtonHandler(onClick) : null, Data);
	}

	#region implementation

	protected override string GetBorderSpriteTagEnabled() { return "Buttons/Button2/Button2_enabled"; }
	protected override string GetBorderSpriteTagDisabled() { return "Buttons/Button2/Button2_disabled"; }
	protected override string GetBorderSpriteTagHighlighted() { return "Buttons/Button2/Button2_highlighted"; }

	protected void Init(GveUI_ImageButton.ButtonHandler handler, object Data)
	{
		base.Init(null, false, handler, Data);
		ShowText(true);
		if (imageBackground != null) 
		{
			ShowImageBackground(true);
		}
	}


	protected override void RefreshBackground()
	{
		base.RefreshBackground();

		// Runs after the base refresh so the label colour tracks the same enabled state as the
		// background.
		textOverlay.color = IsEnabled && !IsSilentDisabled ? Color.white : Color.gray;
	}

	#endregion
}
