namespace Mk.Common {
    /** An item the user owns: the product bought, until when (JSON). */
    public class MkDbItem {
        public string ProductId { get; set; }
        /** 0 never expires */
        public long TExpires { get; set; }

        public override string ToString() {
            return "MkDbItem " + ProductId;
        }
    }
}
