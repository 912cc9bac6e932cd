/*
 * Builds a hero's stats by adding each skill's and item's bonus to the character's base values,
 * then derives MaxHp, MoveSpeed and ability snapshots from them. Create and Equip both recompute
 * everything through ComputeStats, which keeps cooldowns and ability UI state across the rebuild.
 * The remaining properties are plain game state set from outside. Set copies another snapshot
 * field by field and cloned abilities, and Clone is built on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mk.Common.Gamecore {
    /**
     * A hero's state in the game: the stats its character, skills and items give (Create, Equip),
     * and the state the game keeps (Hp, conditions, orbs carried …). The client keeps a copy (Set).
     */
    public class MkUnitSnapshot {
        /// <summary>
        /// One slot per MkStatKey, indexed by its int value; this relies on the enum running 0 to
        /// n-1 with no gaps.
        /// </summary>
        private readonly float[] stats = new float[Enum.GetValues(typeof(MkStatKey)).Length];

        public MkCharacter Character { get; private set; }
        /** The skills and items that raise the stats. */
        public List<MkSkill> Bonuses { get; private set; } = new List<MkSkill>();
        public MkAbilitySnapshot Attack { get; private set; }
        public List<MkAbilitySnapshot> Abilities { get; private set; } = new List<MkAbilitySnapshot>();
        public MkWeapon WeaponMountPointLeft { get; private set; }
        public MkWeapon WeaponMountPointRight { get; private set; }
        public int MaxHp { get; private set; }
        /** World units per second. */
        public float MoveSpeed { get; private set; }
        public float ObservationRange { get; private set; }

        public MkId Id { get; set; }
        public int Hp { get; set; }
        public bool IsOnMap { get; set; }
        public bool IsUnderAttack { get; set; }
        public bool IsVisibleToEnemy { get; set; }
        /** MkSpecialConditionFlags bits. */
        public int Conditions { get; set; }
        /** When the current mode (dead, stunned, channeling …) ends. */
        public long TModeEnd { get; set; }
        public int NDropsCarried { get; set; }
        public MkId TargetId { get; set; }

        public MkUnitSnapshot() {
            Id = MkId.NotSet;
            TargetId = MkId.NotSet;
        }

        /** A hero at full health with the given skills. */
        public static MkUnitSnapshot Create(MkCharacter character, IEnumerable<MkSkill> skills) {
            MkUnitSnapshot s = new MkUnitSnapshot { Character = character, Id = character.Id };
            s.Bonuses.AddRange(skills);
            s.ComputeStats();
            s.Hp = s.MaxHp;
            return s;
        }

        /** Adds an item's bonus; the damage taken stays the same. */
        public void Equip(MkSkill item) {
            // MaxHp 100 and Hp 70, then an item with HpBaseBonus 0.2: MaxHp becomes 120 and Hp 90,
            // so the 30 damage stays.
            int maxHp = MaxHp;
            Bonuses.Add(item);
            ComputeStats();
            Hp += MaxHp - maxHp;
        }

        private void ComputeStats() {
            foreach (MkStatKey key in Enum.GetValues(typeof(MkStatKey))) {
                // Base plus the sum over all bonuses; with no bonuses the sum is 0.
                stats[(int)key] = Character.GetStat(key) + Bonuses.Sum(x => x.GetStat(key));
            }
            // HpBase 200 with HpBaseBonus 0.15 gives 200 × 1.15 = 230, rounded to an int.
            MaxHp = (int)Math.Round(GetStat(MkStatKey.HpBase) * (1 + GetStat(MkStatKey.HpBaseBonus)));
            MoveSpeed = GetStat(MkStatKey.MoveSpeedBase) * (1 + GetStat(MkStatKey.MoveSpeedBonus));
            ObservationRange = Character.ObservationRange;
            WeaponMountPointRight = Character.WeaponRight;
            WeaponMountPointLeft = Character.WeaponLeft;
            // The rebuilt attack keeps its running cooldown; on the first computation Attack is
            // null and the cooldown starts at 0.
            long tAttackCooldownDoneMs = Attack != null ? Attack.TCooldownDoneMs : 0;
            Attack = MkAbilitySnapshot.Create(Character.Attack, GetStat);
            Attack.TCooldownDoneMs = tAttackCooldownDoneMs;
            List<MkAbilitySnapshot> abilities = Character.Abilities.Select(x => MkAbilitySnapshot.Create(x, GetStat)).ToList();
            // Old state is matched to new abilities by index, so Character.Abilities must keep its
            // order; on the first computation Abilities is empty and nothing is copied.
            for (int i = 0; i < abilities.Count && i < Abilities.Count; i++) {
                abilities[i].TCooldownDoneMs = Abilities[i].TCooldownDoneMs;
                abilities[i].UIStateCount = Abilities[i].UIStateCount;
            }
            Abilities = abilities;
        }

        public float GetStat(MkStatKey key) {
            // All zero until Create or Set has filled the array.
            return stats[(int)key];
        }

        /// <summary>
        /// A snapshot made with the plain constructor stays unset until Create or Set.
        /// </summary>
        public bool IsSet { get { return Character != null; } }
        public bool IsCarryingDrop { get { return NDropsCarried > 0; } }

        public bool IsConditionSet(int conditionFlags) {
            // True if any one of the given bits is set, not only when all are.
            return (Conditions & conditionFlags) != 0;
        }

        public int FindAbilityIndex(MkAttack attack) {
            // Returns -1 when the attack is not one of the abilities.
            return Abilities.FindIndex(x => x.Attack == attack);
        }

        public int FindAbilityIndex(string attackUnityName) {
            return Abilities.FindIndex(x => x.Attack.UnityName == attackUnityName);
        }

        public int FindAbilityIndexOrThrow(MkAttack attack) {
            int i = FindAbilityIndex(attack);
            if (i < 0) {
                throw new ArgumentException("FindAbilityIndexOrThrow " + attack + " not an ability of " + Character);
            }
            return i;
        }

        /** Copies all of another snapshot (the ability snapshots too). */
        public void Set(MkUnitSnapshot other) {
            // Copies into this snapshot's own array, so the two never share stats.
            Array.Copy(other.stats, stats, stats.Length);
            Character = other.Character;
            // The list is new, but its elements are the same objects, as are Character and the
            // weapons.
            Bonuses = new List<MkSkill>(other.Bonuses);
            Attack = other.Attack != null ? other.Attack.Clone() : null;
            Abilities = other.Abilities.Select(x => x.Clone()).ToList();
            WeaponMountPointLeft = other.WeaponMountPointLeft;
            WeaponMountPointRight = other.WeaponMountPointRight;
            MaxHp = other.MaxHp;
            MoveSpeed = other.MoveSpeed;
            ObservationRange = other.ObservationRange;
            Id = other.Id;
            Hp = other.Hp;
            IsOnMap = other.IsOnMap;
            IsUnderAttack = other.IsUnderAttack;
            IsVisibleToEnemy = other.IsVisibleToEnemy;
            Conditions = other.Conditions;
            TModeEnd = other.TModeEnd;
            NDropsCarried = other.NDropsCarried;
            TargetId = other.TargetId;
        }

        public MkUnitSnapshot Clone() {
            MkUnitSnapshot s = new MkUnitSnapshot();
            // The new snapshot already has a stats array of the right length for Set to copy into.
            s.Set(this);
            return s;
        }

        public override string ToString() {
            return "Snapshot " + Character + " hp " + Hp + "/" + MaxHp + (IsOnMap ? " on map" : "");
        }
    }
}
