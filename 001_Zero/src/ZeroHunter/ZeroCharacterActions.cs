/*
 * Two keyboard-triggered emote states run on the character's "Weapon" state machine, and
 * ZeroDabInput starts them from per-frame input on the same object as the CharacterBody. Input
 * only counts on the locally controlled body while the user's UI is not focused. Pressing B while
 * A and D are held interrupts the weapon machine with ZeroDab, and an alternating 6/7 key streak
 * starts ZeroSixSeven. Each state starts a ZeroController motion and then rewrites MotionStart and
 * MotionDuration on every tick and once more on exit, as long as Motion still names it.
 * ZeroSixSeven.LastPress is static and written by the input watcher, so later presses keep that
 * state running.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace ZeroHunter
{
    public sealed class ZeroDab : BaseState
    {
        public const float Duration = 0.9f;
        private ZeroController c;
        /// <summary>
        /// fixedAge at which the one-second exit countdown began; -1 means no countdown is running.
        /// </summary>
        private float releasedAt = -1f;
        public override void OnEnter()
        {
            base.OnEnter();
            c = GetComponent<ZeroController>();
            if (c) c.Animate("Dab", Duration, 0);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // While Motion is still "Dab", MotionStart is kept 0.2 s behind the current time on
            // every tick, so the time measured from it stays at 0.2 s for as long as this state
            // runs.
            if (c && c.Motion == "Dab")
            {
                c.MotionStart = Time.time - 0.2f;
                c.MotionDuration = Duration;
            }
            if (!isAuthority) return;
            bool held = UnityEngine.Input.GetKey(KeyCode.B);
            bool moving = inputBank && inputBank.moveVector.sqrMagnitude > .01f;
            // Holding B without moving keeps the state and cancels any countdown, and moving after
            // the first 0.15 s ends it at once.
            if (held && !moving) { releasedAt = -1; return; }
            if (moving && fixedAge > .15f) { outer.SetNextStateToMain(); return; }
            // Otherwise the countdown starts once and the state ends 1 s later; for example, B
            // released at fixedAge 2.4 gives an exit at 3.4.
            if (releasedAt < 0) releasedAt = fixedAge;
            if (fixedAge - releasedAt >= 1f) outer.SetNextStateToMain();
        }
        public override void OnExit()
        {
            // On exit MotionStart moves to 0.75 s in the past, so the time measured from it jumps
            // from the held 0.2 s to 0.75 s of the 0.9 s duration.
            if (c && c.Motion == "Dab") { c.MotionStart = Time.time - .75f; c.MotionDuration = Duration; }
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
    public sealed class ZeroSixSeven : BaseState
    {
        /// <summary>
        /// ZeroDabInput writes the time of each counted 6/7 press here, and the state ends once
        /// more than 0.7 s passes without one.
        /// </summary>
        public static float LastPress = -10f;
        private ZeroController c;
        public override void OnEnter()
        {
            base.OnEnter();
            c = GetComponent<ZeroController>();
            if (c) c.Animate("SixSeven", 1f, 0);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (c && c.Motion == "SixSeven") { c.MotionStart = Time.time - .2f; c.MotionDuration = 1f; }
            if (!isAuthority) return;
            bool moving = inputBank && inputBank.moveVector.sqrMagnitude > .01f;
            // && binds before ||, so the state ends when moving after the first 0.2 s, or when no
            // counted press came within 0.7 s whether moving or not.
            if (moving && fixedAge > .2f || Time.time - LastPress > .7f) outer.SetNextStateToMain();
        }
        public override void OnExit()
        {
            if (c && c.Motion == "SixSeven") { c.MotionStart = Time.time - .85f; c.MotionDuration = 1f; }
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
    public sealed class ZeroDabInput : MonoBehaviour
    {
        private CharacterBody body;
        private int lastKey;
        private int streak;
        private float lastAt = -10f;
        private void Awake() => body = GetComponent<CharacterBody>();
        private void Update() { SixSeven(); DabUpdate(); }
        private void SixSeven()
        {
            if (!body || !body.hasEffectiveAuthority) return;
            int key = UnityEngine.Input.GetKeyDown(KeyCode.Alpha6) || UnityEngine.Input.GetKeyDown(KeyCode.Keypad6) ? 6 :
                      UnityEngine.Input.GetKeyDown(KeyCode.Alpha7) || UnityEngine.Input.GetKeyDown(KeyCode.Keypad7) ? 7 : 0;
            if (key == 0) return;
            CharacterMaster master = body.master;
            PlayerCharacterMasterController pc = master ? master.playerCharacterMasterController : null;
            LocalUser user = pc && pc.networkUser ? pc.networkUser.localUser : null;
            if (user == null || user.isUIFocused) return;
            // A gap over 0.7 s or a repeated key restarts the streak at 1 for key 6 and at 0 for
            // key 7, so a streak can only begin with 6; 6,7,6,7,6,7 with short gaps counts 1
            // through 6.
            if (Time.time - lastAt > .7f || key == lastKey) streak = key == 6 ? 1 : 0; else streak++;
            lastKey = key; lastAt = Time.time;
            if (streak <= 0) return;
            ZeroSixSeven.LastPress = Time.time;
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            // The state starts on the sixth alternating press; later presses only refresh
            // LastPress, which keeps a running ZeroSixSeven alive.
            if (streak >= 6 && weapon && !(weapon.state is ZeroSixSeven))
                weapon.SetInterruptState(new ZeroSixSeven(), InterruptPriority.Any);
        }
        private void DabUpdate()
        {
            // Fires only on the frame B goes down while both A and D are held.
            if (!body || !body.hasEffectiveAuthority || !UnityEngine.Input.GetKeyDown(KeyCode.B) ||
                !UnityEngine.Input.GetKey(KeyCode.A) || !UnityEngine.Input.GetKey(KeyCode.D)) return;
            CharacterMaster master = body.master;
            PlayerCharacterMasterController pc = master ? master.playerCharacterMasterController : null;
            LocalUser user = pc && pc.networkUser ? pc.networkUser.localUser : null;
            if (user == null || user.isUIFocused) return;
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            if (weapon) weapon.SetInterruptState(new ZeroDab(), InterruptPriority.Any);
        }
    }
}
