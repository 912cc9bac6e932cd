namespace Mk.Common.GveInterface {
    /** What an action the game model hands to the client does; None pads a serialized batch. */
    public enum MkGameAction2Type {
        None,
        AddUnit,
        UnitSnapshot,
        AnimateIdle,
        AnimateBatchMotion,
        AnimateMovePath,
        EffectStart,
        EffectEnd,
        EffectPlay,
        TeamInfo,
        Drops,
        Victory,
    }
}
