using System.Collections.Generic;
using System.Globalization;

namespace Mk.Common {

    /** A text shown in the UI, found by its tag. Every string created is kept in one catalogue by tag; a
     * later Create with the same tag replaces the entry. */
    public class MkUIString {
        private static readonly Dictionary<string, MkUIString> catalogue = new Dictionary<string, MkUIString>();

        public string Tag { get; private set; }
        /** The text. */
        public string V { get; private set; }

        private MkUIString(string tag, string text) {
            Tag = tag;
            V = text;
        }

        /** A string whose text is its tag. */
        public static MkUIString Create(string tag) {
            return Create(tag, tag);
        }

        public static MkUIString Create(string tag, string text) {
            var s = new MkUIString(tag, text);
            lock (catalogue) {
                catalogue[tag] = s;
            }
            return s;
        }

        /** The string created with this tag, or null. */
        public static MkUIString FindByTag(string tag) {
            lock (catalogue) {
                MkUIString s;
                return catalogue.TryGetValue(tag, out s) ? s : null;
            }
        }

        /** The text with {0}, {1:d} … filled in from args. */
        public string Format(params object[] args) {
            return string.Format(CultureInfo.CurrentCulture, V, args);
        }
    }
}
