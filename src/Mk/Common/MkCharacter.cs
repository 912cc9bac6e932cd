/*
 * Holds a hero read from JSON and turns the names it was given into game objects. Because the
 * class opts in, Json.NET fills only the members marked JsonProperty. OnDeserialized then makes
 * MkWeapon objects from the weapon names and looks up the attack names through GveDb, and the
 * public properties expose the results. Stats and UI names are looked up when asked for, with
 * fallbacks when they are missing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Mk.Common.Gamecore;
using Gve;

namespace Mk.Common {
    /** A hero as Data/characters.json gives it: its base stats, weapons, basic attack and three abilities. */
    [JsonObject(MemberSerialization.OptIn)]
    public class MkCharacter : MkGameObject {
        [JsonProperty] public bool IsFemale { get; private set; }
        /** How far the hero sees, in world units. */
        [JsonProperty] public float ObservationRange { get; private set; }
        /// <summary>
        /// Stats absent from the JSON stay absent here, and GetStat reads them as 0.
        /// </summary>
        [JsonProperty] private Dictionary<MkStatKey, float> Stats { get; set; } = new Dictionary<MkStatKey, float>();
        [JsonProperty("WeaponRight")] private string weaponRightName;
        [JsonProperty("WeaponLeft")] private string weaponLeftName;
        [JsonProperty("Attack")] private string attackName;
        /// <summary>
        /// Starts empty, so a hero with no Abilities entry gets an empty ability list.
        /// </summary>
        [JsonProperty("Abilities")] private string[] abilityNames = new string[0];

        public MkWeapon WeaponRight { get; private set; }
        public MkWeapon WeaponLeft { get; private set; }
        public MkAttack Attack { get; private set; }
        public IList<MkAttack> Abilities { get; private set; }

        /// <summary>
        /// Runs after Json.NET has set the opt-in fields, so the names below are already read; a
        /// null weapon name leaves that hand without a weapon.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) {
            WeaponRight = weaponRightName != null ? new MkWeapon(weaponRightName) : null;
            WeaponLeft = weaponLeftName != null ? new MkWeapon(weaponLeftName) : null;
            Attack = GveDb.FindAttackOrThrow(attackName);
            Abilities = abilityNames.Select(GveDb.FindAttackOrThrow).ToList().AsReadOnly();
        }

        public bool IsMale { get { return !IsFemale; } }

        public string UIName {
            get {
                MkUIString s = MkUIString.FindByTag("Unit." + UnityName + ".Name");
                // Falls back to UnityName when no UI string is tagged for the hero.
                return s != null ? s.V : UnityName;
            }
        }

        public float GetStat(MkStatKey key) {
            float v;
            return Stats.TryGetValue(key, out v) ? v : 0;
        }

        public MkWeapon GetBaseWeapon() {
            return WeaponRight;
        }

        /** The left hand's weapon when it is a shield, else null. */
        public MkWeapon GetBaseShield() {
            return WeaponLeft != null && WeaponLeft.IsShield ? WeaponLeft : null;
        }

        /** The basic attack, then the abilities. */
        public IEnumerable<MkAttack> GetAllAttacks() {
            return new[] { Attack }.Concat(Abilities);
        }

        public override string ToString() {
            return UnityName;
        }
    }
}
