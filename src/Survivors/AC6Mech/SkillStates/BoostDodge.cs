/*
 * Performs a short, flat dash. The authority spends stamina, refunding the stock and leaving if it
 * cannot, then picks a direction from the move input or facing. OnSerialize sends that direction
 * to other peers. Every peer pins the motor's horizontal velocity to it each tick, eases the FOV
 * back from the dodge value, and smooths the animator's forwardSpeed and rightSpeed toward it. The
 * authority exits after duration plus a pose hold.
 */
using AC6Mod.Survivors.AC6Mech;
using AC6Mod.Survivors.AC6Mech.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Survivors.AC6Mech.SkillStates {
    public class BoostDodge : EntityStates.BaseSkillState {
        public static float duration = 0.2f;
        public static float speedCoefficient = 2.5f;
        public static float staminaCost = 30f;
        public static string dodgeSoundString = "AC6MechRoll";
        public static float dodgeFOV = EntityStates.Commando.DodgeState.dodgeFOV;

        Vector3 dodgeDir;
        float dodgeSpeed;
        /// <summary>
        /// Set only on the authority when stamina fails. It makes FixedUpdate and OnExit skip all
        /// dodge work, including the FOV and air-control restore.
        /// </summary>
        bool aborted;

        // Directional lean: drive forwardSpeed/rightSpeed on the animator toward the
        // dodge direction while the dodge lasts.
        UnityEngine.Animator modelAnimator;
        float curForward;
        float curRight;
        float forwardVel;
        float rightVel;
        public override void OnEnter() {
            base.OnEnter();

            // Stamina gates the dodge; a failed spend bails out and refunds the stock.
            var stamina = base.characterBody ? base.characterBody.GetComponent<StaminaController>() : null;
            // Without a StaminaController the dodge costs nothing.
            if (base.isAuthority && stamina != null && !stamina.TrySpend(staminaCost)) {
                aborted = true;
                if (base.activatorSkillSlot) {
                    base.activatorSkillSlot.AddOneStock(); // don't spend on a failed cast
                }
                outer.SetNextStateToMain();
                return;
            }
            base.characterBody.GetComponent<SprintFlightController>()?.Interrupt();
            // Only the authority picks the direction; other peers got it through OnDeserialize.
            if (base.isAuthority) {
                if (base.inputBank && base.characterDirection) {
                    // Zero input falls back to facing. For example, input (3,0,4) normalizes to
                    // (0.6,0,0.8).
                    dodgeDir = (base.inputBank.moveVector == Vector3.zero
                        ? base.characterDirection.forward
                        : base.inputBank.moveVector).normalized;
                } else {
                    dodgeDir = base.characterDirection ? base.characterDirection.forward : Vector3.forward;
                }
            }

            // For example, a move speed of 7 times 2.5 gives 17.5 units per second.
            dodgeSpeed = base.moveSpeedStat * speedCoefficient;

            if (base.characterMotor) {
                base.characterMotor.disableAirControlUntilCollision = true;
                base.characterMotor.velocity = dodgeDir * dodgeSpeed;
                // The vertical speed is zeroed after assignment, so the dash stays flat.
                // FixedUpdate repeats this every tick.
                base.characterMotor.velocity.y = 0f;
            }

            RoR2.Util.PlaySound(dodgeSoundString, base.gameObject);

            if (base.cameraTargetParams) {
                base.cameraTargetParams.fovOverride = dodgeFOV;
            }

            Transform model = base.GetModelTransform();
            modelAnimator = model ? model.GetComponent<Animator>() : null;
            if (modelAnimator) {
                // Seeds the smoothing from the current animator values so the lean starts from the
                // present pose, not from zero.
                curForward = modelAnimator.GetFloat("forwardSpeed");
                curRight = modelAnimator.GetFloat("rightSpeed");
            }
            base.PlayCrossfade("Dodge, Override", PickDodgeState(), AC6MechStaticValues.boostDodgeStartCrossfade);
        }

        // Picks the authored dodge animation that best matches where the player is pushing.
        string PickDodgeState() {
            Transform anim = modelAnimator ? modelAnimator.transform : base.transform;
            Vector3 local = anim.InverseTransformDirection(dodgeDir);
            // The dominant axis wins, and ties go to forward or back. Local (0.7,0,0.7) picks
            // BoostDodgeFwd; (0.8,0,-0.6) picks BoostDodgeRight.
            if (Mathf.Abs(local.z) >= Mathf.Abs(local.x)) {
                return local.z >= 0f ? "BoostDodgeFwd" : "BoostDodgeBack";
            }
            return local.x >= 0f ? "BoostDodgeRight" : "BoostDodgeLeft";
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (aborted) {
                return;
            }

            if (base.characterMotor) {
                base.characterMotor.velocity = dodgeDir * dodgeSpeed;
                base.characterMotor.velocity.y = 0f;
            }

            if (base.cameraTargetParams) {
                // With duration 0.2, at fixedAge 0.1 the FOV is halfway back. Lerp clamps, so
                // during the pose hold it stays at baseFov.
                base.cameraTargetParams.fovOverride = Mathf.Lerp(dodgeFOV, AC6MechStaticValues.baseFov, base.fixedAge / duration);
            }

            UpdateDirectionalLean();

            // Velocity stays pinned through the pose hold as well, so the dash lasts duration plus
            // boostDodgePoseHold, not duration alone.
            if (base.isAuthority && base.fixedAge >= duration + AC6MechStaticValues.boostDodgePoseHold) {
                outer.SetNextStateToMain();
            }
        }

        void UpdateDirectionalLean() {
            if (modelAnimator == null) {
                return;
            }
            Vector3 local = modelAnimator.transform.InverseTransformDirection(dodgeDir);
            float leanTime = AC6MechStaticValues.boostDodgeDirectionalSmoothTime;
            // The ref velocities persist across ticks, which SmoothDamp needs for a continuous
            // ease.
            curForward = Mathf.SmoothDamp(curForward, local.z, ref forwardVel, leanTime);
            curRight = Mathf.SmoothDamp(curRight, local.x, ref rightVel, leanTime);
            modelAnimator.SetFloat("forwardSpeed", curForward);
            modelAnimator.SetFloat("rightSpeed", curRight);
        }

        public override void OnExit() {
            if (!aborted) {
                if (base.cameraTargetParams) {
                    base.cameraTargetParams.fovOverride = -1f;
                }
                if (base.characterMotor) {
                    base.characterMotor.disableAirControlUntilCollision = false;
                }
                base.PlayCrossfade("Dodge, Override", "Empty", AC6MechStaticValues.boostDodgeExitCrossfade);
            }
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
            return AC6MechPriority.StateMin(MechAction.BoostDodge);
        }

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            // Only the direction is sent. Speed is recomputed on each peer from its own
            // moveSpeedStat.
            writer.Write(dodgeDir);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            dodgeDir = reader.ReadVector3();
        }
    }
}
