using System.Collections.Generic;
using UnityEngine;

namespace Mk.Common {
    /** A recorded animation clip, by animator state name, with its length and clip events. */
    public class MkBatchMotion {
        private static readonly Dictionary<string, MkBatchMotion> motions = new Dictionary<string, MkBatchMotion>();

        public MkBatchMotion(string name, float duration) {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        /** Seconds. */
        public float Duration { get; private set; }

        /**
         * Registers the recorded clips (GveBatchMotion): names[i] was sampled at fps from the start
         * orientation forward; positions[i] holds an (x,z) pair per frame and rotations[i] a yaw per frame.
         */
        public static void Init(float fps, Vector2 forward, string[] names, float[][] positions, float[][] rotations) {
            for (int i = 0; i < names.Length; i++) {
                motions[names[i]] = new MkBatchMotion(names[i], rotations[i].Length / fps);
            }
        }

        /** Registers a clip known only by its length, unless it was recorded. */
        public static MkBatchMotion FindOrAdd(string name, float duration) {
            MkBatchMotion motion = FindMotion(name);
            return motion ?? (motions[name] = new MkBatchMotion(name, duration));
        }

        public static MkBatchMotion FindMotion(string clipName) {
            MkBatchMotion motion;
            return motions.TryGetValue(clipName, out motion) ? motion : null;
        }

        /** Fills eventsOut with this clip's events from clip fraction w0 (included) to w1 (excluded). */
        public void FindAllEvents(float w0, float w1, List<MkClipEvent> eventsOut) {
            eventsOut.Clear();
            foreach (MkClipEvent e in MkClipEventFactory.FindEvents(Name)) {
                float w = e.T / Duration;
                if (w0 <= w && w < w1) {
                    eventsOut.Add(e);
                }
            }
        }

        public override string ToString() {
            return "MkBatchMotion " + Name + " " + Duration + "s";
        }
    }
}
