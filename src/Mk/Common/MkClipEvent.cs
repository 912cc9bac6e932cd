namespace Mk.Common {
    /** A moment in an animation clip, T seconds from its start, where a sound or projectile belongs. */
    public class MkClipEvent {
        public enum ClipEventType {
            Hit,
            HitStart,
            Block,
            Whip,
            Effort,
            Projectile,
        }

        public MkClipEvent(ClipEventType eventType, float t) {
            EventType = eventType;
            T = t;
        }

        public ClipEventType EventType { get; private set; }
        public float T { get; private set; }

        public override string ToString() {
            return EventType + "@" + T;
        }
    }
}
