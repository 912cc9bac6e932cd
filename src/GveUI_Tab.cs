/*
 * Makes a row of tab buttons in which the selected tab shows a highlighted border. InitInstance
 * names the button, attaches the component and registers it with a TabRowHandler, which numbers it
 * by position and resets its state. A pointer click goes to the handler, which marks the clicked
 * tab as selected, clears the others and then calls the row's click callback. Icon and selection
 * changes made before Unity's Start are stored, then applied once Start has found the Image and
 * Border children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mk.Common;
using Mk.Common.Gve;

/// A GveUI_Tab is a selectable tab button in a row managed by a TabRowHandler.
/// Create one by calling GveUI_Tab.InitInstance(buttonGameObject, name, tabRowHandler),
/// which adds that tab to the handler's row.
public class GveUI_Tab : MonoBehaviour, IPointerClickHandler {
    static readonly MkLog log = new MkLog(typeof(GveUI_Tab));

    public class TabRowHandler {
        public delegate void OnClickHandler(GveUI_Tab tabButton);

        readonly OnClickHandler onClickHandler;
        public readonly GameObject RowParent;


        public TabRowHandler(GameObject RowParent, OnClickHandler onClickHandler) {
            this.RowParent = RowParent;
            this.onClickHandler = onClickHandler;
            this.Tabs = new List<GveUI_Tab>().AsReadOnly();
        }


        /// <summary>
        /// Replaced by a new read-only copy on every AddTab, so a list a caller already holds does
        /// not change.
        /// </summary>
        public ReadOnlyCollection<GveUI_Tab> Tabs { get; private set; }
        public GveUI_Tab Selected { get; private set; }

        public void AddTab(GveUI_Tab tabButton) {
            var newTabs = new List<GveUI_Tab>(Tabs);
            newTabs.Add(tabButton);
            Tabs = newTabs.AsReadOnly();
            // The tab's number is its position in the row; for example, the third tab added gets
            // 2.
            tabButton.Init(Tabs.Count-1, this);
        }

        public void SetSelectedTab(GveUI_Tab tabButton) {
            bool found = false;
            foreach(GveUI_Tab tab in Tabs) {
                // Every other tab is cleared, so only the given tab is left highlighted.
                if (tab == tabButton) {
                    tab.IsSelected = true;
                    found = true;
                } else {
                    tab.IsSelected = false;
                }
            }
            if (!found) {
                // Thrown after all tabs have been cleared; Selected keeps its previous value.
                throw new ArgumentException("SetSelectedTab tabButton " + tabButton + " not in " + this.Tabs.Join());
            }
            Selected = tabButton;
        }

        public void DispatchOnClick(GveUI_Tab tabButton) {
            // Selection is updated before the callback runs, so the callback sees the new Selected
            // tab.
            SetSelectedTab(tabButton);
            onClickHandler(tabButton);
        }
    }




    public object Data; // user provided context
    /// <summary>
    /// Set in Start; until then, the setters only store values because the child images have not
    /// been found yet.
    /// </summary>
    bool isStartDone;
    int tabNumber;
    TabRowHandler handler;
    public static GveUI_Tab InitInstance(GameObject buttonGameObject, string name, TabRowHandler tabRowHandler) {
        buttonGameObject.name = "Tab-" + name;
        GveUI_Tab controller = buttonGameObject.AddComponent<GveUI_Tab>();
        tabRowHandler.AddTab(controller);
        return controller;
    }

    private void Init(int tabNumber, TabRowHandler handler) {
        this.tabNumber = tabNumber;
        this.handler = handler;
        isStartDone = false;
        imageLabel = null;
        Data = null;
        // Activates the tab's object.
        IsVisible = true;
    }

    public void SetDbgLabel(String textLabel) {
        log.Error("TODO SetDbgLabel");
    }

    Sprite imageLabel;

    public void SetIcon(Sprite imageLabel) {
        this.imageLabel = imageLabel;
        // Before Start the icon is only stored; Start applies it.
        if (isStartDone) {
            UpdateLabel();
        }
    }

    Image imageComponent;
    Image borderComponent;
    void Start() {
        this.imageComponent = GveUtil.FindComponent<Image>(gameObject, "Image");
        this.borderComponent = GveUtil.FindComponent<Image>(gameObject, "Border");
        isStartDone = true;
        UpdateLabel();
        UpdateSelected();
    }

    // Selection state
    bool _isSelected;
    public bool IsSelected {
        get { return _isSelected; }
        set {
            _isSelected = value;
            if (isStartDone) {
                UpdateSelected();
            }
        }
    }

    // Visibility state -- hide/show the button
    bool _isVisible;
    public bool IsVisible {
        get { return _isVisible; }
        set {
            _isVisible = value;
            // Hiding deactivates the object, so it also stops receiving clicks.
            gameObject.SetActive(value);
        }
    }

    private void UpdateLabel() {
        imageComponent.overrideSprite = imageLabel;
        // The image child is activated whenever an icon is applied, including a null one.
        imageComponent.gameObject.SetActive(true);
    }

    private void UpdateSelected() {
        // Uses the highlighted border for a selected tab and the plain enabled border otherwise,
        // via the cached UI sprite lookup.
        borderComponent.overrideSprite = GveGame.GetUISpriteCached("Buttons/Tab/" + (IsSelected ? "TabBorderHighlighted" : "TabBorderEnabled"));
    }

    public void OnPointerClick(PointerEventData eventData) {
        handler.DispatchOnClick(this);
    }

    public override string ToString() {
        // The name carries the "Tab-" prefix from InitInstance, and it appears in SetSelectedTab's
        // error message.
        return gameObject.name;
    }
}
