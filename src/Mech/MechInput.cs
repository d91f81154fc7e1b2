using RoR2;
using AC6Mod.Mech.States;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Input-bank reads for the weapon skill slots.
    /// </summary>
    public static class MechInput
    {
        /// <summary>The current-frame button state for an RoR2 skill slot.</summary>
        public static InputBankTest.ButtonState Button(InputBankTest input, SkillSlot slot) {
            // Utility and the other unlisted slots map as below; any other slot yields a default
            // button, never down or just pressed.
            switch (slot) {
                case SkillSlot.Primary:   return input.skill1;
                case SkillSlot.Secondary: return input.skill2;
                case SkillSlot.Utility:   return input.skill3;
                case SkillSlot.Special:   return input.skill4;
                default:                  return default;
            }
        }

        /// <summary>Is the key for <see cref="SkillSlot"/> `slot` currently held?</summary>
        public static bool SlotDown(InputBankTest input, SkillSlot slot) =>
            input != null && Button(input, slot).down;

        /// <summary>
        /// True exactly on the frame the slot's key went down.
        /// </summary>
        public static bool SlotJustPressed(InputBankTest input, SkillSlot slot) =>
            input != null && Button(input, slot).justPressed;

        /// <summary>Is the arm's key (left → skill2, right → skill1) held?</summary>
        public static bool HandDown(InputBankTest input, WeaponHand hand) =>
            SlotDown(input, hand == WeaponHand.Left ? SkillSlot.Secondary : SkillSlot.Primary);
    }
}
