/*
 * Holds the user's sound and music choices, notification and invite switches, and default game
 * setup; IsServerStateDifferent tells whether a change touches the two switches the server also
 * keeps.
 */
namespace Mk.Common {
    /** The user's settings; notifications and invites are also the server's (JSON). */
    public class MkDbSettings {
        public bool Sound { get; set; } = true;
        public float SoundVolume { get; set; } = 1f;
        public bool Music { get; set; } = true;
        public float MusicVolume { get; set; } = 1f;
        public bool Notifications { get; set; } = true;
        public bool Invites { get; set; } = true;
        public MkDbGame.MkMapId DefaultMapId { get; set; }
        public int DefaultNTeams { get; set; }
        public int DefaultNPlayersPerTeam { get; set; }
        /** 0 not set, -1 any */
        public int DefaultNUnitsPerTeam { get; set; }
        public MkDbGame.MkGameFlags DefaultFlags { get; set; }
        public MkDbGame.MkGameFlags DefaultFlagsRequired { get; set; }

        /// <summary>
        /// Compares only Notifications and Invites, so a change to sound, music or game defaults
        /// returns false; newSettings must not be null.
        /// </summary>
        public bool IsServerStateDifferent(MkDbSettings newSettings) {
            return Notifications != newSettings.Notifications || Invites != newSettings.Invites;
        }

        public override string ToString() {
            // Shows only the two server-held switches.
            return "MkDbSettings notifications " + Notifications + " invites " + Invites;
        }
    }
}
