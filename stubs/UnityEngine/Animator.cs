// Stands in for the Unity engine's Animator and animation assets. The Animator keeps its
// controller, avatar and speed, and plays states by name: Play starts one at once, CrossFade
// fades into one over a fraction of the current state's length, and the state's time runs with
// Time.time times speed. A state is as long as the controller's clip of the same name (a state
// with no clip is over at once). It moves no bones.
using System.Linq;

namespace UnityEngine {
    public class Motion : Object { }

    public sealed class AnimationClip : Motion {
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public sealed class Avatar : Object { }

    public struct AnimatorStateInfo {
        private readonly string fullName;

        internal AnimatorStateInfo(string fullName, float length, float normalizedTime) {
            this.fullName = fullName;
            this.length = length;
            this.normalizedTime = normalizedTime;
        }

        public float length { get; }
        /** Time in the state over its length: 1 is one full play. */
        public float normalizedTime { get; }
        public int nameHash { get { return fullName == null ? 0 : Animator.StringToHash(fullName); } }

        /** The state's name, with or without its layer ("Base Layer.Idle" or "Idle"). */
        public bool IsName(string name) { return fullName != null && fullName == Animator.FullName(name); }
    }

    public sealed class Animator : Behaviour {
        private const string BaseLayer = "Base Layer.";
        private string current, next;
        private float currentTime, nextTime, fadeTime, fadeDuration, tLastAdvance, rate = 1;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public float speed { get { return rate; } set { Advance(); rate = value; } }

        /** A 32-bit FNV-1a hash of the name. */
        public static int StringToHash(string name) {
            uint hash = 2166136261;
            foreach (char c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        internal static string FullName(string stateName) {
            return stateName.StartsWith(BaseLayer) ? stateName : BaseLayer + stateName;
        }

        public void Play(string stateName) {
            Advance();
            current = FullName(stateName);
            currentTime = 0;
            next = null;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0) {
            Advance();
            float duration = normalizedTransitionDuration * Length(current);
            if (current == null || !(duration > 0)) { // NaN too: an infinite fraction of a state with no length
                Play(stateName);
                currentTime = normalizedTimeOffset * Length(current);
                return;
            }
            next = FullName(stateName);
            nextTime = normalizedTimeOffset * Length(next);
            fadeTime = 0;
            fadeDuration = duration;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            Advance();
            return Info(current, currentTime);
        }

        /** The state being faded into; an empty info when there is no fade. */
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) {
            Advance();
            return next == null ? default(AnimatorStateInfo) : Info(next, nextTime);
        }

        public bool IsInTransition(int layerIndex) {
            Advance();
            return next != null;
        }

        private AnimatorStateInfo Info(string state, float time) {
            float length = Length(state);
            return state == null ? default(AnimatorStateInfo) : new AnimatorStateInfo(state, length, length > 0 ? time / length : 1);
        }

        private float Length(string state) {
            AnimationClip clip = state == null || runtimeAnimatorController == null ? null
                : runtimeAnimatorController.animationClips.FirstOrDefault(c => BaseLayer + c.name == state);
            return clip != null ? clip.length : 0;
        }

        /** Runs the states' clocks up to now; a fade that is over leaves its state current. */
        private void Advance() {
            float dt = Time.time > tLastAdvance ? (Time.time - tLastAdvance) * rate : 0; // no NaN from 0 * an infinite speed
            tLastAdvance = Time.time;
            currentTime += dt;
            if (next == null) return;
            nextTime += dt;
            fadeTime += dt;
            if (fadeTime >= fadeDuration) {
                current = next;
                currentTime = nextTime;
                next = null;
            }
        }
    }
}
