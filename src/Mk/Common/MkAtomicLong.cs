using System.Threading;

namespace Mk.Common {

    /** A long that threads read and set atomically. */
    public class MkAtomicLong {
        private long v;

        public MkAtomicLong(long v) {
            this.v = v;
        }

        public long V { get { return Interlocked.Read(ref v); } }

        public void Set(long value) { Interlocked.Exchange(ref v, value); }
    }
}
