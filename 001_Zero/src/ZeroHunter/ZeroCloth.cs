/*
 * Simulates hanging bone chains as Verlet point chains after animation each frame and writes the
 * result back as bone rotations. Start walks each root path down its children to build a Chain and
 * resolves collider bone names in pairs. For each chain, LateUpdate then restores the captured
 * local pose to read rest positions and integrates the free points with damping, gravity, wind and
 * a pull toward rest. It keeps each segment's length, pushes points out of capsule colliders, and
 * finally rotates each bone toward its simulated point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZeroHunter
{
    /// <summary>
    /// A high execution order runs this LateUpdate after those of scripts with a lower order.
    /// </summary>
    [DefaultExecutionOrder(9800)]
    public sealed class ZeroCloth : MonoBehaviour
    {
        /// <summary>
        /// Each entry names a chain's first bone; Colliders holds bone names read in pairs, each
        /// pair being the two ends of a capsule axis.
        /// </summary>
        public string[] Roots = new string[0];
        public string[] Colliders = new string[0];
        public float Stiffness = 0.055f;
        public float Damping = 0.1f;
        public float Gravity = 0.55f;
        public float ColliderRadius = 0.12f;
        public float Thickness = 0.03f;
        public float TipLength = 0.22f;
        public float Wind = 0.0015f;
        private readonly List<Chain> chains = new List<Chain>();
        private readonly List<Transform> colliders = new List<Transform>();
        private float seed;

        private void Start()
        {
            seed = UnityEngine.Random.value * 100f;
            foreach (string path in Roots)
            {
                Transform first = ZeroModel.Find(transform, path);
                if (!first) continue;
                // The prefix is the path up to and including its last '.', and the walk follows
                // the first child whose name starts with it; with no '.' the prefix is empty, so
                // the first child is always taken.
                string prefix = path.Substring(0, path.LastIndexOf('.') + 1);
                List<Transform> bones = new List<Transform> { first };
                Transform current = first;
                while (true)
                {
                    Transform next = null;
                    foreach (Transform child in current)
                        if (child.name.StartsWith(prefix)) { next = child; break; }
                    if (!next) break;
                    bones.Add(next);
                    current = next;
                }
                Chain chain = new Chain { Bones = bones.ToArray() };
                int count = bones.Count;
                chain.LocalPos = new Vector3[count];
                chain.LocalRot = new Quaternion[count];
                for (int i = 0; i < count; i++)
                {
                    chain.LocalPos[i] = bones[i].localPosition;
                    chain.LocalRot[i] = bones[i].localRotation;
                }
                // The tip direction continues the last segment in the last bone's local space,
                // while a single-bone chain points along world down instead.
                Vector3 outward = count > 1
                    ? bones[count - 1].InverseTransformDirection(bones[count - 1].position - bones[count - 2].position).normalized
                    : bones[0].InverseTransformDirection(Vector3.down);
                // Dividing by the bone's world Y scale makes the tip about TipLength long in world
                // space; for example, lossyScale.y 0.01 gives a local offset of 22 units for 0.22.
                chain.TipLocal = outward * (TipLength / Mathf.Max(0.001f, bones[count - 1].lossyScale.y));
                // There is one point per bone plus one for the tip, so P, Prev and Rest hold
                // count+1 entries and Len holds count segment lengths.
                chain.P = new Vector3[count + 1];
                chain.Prev = new Vector3[count + 1];
                chain.Rest = new Vector3[count + 1];
                chain.Len = new float[count];
                chains.Add(chain);
            }
            // A trailing unpaired name is ignored, and a pair is kept only when both bones are
            // found, so colliders always has an even length.
            for (int i = 0; i + 1 < Colliders.Length; i += 2)
            {
                Transform a = ZeroModel.Find(transform, Colliders[i]);
                Transform b = ZeroModel.Find(transform, Colliders[i + 1]);
                if (a && b) { colliders.Add(a); colliders.Add(b); }
            }
        }

        /// <summary>
        /// Puts each bone back to its captured local pose before reading world positions, so Rest
        /// follows the chain's animated parent rather than last frame's simulated rotations.
        /// </summary>
        private void RestPose(Chain chain)
        {
            int n = chain.Bones.Length;
            for (int i = 0; i < n; i++)
            {
                chain.Bones[i].localPosition = chain.LocalPos[i];
                chain.Bones[i].localRotation = chain.LocalRot[i];
            }
            for (int i = 0; i < n; i++) chain.Rest[i] = chain.Bones[i].position;
            chain.Rest[n] = chain.Bones[n - 1].TransformPoint(chain.TipLocal);
        }

        private void LateUpdate()
        {
            // dt is capped at 1/30 s, and steps scales per-frame constants to a 60 Hz frame: at
            // 1/30 s, steps is 2.
            float dt = Mathf.Clamp(Time.deltaTime, 0, 1f / 30f);
            if (dt <= 0) return;
            float steps = dt * 60f;
            foreach (Chain chain in chains)
            {
                int n = chain.Bones.Length;
                RestPose(chain);
                // A new chain, or one whose root jumped more than 3 units (squared distance 9),
                // snaps all points to rest and remeasures segment lengths; Len is set only here.
                if (!chain.Ready || (chain.P[0] - chain.Rest[0]).sqrMagnitude > 9f)
                {
                    for (int i = 0; i <= n; i++)
                    {
                        chain.P[i] = chain.Prev[i] = chain.Rest[i];
                        if (i > 0) chain.Len[i - 1] = Vector3.Distance(chain.Rest[i - 1], chain.Rest[i]);
                    }
                    chain.Ready = true;
                }
                // The root point is pinned to its bone every frame and never simulated.
                chain.P[0] = chain.Rest[0];
                chain.Prev[0] = chain.Rest[0];

                Vector3 wind = new Vector3(Mathf.PerlinNoise(seed, Time.time * 0.7f) - 0.5f, 0,
                                           Mathf.PerlinNoise(seed + 3f, Time.time * 0.6f) - 0.5f) * Wind;
                for (int i = 1; i <= n; i++)
                {
                    // Verlet step: the last frame's movement, reduced by Damping, acts as the
                    // velocity.
                    Vector3 vel = (chain.P[i] - chain.Prev[i]) * (1f - Damping);
                    chain.Prev[i] = chain.P[i];
                    chain.P[i] += vel + Vector3.down * (9.81f * Gravity * dt * dt) + wind * steps;
                    // The pull toward rest scales with steps and is capped at 1 so a point never
                    // passes its rest position; for example, 0.055 at steps 2 moves it 11% of the
                    // way.
                    chain.P[i] += (chain.Rest[i] - chain.P[i]) * Mathf.Clamp01(Stiffness * steps);
                    Vector3 d = chain.P[i] - chain.P[i - 1];
                    float length = chain.Len[i - 1];
                    // Restores the segment's measured length from the already solved parent point,
                    // and a near-zero direction falls back to straight down.
                    chain.P[i] = chain.P[i - 1] + (d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.down) * length;

                    for (int c = 0; c + 1 < colliders.Count; c += 2)
                    {
                        Vector3 a = colliders[c].position, b = colliders[c + 1].position;
                        Vector3 axis = b - a;
                        // t is the projection onto segment a-b clamped to 0..1, so the capsule's
                        // ends act as spheres.
                        float t = Mathf.Clamp01(Vector3.Dot(chain.P[i] - a, axis) / Mathf.Max(1e-6f, axis.sqrMagnitude));
                        Vector3 closest = a + axis * t;
                        Vector3 push = chain.P[i] - closest;
                        // For example, (0.12 + 0.03) at scale 1 keeps points 0.15 from the axis,
                        // and a point exactly on the axis is pushed along the object's forward.
                        float minimum = (ColliderRadius + Thickness) * transform.lossyScale.y;
                        if (push.sqrMagnitude < minimum * minimum)
                            chain.P[i] = closest + (push.sqrMagnitude > 1e-8f ? push.normalized : transform.forward) * minimum;
                    }
                }

                // Bones go root to tip, each starting from its rest local pose under its already
                // rotated parent and turned so the direction to its child or tip points at the
                // simulated point; only rotations change, so bone lengths stay as modelled.
                for (int i = 0; i < n; i++)
                {
                    Transform bone = chain.Bones[i];
                    bone.localPosition = chain.LocalPos[i];
                    bone.localRotation = chain.LocalRot[i];
                    Vector3 from = (i + 1 < n ? chain.Bones[i + 1].position : bone.TransformPoint(chain.TipLocal)) - bone.position;
                    Vector3 to = chain.P[i + 1] - bone.position;
                    if (from.sqrMagnitude > 1e-8f && to.sqrMagnitude > 1e-8f)
                        bone.rotation = Quaternion.FromToRotation(from, to) * bone.rotation;
                }
            }
        }

        /// <summary>
        /// Holds per-chain state: the bones, their captured local pose, the tip offset in the last
        /// bone's space, current, previous and rest point positions, segment lengths, and whether
        /// the points have been initialised.
        /// </summary>
        private sealed class Chain
        {
            public Transform[] Bones;
            public Vector3[] LocalPos;
            public Quaternion[] LocalRot;
            public Vector3 TipLocal;
            public Vector3[] P, Prev, Rest;
            public float[] Len;
            public bool Ready;
        }
    }
}
