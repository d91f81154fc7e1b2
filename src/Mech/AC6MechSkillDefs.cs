/*
 * Implements the mech's skill definitions, each of which defers to a per-body controller instead
 * of acting alone. Every definition's OnAssigned stores a MechSkillData holding the mech context
 * found from the slot's GameObject, and the static helpers pull the weapon bay, auto-missile or
 * stamina controller out of that context, or return null when there is none. Hand skills are
 * vetoed by the weapon bay. The swap skill copies its stock, maximum and icon from the stowed
 * weapon. The auto-missile skill toggles a mode and swaps its name token. The launcher and stamina
 * skills add their own checks before the base ones.
 */
using System;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace AC6Mod.Mech
{

    
    public class AC6MechSkillDef : SkillDef
    {
        /// <summary>
        /// The returned object becomes the slot's instance data, so later calls reuse the cached
        /// context instead of searching for it again.
        /// </summary>
        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return MechSkillData.Create(skillSlot);
        }

        /// <summary>
        /// The bay veto is checked before the base stock and state checks; with no bay the skill
        /// behaves like a plain SkillDef.
        /// </summary>
        public override bool CanExecute(GenericSkill skillSlot)
        {
            AC6WeaponBayController bay = MechSkillData.Bay(skillSlot);
            if (bay != null && bay.BlocksHandSkill(skillSlot))
            {
                return false;
            }

            return base.CanExecute(skillSlot);
        }
    }
    
    /// <summary>
    /// A swap skill for one hand whose stock is not its own: every fixed update overwrites it with
    /// the stowed weapon's stock.
    /// </summary>
    public class WeaponBaySwapSkillDef : SkillDef
    {
        public bool alwaysLeft;

        /// <summary>
        /// alwaysLeft true picks the left hand, otherwise the right.
        /// </summary>
        private WeaponHand Hand => alwaysLeft ? WeaponHand.Left : WeaponHand.Right;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return MechSkillData.Create(skillSlot);
        }

        /// <summary>
        /// With no bay the skill is never ready; otherwise readiness is whatever the bay reports
        /// for this hand.
        /// </summary>
        public override bool IsReady(GenericSkill skillSlot)
        {
            AC6WeaponBayController bay = MechSkillData.Bay(skillSlot);
            return bay != null && bay.CanSwap(Hand);
        }

        /// <summary>
        /// The base stock checks are skipped, so whether a swap can happen depends only on the bay.
        /// </summary>
        public override bool CanExecute(GenericSkill skillSlot)
        {
            return IsReady(skillSlot);
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            AC6WeaponBayController bay = MechSkillData.Bay(skillSlot);
            if (bay != null)
            {
                bay.RequestSwap(Hand);
            }
        }

        /// <summary>
        /// The base update is not called here; stock is driven entirely by the bay each tick.
        /// </summary>
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            AC6WeaponBayController bay = MechSkillData.Bay(skillSlot);
            if (bay == null)
            {
                return;
            }


            MechSkillData data = skillSlot.skillInstanceData as MechSkillData;
            if (data != null)
            {
                // Values are recalculated only when the stowed maximum changes. Because
                // appliedMaxStock starts at -1, the first tick always recalculates. Example: the
                // stowed maximum goes from 3 to 5, so 5 != 3, values are recalculated and 5 is
                // stored.
                int max = GetMaxStock(skillSlot);
                if (max != data.appliedMaxStock)
                {
                    skillSlot.RecalculateValues();
                    data.appliedMaxStock = max;
                }
            }
            else
            {
                // Without MechSkillData there is nowhere to remember the applied maximum, so
                // values are recalculated on every tick.
                skillSlot.RecalculateValues();
            }

            skillSlot.stock = bay.StowedStock(Hand);
        }

        public override int GetMaxStock(GenericSkill skillSlot)
        {
            AC6WeaponBayController bay = MechSkillData.Bay(skillSlot);
            // Clamped to at least 1, so a stowed maximum of 0 still yields 1; with no bay the
            // result is also 1.
            return bay != null ? Mathf.Max(1, bay.StowedMaxStock(Hand)) : 1;
        }

        public override int GetRechargeStock(GenericSkill skillSlot)
        {
            return 1;
        }

        /// <summary>
        /// Recharge is inert here, since the stock is replaced from the bay on every fixed update.
        /// </summary>
        public override float GetRechargeInterval(GenericSkill skillSlot)
        {
            return 0f;
        }

        public override Sprite GetCurrentIcon(GenericSkill skillSlot)
        {
            AC6WeaponBayController bay = MechSkillData.Bay(skillSlot);
            SkillDef stowed = bay != null ? bay.Stowed(Hand) : null;
            // Falls back to the base icon when there is no bay, nothing is stowed, or the stowed
            // skill has no icon.
            return stowed != null && stowed.icon != null ? stowed.icon : base.GetCurrentIcon(skillSlot);
        }
    }

    /// <summary>
    /// A single-charge toggle that flips the auto-missile controller between auto and manual mode.
    /// </summary>
    public class AutoMissileSkillDef : SkillDef
    {

        /// <summary>
        /// If autoNameToken is empty, the base name token is shown in both modes.
        /// </summary>
        public string autoNameToken;
        public string manualNameToken;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return MechSkillData.Create(skillSlot);
        }

        public override bool IsReady(GenericSkill skillSlot)
        {
            AutoMissileController auto = MechSkillData.AutoMissile(skillSlot);
            // Reports ready when no controller exists, but CanExecute still refuses in that case.
            return auto == null || auto.CanToggle;
        }

        public override bool CanExecute(GenericSkill skillSlot)
        {
            return MechSkillData.AutoMissile(skillSlot) != null && IsReady(skillSlot);
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            AutoMissileController auto = MechSkillData.AutoMissile(skillSlot);
            if (auto != null)
            {
                auto.Toggle();
            }
        }



        /// <summary>
        /// There is always exactly one charge with no recharge; usability comes entirely from the
        /// controller's CanToggle.
        /// </summary>
        public override int GetMaxStock(GenericSkill skillSlot)
        {
            return 1;
        }

        public override int GetRechargeStock(GenericSkill skillSlot)
        {
            return 1;
        }

        public override float GetRechargeInterval(GenericSkill skillSlot)
        {
            return 0f;
        }

        public override string GetCurrentNameToken(GenericSkill skillSlot)
        {
            AutoMissileController auto = MechSkillData.AutoMissile(skillSlot);
            if (auto == null || string.IsNullOrEmpty(autoNameToken))
            {
                return base.GetCurrentNameToken(skillSlot);
            }

            // Example: with a controller and autoNameToken set, auto mode returns autoNameToken
            // and manual mode returns manualNameToken.
            return auto.IsAuto ? autoNameToken : manualNameToken;
        }

        /// <summary>
        /// Wraps the skill icon's tick. The original runs first, so the manual-mode tint multiplies
        /// whatever color that tick produced. Only icons bound to this skill definition are
        /// touched.
        /// </summary>
        internal static void SkillIconTick(Action<SkillIcon> orig, SkillIcon self)
        {
            orig(self);
            if (self.iconImage == null || self.targetSkill == null || !(self.targetSkill.skillDef is AutoMissileSkillDef))
            {
                return;
            }

            AutoMissileController auto = MechSkillData.AutoMissile(self.targetSkill);
            if (auto != null && !auto.IsAuto)
            {
                self.iconImage.color *= AC6MechStaticValues.autoMissileManualIconTint;
            }
        }
    }

    public class MechSkillData : SkillDef.BaseSkillInstanceData
    {
        /// <summary>
        /// Starts at -1 so it can never equal GetMaxStock, which is at least 1; this forces the
        /// first recalculation.
        /// </summary>
        public int appliedMaxStock = -1;
        public MechContext context;

        public static MechSkillData Create(GenericSkill skillSlot)
        {
            // The context is resolved once, at assignment time.
            return new MechSkillData { context = MechContext.Of(skillSlot.gameObject) };
        }

        /// <summary>
        /// Returns null for a null slot. Falls back to a fresh lookup when the slot's instance data
        /// is missing or is of another type.
        /// </summary>
        public static MechContext Context(GenericSkill skillSlot)
        {
            if (skillSlot == null)
            {
                return null;
            }

            MechSkillData data = skillSlot.skillInstanceData as MechSkillData;
            return data != null ? data.context : MechContext.Of(skillSlot.gameObject);
        }

        public static AC6WeaponBayController Bay(GenericSkill skillSlot)
        {
            MechContext context = Context(skillSlot);
            return context != null ? context.Bay : null;
        }

        public static AutoMissileController AutoMissile(GenericSkill skillSlot)
        {
            MechContext context = Context(skillSlot);
            return context != null ? context.AutoMissile : null;
        }

        public static StaminaController Stamina(GenericSkill skillSlot)
        {
            MechContext context = Context(skillSlot);
            return context != null ? context.Stamina : null;
        }
    }

    /// <summary>
    /// Adds two vetoes in front of the weapon bay check inherited from AC6MechSkillDef: auto mode
    /// blocking manual fire, and no room left for more missiles.
    /// </summary>
    public class MissileLauncherSkillDef : AC6MechSkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            AutoMissileController auto = MechSkillData.AutoMissile(skillSlot);
            if (auto != null && auto.BlocksManual)
            {
                return false;
            }

            MechContext context = MechSkillData.Context(skillSlot);
            if (context != null && !context.Missiles.HasRoom)
            {
                return false;
            }

            return base.CanExecute(skillSlot);
        }
    }

    public class StaminaSkillDef : SkillDef
    {
        public float staminaCost;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return MechSkillData.Create(skillSlot);
        }

        /// <summary>
        /// With no stamina controller, stamina is not gated at all and only the base checks apply.
        /// </summary>
        public override bool CanExecute(GenericSkill skillSlot)
        {
            StaminaController stamina = MechSkillData.Stamina(skillSlot);
            if (stamina != null && !stamina.HasStamina(staminaCost))
            {
                return false;
            }

            return base.CanExecute(skillSlot);
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            StaminaController stamina = MechSkillData.Stamina(skillSlot);
            if (stamina != null)
            {
                // Spends the same cost that CanExecute just checked, before the base execute runs.
                stamina.TrySpend(staminaCost);
            }

            base.OnExecute(skillSlot);
        }
    }

}
