/// <summary>
/// Direction of an attack, block or hit clip, read from the direction field of a combat state name
/// (see GveCombatState).
/// </summary>
public enum GveAttackDirection
{
    None,
    Forward,
    Back,
    Left,
    Right,
    Down,
}
