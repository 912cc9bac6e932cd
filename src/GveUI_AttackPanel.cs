using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// The row of ability buttons of one unit, a child of the combat buttons panel, shown while the
/// unit is selected.
/// </summary>
public class GveUI_AttackPanel : MonoBehaviour
{
    public ReadOnlyCollection<GveUI_AttackButton> buttons { get; private set; }

    public static GveUI_AttackPanel Create(GameObject parent, string name, GveUI_ImageButton.ButtonHandler handler)
    {
        var panelGameObject = new GameObject(name);
        panelGameObject.transform.SetParent(parent.transform, false);
        var panel = panelGameObject.AddComponent<GveUI_AttackPanel>();
        var list = new List<GveUI_AttackButton>();
        for (int i = 0; i < GveGame.MaxNAbilitiesPerUnitMultiSelect; i++)
        {
            list.Add(GveUI_AttackButton.CreateInstance(panelGameObject, handler));
        }
        panel.buttons = list.AsReadOnly();
        panel.SetPanelVisible(false);
        return panel;
    }

    public void SetPanelVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
