using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mk.Common.Json {

    /** The user's settings on this device, kept as JSON in settings.json under the persistent data path:
     * read on first use, written on every change. */
    public static class MkSettings {
        private const string FileName = "settings.json";
        private static readonly object sync = new object();
        private static JObject values;

        public static bool Sound { get { return Get(nameof(Sound), true); } set { Set(nameof(Sound), value); } }
        public static float SoundVolume { get { return Get(nameof(SoundVolume), 1f); } set { Set(nameof(SoundVolume), value); } }
        public static bool Music { get { return Get(nameof(Music), true); } set { Set(nameof(Music), value); } }
        public static float MusicVolume { get { return Get(nameof(MusicVolume), 1f); } set { Set(nameof(MusicVolume), value); } }
        public static bool Notifications { get { return Get(nameof(Notifications), true); } set { Set(nameof(Notifications), value); } }
        public static bool Invites { get { return Get(nameof(Invites), true); } set { Set(nameof(Invites), value); } }

        /** The settings as a record: what is not set keeps MkDbSettings' defaults. */
        public static MkDbSettings GetCopy() {
            lock (sync) {
                return Values.ToObject<MkDbSettings>();
            }
        }

        /** Keeps the options of the game just created, for the next one. */
        public static void SetGameCreateDefaults(MkDbGame.MkMapId mapId, int nTeams, int nPlayersPerTeam, int nUnitsPerTeam,
                MkDbGame.MkGameFlags flags, MkDbGame.MkGameFlags flagsRequired) {
            Set(nameof(MkDbSettings.DefaultMapId), mapId);
            Set(nameof(MkDbSettings.DefaultNTeams), nTeams);
            Set(nameof(MkDbSettings.DefaultNPlayersPerTeam), nPlayersPerTeam);
            Set(nameof(MkDbSettings.DefaultNUnitsPerTeam), nUnitsPerTeam);
            Set(nameof(MkDbSettings.DefaultFlags), flags);
            Set(nameof(MkDbSettings.DefaultFlagsRequired), flagsRequired);
        }

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        private static JObject Values {
            get {
                if (values == null) {
                    values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                }
                return values;
            }
        }

        private static T Get<T>(string name, T defaultValue) {
            lock (sync) {
                JToken v = Values[name];
                return v == null ? defaultValue : v.ToObject<T>();
            }
        }

        private static void Set<T>(string name, T value) {
            lock (sync) {
                Values[name] = JToken.FromObject(value);
                File.WriteAllText(FilePath, values.ToString());
            }
        }
    }
}
