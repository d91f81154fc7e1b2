/*
 * Holds the stamina pool that the jetpack and sprint flight draw from, refills it after a delay
 * since the last spend, and draws a bar on screen for the first local user's own living body.
 * TrySpend is an all-or-nothing one-off cost, while TryDrainThisTick takes a per-second rate
 * scaled by the fixed step. Both push back the regen delay. The pool is refilled whenever the
 * component is enabled.
 */
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    [RequireComponent(typeof(CharacterBody))]
    public class StaminaController : MonoBehaviour
    {
        public float MaxStamina { get; private set; }
        public float CurrentStamina { get; private set; }
        /// <summary>
        /// Zero when MaxStamina is zero, otherwise clamped to 0..1.
        /// </summary>
        public float Fraction => MaxStamina > 0f ? Mathf.Clamp01(CurrentStamina / MaxStamina) : 0f;
        public bool IsEmpty => CurrentStamina <= 0f;
        public bool IsFull => CurrentStamina >= MaxStamina;

        CharacterBody _body;
        CharacterMotor _motor;
        float _regenSuppressedUntil;
        static Texture2D _whiteTex;

        void Awake()
        {
            _body  = GetComponent<CharacterBody>();
            _motor = GetComponent<CharacterMotor>();
            MaxStamina = AC6MechStaticValues.maxStamina;
            CurrentStamina = MaxStamina;
        }

        void OnEnable() => RefillAll();

        public bool HasStamina(float amount) => CurrentStamina >= amount;

        public bool TrySpend(float amount)
        {
            // A zero or negative amount succeeds without spending or delaying regen.
            if (amount <= 0f) return true;
            if (CurrentStamina < amount) return false;
            CurrentStamina -= amount;
            SuppressRegen();
            return true;
        }

        public bool TryDrainThisTick(float costPerSecond)
        {
            if (costPerSecond <= 0f) return true;
            if (IsEmpty) return false;
            // Takes whatever is left and clamps at zero. It returns false on the tick that empties
            // the pool, so callers stop then. For example, 25/s at dt 0.02 costs 0.5 per tick;
            // with 0.3 left, stamina becomes 0 and the call fails.
            CurrentStamina = Mathf.Max(0f, CurrentStamina - costPerSecond * Time.fixedDeltaTime);
            SuppressRegen();
            return !IsEmpty;
        }

        public void RefillAll() => CurrentStamina = MaxStamina;

        /// <summary>
        /// One shared 1×1 white texture, made on first use and tinted through GUI.color for every
        /// rectangle.
        /// </summary>
        static Texture2D White()
        {
            if (_whiteTex == null)
            {
                _whiteTex = new Texture2D(1, 1);
                _whiteTex.SetPixel(0, 0, Color.white);
                _whiteTex.Apply();
            }
            return _whiteTex;
        }

        bool ShouldDrawHud()
        {
            if (_body == null) return false;
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            // Only the first local user's own body gets the bar.
            if (user == null || user.cachedBody != _body) return false;
            if (_body.healthComponent == null || !_body.healthComponent.alive) return false;
            return true;
        }

        void OnGUI()
        {
            if (!ShouldDrawHud()) return;

            // Scales sizes by screen height. For example, with a reference height of 1080 on a
            // 1440-pixel screen, s is about 1.33.
            float s = Screen.height / AC6MechStaticValues.staminaBarReferenceHeight;
            float w = AC6MechStaticValues.staminaBarWidth * s;
            float h = AC6MechStaticValues.staminaBarHeight * s;
            float border = 2f * s;
            float x = Screen.width * AC6MechStaticValues.staminaBarAnchorX - w * 0.5f;
            float y = Screen.height * AC6MechStaticValues.staminaBarAnchorY - h * 0.5f;
            float fraction = Fraction;
            Texture2D tex = White();
            Color prev = GUI.color;

            GUI.color = AC6MechStaticValues.staminaBarBorderColor;
            GUI.DrawTexture(new Rect(x - border, y - border, w + border * 2, h + border * 2), tex);

            GUI.color = AC6MechStaticValues.staminaBarBackgroundColor;
            GUI.DrawTexture(new Rect(x, y, w, h), tex);

            GUI.color = fraction < AC6MechStaticValues.staminaBarLowThreshold ? AC6MechStaticValues.staminaBarLowColor : AC6MechStaticValues.staminaBarFillColor;
            // The fill width is proportional to Fraction, so an empty pool draws no fill.
            GUI.DrawTexture(new Rect(x, y, w * fraction, h), tex);

            // Restores the previous tint so later OnGUI drawing is not coloured.
            GUI.color = prev;
        }

        void SuppressRegen() => _regenSuppressedUntil = Time.time + AC6MechStaticValues.staminaRegenDelay;

        void FixedUpdate()
        {
            if (IsFull) return;
            // Regen waits until staminaRegenDelay seconds after the last spend, measured in
            // Time.time.
            if (Time.time < _regenSuppressedUntil) return;
            CurrentStamina = Mathf.Min(MaxStamina, CurrentStamina + AC6MechStaticValues.staminaRegenPerSecond * Time.fixedDeltaTime);
        }
    }
}
