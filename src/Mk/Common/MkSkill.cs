using System.Collections.Generic;
using Newtonsoft.Json;
using Mk.Common.Gamecore;
using Gve;

namespace Mk.Common {
    /**
     * A stat bonus a hero gains: a skill of the skill tree (Data/skills.json, numbered as the tree
     * numbers them) or an item made from an orb (Data/items.json, one grade per MkDropType).
     */
    [JsonObject(MemberSerialization.OptIn)]
    public class MkSkill : MkGameObject {
        [JsonProperty] public int SkillNumber { get; private set; }
        /** The orb grade an item comes from. */
        [JsonProperty] public MkDropType DropType { get; private set; }
        [JsonProperty] private Dictionary<MkStatKey, float> Stats { get; set; } = new Dictionary<MkStatKey, float>();

        public static string GetProductId(int skillNumber) {
            return "Skill" + skillNumber;
        }

        public static MkSkill GetBaseSkill(int skillNumber) {
            return GveDb.FindSkill(skillNumber);
        }

        public float GetStat(MkStatKey key) {
            float v;
            return Stats.TryGetValue(key, out v) ? v : 0;
        }

        public override string ToString() {
            return UnityName;
        }
    }
}
