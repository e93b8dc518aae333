/*
 * Entity state for a gliding skill. OnEnter saves the motor's air control and jump count, and
 * lifts the character off the ground if it starts grounded. It also builds wings on the model:
 * angel wings when the halo skin object is active, otherwise bat wings from Wings. FixedUpdate
 * runs its movement only on the authority: it caps fall speed, turns new air jumps into gusts
 * along the aim, and ends the state on landing, re-press, death or a body-state change. Update
 * animates the unfurl and flap every frame, and OnExit restores air control and destroys the
 * wings.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;

namespace ZeroHunter {
    public sealed class ZeroGlide : BaseSkillState {
        /// <summary>
        /// airControl keeps the motor's value for OnExit. stroke counts seconds since the last gust
        /// and starts at 9, so no downstroke plays on entry.
        /// </summary>
        private float airControl, stroke = 9f;
        /// <summary>
        /// jumps is the jump count seen last tick; a rise in it marks an air jump.
        /// </summary>
        private int jumps;
        private Transform wings, modelRoot;
        /// <summary>
        /// spread is unfurl progress from 0 to 1.
        /// </summary>
        private float spread;
        /// <summary>
        /// wingHeight is reported by whichever wing builder ran.
        /// </summary>
        private float wingHeight;

        public override void OnEnter() {
            base.OnEnter();
            // This must be read before FixedUpdate overwrites air control with 1.
            airControl = characterMotor ? characterMotor.airControl : 0f;
            jumps = characterMotor ? characterMotor.jumpCount : 0;
            ZeroController zero = GetComponent<ZeroController>();
            if (zero) zero.Animate("Hunt", 0.35f, 0);
            Util.PlaySound("Play_mage_shift_start", gameObject);
            Transform model = characterBody.modelLocator ? characterBody.modelLocator.modelTransform : null;
            if (model) {
                // The halo skin gets angel wings; everything else gets bat wings.
                Transform halo = ZeroModel.Find(model, "ZeroSkinSeraphHalo");
                wings = halo && halo.gameObject.activeSelf ? ZeroAngelWings.Build(model, out wingHeight) : Wings(model, out wingHeight);
                modelRoot = model;
                // The pin gets the model, height and direction, and its presence makes Pin skip
                // placing the wings itself.
                ZeroWingPin pin = wings.gameObject.AddComponent<ZeroWingPin>();
                pin.Model = model; pin.Height = wingHeight; pin.Direction = characterDirection;
            }
            // Only the authority moves the body. The upward speed is raised to at least 9 and
            // never lowered, so a standing start gets exactly 9.
            if (isAuthority && characterMotor && characterMotor.isGrounded) {
                characterMotor.Motor.ForceUnground(0.1f);
                Vector3 v = characterMotor.velocity;
                v.y = Mathf.Max(v.y, 9f);
                characterMotor.velocity = v;
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor) return;
            // Full air control for free steering while gliding.
            characterMotor.airControl = 1f;
            if (!characterMotor.isGrounded) {
                Vector3 v = characterMotor.velocity;
                // Only downward speed is clamped. If GlideFall were 5, a velocity of −12 would
                // become −5, and rising is untouched.
                v.y = Mathf.Max(v.y, -HunterBalance.GlideFall);
                characterMotor.velocity = v;
            }
            // An air jump becomes a gust along aim.
            if (characterMotor.jumpCount > jumps) {
                Vector3 dir = Plugin.Aim(characterBody).direction;
                // A downward aim is flattened so a gust never pushes down. Aiming straight down
                // leaves a zero vector, which normalizes to zero and adds no boost.
                dir.y = Mathf.Max(0f, dir.y);
                characterMotor.velocity += dir.normalized * HunterBalance.GlideBoost;
                Util.PlaySound("Play_mage_shift_wall_build", gameObject);
                // Resetting stroke starts the downstroke animation in Update.
                stroke = 0f;
            }
            // Storing the count every tick makes each jump count once, and a count that drops on
            // landing adds nothing.
            jumps = characterMotor.jumpCount;
            // Re-pressing the utility skill cancels the glide.
            if (fixedAge > 0.25f && inputBank && inputBank.skill3.justPressed) { outer.SetNextStateToMain(); return; }
            EntityStateMachine body = EntityStateMachine.FindByCustomName(gameObject, "Body");
            bool grounded = body && body.state is GenericCharacterMain;
            // Here grounded is true only while the Body machine is in GenericCharacterMain. The
            // state ends on landing after 0.4 s (so the launch is not cut short), or on any other
            // body state, or on death.
            if (characterMotor.isGrounded && fixedAge > 0.4f || !grounded || !characterBody.healthComponent.alive) outer.SetNextStateToMain();
        }

        public override void Update() {
            base.Update();
            // Unfurling takes one third of a second to go from 0 to 1.
            spread = Mathf.MoveTowards(spread, 1f, Time.deltaTime * 3f);
            stroke += Time.deltaTime;
            if (!wings) return;
            Pin();
            float e = ZeroAnimations.Ease(spread);
            // The idle flap swings ±14° at 2.4 radians per second.
            float flap = Mathf.Sin(Time.time * 2.4f) * 14f;
            // The downstroke is a half sine over 0.5 s that peaks at 38° when stroke is 0.25.
            if (stroke < 0.5f) flap -= Mathf.Sin(stroke / 0.5f * Mathf.PI) * 38f;
            foreach (Transform w in wings) {
                // Iterates direct children only. A name ending in R is the right wing (+1), and
                // every other child is mirrored (−1).
                float dir = w.name.EndsWith("R") ? 1f : -1f;
                // Wings grow from 0.2 scale as they unfurl.
                w.localScale = Vector3.one * Mathf.Lerp(0.2f, 1f, e);
                // Rest pose holds wings back along the coat; outward spread grows with unfurl.
                w.localRotation = Quaternion.Euler(
                    Mathf.Lerp(-30f, -8f, e),
                    dir * Mathf.Lerp(75f, 22f, e),
                    dir * (Mathf.Lerp(-55f, 0f, e) + flap * e));
            }
        }

        private void Pin() {
            if (!wings || !modelRoot) return;
            // Forward comes from the character direction component when there is one.
            Vector3 f = characterDirection ? characterDirection.forward : modelRoot.forward;
            // Forward is flattened to the horizontal. A near-vertical result (squared length under
            // 0.01) falls back to the model's forward.
            f = Vector3.ProjectOnPlane(f, Vector3.up);
            if (f.sqrMagnitude < 0.01f) f = Vector3.ProjectOnPlane(modelRoot.forward, Vector3.up);
            f.Normalize();
            // The model's vertical scale scales both the height and the 0.3 backward offset.
            float ms = modelRoot.lossyScale.y;
            ZeroWingPin pin = wings.GetComponent<ZeroWingPin>();
            // Wings that carry a ZeroWingPin are left to that component.
            if (pin) return;
            wings.SetPositionAndRotation(modelRoot.position + Vector3.up * wingHeight * ms - f * 0.3f * ms, Quaternion.LookRotation(f, Vector3.up));
        }

        public override void OnExit() {
            if (characterMotor) characterMotor.airControl = airControl;
            if (wings) UnityEngine.Object.Destroy(wings.gameObject);
            Util.PlaySound("Play_mage_shift_stop", gameObject);
            base.OnExit();
        }

        /// <summary>
        /// Only states entered at Skill priority or higher can replace this one.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }

        private static Transform Wings(Transform model, out float height) {
            Transform t = ZeroGeometry.Root(model, "ZeroGlideWings", Vector3.zero, Quaternion.identity);
            float h = 1.3f;
            Transform L = ZeroModel.Find(model, "upper_arm.l"), R = ZeroModel.Find(model, "upper_arm.r");
            // The height is the average model-local height of the two upper-arm bones plus 0.04,
            // and stays 1.3 if either bone is missing.
            if (L && R) h = (model.InverseTransformPoint(L.position).y + model.InverseTransformPoint(R.position).y) * 0.5f + 0.04f;
            height = h;
            t.localPosition = new Vector3(0f, h, -0.3f);
            t.localRotation = Quaternion.identity;
            // Bat-like skin, bones and claws.
            Material skin = ZeroGeometry.Mat("ZeroWingSkin", new Color(0.07f, 0.055f, 0.075f), false, 0.05f);
            Material bone = ZeroGeometry.Mat("ZeroWingBone", new Color(0.16f, 0.13f, 0.15f), false, 0.05f);
            Material claw = ZeroGeometry.Mat("ZeroWingClaw", new Color(0.78f, 0.72f, 0.64f), false, 0.05f);
            foreach (int side in new[] { -1, 1 }) {
                // Each wing root sits 0.06 out to its side, and the name's R or L suffix is what
                // Update reads.
                Transform w = ZeroGeometry.Root(t, side > 0 ? "WingR" : "WingL", new Vector3(side * 0.06f, 0f, 0f), Quaternion.identity);
                // Bat-like wing: the arm bone runs out to a wrist, from which four fingers sweep down.
                Vector3 elbow = new Vector3(side * 0.32f, 0.36f, -0.05f);
                Vector3 wrist = new Vector3(side * 0.66f, 0.66f, -0.10f);
                Vector3[] tips = {
                    wrist + new Vector3(side * 1.00f, -0.05f, -0.08f),
                    wrist + new Vector3(side * 0.85f, -0.66f, -0.05f),
                    wrist + new Vector3(side * 0.50f, -1.08f, 0.00f),
                    wrist + new Vector3(side * 0.10f, -1.25f, -0.02f)
                };
                // Two triangles per gap between neighbouring fingers, meeting at a pulled-in midpoint for a ragged edge.
                List<Vector3> verts = new List<Vector3>();
                List<int> tris = new List<int>();
                // Tri gives each triangle three fresh vertices in both windings, so the membrane
                // is double-sided and flat-shaded.
                Action<Vector3, Vector3, Vector3> Tri = delegate(Vector3 p, Vector3 q, Vector3 r) {
                    int b = verts.Count;
                    verts.Add(p); verts.Add(q); verts.Add(r);
                    tris.AddRange(new int[] { b, b + 1, b + 2, b + 2, b + 1, b });
                };
                // Four tips leave three gaps, which makes six triangles.
                for (int i = 0; i + 1 < tips.Length; i++) {
                    // mid lies 80% of the way from the wrist to the point halfway between two
                    // tips, which makes a notch between fingers.
                    Vector3 mid = wrist + (Vector3.Lerp(tips[i], tips[i + 1], 0.5f) - wrist) * 0.8f;
                    Tri(wrist, tips[i], mid);
                    Tri(wrist, mid, tips[i + 1]);
                }
                // Patch from the last finger back to the arm.
                Vector3 f4base = new Vector3(side * 0.10f, -0.70f, -0.02f);
                Vector3 f4out = Vector3.Lerp(tips[3], f4base, 0.5f) + new Vector3(side * 0.10f, 0.12f, -0.02f);
                // Vector3.zero is the wing root. These four triangles close the membrane from the
                // arm down to the last finger.
                Tri(Vector3.zero, elbow, wrist);
                Tri(Vector3.zero, wrist, tips[3]);
                Tri(Vector3.zero, tips[3], f4out);
                Tri(Vector3.zero, f4out, f4base);
                ZeroGeometry.Mesh(w, "Membrane", verts.ToArray(), tris.ToArray(), skin);
                // Arm bones.
                ZeroGeometry.Beam(w, "UpperBone", Vector3.zero, elbow, 0.055f, 0.055f, bone);
                ZeroGeometry.Beam(w, "ForeBone", elbow, wrist, 0.045f, 0.045f, bone);
                // Main claw at the wrist: a stout tapering claw.
                ZeroGeometry.Loft(w, "Claw", new Vector3[] { wrist, wrist + new Vector3(side * 0.03f, 0.10f, 0.02f), wrist + new Vector3(-side * 0.02f, 0.18f, 0.05f) },
                    new Vector2[] { new Vector2(0.030f, 0.03f), new Vector2(0.018f, 0.018f), new Vector2(0.002f, 0.002f) }, 5, claw, false);
                // Finger bones from the wrist to each tip.
                foreach (Vector3 tip in tips) {
                    ZeroGeometry.Beam(w, "Finger", wrist, tip, 0.026f, 0.026f, bone);
                    // Small pointed claw at each tip extending along its finger axis.
                    Vector3 dir = (tip - wrist).normalized;
                    ZeroGeometry.Loft(w, "TipClaw", new Vector3[] { tip, tip + dir * 0.09f }, new Vector2[] { new Vector2(0.013f, 0.013f), new Vector2(0.001f, 0.001f) }, 4, claw, false);
                }
                w.localScale = Vector3.one * 0.2f; // unfurls from here
            }
            // Putting every renderer on the model's layer makes cameras and layer masks treat the
            // wings like the body.
            foreach (Renderer rend in t.GetComponentsInChildren<Renderer>(true)) rend.gameObject.layer = model.gameObject.layer;
            return t;
        }
    }
}
