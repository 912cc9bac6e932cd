/*
 * Loads the game's base data lazily from JSON files in a Data folder beside the running assembly,
 * reading enums by name. Each public lookup first calls InitBaseItems, which fills the attack and
 * skill dictionaries and the item and hero lists, so callers need no setup step. Heroes get ids 1,
 * 2, 3 and so on in file order. InitBattleInventory joins each hero with its store product and a
 * stat snapshot built from the owned skills.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Mk.Common;
using Mk.Common.Gamecore;

namespace Gve {
    /** The game's base data: heroes, attacks, skills and items, read from Data/ beside the assembly. */
    public static class GveDb {
        private static readonly MkLog log = new MkLog(typeof(GveDb));

        /// <summary>
        /// Set before any file is read, so every later call returns at once, even after a load that
        /// threw.
        /// </summary>
        private static bool isInitStarted;
        private static readonly Dictionary<string, MkAttack> attacks = new Dictionary<string, MkAttack>();
        private static readonly Dictionary<int, MkSkill> skills = new Dictionary<int, MkSkill>();
        private static ReadOnlyCollection<MkCharacter> baseCharacters;
        private static ReadOnlyCollection<MkSkill> items;

        /** Loads the data once; later calls do nothing. */
        public static void InitBaseItems() {
            if (isInitStarted) {
                return;
            }
            isInitStarted = true;
            foreach (MkAttack attack in Load<MkAttack>("attacks.json")) {
                // Dictionary.Add throws on a duplicate key, so each UnityName in attacks.json must
                // be unique.
                attacks.Add(attack.UnityName, attack);
            }
            foreach (MkSkill skill in Load<MkSkill>("skills.json")) {
                // Likewise, each SkillNumber in skills.json must be unique.
                skills.Add(skill.SkillNumber, skill);
            }
            items = Load<MkSkill>("items.json").AsReadOnly();
            baseCharacters = Load<MkCharacter>("characters.json").AsReadOnly();
            for (int i = 0; i < baseCharacters.Count; i++) {
                // Ids follow file order from 1: the third entry in characters.json gets MkId(3),
                // so reordering the file renumbers the heroes.
                baseCharacters[i].Id = new MkId(i + 1);
            }
            log.Info("InitBaseItems ", baseCharacters.Count, " characters, ", attacks.Count, " attacks, ", skills.Count, " skills, ", items.Count, " items");
        }

        private static List<T> Load<T>(string fileName) {
            string path = Path.Combine(AppContext.BaseDirectory, "Data", fileName);
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Enum fields in the JSON can be given by name as well as by number.
            settings.Converters.Add(new StringEnumConverter());
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path), settings);
        }

        public static ReadOnlyCollection<MkCharacter> BaseCharacters {
            get {
                InitBaseItems();
                return baseCharacters;
            }
        }

        /** The items orbs become. */
        public static ReadOnlyCollection<MkSkill> Items {
            get {
                InitBaseItems();
                return items;
            }
        }

        public static MkCharacter FindCharacter(string unityName) {
            return BaseCharacters.FirstOrDefault(x => x.UnityName == unityName);
        }

        /** Null when there is no such attack. */
        public static MkAttack FindAttack(string unityName) {
            InitBaseItems();
            MkAttack attack;
            // A null key would make TryGetValue throw, so null is checked first and gives null.
            return unityName != null && attacks.TryGetValue(unityName, out attack) ? attack : null;
        }

        public static MkAttack FindAttackOrThrow(string unityName) {
            MkAttack attack = FindAttack(unityName);
            if (attack == null) {
                throw new ArgumentException("GveDb no attack " + unityName);
            }
            return attack;
        }

        public static MkSkill FindSkill(int skillNumber) {
            InitBaseItems();
            MkSkill skill;
            return skills.TryGetValue(skillNumber, out skill) ? skill : null;
        }

        public static MkSkill FindItem(string unityName) {
            return Items.FirstOrDefault(x => x.UnityName == unityName);
        }

        /** The hero the editor's motion capture uses. */
        public static MkCharacter DbgGetCanonicalUnit() {
            // The first hero in characters.json, the one with MkId(1); this throws if the file has
            // no heroes.
            return BaseCharacters[0];
        }

        /** Every base hero with its stats and store product, by UnityName. */
        public static Dictionary<string, IMkUnitStats> InitBattleInventory() {
            return InitBattleInventory(null, true);
        }

        /**
         * Every base hero with its store product, by UnityName; with applySkills its stats include the
         * skills the user owns (all of them with MkGame.DbgApplyAllSkills). The stats' version is the
         * product snapshot's, so a new snapshot tells the stats are out of date.
         */
        public static Dictionary<string, IMkUnitStats> InitBattleInventory(MkDbGame gameInfo, bool applySkills) {
            // A null product snapshot gives every hero no product and version 0.
            MkCloudSync<MkDbProduct> products = MkStore.GetProductSnapshot();
            MkCloudSync<MkDbItem> owned = MkStore.GetItemInventorySnapshot();
            InitBaseItems();
            List<MkSkill> ownedSkills = !applySkills ? new List<MkSkill>()
                : skills.Values.Where(x => MkGame.DbgApplyAllSkills || MkStore.FindItemInventory(x.UnityName, owned) != null).ToList();
            // ToDictionary throws if two heroes share a UnityName.
            return BaseCharacters.ToDictionary(x => x.UnityName, x => (IMkUnitStats)new UnitStats {
                Character = x,
                Product = products == null ? null : products.Data.FirstOrDefault(p => p.ItemType == MkDbProduct.MkDbItemType.Character && p.GetBaseCharacter() == x),
                StatSnapshotVersion = products == null ? 0 : products.Version,
                StatSnapshot = MkUnitSnapshot.Create(x, ownedSkills),
            });
        }

        private class UnitStats : IMkUnitStats {
            public MkCharacter Character { get; set; }
            public long StatSnapshotVersion { get; set; }
            public MkUnitSnapshot StatSnapshot { get; set; }
            public MkDbProduct Product { get; set; }

            public override string ToString() {
                return Character.UnityName;
            }
        }

        /** ORs the int constants of a flags class named in the data. */
        public static int FlagsByName(Type flagsClass, IEnumerable<string> names) {
            // Reads each name as a public static field of flagsClass and ORs its int value. For
            // example, names worth 1 and 4 give 5, and an empty list gives 0. An unknown name
            // makes GetField return null, so GetValue throws.
            return names.Aggregate(0, (flags, name) => flags | (int)flagsClass.GetField(name).GetValue(null));
        }
    }
}
