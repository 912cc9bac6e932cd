using System;

namespace Mk.Common {

    /** A weight W that goes from 0 to 1 over a duration along an ease curve, after an optional delay. */
    public class MkEase {
        public enum EaseStyle {
            /** Smooth start and end: 3t² - 2t³. */
            EaseInOut,
            /** Slow start: t². */
            EaseIn,
            /** Stronger smooth start and end: 4t³ up to the middle, mirrored after it. */
            Cubic
        }

        private readonly float duration;
        private readonly EaseStyle easeStyle;
        private float t;

        public MkEase(float duration, EaseStyle easeStyle, float delay = 0f) {
            this.duration = duration;
            this.easeStyle = easeStyle;
            this.t = -delay;
        }

        /** The eased weight, 0 during the delay and 1 at the end. */
        public float W {
            get {
                float x = duration <= 0 ? (t >= 0 ? 1f : 0f) : Math.Clamp(t / duration, 0f, 1f);
                switch (easeStyle) {
                    case EaseStyle.EaseIn:
                        return x * x;
                    case EaseStyle.Cubic:
                        return x < 0.5f ? 4f * x * x * x : 1f - 4f * (1f - x) * (1f - x) * (1f - x);
                    default:
                        return x * x * (3f - 2f * x);
                }
            }
        }

        /** Advances by deltaTime seconds; true once the ease has reached its end. */
        public bool Update(float deltaTime) {
            t += deltaTime;
            return t >= duration;
        }
    }
}
