using System.Collections.Generic;

namespace Mk.Common {

    /** The user's record of hints shown, by hint tag. */
    public static class MkHints {
        private static readonly Dictionary<string, MkDbHint> hints = new Dictionary<string, MkDbHint>();

        /** The record for tag; a hint never shown has NShown 0. */
        public static MkDbHint Get(string tag) {
            lock (hints) {
                MkDbHint hint;
                if (!hints.TryGetValue(tag, out hint)) {
                    hints[tag] = hint = new MkDbHint();
                }
                return hint;
            }
        }

        /** Counts a show of the hint at tNow (epoch ms). */
        public static void Shown(string tag, long tNow) {
            lock (hints) {
                var hint = Get(tag);
                hint.NShown++;
                hint.TLastShown = tNow;
            }
        }

        /** Forgets the shows of these hints, so they show as new. */
        public static void ResetHints(List<string> tags) {
            lock (hints) {
                foreach (var tag in tags) {
                    hints.Remove(tag);
                }
            }
        }
    }
}
