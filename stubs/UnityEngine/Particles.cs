// Stands in for the Unity engine's ParticleSystem: it emits nothing headless, and keeps the
// particles the code sets.
using System;

namespace UnityEngine {
    public sealed class ParticleSystem : Component {
        public struct Particle {
            public Color32 color { get; set; }
        }

        private Particle[] particles = new Particle[0];
        public bool enableEmission { get; set; } = true;
        public int particleCount { get { return particles.Length; } }

        /** Copies the live particles into the array, as many as fit; returns how many. */
        public int GetParticles(Particle[] particles) {
            int n = Math.Min(particles.Length, this.particles.Length);
            Array.Copy(this.particles, particles, n);
            return n;
        }

        /** The first size particles of the array become the live ones. */
        public void SetParticles(Particle[] particles, int size) {
            this.particles = new Particle[size];
            Array.Copy(particles, this.particles, size);
        }
    }
}
