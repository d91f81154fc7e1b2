/*
 * Each physics tick, while the body is airborne with jump held and not sprinting, this drains
 * stamina and raises vertical velocity toward a rise-speed cap. It also adds the model's Animator
 * to the shared ThrusterVFXController.JetpackingAnimators collection while thrusting. Three pieces
 * of state carry between ticks: a depleted lockout, the previous grounded flag, and a grace timer.
 * The grace timer makes thrust free for a moment after jumping off the ground. IsThrusting and the
 * flame are cleared at the start of every tick, so they only stay on for ticks that actually
 * thrust.
 */
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    [RequireComponent(typeof(CharacterBody))]
    public class JetpackController : MonoBehaviour
    {
        CharacterBody body;
        CharacterMotor motor;
        InputBankTest inputBank;
        StaminaController stamina;

        /// <summary>
        /// Set when a stamina drain fails; blocks all thrust until Fraction is back to at least
        /// 0.1.
        /// </summary>
        bool depleted;
        bool wasGrounded;
        /// <summary>
        /// Seconds left during which thrust costs no stamina; started on the tick the body leaves
        /// the ground with jump held.
        /// </summary>
        float jumpGrace;

        public bool IsThrusting { get; private set; }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            inputBank = GetComponent<InputBankTest>();
            stamina = GetComponent<StaminaController>();
        }

        void FixedUpdate()
        {
            // Reset first so that every early return below leaves the flame off and IsThrusting
            // false.
            IsThrusting = false;
            SetFlame(false);

            if (body == null || motor == null || inputBank == null) return;
            if (!body.hasEffectiveAuthority) return;

            if (depleted && stamina != null && stamina.Fraction >= 0.1f)
                depleted = false;

            bool grounded = motor.isGrounded;
            // The grace only starts on the grounded-to-airborne edge, so holding jump later in the
            // air never restarts it.
            if (wasGrounded && !grounded && inputBank.jump.down) jumpGrace = AC6MechStaticValues.jumpJetpackGraceSeconds;
            if (grounded)
                jumpGrace = 0f;
            else if (jumpGrace > 0f)
                jumpGrace -= Time.fixedDeltaTime;
            wasGrounded = grounded;

            bool inAir = !grounded;
            bool jumpDown = inputBank.jump.down;
            // disableAirControlUntilCollision is also set by sprint flight and MechMovementLock,
            // so the jetpack stays off while either of those controls the motor.
            if (!(inAir && jumpDown) || body.isSprinting || motor.disableAirControlUntilCollision || depleted) return;

            // With no StaminaController present, thrust is free.
            if (jumpGrace <= 0f && stamina != null && !stamina.TryDrainThisTick(AC6MechStaticValues.jetpackStaminaPerSecond))
            {
                depleted = true;
                return;
            }

            Vector3 v = motor.velocity;
            float rising = v.y + AC6MechStaticValues.jetpackAcceleration * Time.fixedDeltaTime;
            // For example, with acceleration 40, dt 0.02, v.y 5 and max rise 10, rising is 5.8 and
            // the cap is 10, giving 5.8. With v.y 15 the cap becomes 15, so a faster climb is kept
            // but not increased.
            float cap = Mathf.Max(AC6MechStaticValues.jetpackMaxRiseSpeed, v.y);
            v.y = Mathf.Min(rising, cap);
            motor.velocity = v;

            IsThrusting = true;
            SetFlame(true);
        }

        Animator modelAnimator;
        /// <summary>
        /// Looked up once and cached; Unity's null check makes it look up again if the cached
        /// Animator was destroyed.
        /// </summary>
        Animator ModelAnimator()
        {
            if (modelAnimator) return modelAnimator;
            ModelLocator ml = body ? body.modelLocator : null;
            Transform tr = ml ? ml.modelTransform : null;
            modelAnimator = tr ? tr.GetComponent<Animator>() : null;
            return modelAnimator;
        }

        void SetFlame(bool on)
        {
            Animator anim = ModelAnimator();
            if (anim == null) return;

            if (on)
                ThrusterVFXController.JetpackingAnimators.Add(anim);
            else
                ThrusterVFXController.JetpackingAnimators.Remove(anim);
        }

        /// <summary>
        /// Removes the animator so the shared collection does not keep an entry for a disabled
        /// component.
        /// </summary>
        void OnDisable()
        {
            Animator anim = ModelAnimator();
            if (anim != null) ThrusterVFXController.JetpackingAnimators.Remove(anim);
            IsThrusting = false;
        }
    }
}
