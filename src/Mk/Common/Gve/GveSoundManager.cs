using System.Collections.Generic;
using Mk.Common.Json;
using UnityEngine;

namespace Mk.Common.Gve {
    /**
     * A fixed pool of AudioSources under one parent, playing clips from Resources/Sounds/&lt;tag&gt;.
     * General sounds play where the parent is; combat and character sounds play at a fixed point
     * or follow a tracked object. Each new sound takes the source started longest ago; a delayed
     * sound starts from Update once its delay has passed. Volume follows the sound settings.
     */
    public class GveSoundManager {
        private static readonly MkLog log = new MkLog(typeof(GveSoundManager));

        private readonly AudioSource[] sources;
        private readonly GameObject[] trackedObjects;
        /** When each source starts, or started, to play. */
        private readonly long[] tStart;
        private readonly bool[] isStartPending;
        private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

        private GveSoundManager(int nAudioSources, GameObject parent) {
            sources = new AudioSource[nAudioSources];
            trackedObjects = new GameObject[nAudioSources];
            tStart = new long[nAudioSources];
            isStartPending = new bool[nAudioSources];
            for (int i = 0; i < nAudioSources; i++) {
                var sourceObject = new GameObject("AudioSource" + i);
                sourceObject.transform.SetParent(parent.transform, false);
                sources[i] = sourceObject.AddComponent<AudioSource>();
            }
        }

        public static GveSoundManager CreateGeneral(int nAudioSources, GameObject parent) {
            return new GveSoundManager(nAudioSources, parent);
        }

        /**
         * The clips of the game's effects are loaded at once, so the battle does not wait for them.
         */
        public static GveSoundManager CreateGame(int nAudioSources, GameObject parent, HashSet<string> allGameEffects) {
            var soundManager = new GveSoundManager(nAudioSources, parent);
            foreach (string effect in allGameEffects) {
                soundManager.GetClip(effect);
            }
            return soundManager;
        }

        private AudioClip GetClip(string tag) {
            AudioClip clip;
            if (!clips.TryGetValue(tag, out clip)) {
                clip = clips[tag] = Resources.Load<AudioClip>("Sounds/" + tag);
            }
            return clip;
        }

        private void Play(string tag, GameObject trackedObject, Vector3 position, float delay) {
            int i = 0;
            for (int j = 1; j < sources.Length; j++) {
                if (tStart[j] < tStart[i]) {
                    i = j;
                }
            }
            AudioSource source = sources[i];
            source.Stop();
            source.clip = GetClip(tag);
            source.volume = MkSettings.Sound ? MkSettings.SoundVolume : 0f;
            source.transform.position = position;
            trackedObjects[i] = trackedObject;
            tStart[i] = MkUtil.TimeElapsedMs + (long)(delay * 1000);
            isStartPending[i] = true;
            Update();
        }

        public void PlayGeneral(string tag, float delay) {
            Play(tag, null, sources[0].transform.parent.position, delay);
        }

        public void StopGeneral(string tag) {
            for (int i = 0; i < sources.Length; i++) {
                if (sources[i].clip == GetClip(tag)) {
                    sources[i].Stop();
                    isStartPending[i] = false;
                }
            }
        }

        public void PlayCombatOrCharacterTracking(string tag, GameObject trackedObject, float delay) {
            Play(tag, trackedObject, trackedObject.transform.position, delay);
        }

        public void PlayCombatOrCharacterFixed(string tag, Vector3 fixedPosition, float delay) {
            Play(tag, null, fixedPosition, delay);
        }

        public void PlayEffectTracking(string unityName, GameObject go, int delay) {
            Play(unityName, go, go.transform.position, delay);
        }

        /**
         * Starts the sounds whose delay has passed and moves each sound to its tracked object,
         * until the object is destroyed.
         */
        public void Update() {
            long tNow = MkUtil.TimeElapsedMs;
            for (int i = 0; i < sources.Length; i++) {
                if (isStartPending[i] && tStart[i] <= tNow) {
                    isStartPending[i] = false;
                    sources[i].Play();
                }
                if (trackedObjects[i] != null) {
                    sources[i].transform.position = trackedObjects[i].transform.position;
                }
            }
        }

        public void ReleaseResources() {
            for (int i = 0; i < sources.Length; i++) {
                sources[i].Stop();
                sources[i].clip = null;
                isStartPending[i] = false;
            }
            clips.Clear();
            log.Debug("ReleaseResources");
        }
    }
}
