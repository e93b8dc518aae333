using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZeroHunter
{
    /// <summary>
    /// The pose clips ZeroModel samples. A pose holds 40 floats: right hand offset (0) and Euler
    /// turn (3), left hand offset (6) and turn (9), stomach (12), chest (15), head (18), right and
    /// left clavicle (21, 24), right thigh and calf (27, 30), left thigh and calf (33, 36), each
    /// an Euler offset in degrees about the model axes, and the body drop in metres (39). Hand
    /// offsets are in model space, added to Rest (mirrored in x for the left hand).
    /// </summary>
    public static class ZeroClips
    {
        public static readonly Vector3 Rest = ZeroAnimations.Rest(1, false);
        const int Length = 40;

        // A clip is a sum of layers, each a fixed pose scaled by an envelope over t in 0..1.
        sealed class Layer { public Func<float, float> Envelope; public float[] Pose; }
        sealed class Clip { public float Period; public readonly List<Layer> Layers = new List<Layer>(); }

        static readonly Dictionary<string, Clip> clips = Build();

        public static Vector3 V(float[] pose, int index) => new Vector3(pose[index], pose[index + 1], pose[index + 2]);
        public static Quaternion Q(float[] pose, int index) => Quaternion.Euler(V(pose, index));

        /// <summary>
        /// True for clips that repeat while their motion lasts; period is one cycle in seconds.
        /// </summary>
        public static bool IsLoop(string motion, out float period)
        {
            period = clips.TryGetValue(motion, out Clip clip) ? clip.Period : 0f;
            return period > 0f;
        }

        /// <summary>
        /// Adds the clip at t, scaled by weight, into goal. Mirroring swaps the right and left
        /// parts and reflects them across the model's YZ plane, so a right-hand clip plays on the
        /// left hand. Unknown motions add nothing.
        /// </summary>
        public static void Add(string motion, float t, float weight, bool mirror, float[] goal)
        {
            if (weight <= 0f || !clips.TryGetValue(motion, out Clip clip)) return;
            foreach (Layer layer in clip.Layers)
            {
                float w = layer.Envelope(t) * weight;
                if (w == 0f) continue;
                for (int i = 0; i < Length; i++)
                {
                    if (layer.Pose[i] == 0f) continue;
                    if (mirror) goal[Mirror(i)] += layer.Pose[i] * w * (Reflected(i) ? -1f : 1f);
                    else goal[i] += layer.Pose[i] * w;
                }
            }
        }

        static int Mirror(int i)
        {
            int block = i / 3 * 3, axis = i - block;
            switch (block)
            {
                case 0: return 6 + axis;
                case 6: return axis;
                case 3: return 9 + axis;
                case 9: return 3 + axis;
                case 21: return 24 + axis;
                case 24: return 21 + axis;
                case 27: return 33 + axis;
                case 33: return 27 + axis;
                case 30: return 36 + axis;
                case 36: return 30 + axis;
                default: return i;
            }
        }

        // Reflection negates x of an offset and y and z of an Euler turn; the drop is kept.
        static bool Reflected(int i)
        {
            if (i == 39) return false;
            int block = i / 3 * 3, axis = i - block;
            return block == 0 || block == 6 ? axis == 0 : axis != 0;
        }

        static float Sine(float t) => Mathf.Sin(t * Mathf.PI);
        static float Hold(float t) => 1f;
        static Func<float, float> Pulse(float fire, float scale) => t => ZeroAnimations.ShotPulse(t, fire) * scale;
        static Func<float, float> Lift(float fire, float fall) => t => ZeroAnimations.Ease(Mathf.Min(t / fire, (1f - t) / fall));
        static Func<float, float> Wave(float scale) => t => Mathf.Sin(t * Mathf.PI * 2f) * scale;

        static float[] Pose(params (int index, float x, float y, float z)[] parts)
        {
            var pose = new float[Length];
            foreach (var p in parts) { pose[p.index] = p.x; if (p.index < 39) { pose[p.index + 1] = p.y; pose[p.index + 2] = p.z; } }
            return pose;
        }

        static Clip Make(float period, params (Func<float, float> envelope, float[] pose)[] layers)
        {
            var clip = new Clip { Period = period };
            foreach (var l in layers) clip.Layers.Add(new Layer { Envelope = l.envelope, Pose = l.pose });
            return clip;
        }

        static Dictionary<string, Clip> Build()
        {
            // The backward kick and 7° pitch of one recoil unit on the right hand.
            float[] recoil = Pose((0, 0f, .007f, -.045f), (3, -7f, 0f, 0f), (15, 0f, -2f, 0f));
            float[] bothRecoil = Pose((0, 0f, .007f, -.045f), (3, -7f, 0f, 0f), (6, 0f, .007f, -.045f), (9, -7f, 0f, 0f), (15, -2f, 0f, 0f));
            float[] crouch = Pose((27, -35f, 0f, 0f), (30, 50f, 0f, 0f), (33, -35f, 0f, 0f), (36, 50f, 0f, 0f), (12, 10f, 0f, 0f), (39, .12f, 0f, 0f));
            return new Dictionary<string, Clip>
            {
                ["Shot"] = Make(0f, (Pulse(ZeroAnimations.PrimaryFire, 1f), recoil)),
                ["Volley"] = Make(0f,
                    (Lift(ZeroAnimations.VolleyFire, .25f), Pose((0, -.065f, .05f, -.06f), (6, .065f, .05f, -.06f), (15, -3f, 0f, 0f))),
                    (Pulse(ZeroAnimations.VolleyFire, 2.3f), bothRecoil)),
                ["Night"] = Make(0f, (Pulse(ZeroAnimations.NightFire, 1.4f), recoil)),
                ["Impale"] = Make(0f,
                    (Lift(ZeroAnimations.ImpaleFire, .30f), Pose((0, -.08f, .05f, .06f), (6, .03f, -.05f, -.04f), (12, 0f, -8f, 0f), (15, 0f, -10f, 0f))),
                    (Pulse(ZeroAnimations.ImpaleFire, 2.5f), recoil)),
                ["Recall"] = Make(0f, (Sine, Pose((0, .07f, .10f, -.08f), (3, -8f, 12f, 12f), (6, -.07f, .10f, -.08f), (9, -8f, -12f, -12f), (15, -6f, 0f, 0f), (18, -8f, 0f, 0f)))),
                ["Hunt"] = Make(0f, (Sine, Pose((0, .025f, .07f, -.02f), (3, -8f, 0f, 0f), (6, -.025f, .07f, -.02f), (9, -8f, 0f, 0f), (15, -5f, 0f, 0f)))),
                ["Dive"] = Make(0f, (Sine, Pose((0, .045f, -.12f, -.05f), (6, -.045f, -.12f, -.05f))), (Sine, crouch)),
                ["Disengage"] = Make(0f, (Sine, Pose((0, .06f, -.12f, -.06f), (6, -.06f, -.12f, -.06f), (15, -12f, 0f, 0f))), (Sine, crouch)),
                ["Hook"] = Make(0f, (Sine, Pose((6, -.025f, .08f, .09f), (9, -8f, 0f, 0f), (24, 0f, 0f, 12f)))),
                // Held poses repeat: the draw with a slow breath, the storm with a fast shudder.
                ["Draw"] = Make(1.2f,
                    (Hold, Pose((0, -.07f, .035f, 0f), (3, -2f, -7f, -5f), (6, .07f, .035f, 0f), (9, -2f, 7f, 5f), (15, -2f, 0f, 0f))),
                    (Wave(1f), Pose((15, 1.5f, 0f, 0f), (18, -1f, 0f, 0f)))),
                ["Storm"] = Make(.25f,
                    (Hold, Pose((0, .035f, .04f, .03f), (3, -4f, 0f, 4f), (6, -.035f, .04f, .03f), (9, -4f, 0f, -4f))),
                    (Wave(.6f), bothRecoil)),
                // Sampled at t = 0 while hanging from the hook: the left hand reaches up the rope.
                ["Hang"] = Make(0f, (Hold, Pose((6, -.05f, .25f, .05f), (9, -30f, 0f, 0f), (24, 0f, 0f, 25f), (27, -25f, 0f, 0f), (30, 35f, 0f, 0f), (33, -10f, 0f, 0f), (36, 20f, 0f, 0f))))
            };
        }
    }
}
