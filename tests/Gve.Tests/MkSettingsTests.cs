using System.IO;
using Mk.Common;
using Mk.Common.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class MkSettingsTests {
    private static JObject File() {
        return JObject.Parse(System.IO.File.ReadAllText(Path.Combine(Application.persistentDataPath, "settings.json")));
    }

    [Fact]
    public void SettingsAreKeptInTheFileAndReadBack() {
        MkDbSettings before = MkSettings.GetCopy();
        try {
            MkSettings.Music = !before.Music;
            MkSettings.SoundVolume = 0.25f;
            Assert.Equal(!before.Music, (bool)File()["Music"]);
            Assert.Equal(0.25f, (float)File()["SoundVolume"]);
            Assert.Equal(!before.Music, MkSettings.Music);

            MkSettings.SetGameCreateDefaults(MkDbGame.MkMapId.MidnightOld5x9, 2, 1, 4, MkDbGame.MkGameFlags.GameFlagNoBots, MkDbGame.MkGameFlags.None);
            Assert.Equal(4, (int)File()["DefaultNUnitsPerTeam"]);
            MkDbSettings copy = MkSettings.GetCopy();
            Assert.Equal(MkDbGame.MkGameFlags.GameFlagNoBots, copy.DefaultFlags);
            MkSettings.Music = before.Music;
            Assert.Equal(!before.Music, copy.Music);
        } finally {
            MkSettings.Music = before.Music;
            MkSettings.SoundVolume = before.SoundVolume;
            MkSettings.SetGameCreateDefaults(before.DefaultMapId, before.DefaultNTeams, before.DefaultNPlayersPerTeam,
                before.DefaultNUnitsPerTeam, before.DefaultFlags, before.DefaultFlagsRequired);
        }
    }
}
