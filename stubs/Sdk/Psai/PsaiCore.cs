// Stands in for the psai music engine (psai.net): keeps the soundtrack loaded, the theme and intensity
// triggered, whether music is stopped, and the volume; plays nothing. The soundtrack's project file
// is not shipped, so the loaded soundtrack names no themes.
namespace psai.net {
    public enum PsaiResult {
        OK
    }

    public class SoundtrackInfo {
        public int[] themeIds = new int[0];
    }

    public class ThemeInfo {
    }

    public class PsaiCore {
        public static PsaiCore Instance { get; } = new PsaiCore();

        private string soundtrackPath;
        private int themeId;
        private float intensity;
        private bool stopped = true;
        private float volume = 1;

        public static bool IsInstanceInitialized() {
            return Instance != null;
        }

        public PsaiResult LoadSoundtrackFromProjectFile(string pathToProjectFile) {
            soundtrackPath = pathToProjectFile;
            return PsaiResult.OK;
        }

        public SoundtrackInfo GetSoundtrackInfo() {
            return new SoundtrackInfo();
        }

        /** Null: the loaded soundtrack names no themes. */
        public ThemeInfo GetThemeInfo(int themeId) {
            return null;
        }

        public PsaiResult TriggerMusicTheme(int themeId, float intensity) {
            this.themeId = themeId;
            this.intensity = intensity;
            stopped = false;
            return PsaiResult.OK;
        }

        public PsaiResult StopMusic(bool immediately, float fadeOutSeconds) {
            stopped = true;
            intensity = 0;
            return PsaiResult.OK;
        }

        public float GetCurrentIntensity() {
            return intensity;
        }

        public float GetVolume() {
            return volume;
        }

        public void SetVolume(float volume) {
            this.volume = volume;
        }

        /** Nothing plays, so there is nothing to advance. */
        public PsaiResult Update() {
            return PsaiResult.OK;
        }

        public override string ToString() {
            return "psai " + soundtrackPath + " theme " + themeId + " intensity " + intensity + (stopped ? " stopped" : " playing") + " volume " + volume;
        }
    }
}
