using System.Threading;

namespace Mk.Common {

    /** An int that threads count up atomically. */
    public class MkAtomicInt {
        private int v;

        public MkAtomicInt(int v = 0) {
            this.v = v;
        }

        /** Adds one and returns the new value. */
        public int Increment() {
            return Interlocked.Increment(ref v);
        }
    }
}
