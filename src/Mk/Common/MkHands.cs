/*
 * Holds two flags, set once by the constructor, for left and right hands.
 */
namespace Mk.Common {
    /** Which hands an animation uses. */
    public class MkHands {
        public readonly bool Left;
        public readonly bool Right;

        public MkHands(bool left, bool right) {
            Left = left;
            Right = right;
        }
    }
}
