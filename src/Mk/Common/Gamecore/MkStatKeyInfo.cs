/*
 * Finds a stat's category by stepping down FirstOfCategory, whose index i is MkStatCategory i, to
 * the first key not above the given one; Evasion lies between Armor and PhysicalDamageBase, so
 * Defense. This needs each category's keys declared together. Percent covers names ending in
 * Bonus, plus LifeLeech and LifeCost.
 */
namespace Mk.Common.Gamecore {
    /** What kind of value a stat is. */
    public class MkStatKeyInfo {
        private static readonly MkStatKey[] FirstOfCategory = {
            MkStatKey.None, MkStatKey.HpBase, MkStatKey.Armor, MkStatKey.PhysicalDamageBase, MkStatKey.RangeBase,
            MkStatKey.DurationBase, MkStatKey.MoveSpeedBase, MkStatKey.PhysicalCooldownBase,
        };

        public MkStatCategory Category { get; private set; }
        /** The value is a fraction shown as a percent. */
        public bool IsPercent { get; private set; }

        public static MkStatKeyInfo Get(MkStatKey key) {
            int category = FirstOfCategory.Length - 1;
            while (key < FirstOfCategory[category]) {
                category--;
            }
            return new MkStatKeyInfo {
                Category = (MkStatCategory)category,
                IsPercent = key.ToString().EndsWith("Bonus") || key == MkStatKey.LifeLeech || key == MkStatKey.LifeCost,
            };
        }
    }
}
