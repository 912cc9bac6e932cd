/*
 * Holds a user's account data as settable properties, including currency counts, referral figures,
 * lock time, league and presence. Screen names are checked in two stages: one for text still being
 * typed, and one for a finished name that adds the minimum length and bans a trailing space. A
 * shared empty instance stands for no user.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mk.Common {
    /** A user record from the server, with the screen-name rules (JSON). */
    public class MkUser : IMkUser {
        public const int MinScreenNameLength = 3;
        public const int MaxScreenNameLength = 15;

        /// <summary>
        /// One shared instance with every field unset; since its properties are settable, any
        /// change to it is seen by every caller of GetNotSet.
        /// </summary>
        private static readonly MkUser notSet = new MkUser();

        /// <summary>
        /// Orders profiles by Name with ordinal, case-ignoring comparison rather than culture
        /// rules.
        /// </summary>
        public static readonly IComparer<MkUserProfile> CompareByNameIgnoreCase =
            Comparer<MkUserProfile>.Create((l, r) => string.Compare(l.Name, r.Name, StringComparison.OrdinalIgnoreCase));

        public long UserId { get; set; }
        public string Name { get; set; }
        public int NGold { get; set; }
        public int NSilver { get; set; }
        public int silverTotal { get; set; }
        public bool IsFirstAutoMatchWon { get; set; }
        public long ReferrerUserId { get; set; }
        public int ReferralCount { get; set; }
        public int ReferralBP { get; set; }
        public bool IsTester { get; set; }
        public bool UnlockCodeRequired { get; set; }
        /** Locked out until then, 0 not locked */
        public long TLockedUntil { get; set; }
        public bool Bot { get; set; }
        public MkLeague League { get; set; }
        public MkUserPresence Presence { get; set; }

        public bool IsUserIdSet { get { return UserId != 0; } }

        public bool IsBot() {
            return Bot;
        }

        public bool IsUnlockCodeRequired() {
            return UnlockCodeRequired;
        }

        /// <summary>
        /// Locked only while tNow is before TLockedUntil, so with the value 0 any non-negative tNow
        /// counts as unlocked.
        /// </summary>
        public bool IsAccountLocked(long tNow) {
            return tNow < TLockedUntil;
        }

        public static MkUser GetNotSet() {
            return notSet;
        }

        /** While typing: no more than the longest name, letters, digits, '_', '-' and single spaces, not starting with a space. */
        public static bool IsValidIgnoreMinLengthScreenName(string name) {
            // For example, "ab  c" fails on the double space, " ab" on the leading space and "ab
            // c" passes; char.IsLetterOrDigit also accepts non-Latin letters and digits.
            return name != null && name.Length <= MaxScreenNameLength && !name.StartsWith(" ") && !name.Contains("  ")
                && name.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-');
        }

        public static bool IsValidScreenName(string name) {
            // "ab" fails as too short and "abc " for its trailing space, while "abc" passes.
            return IsValidIgnoreMinLengthScreenName(name) && name.Length >= MinScreenNameLength && !name.EndsWith(" ");
        }

        public override string ToString() {
            return "MkUser " + UserId + " " + Name;
        }
    }
}
