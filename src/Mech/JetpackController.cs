using RoR2;
using UnityEngine;
using EntityStates;
using AC6Mod;
using AC6Mod.Mech.States;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Hold jump in the air: a thrust that costs STA per tick (via
    /// TryDrainThisTick), while an overlaid Jet state machine plays the
    /// flame state. Drain and thrust stop when STA empties until it climbs
    /// back to 10%; grounded jumping is never overridden.
    /// </summary>
    [RequireComponent(typeof(CharacterBody))]
    public class JetpackController : MonoBehaviour
    {
        CharacterBody body;
        CharacterMotor motor;
        InputBankTest inputBank;
        StaminaController stamina;
        EntityStateMachine jetStateMachine;
        EntityStateMachine bodyMachine;
        bool depleted;
        bool wasGrounded;
        float jumpGrace;

        public static bool IsJetpacking(EntityStateMachine jet) =>
            jet != null && jet.state is JetpackOn;

        void Awake() {
            var ctx = MechContext.Of(gameObject);
            body = ctx.Body;
            motor = ctx.Motor;
            inputBank = ctx.InputBank;
            stamina = ctx.Stamina;
            jetStateMachine = ctx.JetMachine;
            bodyMachine = ctx.BodyMachine;
        }

        void FixedUpdate() {
            if (body == null || motor == null || inputBank == null
                || !body.hasEffectiveAuthority) return;
            bool alive = body.healthComponent != null && body.healthComponent.alive;
            SyncJetState(alive && TryThrust());
        }

        /// <summary>The thrust itself: false when there's nothing to climb with
        /// (on the ground, spawning, jump released, sprinting, air control
        /// disabled, or drained), true while we're actually thrusting. Nothing
        /// is consumed when this is false.</summary>
        bool TryThrust() {
            // Hysteresis: once drained, thrust stays off until stamina climbs back to 10%.
            if (depleted && stamina != null && stamina.Fraction >= AC6MechStaticValues.boostResumeStaminaFraction)
                depleted = false;

            bool grounded = motor.isGrounded;
            // Leaving the ground with jump held opens a 0.5s window of thrust that costs no
            // stamina, so the jump's own lift isn't charged.
            if (wasGrounded && !grounded && inputBank.jump.down)
                jumpGrace = AC6MechStaticValues.jumpJetpackGraceSeconds;
            if (grounded)
                jumpGrace = 0f;
            else if (jumpGrace > 0f)
                jumpGrace -= Time.fixedDeltaTime;
            wasGrounded = grounded;

            // Nothing is drained when any blocker applies, so held jump on the ground costs
            // nothing.
            if (grounded || MechSpawnIntro.IsActive(bodyMachine)
                || !inputBank.jump.down || body.isSprinting
                || motor.disableAirControlUntilCollision || depleted) return false;

            // Drains 40 per second from the stamina controller; a failed drain latches depleted.
            if (jumpGrace <= 0f && stamina != null
                && !stamina.TryDrainThisTick(AC6MechStaticValues.jetpackStaminaPerSecond)) {
                depleted = true;
                return false;
            }

            // Climb at +100/s, capped at 20 unless already rising faster.
            var vel = motor.velocity;
            // At 50Hz the climb adds 2 per tick; from vel.y 5 it goes 7, 9 … up to 20, while a
            // faster upward speed is kept as it is.
            float climbed = vel.y + AC6MechStaticValues.jetpackAcceleration * Time.fixedDeltaTime;
            float ceiling = Mathf.Max(AC6MechStaticValues.jetpackMaxRiseSpeed, vel.y);
            vel.y = Mathf.Min(climbed, ceiling);
            motor.velocity = vel;
            return true;
        }

        /// <summary>Keep the flame state machine in step with the thrust.</summary>
        void SyncJetState(bool thrusting) {
            // Waits while a state change is pending, so the request isn't made twice in one step.
            if (jetStateMachine == null || jetStateMachine.HasPendingState()) return;
            bool on = jetStateMachine.state is JetpackOn;
            if (thrusting && !on)
                jetStateMachine.SetNextState(new JetpackOn());
            else if (!thrusting && on)
                jetStateMachine.SetNextStateToMain();
        }

        void OnDisable() {
            // Never leave the flame state running.
            if (body != null && body.hasEffectiveAuthority && jetStateMachine != null
                && jetStateMachine.state is JetpackOn)
                jetStateMachine.SetNextStateToMain();
        }
    }
}
