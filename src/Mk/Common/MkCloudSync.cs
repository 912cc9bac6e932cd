/*
 * Wraps one server list with the user, version and expiry it came with, and tells callers when to
 * fetch it again. A copy needs updating when its version was never set, or once the server clock
 * reaches TExpires.
 */
using System.Collections.Generic;

namespace Mk.Common {
    /** A versioned copy of one of the user's server lists (products, items, quests), valid until TExpires. */
    public class MkCloudSync<T> {
        public MkCloudSync(long userId, long version, long tExpires, IList<T> data) {
            UserId = userId;
            Version = version;
            TExpires = tExpires;
            Data = data;
        }

        public long UserId { get; private set; }
        /** 0 not set */
        public long Version { get; private set; }
        public long TExpires { get; private set; }
        public IList<T> Data { get; private set; }

        public bool IsVersionSet { get { return Version != 0; } }

        /// <summary>
        /// Expiry is inclusive: with TExpires 1000, a tNow of 1000 already requires an update.
        /// </summary>
        public bool IsUpdateRequired(long tNow) {
            return !IsVersionSet || tNow >= TExpires;
        }

        public bool IsInvalid() {
            return IsUpdateRequired(MkLogin.GetServerTNow());
        }

        public override string ToString() {
            return typeof(T).Name + " v" + Version + " n " + (Data != null ? Data.Count : 0) + " until " + TExpires;
        }
    }
}
