using System;
using Mk.Common.Gamecore;

namespace Mk.Common {
    /** An attack as a hero with its stats, skills and items casts it, and its cooldown in the game. */
    public class MkAbilitySnapshot {
        public static readonly MkAbilitySnapshot NotSet = new MkAbilitySnapshot();

        public MkAttack Attack { get; private set; }
        /** Seconds the condition or continuous damage lasts. */
        public float AttackDuration { get; private set; }
        public float Range { get; private set; }
        public float Radius { get; private set; }
        public float ProjectileRadius { get; private set; }
        public float AttackDamageInstant { get; private set; }
        /** Damage per 100 ms. */
        public float AttackDamageContinuous { get; private set; }
        public float TriggerDuration { get; private set; }
        public int CooldownMs { get; private set; }
        /** The game time the ability can be cast again. */
        public long TCooldownDoneMs { get; set; }
        /** Counts the casts the game has taken; the client's ability buttons unlock when it catches up. */
        public int UIStateCount { get; set; }

        /** The attack's data with the stat bonuses that apply to it. */
        public static MkAbilitySnapshot Create(MkAttack attack, Func<MkStatKey, float> stat) {
            bool magic = attack.IsMagic;
            bool buff = attack.IsStim || attack.TargetType == MkAttackTargetType.Self || attack.TargetType == MkAttackTargetType.Flock;
            float damageBonus = 1 + stat(magic ? MkStatKey.SpellDamageBonus : MkStatKey.PhysicalDamageBonus)
                + (attack.Radius > 0 ? stat(MkStatKey.BlastDamageBonus) : 0)
                + (attack.ProjectileSpeed > 0 ? stat(MkStatKey.ProjectileDamageBonus) : 0);
            float durationBonus = 1 + stat(MkStatKey.DurationBonus)
                + ((attack.Condition & MkSpecialConditionFlags.Stunned) != 0 ? stat(MkStatKey.StunDurationBonus) : 0)
                + (attack.IsStim ? stat(MkStatKey.SelfDurationBonus) : 0)
                + (buff ? stat(MkStatKey.BuffDurationBonus) : 0);
            float cooldownBonus = 1 - stat(magic ? MkStatKey.SpellCooldownBonus : MkStatKey.PhysicalCooldownBonus)
                - (attack.HasFlag(MkAttackFlag.Teleport) ? stat(MkStatKey.MoveCooldownBonus) : 0)
                - (buff ? stat(MkStatKey.BuffCooldownBonus) : 0);
            return new MkAbilitySnapshot {
                Attack = attack,
                AttackDamageInstant = IfSet(attack.Damage, stat(magic ? MkStatKey.SpellDamageBase : MkStatKey.PhysicalDamageBase), damageBonus),
                AttackDamageContinuous = IfSet(attack.DamageContinuous, 0, damageBonus + stat(MkStatKey.ContinuousDamageBonus)),
                Range = IfSet(attack.Range, stat(MkStatKey.RangeBase), 1 + stat(MkStatKey.RangeBonus)),
                Radius = IfSet(attack.Radius, stat(MkStatKey.RadiusBase), 1 + stat(MkStatKey.RadiusBonus)),
                ProjectileRadius = attack.ProjectileRadius,
                AttackDuration = IfSet(attack.Duration, stat(MkStatKey.DurationBase), durationBonus),
                TriggerDuration = attack.TriggerDuration,
                CooldownMs = (int)Math.Max(0, (attack.CooldownMs - stat(magic ? MkStatKey.SpellCooldownBase : MkStatKey.PhysicalCooldownBase)) * cooldownBonus),
            };
        }

        /** A value the attack has (nonzero), raised by a flat and a factor bonus; 0 stays 0. */
        private static float IfSet(float value, float add, float factor) {
            return value != 0 ? (value + add) * factor : 0;
        }

        public MkAbilitySnapshot Clone() {
            return (MkAbilitySnapshot)MemberwiseClone();
        }

        public override string ToString() {
            return "Ability " + Attack + " dmg " + AttackDamageInstant + " range " + Range + " cd " + CooldownMs;
        }
    }
}
