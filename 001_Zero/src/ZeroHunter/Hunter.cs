/*
 * Provides a survivor's short nova skill, a grappling hook with rope physics, two one-shot
 * particle and ring effects, and the HUD glow and icon tinting for its skills. HunterHook
 * registers itself as ActiveHook on the body's ZeroController while it runs. Three Harmony patches
 * read that field: one clamps the motor's velocity to the rope, one blocks jumping once attached,
 * and ZeroHookRopeView redraws the rope each LateUpdate. Only the authority simulates the pull.
 * Other copies get Anchor and found through OnSerialize/OnDeserialize, skip their own raycast, and
 * only draw. HunterActiveIcon overrides SkillIcon after its LateUpdate and switches the
 * ZeroSkillGlow frame off.
 */
using HarmonyLib;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using RoR2;
using RoR2.UI;

namespace ZeroHunter
{
    // --- Prey (replaces the unused utility slot) ---
    public sealed class WildHunt : BaseSkillState
    {
        /// <summary>
        /// Seconds the state lasts, also passed as the animation length so both end together.
        /// </summary>
        const float Duration = 0.4f;

        public override void OnEnter()
        {
            base.OnEnter();
            var c = GetComponent<ZeroController>();
            if (c) c.Animate("Hunt", Duration);
            ZeroFx.HuntNova(characterBody);
            Util.PlaySound("Play_item_use_molotov_throw", gameObject);
            // Short-circuits: with no ZeroController, BeginAttack is never called and prey is
            // false.
            bool prey = c && c.BeginAttack();
            // Only the authority sends the recall request, so peers running the same state don't
            // each send one.
            if (isAuthority)
            {
                var r = GetComponent<ZeroRecall>();
                if (r) r.Request(prey, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state, once fixedAge reaches Duration.
            if (isAuthority && fixedAge >= Duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
    }

    // --- Hookshot ---
    // Locks onto a surface up to range, sends a rope out to the anchor, then keeps
    // pulling toward it until close. While attached the rope constrains the distance
    // to the anchor.
    public sealed class HunterHook : BaseSkillState
    {
        /// <summary>
        /// Core position at entry; the tip's flight starts here.
        /// </summary>
        Vector3 origin;
        /// <summary>
        /// True when the raycast hit world geometry; on false the tip flies to full range and the
        /// state ends when it gets there.
        /// </summary>
        bool found;
        /// <summary>
        /// Set by OnDeserialize; when set before OnEnter, OnEnter keeps the synced Anchor instead
        /// of raycasting.
        /// </summary>
        bool received;
        bool toggleArmed;
        /// <summary>
        /// Flight time of the tip in seconds at 100 units per second, e.g. an anchor 50 units away
        /// gives 0.5 s.
        /// </summary>
        float travel;
        /// <summary>
        /// Maximum allowed distance from PhysicsOrigin to Anchor once attached; shrinks every
        /// authority tick and can be changed by AdjustRope.
        /// </summary>
        float ropeLength;
        /// <summary>
        /// Air control at entry, restored in OnExit because OnEnter zeroes it.
        /// </summary>
        float airControl;
        /// <summary>
        /// Velocity at entry, reused when attaching and to raise the speed cap.
        /// </summary>
        Vector3 entryVelocity;
        /// <summary>
        /// Offset from the motor transform to the body core, measured once so PhysicsOrigin follows
        /// the core.
        /// </summary>
        Vector3 ropeOffset;
        LineRenderer rope;
        GameObject tip;
        bool launchShown;
        bool impactShown;
        ZeroController control;

        public Vector3 Anchor { get; private set; }
        public bool Attached { get; private set; }
        public float RopeLength { get { return ropeLength; } }

        // The rope physics endpoint is the character's core, whether this is the local
        // predicted controller or a remote puppet corrected by the server.
        public Vector3 PhysicsOrigin { get { return characterMotor.Motor.TransientPosition + ropeOffset; } }

        public override void OnEnter()
        {
            base.OnEnter();
            // The Harmony patches find the hook through this field; OnExit clears it only while it
            // still points here.
            control = GetComponent<ZeroController>(); control.ActiveHook = this;
            entryVelocity = characterMotor.velocity;
            ropeOffset = characterBody.corePosition - characterMotor.transform.position;
            // Ungrounding and zeroing air control keep the motor from overriding the swing
            // velocity written each tick.
            characterMotor.Motor.ForceUnground();
            characterMotor.disableAirControlUntilCollision = true;
            origin = characterBody.corePosition;
            airControl = characterMotor.airControl;
            characterMotor.airControl = 0f;

            // Resolve the target. The local player aims; everyone else receives it by sync.
            if (!received)
            {
                var ray = Plugin.Aim(characterBody);
                // Only world geometry counts and triggers are ignored, so characters and trigger
                // volumes never become anchors.
                found = Physics.Raycast(ray, out var hit, HunterBalance.HookRange,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                Anchor = found ? hit.point : ray.GetPoint(HunterBalance.HookRange);
            }

            travel = Vector3.Distance(origin, Anchor) / 100f;
            // The animation lasts at least 0.2 s even for very close anchors.
            control.Animate("Hook", Mathf.Max(0.2f, travel));

            // The rope object is unparented and drawn in world space; ZeroHookRopeView updates it
            // every frame and OnExit destroys it.
            var go = new GameObject("ZeroHunterRope");
            rope = go.AddComponent<LineRenderer>();
            rope.useWorldSpace = true;
            rope.positionCount = 2;
            rope.startWidth = rope.endWidth = 0.025f;
            rope.sharedMaterial = ZeroFx.RopeMaterial;
            rope.textureMode = LineTextureMode.Tile;
            rope.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            go.AddComponent<ZeroHookRopeView>().Hook = this;

            tip = new GameObject("ZeroHunterHook");
            ZeroProps.Hook(tip.transform);
            Util.PlaySound("Play_loader_m2_shoot", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Non-authority copies stop here and only draw the rope.
            if (!isAuthority) return;

            // The hook is held on skill3; letting go ends the state. While attached, the release
            // adds 3 units/s pointing away from the anchor and gives at least 7 units/s upward.
            if (!inputBank.skill3.down)
            {
                // Releasing while attached keeps a little upward carry.
                if (Attached)
                {
                    Vector3 release = characterMotor.velocity + (PhysicsOrigin - Anchor).normalized * 3f;
                    release.y = Mathf.Max(release.y, 7f);
                    characterMotor.velocity = release;
                }
                outer.SetNextStateToMain();
                return;
            }
            // Also ends if the body dies or its "Body" machine has left GenericCharacterMain.
            if (!characterBody.healthComponent.alive ||
                !(EntityStateMachine.FindByCustomName(gameObject, "Body").state is GenericCharacterMain))
            {
                outer.SetNextStateToMain(); return;
            }

            // Until the tip arrives no pull is applied, and the motor keeps the ungrounded entry
            // velocity with air control off.
            if (fixedAge < travel) return; // still flying out

            if (!found) { outer.SetNextStateToMain(); return; }

            // First attached tick: the rope length becomes the current distance, at least 3. The
            // velocity keeps the pre-throw horizontal motion plus any upward gain, e.g. entry y -5
            // and current y 2 give y 2, while current y -8 gives -5.
            if (!Attached)
            {
                Attached = true;
                ropeLength = Mathf.Max(3f, Vector3.Distance(PhysicsOrigin, Anchor));
                characterMotor.Motor.ForceUnground();
                characterMotor.velocity = entryVelocity +
                    Vector3.up * Mathf.Max(0f, characterMotor.velocity.y - entryVelocity.y);
                Util.PlaySound("Play_loader_m2_impact", gameObject);
            }

            // Ungrounds again every tick so floor contact can't stop the swing.
            if (characterMotor.isGrounded) characterMotor.Motor.ForceUnground();
            Vector3 to = Anchor - characterBody.corePosition;
            float d = to.magnitude;
            Vector3 dir = to.normalized;
            Vector3 vel = characterMotor.velocity;
            float dt = GetDeltaTime();
            // Reels in each tick with a floor of 1.5, lower than AdjustRope's minimum of 3.
            ropeLength = Mathf.Max(1.5f, ropeLength - HunterBalance.HookPullSpeed * dt);

            // On arrival the velocity is halved and y is raised to at least 9, e.g. (20, 4, 0)
            // becomes (10, 9, 0).
            if (d <= HunterBalance.HookArriveDistance)
            {
                // Arrived: convert the pull into a clean vault and release control promptly.
                Vector3 arriveV = characterMotor.velocity * 0.5f;
                arriveV.y = Mathf.Max(arriveV.y, 9f);
                characterMotor.velocity = arriveV;
                outer.SetNextStateToMain(); return;
            }

            // A constant pull along the line, plus extra pull the faster you're moving
            // away from the anchor, up to a cap.
            float approach = Mathf.Max(0f, -Vector3.Dot(vel, dir));
            vel += dir * (18f +
                Mathf.Min(20f, approach)) * dt;

            // Swing control from movement input, plus aim steering that ramps in after
            // attaching.
            vel += Vector3.ProjectOnPlane(inputBank.moveVector, dir) * 16f * dt;
            // Aim steering ramps from 0 to full 0.5 s after attaching, e.g. at 0.25 s it adds 4
            // units/s².
            Vector3 look = Plugin.Aim(characterBody).direction;
            vel += Vector3.ProjectOnPlane(look, dir)
                * 8f * Mathf.Clamp01((fixedAge - travel) / 0.5f) * dt;

            // Set again each tick so a collision can't re-enable air control mid-swing.
            characterMotor.disableAirControlUntilCollision = true;
            // Speed is capped at the larger of 110 and 1.5 times the entry speed, e.g. entry 100
            // gives 150.
            characterMotor.velocity = Vector3.ClampMagnitude(vel,
                Mathf.Max(110f, entryVelocity.magnitude * 1.5f));
        }

        /// <summary>
        /// Changes the rope at 10 units/s in or out, clamped to 3..HookRange; both flags together
        /// cancel out. Does nothing before attaching or off authority.
        /// </summary>
        public void AdjustRope(bool reelIn, bool payOut, float dt)
        {
            if (!Attached || !isAuthority || dt <= 0f) return;
            float direction = (reelIn ? -1f : 0f) + (payOut ? 1f : 0f);
            ropeLength = Mathf.Clamp(ropeLength +
                direction * 10f * dt,
                3f, HunterBalance.HookRange);
        }

        /// <summary>
        /// Called from the UpdateVelocity postfix. It predicts the position after dt; if that lies
        /// beyond the rope length, it rescales the velocity so the body lands on the rope sphere.
        /// Slack is allowed and the body is never pushed inward.
        /// </summary>
        public void ConstrainVelocity(ref Vector3 velocity, float dt)
        {
            if (!Attached || !isAuthority || dt <= 0f || !characterBody) return;
            Vector3 from = PhysicsOrigin - Anchor;
            Vector3 next = from + velocity * dt;
            float distance = next.magnitude;
            // E.g. at distance 10 with rope 10, moving 5 units/s outward for dt 0.1 predicts 10.5;
            // the result lands at 10, so the outward motion drops to zero.
            if (distance > ropeLength && distance > 0.001f)
                velocity = (next * (ropeLength / distance) - from) / dt;
        }

        // The rope runs from the hand to the hook tip, which travels out to the anchor.
        public void UpdateRope()
        {
            // Runs on every copy, not just the authority, so all players see the rope.
            if (!rope) return;
            Vector3 start = characterBody.corePosition + characterDirection.forward * 0.25f;

            // In first person the rope starts at the view-model muzzle and is drawn thinner.
            if (ZeroFirstPerson.TryHookOrigin(characterBody, out Vector3 muzzle))
            {
                start = muzzle;
                rope.startWidth = 0.003f;
            }
            else if (characterBody.modelLocator)
            {
                rope.startWidth = 0.025f;
                Transform hand = ZeroModel.Find(characterBody.modelLocator.modelTransform, "hand.l");
                if (hand) start = hand.position;
            }

            // The tip moves linearly from origin to Anchor over travel, using frame age for smooth
            // drawing; the 0.01 floor avoids dividing by zero.
            Vector3 end = Vector3.Lerp(origin, Anchor,
                Mathf.Clamp01(age / Mathf.Max(0.01f, travel)));
            if (!launchShown)
            {
                launchShown = true;
                ZeroFx.HookLaunch(start, Anchor - start);
            }
            // The impact effect plays once, and only on a hit, when the tip reaches the anchor.
            if (!impactShown && found && age >= travel)
            {
                impactShown = true;
                ZeroFx.HookImpact(Anchor, Anchor - start);
            }
            rope.SetPosition(0, start);
            rope.SetPosition(1, end);

            if (tip)
            {
                tip.transform.position = end;
                // Skips rotation when the rope is nearly zero length and has no usable direction.
                if ((end - start).sqrMagnitude > 0.01f) tip.transform.rotation = Util.QuaternionSafeLookRotation(end - start);
            }
        }

        public override void OnExit()
        {
            // Letting go before attaching leaves only the short miss cooldown.
            if (isAuthority && !Attached && activatorSkillSlot)
                activatorSkillSlot.rechargeStopwatch = Mathf.Max(0f,
                    activatorSkillSlot.GetFinalRechargeInterval() - HunterBalance.HookMissCooldown);
            // A newer hook may already be registered; only this instance's own entry is cleared.
            if (control && control.ActiveHook == this) control.ActiveHook = null;
            if (characterMotor)
            {
                characterMotor.airControl = airControl;
                // After a real attach, air control stays locked until the next collision so swing
                // momentum carries on.
                if (Attached) characterMotor.disableAirControlUntilCollision = true;
            }
            if (rope) Destroy(rope.gameObject);
            if (impactShown) ZeroFx.HookRelease(Anchor);
            if (tip) Destroy(tip);
            // Resets the motion only if no other state has changed it since.
            if (control && control.Motion == "Hook") control.Motion = "Idle";
            Util.PlaySound("Play_loader_m2_end", gameObject);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }

        /// <summary>
        /// Anchor then found; OnDeserialize must read them in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter w)
        {
            base.OnSerialize(w);
            w.Write(Anchor);
            w.Write(found);
        }

        public override void OnDeserialize(NetworkReader r)
        {
            base.OnDeserialize(r);
            Anchor = r.ReadVector3();
            found = r.ReadBoolean();
            received = true;
        }
    }

    // Shockwave where the overheat meter runs out.
    public sealed class ZeroBurst : MonoBehaviour
    {
        LineRenderer line;
        /// <summary>
        /// Time.time at creation; Update measures the 0.35 s lifetime from it.
        /// </summary>
        float began;
        float radius;

        /// <summary>
        /// Plays the Disengage effect and adds a looping 49-point local-space ring that Update
        /// expands and fades.
        /// </summary>
        public static void Create(Vector3 position, float radius)
        {
            ZeroFx.Disengage(position, radius);
            var go = new GameObject("ZeroOverheatBurst");
            go.transform.position = position;
            var z = go.AddComponent<ZeroBurst>();
            z.line = go.AddComponent<LineRenderer>();
            z.line.useWorldSpace = false;
            z.line.loop = true;
            z.line.positionCount = 49;
            z.line.startWidth = z.line.endWidth = 0.1f;
            z.line.material = ZeroFx.FireMaterial;
            z.line.textureMode = LineTextureMode.Tile;
            z.line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            z.began = Time.time;
            z.radius = radius;
        }

        void Update()
        {
            // t runs from 0 to 1 over 0.35 s, then the object destroys itself.
            float t = (Time.time - began) / 0.35f;
            if (t >= 1f) { Destroy(gameObject); return; }
            for (int i = 0; i < 49; i++)
            {
                // 48 segments, so point 48 lands on point 0. The radius grows from 15% to full,
                // e.g. radius 10 at t 0.5 gives 5.75, while the width thins linearly to zero.
                float a = i * Mathf.PI * 2f / 48f;
                line.SetPosition(i, new Vector3(Mathf.Cos(a), 0.05f, Mathf.Sin(a)) *
                    radius * Mathf.Lerp(0.15f, 1f, t));
            }
            line.startWidth = line.endWidth = 0.1f * (1f - t);
        }
    }

    // Fire rising off a surface being lit.
    public sealed class ZeroFireVisual : MonoBehaviour
    {
        /// <summary>
        /// Parented at the parent's origin; world simulation space leaves emitted flames behind as
        /// the parent moves. Trail flames are larger and emit 65 per second instead of 18.
        /// </summary>
        public static void Create(Transform parent, bool trail)
        {
            var go = new GameObject("ZeroHellfire");
            go.transform.SetParent(parent, false);
            var fire = go.AddComponent<ParticleSystem>();
            // Starts from a stopped, empty system; Play is called only after every module is set.
            fire.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = fire.main;
            main.playOnAwake = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(
                0.1f, 0.22f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(
                0.15f, 0.4f);
            main.startSize = new ParticleSystem.MinMaxCurve(
                trail ? 0.1f : 0.04f,
                trail ? 0.22f : 0.1f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, .65f, .08f, .85f), new Color(1f, .12f, .015f, .6f));
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 32;
            var emission = fire.emission; emission.rateOverTime = trail ? 65f : 18f;
            var shape = fire.shape; shape.shapeType = ParticleSystemShapeType.Cone; shape.angle = 10f; shape.radius = 0.025f;
            var size = fire.sizeOverLifetime; size.enabled = true;
            // Each flame shrinks linearly to nothing over its lifetime while the gradient fades it
            // from pale yellow to dark red and alpha 1 to 0.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0f));
            var colour = fire.colorOverLifetime; colour.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(new[] {
                new GradientColorKey(new Color(1f, .95f, .8f), 0f),
                new GradientColorKey(new Color(1f, .45f, .1f), .35f),
                new GradientColorKey(new Color(.5f, .04f, .03f), 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colour.color = gradient;
            var r = fire.GetComponent<ParticleSystemRenderer>();
            // All flames share one material, created on first use from the default
            // sprite material.
            if (!HunterKit.FireMaterial)
            {
                var seed = new GameObject("ZeroFireMaterialSource");
                var sr = seed.AddComponent<SpriteRenderer>();
                HunterKit.FireMaterial = new Material(sr.sharedMaterial);
                Object.Destroy(seed);
                HunterKit.FireMaterial.name = "ZeroHellfireParticles";
                HunterKit.FireMaterial.SetTexture("_MainTex", ZeroFx.FlameTex);
                HunterKit.FireMaterial.SetColor("_Color", new Color(1f, 0.7f, 0.3f, 1f));
            }
            r.sharedMaterial = HunterKit.FireMaterial;
            fire.Play();
        }

        static Texture2D Texture()
        {
            const int size = 32;
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var px = new Color[size * size];
            for (int y = 0; y < size; y++) for (int x = 0; x < size; x++)
            {
                float r = Mathf.Clamp01(1f - Vector2.Distance(new Vector2(x, y),
                    new Vector2(15.5f,
                        15.5f)) /
                    15.5f);
                float a = Mathf.Pow(r, 2f);
                px[y * size + x] = new Color(1, 1, 1, a);
            }
            t.SetPixels(px); t.Apply();
            return t;
        }
    }

    [HarmonyPatch(typeof(SkillIcon), "LateUpdate")]
    public static class HunterActiveIcon
    {
        /// <summary>
        /// Overrides what SkillIcon drew this frame, in order: ZERO_SALVE while drawing or
        /// releasing a shot, ZERO_APEX while its buff is active, then ZERO_HUNT while
        /// HunterKit.Burning is true.
        /// </summary>
        static void Postfix(SkillIcon __instance)
        {
            var skill = __instance.targetSkill;
            if (skill && skill.skillDef && skill.skillDef.skillName == "ZERO_SALVE" &&
                skill.stateMachine &&
                (skill.stateMachine.state is ZeroDrawShot || skill.stateMachine.state is ZeroReleaseShot))
            {
                if (__instance.cooldownText) __instance.cooldownText.gameObject.SetActive(false);
                if (__instance.cooldownRemapPanel) __instance.cooldownRemapPanel.enabled = false;
                if (__instance.iconImage)
                {
                    __instance.iconImage.color = Color.white;
                    __instance.iconImage.sprite = skill.skillDef.GetCurrentIcon(skill);
                }
                return;
            }

            bool apex = skill && skill.skillDef && skill.skillDef.skillName == "ZERO_APEX" &&
                skill.characterBody && ZeroApex.Buff && skill.characterBody.HasBuff(ZeroApex.Buff);
            // The salve branch returns before this, so every other icon turns its glow off.
            // Set(false) also restores a white tint once after a glow ends.
            var glow = __instance.GetComponent<ZeroSkillGlow>();
            if (glow) glow.Set(false);
            if (apex)
            {
                if (__instance.cooldownText) __instance.cooldownText.gameObject.SetActive(false);
                if (__instance.cooldownRemapPanel) __instance.cooldownRemapPanel.enabled = false;
                if (__instance.iconImage)
                {
                    __instance.iconImage.sprite = skill.skillDef.GetCurrentIcon(skill);
                    // pulse swings 0..1 at 6 rad/s, a period of about 1.05 s.
                    float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f);
                    __instance.iconImage.color = Color.Lerp(Color.white, new Color(1f, 0.78f, 0.72f), pulse);
                }
                return;
            }

            if (!skill || !skill.skillDef || skill.skillDef.skillName != "ZERO_HUNT" ||
                !HunterKit.Burning(skill.characterBody)) return;
            if (__instance.iconImage) __instance.iconImage.color = new Color(1f, 0.3f, 0.1f);
            if (__instance.cooldownText) __instance.cooldownText.gameObject.SetActive(false);
        }
    }

    // Clamp the velocity to the rope after the motor has updated it.
    [HarmonyPatch(typeof(CharacterMotor), "UpdateVelocity")]
    public static class ZeroHookRopeConstraint
    {
        /// <summary>
        /// Harmony binds by position: __0 is the motor's velocity by reference, __1 the delta time.
        /// </summary>
        static void Postfix(CharacterMotor __instance, ref Vector3 __0, float __1)
        {
            var z = __instance.GetComponent<ZeroController>();
            if (z && z.ActiveHook != null) z.ActiveHook.ConstrainVelocity(ref __0, __1);
        }
    }

    [HarmonyPatch(typeof(GenericCharacterMain), "TryPerformJump",
        typeof(float), typeof(float))]
    public static class ZeroHookJump
    {
        /// <summary>
        /// Returning false skips the original jump and reports no jump, but only once the hook has
        /// attached.
        /// </summary>
        static bool Prefix(GenericCharacterMain __instance, ref bool __result)
        {
            var z = __instance.outer.GetComponent<ZeroController>();
            if (z && z.ActiveHook != null && z.ActiveHook.Attached) { __result = false; return false; }
            return true;
        }
    }

    /// <summary>
    /// The high execution order makes this LateUpdate run after components with lower order, so the
    /// rope is drawn from their final positions.
    /// </summary>
    [DefaultExecutionOrder(21000)]
    public sealed class ZeroHookRopeView : MonoBehaviour
    {
        /// <summary>
        /// Assigned by HunterHook.OnEnter.
        /// </summary>
        public HunterHook Hook;
        void LateUpdate() { if (Hook != null) Hook.UpdateRope(); }
    }

    // Pulsing frame drawn around a skill icon while it is active.
    public sealed class ZeroSkillGlow : MonoBehaviour
    {
        /// <summary>
        /// Created lazily on the first active Set.
        /// </summary>
        Image frame;
        bool wasActive;
        /// <summary>
        /// Shared by every glow and built only once.
        /// </summary>
        static Sprite sprite;

        static Sprite Frame()
        {
            if (sprite) return sprite;
            const int s = 64;
            Texture2D t;
            t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            var px = new Color[s * s];
            for (int y = 0; y < s; y++) for (int x = 0; x < s; x++)
            {
                // edge is the distance to the nearest border divided by 32: 0 at the border, about
                // 1 at the centre.
                float edge = Mathf.Min(Mathf.Min(x, s - 1 - x), Mathf.Min(y, s - 1 - y)) /
                    32f;
                // A bright band peaks at edge 0.1 (about 3 px in), plus a fill fading out by that
                // point. E.g. a border pixel gets about 0.13 + 0.6 = 0.73, and edge 0.1 gets 1.
                float a = Mathf.Exp(-Mathf.Pow((edge - 0.1f) /
                    0.07f, 2f)) +
                    Mathf.Clamp01(1f - edge / 0.1f) * 0.6f;
                px[y * s + x] = new Color(1, 1, 1, Mathf.Clamp01(a));
            }
            t.SetPixels(px); t.Apply();
            // 20 px borders let the sliced Image stretch the middle while keeping the frame edges
            // sharp.
            sprite = Sprite.Create(t, new Rect(0, 0, s, s), new Vector2(.5f, .5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(20f, 20f,
                    20f, 20f));
            return sprite;
        }

        public void Set(bool active)
        {
            var icon = GetComponent<SkillIcon>();
            if (!frame && active && icon && icon.iconImage)
            {
                // Sized to the icon image plus a 10 px margin on each side.
                var go = new GameObject("ZeroSkillGlow", typeof(RectTransform));
                go.transform.SetParent(icon.iconImage.transform, false);
                var rt = (RectTransform)go.transform;
                rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
                rt.offsetMin = new Vector2(-10f,
                    -10f);
                rt.offsetMax = new Vector2(10f,
                    10f);
                frame = go.AddComponent<Image>();
                frame.sprite = Frame(); frame.type = Image.Type.Sliced; frame.raycastTarget = false;
            }
            if (frame)
            {
                frame.enabled = active;
                if (active)
                {
                    float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f);
                    // Red with green and blue pulsing slightly and alpha between 0.55 and 1.
                    frame.color = new Color(1f, Mathf.Lerp(0.15f,
                        0.45f, pulse),
                        Mathf.Lerp(0.15f, 0.3f, pulse),
                        Mathf.Lerp(0.55f, 1f, pulse));
                }
            }
            // Restore the resting colour as soon as the glow turns off.
            if (!active && wasActive && icon && icon.iconImage) icon.iconImage.color = Color.white;
            // Remembered so the white tint is restored only on the transition to off.
            wasActive = active;
        }
    }
}
