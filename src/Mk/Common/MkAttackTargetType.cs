namespace Mk.Common {
    /** How an attack is aimed. */
    public enum MkAttackTargetType {
        /** A teammate, picked by its unit or its button. */
        Self,
        SingleEnemy,
        /** An enemy on the ground. */
        SingleEnemyNonFlying,
        /** Around the caster. */
        Area,
        /** All teammates, gathered to the caster. */
        Flock,
        /** All enemies in range, pulled to the caster. */
        DirectionCone,
        /** Around the caster, along its way. */
        DirectionLine,
        /** Around the caster, from its start. */
        AreaInitialize,
        /** A point on the ground. */
        Position,
        /** A projectile along a direction. */
        Direction,
        /** A wave along a direction, hitting all in its way. */
        Beam,
    }
}
