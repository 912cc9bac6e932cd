using System.Threading;

namespace Mk.Common {

    /** A bool that threads read and set atomically. */
    public class MkAtomicBool {
        private int v;

        public MkAtomicBool(bool v = false) {
            this.v = v ? 1 : 0;
        }

        public bool V { get { return Volatile.Read(ref v) != 0; } }

        /** Sets the value and returns the one before. */
        public bool GetAndSet(bool value = true) {
            return Interlocked.Exchange(ref v, value ? 1 : 0) != 0;
        }

        public void Set() { Volatile.Write(ref v, 1); }

        public void Clear() { Volatile.Write(ref v, 0); }
    }
}
