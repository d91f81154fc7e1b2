using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// The mech's stamina pool: spent by boosting and flight, regenerates after a short
    /// pause since the last use.
    /// </summary>
    [RequireComponent(typeof(CharacterBody))]
    public class StaminaController : MonoBehaviour
    {
        CharacterMotor _motor;
        float _regenSuppressedUntil;

        public float MaxStamina { get; private set; }
        public float CurrentStamina { get; private set; }
        public float Fraction => MaxStamina > 0 ? Mathf.Clamp01(CurrentStamina / MaxStamina) : 0f;

        void Awake()
        {
            _motor = GetComponent<CharacterMotor>();
            MaxStamina = AC6MechStaticValues.maxStamina;
            CurrentStamina = MaxStamina;
        }

        /// <summary>
        /// Every enable refills the pool, so re-enabled mechs start full.
        /// </summary>
        void OnEnable()
        {
            RefillAll();
        }

        // ---- API ----

        public bool IsEmpty => CurrentStamina <= 0f;
        public bool IsFull => CurrentStamina >= MaxStamina;

        /// <summary>True when at least this much stamina is available.</summary>
        public bool HasStamina(float amount)
        {
            // This does not spend anything. Callers still have to call TrySpend.
            return CurrentStamina >= amount;
        }

        public bool TrySpend(float amount)
        {
            // A zero or negative cost always succeeds, and it leaves regen untouched.
            if (amount <= 0f) return true;
            // Spending is all-or-nothing: a partial balance is never taken.
            if (CurrentStamina < amount) return false;
            CurrentStamina -= amount;
            SuppressRegen();
            return true;
        }

        /// <summary>For continuous drains: drains one fixed tick's worth at this rate per
        /// second, returns false once the pool is empty.</summary>
        public bool TryDrainThisTick(float costPerSecond)
        {
            if (costPerSecond <= 0f) return true;
            if (IsEmpty) return false;
            // The pool is clamped at zero. The tick that empties it still returns false, so
            // callers stop on that same tick.
            CurrentStamina = Mathf.Max(0f, CurrentStamina - costPerSecond * Time.fixedDeltaTime);
            SuppressRegen();
            return !IsEmpty;
        }

        public void RefillAll() { CurrentStamina = MaxStamina; }

        /// <summary>
        /// Every spend restarts the 2.5 s pause. This uses scaled Time.time, so the pause stretches
        /// when the game is slowed.
        /// </summary>
        void SuppressRegen() { _regenSuppressedUntil = Time.time + AC6MechStaticValues.staminaRegenDelay; }

        // ---- FixedUpdate: regen ----

        void FixedUpdate()
        {
            if (IsFull) return;

            // Regen after a short pause since the last use.
            if (Time.time >= _regenSuppressedUntil)
                CurrentStamina = Mathf.Min(MaxStamina, CurrentStamina + AC6MechStaticValues.staminaRegenPerSecond * Time.fixedDeltaTime);
        }
    }
}
