/*
 * Holds the device's user settings as one cached MkDbSettings, loaded from settings.json on first
 * access and rewritten whole after each change. Every setter goes through Change, which edits the
 * cached object and saves it under the same lock that guards loading, so loads, changes and copies
 * don't interleave. GetCopy makes a separate copy by a JSON round trip.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Mk.Common.Json {

    /** The user's settings on this device, an MkDbSettings kept as JSON in settings.json under the persistent
     * data path: read on first use, written on every change. */
    public static class MkSettings {
        private const string FileName = "settings.json";
        /// <summary>
        /// Guards both current and the file. Current takes it again from inside Change and GetCopy,
        /// which C# locks allow on the same thread.
        /// </summary>
        private static readonly object sync = new object();
        private static MkDbSettings current;

        public static bool Sound { get { return Current.Sound; } set { Change(s => s.Sound = value); } }
        public static float SoundVolume { get { return Current.SoundVolume; } set { Change(s => s.SoundVolume = value); } }
        public static bool Music { get { return Current.Music; } set { Change(s => s.Music = value); } }
        public static float MusicVolume { get { return Current.MusicVolume; } set { Change(s => s.MusicVolume = value); } }
        public static bool Notifications { get { return Current.Notifications; } set { Change(s => s.Notifications = value); } }
        public static bool Invites { get { return Current.Invites; } set { Change(s => s.Invites = value); } }

        /** A copy, which later changes leave as it is. */
        public static MkDbSettings GetCopy() {
            lock (sync) {
                return JsonConvert.DeserializeObject<MkDbSettings>(JsonConvert.SerializeObject(Current));
            }
        }

        /** Keeps the options of the game just created as the defaults of the next one. */
        public static void SetGameCreateDefaults(MkDbGame.MkMapId mapId, int nTeams, int nPlayersPerTeam, int nUnitsPerTeam,
                MkDbGame.MkGameFlags flags, MkDbGame.MkGameFlags flagsRequired) {
            Change(s => {
                s.DefaultMapId = mapId;
                s.DefaultNTeams = nTeams;
                s.DefaultNPlayersPerTeam = nPlayersPerTeam;
                s.DefaultNUnitsPerTeam = nUnitsPerTeam;
                s.DefaultFlags = flags;
                s.DefaultFlagsRequired = flagsRequired;
            });
        }

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        private static MkDbSettings Current {
            get {
                lock (sync) {
                    if (current == null) {
                        // Loads only once; a missing file gives a new MkDbSettings with its own
                        // defaults.
                        current = File.Exists(FilePath) ? JsonConvert.DeserializeObject<MkDbSettings>(File.ReadAllText(FilePath)) : new MkDbSettings();
                    }
                    return current;
                }
            }
        }

        private static void Change(Action<MkDbSettings> change) {
            lock (sync) {
                // Change sees the same cached object that every getter reads, so an edit shows at
                // once even before the file is written.
                change(Current);
                // Writes the field current, which Current has just filled, as indented JSON and
                // overwrites the whole file on each change.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(current, Formatting.Indented));
            }
        }
    }
}
