// Stands in for the Unity engine's audio: sources keep their clip and settings, and play nothing.
namespace UnityEngine {
    public class AudioClip : Object { }

    public sealed class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public void Play() { }
        public void Stop() { }
    }
}
