namespace Mk.Common {
    /** How an effect moves while it plays. */
    public enum MkEffectMotionType {
        /** On a unit. */
        Blast,
        /** Following a unit. */
        Link,
        /** From a start to an end position. */
        Arc,
        /** From a start position at a velocity. */
        Beam,
        /** From a start position to a unit. */
        Track,
        /** Through a list of positions. */
        ShapeRoute,
    }
}
