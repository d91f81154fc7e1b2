using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Reapplies weapon visuals whenever the base skills or the weapon bay state change.
    /// With a bay on a side, the bay decides which weapon is in the hand and which is stowed.
    /// </summary>
    internal class WeaponVisualSync : MonoBehaviour
    {
        MechContext ctx;
        SkillLocator skillLocator;
        AC6WeaponBayController bay;

        bool visualsApplied;
        SkillDef appliedPrimary;
        SkillDef appliedSecondary;
        SkillDef appliedSpecial;
        int appliedBayVersion = -1;

        /// <summary>The slot's base skill, falling back to its current skill, or null.</summary>
        static SkillDef Base(GenericSkill slot)
        {
            if (slot == null) return null;
            // The base skill is compared rather than the live skill, so a temporary override of
            // the slot does not swap the weapon models.
            return slot.baseSkill != null ? slot.baseSkill : slot.skillDef;
        }

        void Awake()
        {
            ctx = MechContext.Of(gameObject);
            skillLocator = ctx.Skills;
            bay = ctx.Bay;
        }

        void Start()
        {
            // Applying can fail silently if the locators aren't ready. FixedUpdate then keeps
            // retrying until the first apply succeeds.
            TryApplyWeaponVisuals();
        }

        void FixedUpdate()
        {
            // Catch swaps and rebinds; the check is cheap when nothing changed.
            if (!visualsApplied || BaseSkillsChanged())
                TryApplyWeaponVisuals();
        }

        /// <summary>Applies weapon models for the current base skills and bay state.</summary>
        public void TryApplyWeaponVisuals()
        {
            // visualsApplied stays false here, so the next FixedUpdate tries again.
            if (skillLocator == null || ctx.ChildLocator == null)
                return;

            SkillDef primaryBase = Base(skillLocator.primary);
            SkillDef secondaryBase = Base(skillLocator.secondary);
            SkillDef specialBase = Base(skillLocator.special);

            bool leftBay = bay != null && bay.HasBay(WeaponHand.Left);
            bool rightBay = bay != null && bay.HasBay(WeaponHand.Right);
            // A side with a bay shows its in-hand and stowed weapons from the bay. A side without
            // one shows its base skill with no stowed model.
            WeaponVisuals.Apply(ctx.ChildLocator,
                rightBay ? bay.InHand(WeaponHand.Right) : primaryBase,
                leftBay ? bay.InHand(WeaponHand.Left) : secondaryBase,
                rightBay ? bay.Stowed(WeaponHand.Right) : null,
                leftBay ? bay.Stowed(WeaponHand.Left) : null,
                specialBase);

            // The base skills are recorded even on bay sides, so a loadout change under a bay
            // still triggers a reapply.
            appliedPrimary = primaryBase;
            appliedSecondary = secondaryBase;
            appliedSpecial = specialBase;
            // -1 marks "no bay". It is compared only while a bay exists.
            appliedBayVersion = bay != null ? bay.Version : -1;
            visualsApplied = true;
        }

        bool BaseSkillsChanged()
        {
            return skillLocator != null
                && (Base(skillLocator.primary) != appliedPrimary
                    || Base(skillLocator.secondary) != appliedSecondary
                    || Base(skillLocator.special) != appliedSpecial
                    || (bay != null && bay.Version != appliedBayVersion));
        }
    }
}
