namespace Mk.Common {
    /** A quest's award: gold or BP (JSON). */
    public class MkDbAward {
        public bool IsGold { get; set; }
        public int Quantity { get; set; }

        public bool IsBP { get { return !IsGold; } }

        public override string ToString() {
            return Quantity + (IsGold ? " gold" : " BP");
        }
    }
}
