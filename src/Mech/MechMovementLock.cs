using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Movement control for weapon/boost states: each hold disables air
    /// control and may grant channelled anti-gravity; while both apply, air
    /// control is zeroed too. <see cref="Begin"/>/<see cref="Tick"/> root the
    /// mech, easing its horizontal velocity out first. A hold whose owner
    /// stops ticking is released automatically.
    /// </summary>
    public class MechMovementLock : MonoBehaviour
    {
        /// <summary>
        /// A hold is released after three fixed steps without a Tick, 0.06s at 50Hz.
        /// </summary>
        const int ownerTimeoutSteps = 3;

        CharacterMotor motor;
        bool gravityHeld;
        bool airBlocked;
        bool airControlZeroed;
        float savedAirControl;

        void Awake() {
            motor = GetComponent<CharacterMotor>();
        }

        /// <summary>
        /// Seconds over which <see cref="Tick"/> eases the entry velocity's
        /// horizontal part down before zeroing it. 0 = root instantly.
        /// </summary>
        float decelTime;
        /// <summary>
        /// Only one deceleration runs at a time: each Begin replaces the timing and entry velocity
        /// of any earlier hold.
        /// </summary>
        float startTime;
        Vector3 entryVel;

        /// <summary>Most recent <see cref="Tick"/> per owner, so a hold whose
        /// owner stops ticking without releasing can't root the mech forever —
        /// it is released instead.</summary>
        readonly Dictionary<object, float> lastTick = new Dictionary<object, float>();
        readonly HashSet<object> gravityHolds = new HashSet<object>();
        readonly HashSet<object> airHolds = new HashSet<object>();
        readonly List<object> stale = new List<object>();

        /// <param name="owner">Hold identity.</param>
        /// <param name="decelTime">Seconds to decelerate before hard-zero; 0 = root now.</param>
        public void Begin(object owner, float decelTime) {
            // Seeds the watchdog so the first Tick has a prior record.
            lastTick[owner] = Time.fixedTime;
            this.decelTime = Mathf.Max(0f, decelTime);
            entryVel = motor != null ? motor.velocity : Vector3.zero;
            startTime = Time.fixedTime;
            Hold(owner, gravityOff: true);
        }

        public void Tick(object owner) {
            // A Tick after End, or one that was never begun, neither revives the hold nor moves
            // the mech.
            if (!lastTick.ContainsKey(owner)) return;   // released already (ended this tick)
            lastTick[owner] = Time.fixedTime;
            if (motor == null) return;

            float elapsed = Time.fixedTime - startTime;
            if (decelTime > 0f && elapsed < decelTime) {
                // With decelTime 0.5, horizontal speed is 60% at 0.2s and zero from 0.5s; vertical
                // speed is zeroed at once.
                float fade = 1f - (elapsed / decelTime);
                motor.velocity = new Vector3(entryVel.x * fade, 0f, entryVel.z * fade);
            } else {
                motor.velocity = Vector3.zero;
            }
        }

        /// <summary>Drop this owner's hold and its tick record.</summary>
        public void End(object owner) {
            lastTick.Remove(owner);
            Release(owner);
        }

        /// <summary>
        /// A Hold without Begin gets no watchdog record and lasts until Release or OnDisable.
        /// </summary>
        public void Hold(object owner, bool gravityOff) {
            airHolds.Add(owner);
            if (gravityOff) gravityHolds.Add(owner);
            Apply();
        }

        public void Release(object owner) {
            // Non-short-circuit | so both sets are always cleared.
            if (airHolds.Remove(owner) | gravityHolds.Remove(owner))
                Apply();
        }

        /// <summary>The watchdog: releases every hold whose owner hasn't
        /// ticked for a few fixed steps.</summary>
        void FixedUpdate() {
            if (lastTick.Count == 0) return;
            float limit = ownerTimeoutSteps * Time.fixedDeltaTime;
            stale.Clear();
            foreach (var kv in lastTick)
                if (Time.fixedTime - kv.Value > limit) stale.Add(kv.Key);
            if (stale.Count == 0) return;
            foreach (object owner in stale) {
                lastTick.Remove(owner);
                airHolds.Remove(owner);
                gravityHolds.Remove(owner);
            }
            Log.Warning($"[MechMovementLock] released {stale.Count} hold(s) whose owner stopped ticking ({stale[0]})");
            Apply();
        }

        // Drop every hold so the motor isn't left altered.
        void OnDisable() {
            lastTick.Clear();
            airHolds.Clear();
            gravityHolds.Clear();
            Apply();
        }

        void Apply() {
            if (motor == null) return;

            bool wantGravityOff = gravityHolds.Count > 0;
            if (wantGravityOff != gravityHeld) {
                // Only the transition adjusts the shared granter count, so other anti-gravity
                // sources keep their counts.
                SetAntiGravity(wantGravityOff ? 1 : -1);
                gravityHeld = wantGravityOff;
            }

            bool wantAirBlocked = airHolds.Count > 0;
            if (wantAirBlocked) {
                motor.disableAirControlUntilCollision = true;
                airBlocked = true;
            } else if (airBlocked) {
                motor.disableAirControlUntilCollision = false;
                airBlocked = false;
            }

            // Air control is saved once and restored once, so nested holds can't overwrite the
            // saved value with 0.
            bool wantAirControlZero = wantAirBlocked && gravityHeld;
            if (wantAirControlZero && !airControlZeroed) {
                savedAirControl = motor.airControl;
                motor.airControl = 0f;
                airControlZeroed = true;
            } else if (!wantAirControlZero && airControlZeroed) {
                motor.airControl = savedAirControl;
                airControlZeroed = false;
            }
        }

        void SetAntiGravity(int delta) {
            var gravity = motor.gravityParameters;
            gravity.channeledAntiGravityGranterCount =
                Mathf.Max(0, gravity.channeledAntiGravityGranterCount + delta);
            motor.gravityParameters = gravity;
        }
    }
}
