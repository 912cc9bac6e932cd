using System.Collections.Generic;

namespace Mk.Common {
    /** Registers the events of animation clips by state name; event times are given as frames at Fps. */
    public class MkClipEventFactory {
        public const float Fps = 30;

        private static readonly Dictionary<string, List<MkClipEvent>> clipEvents = new Dictionary<string, List<MkClipEvent>>();

        public static void Clip(string clipName, params MkClipEvent[] events) {
            clipEvents[clipName] = new List<MkClipEvent>(events);
        }

        /** The events of a clip, or an empty list. */
        public static IList<MkClipEvent> FindEvents(string clipName) {
            List<MkClipEvent> events;
            return clipEvents.TryGetValue(clipName, out events) ? events : new List<MkClipEvent>();
        }

        public static MkClipEvent Hit(int frame) { return new MkClipEvent(MkClipEvent.ClipEventType.Hit, frame / Fps); }
        public static MkClipEvent Effort(int frame) { return new MkClipEvent(MkClipEvent.ClipEventType.Effort, frame / Fps); }
        public static MkClipEvent Whip(int frame) { return new MkClipEvent(MkClipEvent.ClipEventType.Whip, frame / Fps); }
        public static MkClipEvent Block(int frame) { return new MkClipEvent(MkClipEvent.ClipEventType.Block, frame / Fps); }
        /** A cast launches the spell's projectile. */
        public static MkClipEvent Cast(int frame) { return new MkClipEvent(MkClipEvent.ClipEventType.Projectile, frame / Fps); }
    }
}
