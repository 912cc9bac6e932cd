using System.Collections.Generic;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stats of one unit or one item: a title (TextTitle), details (TextDetails) and a row of tabs
/// (PanelTabs/Tab0 … Tab{nTabs-1}). Tab 0 is the unit or item itself; the other tabs are the unit's
/// abilities, and selecting one shows that ability's description.
/// </summary>
public class GveUI_PanelStats : MonoBehaviour
{
    private Text textTitle;
    private Text textDetails;
    private readonly List<GveUI_Tab> tabs = new List<GveUI_Tab>();
    private GveUI_Tab.TabRowHandler tabRow;
    private MkGameObject item;

    public IMkUnitStats UnitStats { get; private set; }

    public MkAttack SelectedAbility { get; private set; }

    /// <summary>
    /// gameInfo is the game the stats are shown for, null outside a game; the stats shown do not
    /// depend on it.
    /// </summary>
    public static GveUI_PanelStats Create(GameObject panel, int nTabs, MkDbGame gameInfo)
    {
        var stats = panel.AddComponent<GveUI_PanelStats>();
        stats.textTitle = GveUtil.FindComponent<Text>(panel, "TextTitle");
        stats.textDetails = GveUtil.FindComponent<Text>(panel, "TextDetails");
        GameObject panelTabs = GveUtil.FindGameObject(panel, "PanelTabs");
        stats.tabRow = new GveUI_Tab.TabRowHandler(panelTabs, stats.OnClickTab);
        for (int i = 0; i < nTabs; i++)
        {
            stats.tabs.Add(GveUI_Tab.InitInstance(GveUtil.FindGameObject(panelTabs, "Tab" + i), i.ToString(), stats.tabRow));
        }
        return stats;
    }

    public void SetUnit(IMkUnitStats stats)
    {
        UnitStats = stats;
        item = null;
        SelectedAbility = null;
        Refresh();
    }

    public void SetItem(MkGameObject item)
    {
        this.item = item;
        UnitStats = null;
        SelectedAbility = null;
        Refresh();
    }

    /// <summary>
    /// An ability the unit does not have shows the unit tab.
    /// </summary>
    public void SetSelectedAbility(MkAttack attack)
    {
        SelectedAbility = attack;
        Refresh();
    }

    private void OnClickTab(GveUI_Tab tab)
    {
        SetSelectedAbility((MkAttack)tab.Data);
    }

    public void Refresh()
    {
        MkUnitSnapshot snapshot = UnitStats != null ? UnitStats.StatSnapshot : null;
        int iAbility = snapshot != null && SelectedAbility != null ? snapshot.FindAbilityIndex(SelectedAbility) : -1;
        if (iAbility == -1)
        {
            SelectedAbility = null;
        }

        GveUI_Tab selectedTab = tabs[0];
        tabs[0].SetIcon(UnitStats != null ? GveGame.GetIconImage(UnitStats.Character) : GveGame.GetIconImageItem(item));
        for (int i = 1; i < tabs.Count; i++)
        {
            MkAttack attack = snapshot != null && i - 1 < snapshot.Abilities.Count ? snapshot.Abilities[i - 1].Attack : null;
            tabs[i].Data = attack;
            tabs[i].IsVisible = attack != null;
            if (attack != null)
            {
                tabs[i].SetIcon(GveGame.GetIconImage(attack));
                if (attack == SelectedAbility)
                {
                    selectedTab = tabs[i];
                }
            }
        }
        tabRow.SetSelectedTab(selectedTab);

        if (UnitStats != null)
        {
            textTitle.text = UnitStats.Character.UIName;
            textDetails.text = iAbility != -1 ? GveCharacter.GetAbilityUIDescription(UnitStats, snapshot.Abilities[iAbility])
                : Mks.GetLabel(MkStatKey.HpBase).V + " " + snapshot.MaxHp;
        }
        else
        {
            textTitle.text = item != null ? item.UnityName.ToString() : "";
            textDetails.text = item is MkSkill ? GveUI_PanelSkillInfo.GetSkillText((MkSkill)item, 0, out MkUIString category) : "";
        }
    }
}
