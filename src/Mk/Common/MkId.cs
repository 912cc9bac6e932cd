using System;

namespace Mk.Common {

    /** The id of a game object (a unit); 0 is not set. */
    public readonly struct MkId : IEquatable<MkId> {
        public static readonly MkId NotSet = default(MkId);

        public readonly int V;

        /** The game object behind a unit's id (MkGameAction2AddUnit.UnitId). */
        public MkGameObject GameObject { get { return MkGameObject.Find(this); } }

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
