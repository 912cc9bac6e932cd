/*
 * Builds a dropdown selector from a button whose child panel holds one template item. Each label
 * becomes a cloned item button. Picking an item records its index, shows its label on the main
 * button and reports it to a handler. Init must run first, because SetLabels finds the child
 * objects that SetSelection and SetDropdownVisible rely on, so the order of calls inside Init
 * matters. Clicking the main button toggles the panel, and clicking an item selects it and closes
 * the panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Json;

public class GveUI_Spinner : MonoBehaviour {
    public delegate void OnSelect(int selection, string label);

    public delegate void OnMenuShown(GveUI_Spinner spinner);

    static readonly MkLog log = new MkLog(typeof(GveUI_Spinner));

    const string ItemMenuName = "ItemMenu";
    const string PanelDropDownName = "PanelDropDown";
    const string ItemTextName = "Text";

    public OnSelect Handler;
    Text itemMenuText;
    GameObject panelDropDown;
    OnMenuShown onMenuShown;

    public static GveUI_Spinner Init(GameObject spinnerGameObject, IEnumerable<String> labels, OnSelect handler, int initialSelection=0, OnMenuShown onMenuShown=null) {
        GveUI_Spinner c = spinnerGameObject.AddComponent<GveUI_Spinner>();
        c.SetLabels(labels);
        c.Handler = handler;
        // Handler is assigned just before this, so the handler also fires here for the initial
        // selection.
        c.SetSelection(initialSelection);
        c.SetDropdownVisible(false);
        c.onMenuShown = onMenuShown;
        return c;
    }

    public ReadOnlyCollection<string> ItemLabels { get; private set;}
    public int Selection { get; private set; }

    public void SetLabels(IEnumerable<String> items) {
        // The labels are copied into a new list, so later changes to the caller's sequence do not
        // affect the menu.
        ItemLabels = new List<String>(items).AsReadOnly();
        UpdateMenu();
    }

    public void SetSelection(int i) {
        if (i < 0 || i >= ItemLabels.Count) {
            log.Error("SetSelection " + i + " out of range 0-" + (ItemLabels.Count-1), ", clamping");
            // Out-of-range values are clamped: 5 with three labels becomes 2, and -1 becomes 0.
            i = Math.Max(0, Math.Min(i, ItemLabels.Count - 1));
        }
        Selection = i;
        UpdateSelection();
        if (Handler != null) {
            Handler(i, ItemLabels[i]);
        }
    }

    public void SetDropdownVisible(bool visible) {
        panelDropDown.SetActive(visible);
        // The callback fires only when the panel opens, never when it closes.
        if (visible && onMenuShown != null) {
            onMenuShown(this);
        }
    }

    private void UpdateSelection() {
        itemMenuText.text = ItemLabels[Selection];
    }


    private void UpdateMenu() {
        try {
            // Find the dropdown and label within our button
            var buttonItemMenu = GveUtil.FindComponent<Button>(gameObject, ItemMenuName);
            itemMenuText = GveUtil.FindComponent<Text>(buttonItemMenu.gameObject, ItemTextName);
            panelDropDown = GveUtil.FindChild(buttonItemMenu.gameObject, PanelDropDownName);

            // Setup click to open:
            buttonItemMenu.onClick.RemoveAllListeners();
            buttonItemMenu.onClick.AddListener(OnClickMenuButton);

            // Remove old buttons and preserve one as template
            GameObject template = panelDropDown.transform.GetChild(0).gameObject;
            // The template is detached first so the clearing loop below does not destroy it.
            template.transform.parent = null;
            while (panelDropDown.transform.childCount > 0) {
                GameObject extraButton = panelDropDown.transform.GetChild(0).gameObject;
                // Destroy is deferred to the end of the frame, so each child is detached first to
                // make childCount drop and let the loop end.
                extraButton.transform.parent = null;
                Destroy(extraButton);
            }

            // Create the new buttons
            for (int i = 0; i < ItemLabels.Count; i++) {
                string newLabel = ItemLabels[i];
                GameObject newButton = Instantiate(template);
                newButton.name = "Item " + i + " " + newLabel;
                Button button = newButton.GetComponent<Button>();
                // A fresh copy per iteration lets each listener keep its own index instead of the
                // loop's final value.
                int buttonSelection = i; // avoid closure over "i"
                button.onClick.AddListener(() => OnClickItem(buttonSelection));
                Text text = GveUtil.FindComponent<Text>(newButton, ItemTextName);
                text.text =  newLabel;
                newButton.transform.SetParent(panelDropDown.transform);
            }
            // The template was only a source for clones, so it is removed once all items exist.
            Destroy(template);
        } catch(Exception e) {
            // A missing child or an empty panel is logged here rather than thrown, which leaves
            // the spinner only partly set up.
            log.Error("Dropdown initialization failed: ", e);
        }
    }


    private void OnClickMenuButton() {
        // Toggles the panel: an open panel closes and a closed one opens.
        SetDropdownVisible(!panelDropDown.GetActive());
    }


    private void OnClickItem(int i) {
        SetSelection(i);
        SetDropdownVisible(false);
    }
}
