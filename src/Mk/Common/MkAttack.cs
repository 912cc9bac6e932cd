using System.Runtime.Serialization;
using Newtonsoft.Json;
using Gve;

namespace Mk.Common {
    /**
     * A hero's basic attack or ability, as Data/attacks.json gives it. Distances are world units,
     * durations seconds, cooldowns milliseconds; AttackDamageContinuous is damage per 100 ms.
     * The hero's stats turn it into an MkAbilitySnapshot.
     */
    [JsonObject(MemberSerialization.OptIn)]
    public class MkAttack {
        [JsonProperty] public string UnityName { get; private set; }
        [JsonProperty] public MkAttackTargetType TargetType { get; private set; }
        /** Triggers at once on the caster, without targeting. */
        [JsonProperty] public bool IsStim { get; private set; }
        /** Can't target invisible enemies. */
        [JsonProperty] public bool IsTargeted { get; private set; }
        /** A spell (magic resist, spell bonuses) rather than a physical attack (armor, physical bonuses). */
        [JsonProperty] public bool IsMagic { get; private set; }
        [JsonProperty] public float Damage { get; private set; }
        [JsonProperty] public float DamageContinuous { get; private set; }
        [JsonProperty] public float Range { get; private set; }
        /** The blast radius around the point of impact; 0 hits one unit. */
        [JsonProperty] public float Radius { get; private set; }
        [JsonProperty] public float ProjectileRadius { get; private set; }
        /** World units per second; 0 is instant. */
        [JsonProperty] public float ProjectileSpeed { get; private set; }
        /** How long the condition (or the continuous damage) lasts. */
        [JsonProperty] public float Duration { get; private set; }
        /** The delay from the cast to the hit. */
        [JsonProperty] public float TriggerDuration { get; private set; }
        [JsonProperty] public int CooldownMs { get; private set; }
        /** The MkSpecialConditionFlags bits the attack sets: on the targets, or on the caster for a stim. */
        public int Condition { get; private set; }
        /** MkAttackFlag bits. */
        public int SummaryAttackFlags { get; private set; }
        /** The animation clip played for the attack. */
        public MkBatchMotion AttackMotion { get; private set; }
        [JsonProperty] public MkEffectMotionType EffectMotion { get; private set; }
        [JsonProperty] public MkEffectElevation Elevation { get; private set; }
        /** The effect turns with the unit's facing. */
        [JsonProperty] public bool RotY { get; private set; }

        [JsonProperty("Condition")] private string[] conditionNames = new string[0];
        [JsonProperty("Flags")] private string[] flagNames = new string[0];
        [JsonProperty("Motion")] private string motionName;
        [JsonProperty("MotionSec")] private float motionSec;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) {
            Condition = GveDb.FlagsByName(typeof(MkSpecialConditionFlags), conditionNames);
            SummaryAttackFlags = GveDb.FlagsByName(typeof(MkAttackFlag), flagNames);
            AttackMotion = motionName != null ? MkBatchMotion.FindOrAdd(motionName, motionSec) : null;
        }

        public string UIName {
            get {
                MkUIString s = MkUIString.FindByTag("Attack." + UnityName + ".Name");
                return s != null ? s.V : UnityName;
            }
        }

        /** Null when the attack has none. */
        public MkUIString UIDescription { get { return MkUIString.FindByTag("Attack." + UnityName + ".Desc"); } }

        public bool HasFlag(int attackFlag) {
            return (SummaryAttackFlags & attackFlag) != 0;
        }

        /** Whether the effect named unityName (an attack's) turns with its unit. */
        public static bool IsRotY(string unityName) {
            MkAttack attack = GveDb.FindAttack(unityName);
            return attack != null && attack.RotY;
        }

        public static MkEffectElevation GetEffectElevation(string unityName) {
            MkAttack attack = GveDb.FindAttack(unityName);
            return attack != null ? attack.Elevation : MkEffectElevation.Ground;
        }

        public override string ToString() {
            return UnityName;
        }
    }
}
