namespace Mk.Common {
    /** A number of one game object: a stash entry. */
    public class MkGameObjectCount {
        public MkGameObjectCount(MkGameObject gameObject, int count) {
            GameObject = gameObject;
            Count = count;
        }

        public MkGameObject GameObject { get; private set; }

        public int Count { get; private set; }

        public override string ToString() {
            return Count + " " + GameObject;
        }
    }
}
