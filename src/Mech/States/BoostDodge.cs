using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech.States
{
    // Short boost dash: overrides the mech's horizontal velocity for a brief
    // window, holds the movement lock while it runs, and plays the matching
    // directional clip on the "Dodge, Override" layer.
    public class BoostDodge : BaseSkillState
    {
        /// <summary>
        /// Set only on the authority in OnEnter. Other peers get it through OnDeserialize, so clip
        /// choice and lean match across the network.
        /// </summary>
        private Vector3 dodgeDir;
        private float dodgeSpeed;
        private MechMovementLock moveLock;

        // Directional blend parameters, steered toward the dash direction.
        private Animator modelAnimator;

        private static readonly int pForward = Animator.StringToHash("forwardSpeed");
        private static readonly int pRight = Animator.StringToHash("rightSpeed");
        private float curForward;
        private float curRight;
        private float forwardVel;
        private float rightVel;

        public override void OnEnter()
        {
            base.OnEnter();
            MechContext ctx = MechContext.Of(gameObject);

            // Sample the launch velocity before the dash overrides it: the
            // camera's dodge effect starts from it.
            Vector3 launchVelocity = isAuthority && characterMotor
                ? characterMotor.velocity : Vector3.zero;
            // Runs after the launch velocity is sampled, so any change Interrupt makes to the
            // motor doesn't reach the camera's starting value.
            if (ctx != null && ctx.SprintFlight != null)
            {
                ctx.SprintFlight.Interrupt();
            }

            if (isAuthority)
            {
                if (inputBank && characterDirection)
                {
                    // With no move input the dash goes along the facing direction. Otherwise it
                    // follows the input, normalized so speed alone sets the distance.
                    dodgeDir = (inputBank.moveVector == Vector3.zero ? characterDirection.forward : inputBank.moveVector).normalized;
                }
                else
                {
                    dodgeDir = characterDirection ? characterDirection.forward : Vector3.forward;
                }
            }

            // Scales with the move speed stat. For example, 7 × 2.5 = 17.5 units/s, about 5.25
            // units over the 0.3 s dash.
            dodgeSpeed = moveSpeedStat * AC6MechStaticValues.boostDodgeSpeedCoefficient;

            if (isAuthority && characterMotor)
            {
                moveLock = ctx != null ? ctx.MoveLock : null;
                if (moveLock != null)
                {
                    moveLock.Hold(this, false);
                }

                characterMotor.velocity = dodgeDir * dodgeSpeed;
                // The direction can carry a vertical component, and zeroing y after the assignment
                // keeps the dash horizontal.
                characterMotor.velocity.y = 0f;
            }

            if (ctx != null && ctx.Camera != null)
            {
                ctx.Camera.Dodge.Begin(launchVelocity);
            }

            modelAnimator = GetModelAnimator();
            if (modelAnimator)
            {
                // Smoothing starts from the animator's current blend values, so the lean doesn't
                // snap at the start.
                curForward = modelAnimator.GetFloat(pForward);
                curRight = modelAnimator.GetFloat(pRight);
            }

            PlayCrossfade("Dodge, Override", PickDodgeState(), AC6MechStaticValues.boostDodgeStartCrossfade);
        }

        // The dodge clip closest to the dash's actual direction, read
        // in the mech's own frame (z = forward, x = right).
        private string PickDodgeState()
        {
            Transform reft = modelAnimator ? modelAnimator.transform : transform;
            Vector3 local = reft.InverseTransformDirection(dodgeDir);
            // An exact diagonal goes to forward/back, and a zero component counts as forward or
            // right.
            if (Mathf.Abs(local.z) >= Mathf.Abs(local.x))
            {
                return local.z >= 0f ? "BoostDodgeFwd"
                                     : "BoostDodgeBack";
            }
            return local.x >= 0f ? "BoostDodgeRight"
                                 : "BoostDodgeLeft";
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && characterMotor)
            {
                // Re-hold every fixed tick so the lock stays held for the
                // whole dash.
                if (moveLock != null)
                {
                    moveLock.Hold(this, false);
                }

                // Reapplied every tick so gravity and friction don't bleed speed during the dash.
                characterMotor.velocity = dodgeDir * dodgeSpeed;
                characterMotor.velocity.y = 0f;
            }

            UpdateDirectionalLean();

            // Only the authority ends the state, after 0.3 s of fixed time.
            if (isAuthority && fixedAge >= 0.3f)
            {
                outer.SetNextStateToMain();
            }
        }

        // Steer forwardSpeed/rightSpeed toward the dash direction so the
        // directional blend reads toward it (back dash leans back, etc.).
        private void UpdateDirectionalLean()
        {
            if (modelAnimator == null)
            {
                return;
            }

            Vector3 local = modelAnimator.transform.InverseTransformDirection(dodgeDir);
            // A 0.035 s smooth time settles well inside the 0.3 s dash.
            const float smooth = AC6MechStaticValues.boostDodgeDirectionalSmoothTime;
            curForward = Mathf.SmoothDamp(curForward, local.z, ref forwardVel, smooth);
            curRight = Mathf.SmoothDamp(curRight, local.x, ref rightVel, smooth);
            modelAnimator.SetFloat(pForward, curForward);
            modelAnimator.SetFloat(pRight, curRight);
        }

        public override void OnExit()
        {
            // moveLock is only taken on the authority with a motor, so other peers release
            // nothing.
            if (moveLock != null)
            {
                moveLock.Release(this);
            }

            // Crossfading to "Empty" clears the override layer, so locomotion shows again.
            PlayCrossfade("Dodge, Override", "Empty", AC6MechStaticValues.boostDodgeExitCrossfade);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return AC6MechPriority.StateMin(MechAction.BoostDodge);
        }

        /// <summary>
        /// Sending the direction lets non-authority peers pick the same clip and lean.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(dodgeDir);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            dodgeDir = reader.ReadVector3();
        }
    }
}
