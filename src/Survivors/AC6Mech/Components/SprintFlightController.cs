/*
 * Turns sprinting into aimed flight. Each FixedUpdate decides whether flight goes on, based on the
 * stamina start threshold, per-tick drain, the depleted and interrupted lockouts, and the rising
 * edge of jump. While flying, gravity is off, the kinematic motor is forced off the ground, and
 * velocity follows a turn-rate-limited aim direction at sprint speed. During the SprintStart
 * animation the body is held still, only aims, and pays no stamina. Update sets the animator's
 * bank value from the sideways angle between the flight direction and the look direction.
 */
using KinematicCharacterController;
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    public class SprintFlightController : MonoBehaviour
    {
        CharacterBody body;
        CharacterMotor motor;
        KinematicCharacterMotor kcc;
        InputBankTest inputBank;
        CharacterDirection direction;
        CameraTargetParams camParams;
        StaminaController stamina;

        bool flying;
        Vector3 flightDir = Vector3.forward;
        bool depleted;
        /// <summary>
        /// Set by a jump press or an outside Interrupt call; cleared only once the body stops
        /// sprinting, so the player must release sprint to fly again.
        /// </summary>
        bool interrupted;
        bool wasJumpDown;

        public void Interrupt()
        {
            interrupted = true;
            if (flying) ExitFlight();
        }

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            kcc = GetComponent<KinematicCharacterMotor>();
            inputBank = GetComponent<InputBankTest>();
            direction = GetComponent<CharacterDirection>();
            camParams = GetComponent<CameraTargetParams>();
            stamina = GetComponent<StaminaController>();
        }

        void FixedUpdate()
        {
            if (depleted && stamina != null && stamina.Fraction >= AC6MechStaticValues.boostResumeStaminaFraction)
                depleted = false;

            if (interrupted)
            {
                if (body == null || !body.isSprinting)
                    interrupted = false;
            }

            bool jumpDown = inputBank != null && inputBank.jump.down;
            // Only the tick on which jump goes down interrupts; holding jump does not repeat it.
            if (jumpDown && !wasJumpDown && flying)
                Interrupt();
            wasJumpDown = jumpDown;

            bool sprintFlight = body && body.isSprinting && motor && inputBank && !depleted && !interrupted;

            // The minimum stamina fraction is only checked before flight starts; continuing flight
            // only needs the drain to succeed.
            if (sprintFlight && !flying && stamina != null && stamina.Fraction < AC6MechStaticValues.assaultBoostMinStaminaFraction)
            {
                if (body.hasEffectiveAuthority) body.isSprinting = false;
                sprintFlight = false;
            }

            bool startupFree = sprintFlight && InAssaultBoostStartup();
            // Drains a flat 25 per second on the authority only, and nothing during the startup
            // animation.
            if (sprintFlight && !startupFree && body.hasEffectiveAuthority && stamina != null && !stamina.TryDrainThisTick(25f))
            {
                depleted = true;
                sprintFlight = false;
                // Sprint is cleared too, and depleted holds until stamina reaches
                // boostResumeStaminaFraction.
                body.isSprinting = false;
            }

            if (sprintFlight)
            {
                if (!flying) EnterFlight();
                UpdateFlight();
            }
            else
            {
                if (flying) ExitFlight();
            }
        }

        void Update()
        {
            // Forces the run animation off while stamina is too low to start a boost, even though
            // the body may still be sprinting.
            if (!flying && stamina != null && stamina.Fraction < AC6MechStaticValues.assaultBoostMinStaminaFraction)
            {
                Animator noRun = ModelAnimator();
                if (noRun != null) noRun.SetBool("isSprinting", false);
            }

            if (!flying)
            {
                bank = 0f;
                bankVel = 0f;
                return;
            }

            Animator anim = ModelAnimator();
            if (anim == null) return;

            Vector3 aimDirection = (inputBank != null && inputBank.aimDirection.sqrMagnitude > 0.01f)
                                       ? inputBank.aimDirection
                                       : flightDir;
            Vector3 look = aimDirection.normalized;
            // Both directions are flattened to the horizontal plane. The bank target is how far
            // the look direction points to the flight's right, scaled and clamped to ±1. For
            // example, looking 30° right gives a dot of 0.5, and with a gain of 2 that becomes 1.
            Vector3 f = new Vector3(flightDir.x, 0f, flightDir.z);
            Vector3 l = new Vector3(look.x, 0f, look.z);
            float target = 0f;
            if (f.sqrMagnitude > 0.0001f && l.sqrMagnitude > 0.0001f)
            {
                f.Normalize();
                l.Normalize();
                Vector3 right = Vector3.Cross(Vector3.up, f);
                target = Mathf.Clamp(Vector3.Dot(l, right) * AC6MechStaticValues.assaultBoostBankGain, -1f, 1f);
            }

            // SmoothDamp uses Time.deltaTime here because it runs in Update; bankVel carries the
            // damping velocity between frames.
            bank = Mathf.SmoothDamp(bank, target, ref bankVel, AC6MechStaticValues.assaultBoostBankSmoothTime);
            anim.SetFloat("rightSpeed", bank);
        }

        float bank;
        float bankVel;
        Animator modelAnimator;

        Animator ModelAnimator()
        {
            if (modelAnimator) return modelAnimator;
            ModelLocator ml = body ? body.modelLocator : null;
            Transform tr = ml ? ml.modelTransform : null;
            modelAnimator = tr ? tr.GetComponent<Animator>() : null;
            return modelAnimator;
        }

        /// <summary>
        /// True while in SprintStart or blending into it. It turns false as soon as SprintStart
        /// starts blending into Sprint, so movement begins at the start of that blend.
        /// </summary>
        bool InAssaultBoostStartup()
        {
            Animator anim = ModelAnimator();
            if (anim == null) return false;
            AnimatorStateInfo state = anim.GetCurrentAnimatorStateInfo(0);
            if (anim.IsInTransition(0))
            {
                AnimatorStateInfo next = anim.GetNextAnimatorStateInfo(0);
                if (state.IsName("SprintStart") && next.IsName("Sprint")) return false;
                if (next.IsName("SprintStart")) return true;
            }
            return state.IsName("SprintStart");
        }

        void EnterFlight()
        {
            flying = true;
            // Falls back to the character's facing, then the transform, when the aim direction is
            // near zero.
            Vector3 dir = (inputBank.aimDirection.sqrMagnitude > 0.01f) ? inputBank.aimDirection : (direction ? direction.forward : transform.forward);
            flightDir = dir.normalized;
            // 42 is reapplied every tick in UpdateFlight; -1 is written on exit.
            if (camParams) camParams.fovOverride = 42f;
            if (body.hasEffectiveAuthority && motor) motor.useGravity = false;
        }

        void UpdateFlight()
        {
            if (camParams) camParams.fovOverride = 42f;
            if (!body.hasEffectiveAuthority) return;

            if (InAssaultBoostStartup())
            {
                // Forcing ungrounding every tick keeps the kinematic motor from snapping back to
                // the ground while gravity is off.
                if (kcc) kcc.ForceUnground(0.1f);
                motor.useGravity = false;
                motor.disableAirControlUntilCollision = true;
                motor.velocity = Vector3.zero;

                Vector3 aim = (inputBank.aimDirection.sqrMagnitude > 0.01f) ? inputBank.aimDirection.normalized : flightDir;
                flightDir = aim;
                if (direction)
                {
                    Vector3 plan = new Vector3(flightDir.x, 0f, flightDir.z);
                    if (plan.sqrMagnitude > 0.0001f) direction.moveVector = plan.normalized;
                }
                return;
            }

            Vector3 desired = (inputBank.aimDirection.sqrMagnitude > 0.01f) ? inputBank.aimDirection.normalized : flightDir;
            // Turn limit in radians per tick. For example, 90°/s at dt 0.02 allows 1.8°, about
            // 0.031 rad; a magnitude delta of 0 keeps flightDir unit length.
            float maxTurn = AC6MechStaticValues.sprintTurnRateDegrees * Mathf.Deg2Rad * Time.fixedDeltaTime;
            flightDir = Vector3.RotateTowards(flightDir, desired, maxTurn, 0f).normalized;

            if (kcc) kcc.ForceUnground(0.1f);
            motor.useGravity = false;
            motor.disableAirControlUntilCollision = true;

            // Speed follows current stats each tick. For example, moveSpeed 7 × multiplier 1.45
            // gives 10.15 along flightDir.
            float speed = body.moveSpeed * body.sprintingSpeedMultiplier;
            motor.velocity = flightDir * speed;

            if (direction)
            {
                Vector3 plan = new Vector3(flightDir.x, 0f, flightDir.z);
                if (plan.sqrMagnitude > 0.0001f) direction.moveVector = plan.normalized;
            }
        }

        void ExitFlight()
        {
            flying = false;
            if (camParams) camParams.fovOverride = -1f;
            if (motor)
            {
                // Gravity is set back to true here rather than to any saved earlier value.
                motor.useGravity = true;
                motor.disableAirControlUntilCollision = false;
            }
        }

        void OnDisable()
        {
            if (flying) ExitFlight();
        }
    }
}
