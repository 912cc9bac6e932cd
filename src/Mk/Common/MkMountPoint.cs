/*
 * Declares the two hand positions, right and left, as enum values in that order.
 */
namespace Mk.Common {
    public enum MkMountPoint {
        RightHand,
        LeftHand,
    }
}
