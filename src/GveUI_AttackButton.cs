using Mk.Common;
using UnityEngine;

/// <summary>
/// A combat ability button of one unit: shows the ability's icon, and is enabled while the unit
/// is alive and the ability is out of cooldown. GveUI_AttackPanel makes them.
/// </summary>
public class GveUI_AttackButton : GveUI_ImageButton
{
    public GveCharacter Character { get; private set; }

    public MkAttack Attack { get; private set; }

    /// <summary>
    /// True from the trigger until the model reports the cast (see GveCharacter.IsAbilityLockedForCast).
    /// </summary>
    public bool IsCasting { get { return Attack != null && Character.IsAbilityLockedForCast(Attack); } }

    public static GveUI_AttackButton CreateInstance(GameObject parent, ButtonHandler handler)
    {
        var buttonGameObject = GveGameController.GetUIInstance("Buttons/ImageButton2");
        buttonGameObject.name = "AttackButton" + parent.transform.childCount;
        buttonGameObject.transform.SetParent(parent.transform, false);
        var button = buttonGameObject.AddComponent<GveUI_AttackButton>();
        button.Init(null, true, handler, null);
        return button;
    }

    /// <summary>
    /// A null attack leaves an empty slot.
    /// </summary>
    public void SetAttack(GveCharacter character, MkAttack attack)
    {
        if (Character != character || Attack != attack)
        {
            Character = character;
            Attack = attack;
            SetIconImage(GveGame.GetIconImage(attack));
        }
    }

    public void UpdateRefreshUI(long tRender)
    {
        IsEnabled = Attack != null && Character.IsAlive && Character.GetAbilitySnapshot(Attack).TCooldownDoneMs <= tRender;
    }
}
