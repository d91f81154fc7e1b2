/*
 * Sets up a body prefab's skills. ClearGenericSkills removes the old GenericSkill components, and
 * CreateGenericSkillWithSkillFamily adds one per slot with a new empty SkillFamily.
 * AddSkillToFamily appends variants to that family, and CreateSkillDef copies a SkillDefInfo into
 * a new SkillDef. Every family and def made here is also added to ContentPacks' lists, so the game
 * receives them with the pack. The steps depend on order: clear first, then create the slots, then
 * fill their families.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Core
{
    /// <summary>
    /// The body's skill slots and families, and SkillDefs built from SkillDefInfo; families and
    /// defs go into ContentPacks.
    /// </summary>
    internal static class Skills
    {
        /// <summary>
        /// Also searches the children. The SkillLocator fields keep pointing at the removed
        /// components until the slots are created again.
        /// </summary>
        internal static void ClearGenericSkills(GameObject bodyPrefab)
        {
            foreach (GenericSkill genericSkill in bodyPrefab.GetComponentsInChildren<GenericSkill>())
            {
                // DestroyImmediate removes each component now, whereas Destroy would leave it in
                // place until the end of the frame, next to any skills added in the meantime.
                UnityEngine.Object.DestroyImmediate(genericSkill);
            }
        }

        // The new skill is put in the SkillLocator's slot, so skills.primary and so on read it.
        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot)
        {
            // The prefab must have a SkillLocator, because each slot case assigns to it.
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    return skillLocator.primary = CreateGenericSkillWithSkillFamily(targetPrefab, "Primary");
                case SkillSlot.Secondary:
                    return skillLocator.secondary = CreateGenericSkillWithSkillFamily(targetPrefab, "Secondary");
                case SkillSlot.Utility:
                    return skillLocator.utility = CreateGenericSkillWithSkillFamily(targetPrefab, "Utility");
                case SkillSlot.Special:
                    return skillLocator.special = CreateGenericSkillWithSkillFamily(targetPrefab, "Special");
                // Any other slot value adds nothing and returns null, leaving the SkillLocator
                // unchanged.
                default:
                    return null;
            }
        }

        // skillName is what a skill is found by when it has no SkillLocator slot ("Primary2").
        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string familyName)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;
            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            // The name joins the prefab name, familyName and "Family", so "MechBody" with
            // "Primary" gives "MechBodyPrimaryFamily".
            newFamily.name = targetPrefab.name + familyName + "Family";
            // Starts as an empty array rather than null, because AddSkillToFamily reads
            // variants.Length before resizing.
            newFamily.variants = Array.Empty<SkillFamily.Variant>();
            skill._skillFamily = newFamily;
            // Registered here, so the family is in the pack even if no variant is ever added.
            ContentPacks.skillFamilies.Add(newFamily);
            return skill;
        }

        /// <summary>
        /// Passing no defs leaves the family unchanged. Each def is added without an unlockable.
        /// </summary>
        internal static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                AddSkillToFamily(skillFamily, skillDef);
            }
        }

        // Appends, so the first def added is variant 0.
        internal static void AddSkillToFamily(SkillFamily skillFamily, SkillDef skillDef, UnlockableDef unlockableDef = null)
        {
            // Array.Resize allocates a longer array and copies the old variants over, growing by
            // one element per call. A family with 2 variants grows to 3, and the new variant lands
            // at index 2.
            Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = skillDef,
                unlockableDef = unlockableDef
            };
        }

        internal static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        /// <summary>
        /// Works for any SkillDef subclass, but only the fields shared with SkillDef are copied. A
        /// subclass's own fields keep their defaults and must be set by the caller on the returned
        /// object.
        /// </summary>
        internal static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();

            skillDef.skillName = skillDefInfo.skillName;
            // The asset name is also skillName, so two infos with the same skillName give defs
            // with the same name.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;

            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            ContentPacks.skillDefs.Add(skillDef);
            return skillDef;
        }
    }

    /// <summary>
    /// The settings of one SkillDef, copied field by field by Skills.CreateSkillDef.
    /// </summary>
    internal class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;

        public float baseRechargeInterval;
        /// <summary>
        /// The stock defaults describe one charge: hold 1, regain 1 per recharge, need 1 and spend
        /// 1 per use. baseRechargeInterval stays 0 unless it is set.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        /// <summary>
        /// Of these flags, only fullRestockOnAssign, isCombatSkill and cancelSprintingOnActivation
        /// default to true. The rest stay false until set.
        /// </summary>
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool mustKeyPress;

        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
    }
}
