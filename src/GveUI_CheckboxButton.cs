using System;
using Mk.Common.Gve;
using UnityEngine;

/// <summary>
/// A button that toggles a check mark (its child ImageCheck) on each click. The handler hears of
/// every change of IsChecked, whether made by a click or by code.
/// </summary>
public class GveUI_CheckboxButton : GveUI_ImageButton
{
    private Action<GveUI_CheckboxButton, bool> onCheckboxChanged;
    private GameObject imageCheck;
    private bool isChecked;

    public static GveUI_CheckboxButton InitInstance(GameObject buttonObject, Action<GveUI_CheckboxButton, bool> onCheckboxChanged, bool isChecked)
    {
        var button = buttonObject.AddComponent<GveUI_CheckboxButton>();
        button.imageCheck = GveUtil.FindGameObject(buttonObject, "ImageCheck");
        button.Init(null, false, new SimpleButtonHandler(() => button.IsChecked = !button.IsChecked), null);
        // The initial state is set before the handler, so creating the button reports nothing.
        button.isChecked = isChecked;
        button.imageCheck.SetActive(isChecked);
        button.onCheckboxChanged = onCheckboxChanged;
        return button;
    }

    public bool IsChecked
    {
        get { return isChecked; }
        set
        {
            if (isChecked != value)
            {
                isChecked = value;
                imageCheck.SetActive(value);
                onCheckboxChanged(this, value);
            }
        }
    }
}
