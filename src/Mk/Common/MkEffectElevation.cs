namespace Mk.Common {
    /** The height on a unit where an effect plays. */
    public enum MkEffectElevation {
        Ground,
        Hips,
        Chest,
        Halo,
    }
}
