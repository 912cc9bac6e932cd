namespace Mk.Common.Gamecore {
    /**
     * The stats of a hero and the bonuses skills and items give, grouped by category in
     * MkStatKeyInfo's order. Distances are world units, durations seconds, cooldowns milliseconds;
     * the percent stats are fractions (0.1 is +10%).
     */
    public enum MkStatKey {
        None,

        HpBase,
        HpBaseBonus,
        HpRegen,
        LifeLeech,
        LifeCost,

        Armor,
        MagicResist,
        Evasion,
        BlockOddsBonus,

        PhysicalDamageBase,
        PhysicalDamageBonus,
        SpellDamageBase,
        SpellDamageBonus,
        Accuracy,
        StunOddsBonus,
        CriticalHitOddsBonus,
        BlastDamageBonus,
        ProjectileDamageBonus,
        ContinuousDamageBonus,
        CriticalDamageBonus,

        RangeBase,
        RangeBonus,
        MeleeBaseRangeBonus,
        RadiusBase,
        RadiusBonus,

        DurationBase,
        DurationBonus,
        StunDurationBonus,
        SelfDurationBonus,
        BuffDurationBonus,

        MoveSpeedBase,
        MoveSpeedBonus,
        PhysicalSpeedBonus,
        SpellSpeedBonus,
        ProjectileSpeedBonus,

        PhysicalCooldownBase,
        PhysicalCooldownBonus,
        SpellCooldownBase,
        SpellCooldownBonus,
        MoveCooldownBonus,
        BuffCooldownBonus,
    }

    public enum MkStatCategory {
        None,
        Health,
        Defense,
        Damage,
        Range,
        Duration,
        Speed,
        Cooldown,
    }
}
