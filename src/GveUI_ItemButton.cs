/*
 * Builds an item button from a UI prefab and shows an item's count as text with its icon.
 * CreateInstance loads and parents the prefab, attaches this component and runs Init with the
 * click handler; SetItem then fills in the count text and icon and keeps the item for later
 * reading.
 */
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;

public class GveUI_ItemButton : GveUI_ImageButton
{
    private static readonly MkLog log = new MkLog(typeof(GveUI_ItemButton));

    private Text textLabel;

    public static GveUI_ItemButton CreateInstance(GameObject parent, GveUI_ImageButton.ButtonHandler handler)
    {
        GameObject gameObject = GveGameController.GetUIInstance("Buttons/ItemButton");
        gameObject.name = "ItemButton";
        // Passing false keeps the prefab's local layout instead of preserving its world position.
        gameObject.transform.SetParent(parent.transform, false);

        GveUI_ItemButton item = gameObject.AddComponent<GveUI_ItemButton>();

        item.Init(handler);
        return item;
    }

    public MkGameObjectCount Item { get; private set; }

    protected void Init(ButtonHandler handler)
    {
        Init(null, true, handler, null);

        ShowText(true);
        textLabel = GveUtil.FindComponent<Text>(gameObject, "TextLabel");
        // The count is shown on the text overlay, so the plain label is hidden.
        textLabel.gameObject.SetActive(false);
        textOverlay.gameObject.SetActive(true);
    }

    public void SetItem(MkGameObjectCount item)
    {
        int count = item.Count;
        SetText(count.ToString());
        ShowText(true);

        SetIconImage(GveGame.GetIconImageItem(item.GameObject));
        // The item is stored last, after the text and icon are updated.
        Item = item;
    }
}
