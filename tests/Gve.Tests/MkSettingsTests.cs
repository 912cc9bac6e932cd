using System.IO;
using Mk.Common.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class MkSettingsTests {
    [Fact]
    public void SettingsAreKeptInTheFileAndReadBack() {
        bool music = MkSettings.Music;
        float soundVolume = MkSettings.SoundVolume;
        try {
            MkSettings.Music = !music;
            MkSettings.SoundVolume = 0.25f;
            var file = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "settings.json")));
            Assert.Equal(!music, (bool)file["Music"]);
            Assert.Equal(0.25f, (float)file["SoundVolume"]);
            Assert.Equal(!music, MkSettings.Music);
            Assert.Equal(0.25f, MkSettings.SoundVolume);
        } finally {
            MkSettings.Music = music;
            MkSettings.SoundVolume = soundVolume;
        }
    }
}
