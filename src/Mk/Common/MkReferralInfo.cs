namespace Mk.Common {
    /** Data of a RewardPlay message: who was referred and the BP it earned (JSON). */
    public class MkReferralInfo {
        public string Name { get; set; }
        public int AwardBP { get; set; }
    }
}
