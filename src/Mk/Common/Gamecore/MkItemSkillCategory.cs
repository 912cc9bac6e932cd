namespace Mk.Common.Gamecore {
    /** Whether an MkSkill is a skill of the skill tree or an item from an orb. */
    public enum MkItemSkillCategory {
        Skill,
        Item,
    }
}
