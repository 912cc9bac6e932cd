namespace Mk.Common.Gamecore {
    /** How an AI plays: how often it thinks, how far it looks for a fight, whether it casts abilities and equips items. */
    public class MkAISettings {
        public enum AIDifficulty {
            Tutorial,
            Easy,
            Medium,
            Normal,
            Hard,
            Insane,
            Disabled,
        }

        private MkAISettings(long thinkIntervalMs, float aggroRange, bool useAbilities, bool useItems) {
            ThinkIntervalMs = thinkIntervalMs;
            AggroRange = aggroRange;
            UseAbilities = useAbilities;
            UseItems = useItems;
        }

        public long ThinkIntervalMs { get; private set; }
        /** World units. */
        public float AggroRange { get; private set; }
        public bool UseAbilities { get; private set; }
        public bool UseItems { get; private set; }

        public static MkAISettings Get(AIDifficulty difficulty) {
            switch (difficulty) {
                case AIDifficulty.Tutorial: return new MkAISettings(1000, 0, false, false);
                case AIDifficulty.Disabled: return new MkAISettings(int.MaxValue, 0, false, false);
                default: return new MkAISettings(1000, 25, true, true);
            }
        }

        /** The game's flags may disable the AI; tutorials play the tutorial AI. */
        public static MkAISettings Get(MkDbGame gameInfo) {
            if (gameInfo.IsFlagSet(MkDbGame.MkGameFlags.GameFlagAIDifficultyDisabled)) {
                return Get(AIDifficulty.Disabled);
            }
            return Get(gameInfo.IsTutorial ? AIDifficulty.Tutorial : AIDifficulty.Normal);
        }
    }
}
