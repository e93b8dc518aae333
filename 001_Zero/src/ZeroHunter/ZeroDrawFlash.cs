/*
 * Drives a barrel light from the draw state that Set stores, with LateUpdate rendering the core
 * sprite from that state each frame. The child sprite and particle system are looked up lazily on
 * each Set until found. Becoming ready triggers a one-off flash and a burst of particles.
 */
using UnityEngine;

namespace ZeroHunter
{
    // A focused point of light at the barrel while the draw is held.
    public sealed class ZeroDrawFlash : MonoBehaviour
    {
        private SpriteRenderer core;
        private ParticleSystem wisps;
        private bool wasReady;
        private bool active;
        private float progress;
        private float flashAt = -10f;

        public void Set(bool on, float p, bool ready)
        {
            if (!core) core = GetComponentInChildren<SpriteRenderer>(true);
            if (!wisps) wisps = GetComponentInChildren<ParticleSystem>(true);
            // Only the rising edge of ready counts, so holding ready does not retrigger the burst
            // of 24.
            if (ready && !wasReady)
            {
                flashAt = Time.time;
                if (wisps) wisps.Emit(24);
            }
            wasReady = ready;
            active = on;
            progress = p;
            if (wisps)
            {
                var emission = wisps.emission;
                emission.enabled = on;
                // While drawing, emission climbs from 10 to 50 per second with p, and it jumps to
                // 80 once ready.
                emission.rateOverTime = ready ? 80f : Mathf.Lerp(10f, 50f, p);
                var main = wisps.main;
                main.startSize = new ParticleSystem.MinMaxCurve(Mathf.Lerp(0.015f, 0.04f, p), Mathf.Lerp(0.035f, 0.09f, p) * (ready ? 1.5f : 1f));
            }
        }

        private void LateUpdate()
        {
            if (!core) return;
            // The flash fades linearly from 1 to 0 over 0.22 seconds. flashAt starts at -10, so no
            // flash shows before the first ready.
            float flash = Mathf.Clamp01(1f - (Time.time - flashAt) / 0.22f);
            // While ready, the size factor swings between 0.7 and 1.0.
            float pulse = wasReady ? 0.85f + 0.15f * Mathf.Sin(Time.time * 18f) : 1f;
            float size = active ? Mathf.Lerp(0.03f, 0.11f, progress) * pulse + flash * 0.25f : 0f; // grows with the draw, pulses when ready
            // When inactive, the size is 0, so the core hides even during a flash.
            core.enabled = size > 0.001f;
            core.transform.localScale = Vector3.one * size;
            core.color = Color.Lerp(new Color(1f, 0.35f, 0.3f, 0.85f), new Color(1f, 0.92f, 0.8f, 1f), wasReady ? 0.6f : progress * 0.3f);
            Camera cam = Camera.main;
            if (cam) core.transform.rotation = cam.transform.rotation;
        }
    }
}
