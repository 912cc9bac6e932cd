/*
 * Checks that game-create defaults are saved to settings.json in the persistent data path and that
 * GetCopy returns a snapshot later changes do not alter. The earlier defaults are put back in
 * finally because the settings persist between runs.
 */
using System.IO;
using Mk.Common;
using Mk.Common.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class MkSettingsTests {
    [Fact]
    public void GameCreateDefaultsAreKeptAndCopiesStayAsTaken() {
        MkDbSettings before = MkSettings.GetCopy();
        try {
            MkSettings.SetGameCreateDefaults(MkDbGame.MkMapId.MidnightOld5x9, 2, 1, 4, MkDbGame.MkGameFlags.GameFlagNoBots, MkDbGame.MkGameFlags.None);
            var file = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "settings.json")));
            Assert.Equal(4, (int)file["DefaultNUnitsPerTeam"]);
            MkDbSettings copy = MkSettings.GetCopy();
            Assert.Equal(MkDbGame.MkGameFlags.GameFlagNoBots, copy.DefaultFlags);
            // Setting units per team to -1 after the copy was taken must leave the copy at 4,
            // while a new copy sees -1.
            MkSettings.SetGameCreateDefaults(MkDbGame.MkMapId.MidnightOld5x9, 2, 1, -1, MkDbGame.MkGameFlags.None, MkDbGame.MkGameFlags.None);
            Assert.Equal(4, copy.DefaultNUnitsPerTeam);
            Assert.Equal(-1, MkSettings.GetCopy().DefaultNUnitsPerTeam);
        } finally {
            MkSettings.SetGameCreateDefaults(before.DefaultMapId, before.DefaultNTeams, before.DefaultNPlayersPerTeam,
                before.DefaultNUnitsPerTeam, before.DefaultFlags, before.DefaultFlagsRequired);
        }
    }
}
