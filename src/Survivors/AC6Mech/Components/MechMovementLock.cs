/*
 * Counted hold that pins a character in place. The first Begin saves and disables gravity. Every
 * Begin restarts a linear slowdown from the current horizontal velocity, Tick applies that
 * slowdown each physics step, and the End that brings the count to zero restores the saved
 * gravity. Callers must pair each Begin with one End.
 */
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    public class MechMovementLock : MonoBehaviour
    {
        int holds;
        bool savedGravity;
        float decelTime;
        float startTime;
        Vector3 entryVel;

        public static MechMovementLock Get(GameObject go)
        {
            return go.GetComponent<MechMovementLock>() ?? go.AddComponent<MechMovementLock>();
        }

        public void Begin(CharacterMotor motor, float decelTime)
        {
            // Only the first hold saves gravity; otherwise a nested Begin would save the
            // already-disabled value.
            if (holds <= 0)
            {
                holds = 0;
                savedGravity = motor != null && motor.useGravity;
                if (motor != null) motor.useGravity = false;
            }
            holds++;
            this.decelTime = Mathf.Max(0f, decelTime);
            entryVel = motor != null ? motor.velocity : Vector3.zero;
            startTime = Time.fixedTime;
            if (motor != null) motor.disableAirControlUntilCollision = true;
        }

        public void Tick(CharacterMotor motor)
        {
            if (motor == null) return;

            float t = Time.fixedTime - startTime;
            if (decelTime > 0f && t < decelTime)
            {
                // For example, with decelTime 0.2 and t 0.05, f is 0.75, so horizontal speed is
                // 75% of entry speed; vertical speed is always zero.
                float f = 1f - t / decelTime;
                motor.velocity = new Vector3(entryVel.x * f, 0f, entryVel.z * f);
            }
            else
            {
                motor.velocity = Vector3.zero;
            }
        }

        public void End(CharacterMotor motor)
        {
            holds--;
            if (holds <= 0)
            {
                // Clamped so that an extra End cannot leave the count negative and throw off later
                // Begin calls.
                holds = 0;
                if (motor != null) motor.useGravity = savedGravity;
            }
        }
    }
}
