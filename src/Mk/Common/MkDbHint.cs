namespace Mk.Common {

    /** How often and when a hint was last shown to this user. */
    public class MkDbHint {
        public int NShown { get; set; }
        /** Epoch ms of the last show, 0 when never shown. */
        public long TLastShown { get; set; }
    }
}
