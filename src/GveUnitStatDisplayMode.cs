/// <summary>
/// The character panel modes as the unit buttons see them. UnitSwitch is the panel closed, when a
/// press and drag over the unit buttons switches the selected units.
/// </summary>
public static class GveUnitStatDisplayMode
{
    public const GveUI_PanelCharacter.Mode UnitSwitch = GveUI_PanelCharacter.Mode.Hidden;
}
