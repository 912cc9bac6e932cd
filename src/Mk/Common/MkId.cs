using System;

namespace Mk.Common {

    /** The id of a game object (a unit); 0 is not set. */
    public readonly struct MkId : IEquatable<MkId> {
        public static readonly MkId NotSet = default(MkId);

        public readonly int V;

        public MkId(int v) {
            V = v;
        }

        public bool IsSet { get { return V != 0; } }

        public bool Equals(MkId other) { return V == other.V; }
        public override bool Equals(object obj) { return obj is MkId && Equals((MkId)obj); }
        public override int GetHashCode() { return V; }
        public override string ToString() { return "#" + V; }
    }
}
