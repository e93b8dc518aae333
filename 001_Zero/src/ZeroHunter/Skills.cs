/*
 * Two SkillDef subclasses change when Dive recharges and when the primary may fire, and a static
 * helper poses the hands and crossbow procedurally. ZeroAnimations.Apply takes a motion name and a
 * normalized time t and adds offsets to hand positions and rotations passed by ref. Recoil comes
 * from per-hand timings on a ZeroController when one is given, otherwise from t. Apply only adds
 * to and rotates the values it receives, so they need a base pose first, such as one from Rest and
 * RestRotation.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace ZeroHunter
{
    // Pauses Dive's recharge while the body is cloaked and Dive is not at full stock.
    public sealed class ZeroDiveSkillDef : SkillDef
    {
        public override void OnFixedUpdate(GenericSkill s, float d)
        {
            CharacterBody b = s.characterBody;
            // Returning before the base call leaves the recharge timer unchanged for that tick; a
            // missing body falls through to normal recharge.
            if (b && b.HasBuff(RoR2Content.Buffs.Cloak) && s.stock < s.maxStock) return;
            base.OnFixedUpdate(s, d);
        }
    }

    // The primary yields to a held Secondary or a freshly pressed Special
    // whenever that skill has stock and is ready.
    public sealed class ZeroPrimarySkillDef : SkillDef
    {
        public override bool IsReady(GenericSkill skill)
        {
            CharacterBody body = skill.characterBody;
            if (body && body.inputBank && body.skillLocator)
            {
                InputBankTest input = body.inputBank;
                SkillLocator locator = body.skillLocator;
                // Secondary blocks the primary for as long as it is held, but Special blocks it
                // only on the frame it is pressed.
                if (input.skill2.down && locator.secondary && locator.secondary.stock > 0
                    && locator.secondary.IsReady()) return false;
                if (input.skill4.justPressed && locator.special && locator.special.stock > 0
                    && locator.special.IsReady()) return false;
            }
            return base.IsReady(skill);
        }
    }

    public static class ZeroAnimations
    {
        public const float PrimaryInterval = 0.20f;
        public const float PrimaryFire = 0.18f;
        public const float VolleyFire = 0.35f;
        public const float NightFire = 0.20f;
        public const float ImpaleFire = 0.38f;

        public static float Ease(float t)
        {
            // Smootherstep, 6t^5 - 15t^4 + 10t^3, with zero slope at both ends; Ease(0.5) = 0.5,
            // and the clamp keeps inputs outside 0..1 at the end values.
            t = Mathf.Clamp01(t); return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        /// <summary>
        /// side mirrors the x offset, e.g. -1 gives x = -0.34 in first person.
        /// </summary>
        public static Vector3 Rest(int side, bool fps) => fps
            ? new Vector3(side * 0.34f, -0.255f, 0.55f)
            : new Vector3(side * 0.30f, 1.17f, 0.47f);

        public static Quaternion RestRotation(int side) => Quaternion.Euler(2f, -side, 0f);

        /// <summary>
        /// Stays 0 until phase reaches fire, then rises and falls as a half sine over the rest of
        /// the phase; with fire 0.18 and phase 0.59, (0.41 / 0.82) = 0.5 gives the peak of 1.
        /// </summary>
        public static float ShotPulse(float phase, float fire)
            => phase < fire ? 0f : Mathf.Sin(Mathf.Clamp01((phase - fire) / (1f - fire)) * Mathf.PI);

        public static void Apply(string motion, float t, int hand, bool fps, ZeroController control,
            bool recoil, ref Vector3 r, ref Vector3 l, ref Quaternion rr, ref Quaternion lr)
        {
            float rs = 0f, ls = 0f;
            // Index 0 drives the right hand (rs) and 1 the left (ls); with a controller the "Shot"
            // branch below never runs.
            if (control != null && recoil) for (int h = 0; h < 2; ++h)
            {
                float age = Time.time - control.HandStart[h], duration = control.HandDuration[h];
                // Skips hands that have not fired yet or whose shot has finished.
                if (age < 0f || duration <= 0f || age >= duration) continue;
                float pulse = ShotPulse(age / duration, PrimaryFire);
                if (h == 0) rs = pulse; else ls = pulse;
            }
            else if (motion == "Shot" && recoil)
            {
                if (hand == 0) rs = ShotPulse(t, PrimaryFire); else ls = ShotPulse(t, PrimaryFire);
            }
            if (motion == "Volley")
            {
                // Rises until t reaches VolleyFire and falls over the last quarter; at t = 0.175,
                // min(0.5, 3.3) = 0.5 eases to 0.5.
                float lift = Ease(Mathf.Min(t / VolleyFire, (1f - t) / .25f));
                r += new Vector3(-.065f, .05f, -.06f) * lift;
                l += new Vector3(.065f, .05f, -.06f) * lift;
                // Overwrites any controller recoil with a stronger pulse shared by both hands.
                if (recoil) rs = ls = ShotPulse(t, VolleyFire) * 2.3f;
            }
            if (motion == "Night")
            {
                // Replaces the chosen hand's recoil even with 0 when recoil is off.
                float pulse = recoil ? ShotPulse(t, NightFire) * 1.4f : 0f;
                if (hand == 0) rs = pulse; else ls = pulse;
            }
            if (motion == "Impale")
            {
                float draw = Ease(Mathf.Min(t / ImpaleFire, (1f - t) / .30f));
                r += new Vector3(-.08f, .05f, .06f) * draw;
                l += new Vector3(.03f, -.05f, -.04f) * draw;
                if (recoil) rs = ShotPulse(t, ImpaleFire) * 2.5f;
            }
            if (motion == "Recall") { float s = Mathf.Sin(t * Mathf.PI); r += new Vector3(.07f,.10f,-.08f) * s; l += new Vector3(-.07f,.10f,-.08f) * s; rr *= Quaternion.Euler(-8f*s,12f*s,12f*s); lr *= Quaternion.Euler(-8f*s,-12f*s,-12f*s); }
            if (motion == "Dive") { float s = Mathf.Sin(t * Mathf.PI); r += new Vector3(.045f,-.12f,-.05f) * s; l += new Vector3(-.045f,-.12f,-.05f) * s; }
            // Lift reaches full 0.2 s after MotionStart; as DrawProgress goes from 0 to 1, the
            // forward z offset shrinks from 0.03 to 0.
            if (motion == "Draw") { float lift = Ease(control != null ? (Time.time - control.MotionStart) / 0.2f : 1f); float draw = control != null ? control.DrawProgress : 1f; r += new Vector3(-.07f,.035f,.03f-.03f*draw)*lift; l += new Vector3(.07f,.035f,.03f-.03f*draw)*lift; rr *= Quaternion.Euler(-2f*lift,-7f*lift,-5f*lift); lr *= Quaternion.Euler(-2f*lift,7f*lift,5f*lift); }
            if (motion == "Storm") { r += new Vector3(.035f,.04f,.03f); l += new Vector3(-.035f,.04f,.03f); rr *= Quaternion.Euler(-4f,0f,4f); lr *= Quaternion.Euler(-4f,0f,-4f); }
            if (motion == "Disengage") { float s = Mathf.Sin(t*Mathf.PI); r += new Vector3(.06f,-.12f,-.06f)*s; l += new Vector3(-.06f,-.12f,-.06f)*s; }
            if (motion == "Hook") { float s = Mathf.Sin(t*Mathf.PI); l += new Vector3(-.025f,.08f,.09f)*s; lr *= Quaternion.Euler(-8f*s,0f,0f); }
            if (motion == "Hunt") { float s = Mathf.Sin(t*Mathf.PI); r += new Vector3(.025f,.07f,-.02f)*s; l += new Vector3(-.025f,.07f,-.02f)*s; rr *= Quaternion.Euler(-8f*s,0f,0f); lr *= Quaternion.Euler(-8f*s,0f,0f); }
            // Shared recoil at full pulse moves each hand 0.045 back and 0.007 up and tilts it 7
            // degrees.
            r += new Vector3(0f,.007f,-.045f)*rs; l += new Vector3(0f,.007f,-.045f)*ls;
            rr *= Quaternion.Euler(-7f*rs,0f,0f); lr *= Quaternion.Euler(-7f*ls,0f,0f);
        }

        // Hides the loaded bolt between the shot and reload, eases the string
        // back from its released position, and flexes the limbs and rail.
        public static void Crossbow(Transform bow, float phase, float fire)
        {
            Transform loaded = ZeroModel.Find(bow, "LoadedBolt");
            // The bolt is hidden only between the shot and phase 0.72.
            if (loaded) loaded.gameObject.SetActive(phase < fire || phase > .72f);
            Transform bowString = ZeroModel.Find(bow, "CrossbowString");
            if (bowString)
            {
                LineRenderer line = bowString.GetComponent<LineRenderer>();
                Vector3 pull = new Vector3(0f,.07f,-.06f);
                if (phase >= fire && phase < .72f)
                    pull.z = Mathf.Lerp(.19f,-.06f, Ease((phase-fire)/(.72f-fire)));
                line.SetPosition(1,pull);
                // A half sine from the shot to phase 0.80, peaking midway, so the limbs and rail
                // settle after the string does.
                float flex = phase >= fire && phase < .80f ? Mathf.Sin(Mathf.InverseLerp(fire,.80f,phase)*Mathf.PI) : 0f;
                foreach (int side in new[] { -1, 1 })
                {
                    Transform limb = ZeroModel.Find(bow, "SilverLimb" + side);
                    if (limb) limb.localRotation = Quaternion.Euler(0f,side*flex*5f,side*flex*3f);
                }
                Transform rail = ZeroModel.Find(bow, "CompactRail");
                // Pushes the rail back by up to 0.022 at peak flex.
                if (rail) rail.localPosition = Vector3.back * (.022f*flex);
            }
        }
    }
}
