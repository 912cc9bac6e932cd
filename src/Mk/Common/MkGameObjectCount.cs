namespace Mk.Common {
    /** A number of one game object: a stash entry; the default one holds nothing. */
    public readonly struct MkGameObjectCount {
        public MkGameObjectCount(MkGameObject gameObject, int count) {
            GameObject = gameObject;
            Count = count;
        }

        public MkGameObject GameObject { get; }

        public int Count { get; }

        public override string ToString() {
            return Count + " " + GameObject;
        }
    }
}
