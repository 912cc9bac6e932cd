/*
 * Shows the player's stash as a scrolling list of item buttons, and lets the selected item be sent
 * to the selected unit through a separate equip button. SetInventory and RemoveEmptyItems update
 * the counter and the selection and set a dirty flag. UpdateRefreshUI rebuilds button contents
 * only when that flag is set, while it checks the equip button's enabled state on every call.
 * Buttons are created on demand and extra ones are deactivated, not removed. Create must be used
 * so Init runs before any other member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.Json;

/// A nice stash list
public class GveUI_Stash : MonoBehaviour {
    static readonly MkLog log = new MkLog(typeof(GveUI_Stash));

    // Initial number of inventory buttons, we will add more as needed
    const int NInitialInventoryButtons = 1;

    // Item scroll list UI controller
    MkGameObjectCounter stash;
    /// <summary>
    /// Dirty flag, set by any inventory change and cleared by UpdateRefreshUI once it redraws.
    /// </summary>
    bool isStashUpdated;
    GameObject panelScrollContent;
    GveUI_ScrollList scrollListController;
    GveGame game;
    IEnumerable<MkGameObjectCount> latestInventory;
    /// <summary>
    /// The current selection; the default value means none, which disables the equip button.
    /// </summary>
    MkGameObjectCount selectedItem;
    GveUI_TextButton buttonEquipItem;

    public static GveUI_Stash Create(GameObject gameObject, GveGame game, GameObject gameObjectButtonEquipItem) {
        GveUI_Stash instance = gameObject.AddComponent<GveUI_Stash>();
        instance.Init(game, gameObjectButtonEquipItem);
        return instance;
    }

    private void Init(GveGame game, GameObject gameObjectButtonEquipItem) {
        this.game = game;
        this.stash = new MkGameObjectCounter();
        panelScrollContent = GveUtil.FindGameObject(gameObject, "PanelScrollContent");
        var panelScrollRect = GveUtil.FindComponent<ScrollRect>(gameObject, "PanelScrollRect");

        // Make buttons in our template grid
        var buttons = new List<GveUI_ItemButton>();
        float w = panelScrollContent.transform.AsRectTransform().rect.width;
        for (int i = 0; i < NInitialInventoryButtons; i++) {
            buttons.Add(CreateButton());
        }
        this.scrollListController = panelScrollRect.gameObject.AddComponent<GveUI_ScrollList>();
        scrollListController.Init(buttons, OnClickScrollList);
        this.buttonEquipItem = GveUI_TextButton.InitInstance(gameObjectButtonEquipItem, new GveUI_ImageButton.SimpleButtonHandler(onClickEquipItem));
        // Starts with no selection, which also informs the game and disables the equip button.
        SetSelectedItem(default(MkGameObjectCount));

        // Forces the first UpdateRefreshUI call to fill the list.
        isStashUpdated = true;
    }


    void onClickEquipItem() {
        // Throws if the stash panel is hidden.
        if (!IsVisible) {
            throw new InvalidOperationException("onClickEquipItem not visible");
        }
        MkCharacter dstCharacter = game.GetCharacterStatsSelectedUnit();
        // Nothing is sent when no item is selected or no unit is chosen; the error is logged
        // instead.
        if (selectedItem.GameObject == null || dstCharacter == null) {
            log.Error("onClickEquipItem with null, selectedItem  ", selectedItem.GameObject, " character", dstCharacter);
            return;
        }
        // Sends a single unit of the item, even when the stack holds more.
        game.SendInventoryToSelectedUnit(1, selectedItem.GameObject, dstCharacter);
        GveGameController.SoundPlayGeneral("AssignDrop");
        RectTransform itemButtonRect = (RectTransform)FindItemButton(selectedItem.GameObject).transform;
        RectTransform unitButtonRect = (RectTransform)game.FindUnitButton(dstCharacter).transform;
        // The flare plays on the item button at once and on the unit button after a 0.25 delay.
        game.FlareEffects[0].Play(itemButtonRect, 0f);
        game.FlareEffects[1].Play(unitButtonRect, 0.25f);
    }


    void CheckNButtons(int minNButtons) {
        // Only grows the list; surplus buttons are hidden in UpdateRefreshUI.
        while (scrollListController.Buttons.Count < minNButtons) {
            scrollListController.AddButton(CreateButton());
        }
    }

    private GveUI_ItemButton CreateButton() {
        var button = GveUI_ItemButton.CreateInstance(panelScrollContent, null);
        float w = panelScrollContent.transform.AsRectTransform().rect.width;
        // Every row spans the content width at a fixed height of 128.
        button.SetButtonWidthHeight(w, 128f);
        return button;
    }


    void OnClickScrollList(GveUI_ImageButton button, bool WasAlreadySelected) {
        scrollListController.SetCurrentSelection(button);
        SetSelectedItem(((GveUI_ItemButton)button).Item);
    }

    private void SetSelectedItem(MkGameObjectCount item) {
        // Tell the game which units can accept it
        game.SetItemListSelection(item);
        selectedItem = item;
        RefreshEquipButton();
    }

    void RefreshEquipButton() {
        buttonEquipItem.IsEnabled = selectedItem.GameObject != null && selectedItem.Count > 0 && game.GetCharacterStatsSelectedUnit() != null;
    }


    public void SetInventory(IEnumerable<MkGameObjectCount> newInventory, bool forceRemoveEmptyItems) {
        stash.SetInventory(newInventory);
        // While the stash is visible, zero-count entries stay in the list unless forced out, so
        // rows do not vanish from an open list. When the stash is hidden, they are always removed.
        bool keepEmptyItems = IsVisible && !forceRemoveEmptyItems;
        if (!keepEmptyItems) {
            stash.RemoveEmpty();
        }

        // Make sure selection is in new inventory
        int index = stash.IndexOfObject(selectedItem.GameObject);
        // Keeps the same object selected if it survived; otherwise it picks the last entry. For
        // example, with A, B, C left and the old selection gone, C is selected, and an empty stash
        // clears the selection.
        if (index != -1) {
            SetSelectedItem(stash.Inventory[index]);
        } else {
            SetSelectedItem(stash.Inventory.Count > 0 ? stash.Inventory[stash.Inventory.Count-1] : default(MkGameObjectCount));
        }
        isStashUpdated = true;
    }

    public void RemoveEmptyItems() {
        stash.RemoveEmpty();
        // The selection is cleared only when nothing remains in the stash.
        if (stash.Inventory.Count == 0) {
            SetSelectedItem(default(MkGameObjectCount));
        }
        isStashUpdated = true;
    }

    public int ItemCount { get; private set;}

    public void UpdateRefreshUI(long tRender) {
        // Redraws only when something changed since the last call.
        if (isStashUpdated) {
            isStashUpdated = false;
            int newItemCount = stash.ItemCount;
            game.StashButtonTop.SetText(newItemCount.ToString());
            // The top stash button shows its count only when at least one item is held.
            game.StashButtonTop.ShowText(newItemCount > 0);

            ItemCount = newItemCount;
            // Refresh all images in the tabs, don't destructively change tabs / highlight state.
            CheckNButtons(stash.ItemUniqueCount);
            var buttons = this.scrollListController.Buttons;
            GveUI_ItemButton selectedButton = null;
            // Button i shows inventory entry i; buttons beyond the inventory are deactivated
            // rather than destroyed.
            for (int i = 0; i < buttons.Count; i++) {
                GveUI_ItemButton button = (GveUI_ItemButton)buttons[i];
                // There should be no empty buttons in the stash
                if (i < stash.Inventory.Count) {
                    var item = stash.Inventory[i];
                    button.SetItem(item);
                    button.gameObject.SetActive(true);
                    if (item.GameObject == selectedItem.GameObject) {
                        selectedButton = button;
                    }
                } else {
                    button.gameObject.SetActive(false);
                }
            }
            // selectedButton stays null when no shown entry matches the selected object.
            this.scrollListController.SetCurrentSelection(selectedButton);
        }
        // Runs on every call because the selected unit can change without any stash change.
        RefreshEquipButton();
 }

    private GveUI_ItemButton FindItemButton(MkGameObject gameObjectToFind) {
        // Returns the first button showing that object, or null if there is none.
        foreach (var button in this.scrollListController.Buttons) {
            GveUI_ItemButton itemButton = (GveUI_ItemButton)button;
            if (itemButton.Item.GameObject == gameObjectToFind) {
                return itemButton;
            }
        }
        return null;
    }

    void Update() {
    }

    public bool IsVisible { get {
            return gameObject.activeSelf;
        } set {
            gameObject.SetActive(value);
            // The equip button sits outside this object, so it is shown and hidden along with it.
            buttonEquipItem.gameObject.SetActive(value);
        }
    }
}
