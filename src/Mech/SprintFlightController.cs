using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Holding sprint turns the mech into an assault boost: it flies at the sprint speed,
    /// continuously drains stamina, and the aim direction bends the flight heading at a
    /// limited turn rate. Jump cancels it; empty stamina or releasing sprint drops you
    /// back to the ground.
    /// </summary>
    public class SprintFlightController : MonoBehaviour
    {
        static readonly int sSprintStart = Animator.StringToHash("SprintStart");
        static readonly int sSprint = Animator.StringToHash("Sprint");
        static readonly int pIsSprinting = Animator.StringToHash("isSprinting");
        static readonly int pRightSpeed = Animator.StringToHash("rightSpeed");

        CharacterBody body;
        CharacterMotor motor;
        KinematicCharacterController.KinematicCharacterMotor kcc;
        InputBankTest inputBank;
        CharacterDirection direction;
        StaminaController stamina;
        MechMovementLock moveLock;
        MechContext ctx;

        Vector3 flightDir = Vector3.forward;
        bool flying;
        bool depleted;
        bool interrupted;
        bool wasJumpDown;

        float bank;     // eased sideways lean of the flying body (rightSpeed)
        float bankVel;

        /// <summary>Cancels this mech's current sprint flight; it stays off until sprint is released.</summary>
        public void Interrupt()
        {
            interrupted = true;
            if (flying) ExitFlight();
        }

        void Awake()
        {
            ctx = MechContext.Of(gameObject);
            body = ctx.Body;
            motor = ctx.Motor;
            kcc = GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            inputBank = ctx.InputBank;
            direction = ctx.Direction;
            stamina = ctx.Stamina;
            moveLock = ctx.MoveLock;
        }

        void FixedUpdate()
        {
            // Recovered enough stamina -> can fly again (no need to release sprint).
            if (depleted && stamina != null && stamina.Fraction >= AC6MechStaticValues.boostResumeStaminaFraction)
                depleted = false;

            // After an interrupt, sprint must be released before flight can resume.
            if (interrupted && (body == null || !body.isSprinting))
                interrupted = false;

            // Jump cancels flight.
            bool jumpDown = inputBank != null && inputBank.jump.down;
            // This is edge-detected, so holding jump cancels flight once rather than every tick.
            if (jumpDown && !wasJumpDown && flying)
                Interrupt();
            wasJumpDown = jumpDown;

            // Flight needs a sprinting body, a motor and an input bank, and must be neither
            // depleted nor interrupted. Because all five are required, a missing motor or input
            // bank simply keeps the mech grounded.
            bool wantFly = body && body.isSprinting && motor && inputBank && !depleted && !interrupted;

            // Already out of stamina and not yet in the air -> can't launch; let the sprint drop.
            if (wantFly && !flying && stamina != null && stamina.Fraction < AC6MechStaticValues.assaultBoostMinStaminaFraction)
            {
                // Only the authority writes isSprinting. On other peers the sprint drop arrives
                // through replication.
                if (body.hasEffectiveAuthority) body.isSprinting = false;
                wantFly = false;
            }

            // During SprintStart the launch is not charged. Only the steady Sprint state
            // drains stamina (and, once dry, drops the sprint).
            bool startup = wantFly && InAssaultBoostStartup();
            // Only the authority drains stamina, so stamina use isn't counted twice between peers.
            // At 25 per second against a pool of 100, a full pool lasts about 4 seconds of steady
            // flight. Regen can't offset the drain, because every drain pushes regen back by 2.5
            // s.
            if (wantFly && !startup && body.hasEffectiveAuthority && stamina != null
                && !stamina.TryDrainThisTick(AC6MechStaticValues.assaultBoostStaminaPerSecond))
            {
                depleted = true;
                wantFly = false;
                body.isSprinting = false;
            }

            if (wantFly) { if (!flying) EnterFlight(); UpdateFlight(); }
            else if (flying) ExitFlight();
        }

        // Animator parameter pushes + cosmetic smoothing.
        void Update()
        {
            // Out of stamina: stop telling the legs to sprint.
            if (!flying && stamina != null && stamina.Fraction < AC6MechStaticValues.assaultBoostMinStaminaFraction)
            {
                var an = ctx.Animator;
                if (an != null) an.SetBool(pIsSprinting, false);
            }

            // Outside flight, the lean snaps back to zero so the next flight starts upright.
            if (!flying) { bank = 0f; bankVel = 0f; return; }

            var anim = ctx.Animator;
            if (anim == null) return;

            Vector3 aim = inputBank != null && inputBank.aimDirection.sqrMagnitude > 0.01f
                ? inputBank.aimDirection.normalized : flightDir;
            Vector3 flat = new Vector3(flightDir.x, 0f, flightDir.z);
            Vector3 aimFlat = new Vector3(aim.x, 0f, aim.z);

            // Bank into the turn: + when the aim has swung to the mech's right.
            float turn = 0f;
            if (flat.sqrMagnitude > 0.0001f && aimFlat.sqrMagnitude > 0.0001f)
            {
                flat.Normalize(); aimFlat.Normalize();
                Vector3 machineRight = Vector3.Cross(Vector3.up, flat);
                // The lean is the dot product of the aim with the mech's right, scaled by 2.5. An
                // aim about 23.6 degrees off the heading (sin = 0.4) already saturates it to ±1.
                turn = Mathf.Clamp(Vector3.Dot(aimFlat, machineRight) * AC6MechStaticValues.assaultBoostBankGain, -1f, 1f);
            }
            bank = Mathf.SmoothDamp(bank, turn, ref bankVel, AC6MechStaticValues.assaultBoostBankSmoothTime);
            anim.SetFloat(pRightSpeed, bank);
        }

        bool InAssaultBoostStartup()
        {
            // True while the animator is in (or entering) SprintStart; the
            // SprintStart -> Sprint transition already counts as steady flight.
            var anim = ctx.Animator;
            if (anim == null) return false;
            // A transition from SprintStart into Sprint counts as steady flight. Stamina drain
            // therefore begins as soon as the blend starts, not when it ends.
            AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
            if (anim.IsInTransition(0))
            {
                AnimatorStateInfo next = anim.GetNextAnimatorStateInfo(0);
                if (info.shortNameHash == sSprintStart && next.shortNameHash == sSprint) return false;
                if (next.shortNameHash == sSprintStart) return true;
            }
            return info.shortNameHash == sSprintStart;
        }

        void EnterFlight()
        {
            flying = true;
            // Launch toward where the player is aiming.
            Vector3 dir = inputBank.aimDirection.sqrMagnitude > 0.01f ? inputBank.aimDirection : (direction ? direction.forward : transform.forward);
            flightDir = dir.normalized;
        }

        void UpdateFlight()
        {
            // The heading is still set on remote peers by EnterFlight. Only velocity and direction
            // writes are limited to the authority.
            if (!body.hasEffectiveAuthority) return; // remote players: leave the replicated motor alone
            if (InAssaultBoostStartup())
            {
                // The unground is renewed every tick, so the motor never snaps back to the ground
                // while flight lasts.
                if (kcc) kcc.ForceUnground(0.1f);
                HoldMotor();
                // The mech hovers in place during the launch animation and only moves once steady
                // flight starts.
                motor.velocity = Vector3.zero;

                // Follow the aim directly during the launch.
                Vector3 launchDir = inputBank.aimDirection.sqrMagnitude > 0.01f
                    ? inputBank.aimDirection.normalized : flightDir;
                flightDir = launchDir;
                if (direction)
                {
                    Vector3 flat = new Vector3(flightDir.x, 0f, flightDir.z);
                    if (flat.sqrMagnitude > 0.0001f) direction.moveVector = flat.normalized;
                }
                return;
            }

            Vector3 aim = inputBank.aimDirection.sqrMagnitude > 0.01f ? inputBank.aimDirection.normalized : flightDir;
            // The turn rate is pi/6 rad per second, so at a 50 Hz fixed step the heading turns
            // about 0.6 degrees per tick. A full reversal takes about 6 s.
            float maxTurn = 0.5235988f * Time.fixedDeltaTime; // rad per tick
            flightDir = Vector3.RotateTowards(flightDir, aim, maxTurn, 0f).normalized;

            if (kcc) kcc.ForceUnground(0.1f);
            HoldMotor();

            // Flight speed always matches the current sprint speed, including any multipliers on
            // the body: the body is sprinting here, so moveSpeed already holds the sprint bonus.
            float speed = body.moveSpeed;
            motor.velocity = flightDir * speed;

            // Drive the movement direction to our flight heading.
            if (direction)
            {
                Vector3 flat = new Vector3(flightDir.x, 0f, flightDir.z);
                if (flat.sqrMagnitude > 0.0001f) direction.moveVector = flat.normalized;
            }
        }

        void ExitFlight()
        {
            flying = false;
            // The lock is released under this instance as owner, which matches the Hold calls made
            // in HoldMotor.
            if (moveLock != null) moveLock.Release(this);
        }

        void HoldMotor()
        {
            if (moveLock != null) moveLock.Hold(this, true);
        }

        void OnDisable()
        {
            // Disabling the component mid-flight still releases the movement lock.
            if (flying) ExitFlight();
        }
    }
}
