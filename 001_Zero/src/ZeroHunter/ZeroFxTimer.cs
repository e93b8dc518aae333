/*
 * Waits until a set time on the game clock, then hands its particle system and linger value to
 * ZeroFx.Release and removes itself; destroying it sooner while still emitting releases too.
 */
using UnityEngine;

namespace ZeroHunter {
    public sealed class ZeroFxTimer : MonoBehaviour {
        private ParticleSystem system;
        private float stopAt, linger;
        public void Init(ParticleSystem ps, float after, float fade) { system = ps; stopAt = Time.time + after; linger = fade; }
        private void Update() { if (Time.time < stopAt) return; ZeroFx.Release(system, linger); Destroy(this); }
        private void OnDestroy() { if (system && system.isEmitting) ZeroFx.Release(system, linger); }
    }
}
