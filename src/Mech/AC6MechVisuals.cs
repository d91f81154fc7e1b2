/*
 * Keeps the character-select mannequin's weapon models in step with the chosen loadout, and nudges
 * display transforms. CssWeaponDisplay resolves the body prefab's skill slot positions once. Each
 * frame it reads a loadout, either from the mannequin slot's network user (a cached copy,
 * refreshed after change events) or from the first local user's profile. It rebuilds the weapon
 * visuals only when one of six variant indices changes, and the weapon bay rules decide whether
 * the second-hand weapons appear. CssDisplayOffset reapplies a fixed offset on top of the first
 * local pose it observed.
 */
using RoR2;
using RoR2.SurvivorMannequins;
using UnityEngine;

namespace AC6Mod.Mech
{
    public class CssWeaponDisplay : MonoBehaviour
    {
        /// <summary>
        /// Positions in the skills array; -1 means the slot was not found, and Pick then returns
        /// null for it.
        /// </summary>
        BodyIndex bodyIndex = BodyIndex.None;
        int primaryIndex = -1;
        int secondaryIndex = -1;
        int utilityIndex = -1;
        int specialIndex = -1;
        int primary2Index = -1;
        int secondary2Index = -1;

        ChildLocator childLocator;
        GenericSkill[] skills;
        bool resolved;
        bool applied;
        /// <summary>
        /// The last applied variant per slot, compared only after applied becomes true.
        /// </summary>
        uint appliedP1;
        uint appliedS1;
        uint appliedBack;
        uint appliedUtility;
        uint appliedP2;
        uint appliedS2;

        /// <summary>
        /// A reusable copy of the shown network user's loadout; netLoadoutDirty marks it as stale.
        /// </summary>
        readonly Loadout netLoadout = new Loadout();
        bool netLoadoutDirty = true;
        NetworkUser lastUser;

        void OnEnable()
        {
            // Clearing applied forces a full rebuild on re-enable, and the dirty flag forces a
            // fresh copy of the loadout.
            applied = false;
            netLoadoutDirty = true;
            NetworkUser.onLoadoutChangedGlobal += OnLoadoutChangedGlobal;
            Apply();
        }

        void OnDisable()
        {
            NetworkUser.onLoadoutChangedGlobal -= OnLoadoutChangedGlobal;
        }

        void OnLoadoutChangedGlobal(NetworkUser user)
        {
            // Only changes from the user currently shown invalidate the copy.
            if (user != null && user == lastUser)
            {
                netLoadoutDirty = true;
            }
        }

        Loadout CurrentLoadout()
        {
            SurvivorMannequinSlotController slot = GetComponentInParent<SurvivorMannequinSlotController>();
            NetworkUser networked = slot != null ? slot.networkUser : null;
            if (networked != null)
            {
                if (networked != lastUser)
                {
                    lastUser = networked;
                    netLoadoutDirty = true;
                }

                if (netLoadoutDirty && networked.networkLoadout != null)
                {
                    networked.networkLoadout.CopyLoadout(netLoadout);
                    netLoadoutDirty = false;
                }

                return netLoadout;
            }

            // Clearing lastUser means that if a network user reappears later it counts as new and
            // is copied again.
            lastUser = null;
            LocalUser local = LocalUserManager.GetFirstLocalUser();
            return local != null && local.userProfile != null ? local.userProfile.loadout : null;
        }

        void Update()
        {
            Apply();
        }

        /// <summary>
        /// Retries on every Apply until it succeeds. The utility, second primary and second
        /// secondary slots are optional, so they may stay at -1 without blocking resolution.
        /// </summary>
        void ResolveOnce()
        {
            if (resolved)
            {
                return;
            }

            if (childLocator == null)
            {
                childLocator = GetComponent<ChildLocator>();
            }

            if (bodyIndex == BodyIndex.None)
            {
                bodyIndex = BodyCatalog.FindBodyIndex(MechSetup.BodyName);
            }

            if (skills == null)
            {
                GameObject bodyPrefab = bodyIndex != BodyIndex.None ? BodyCatalog.GetBodyPrefab(bodyIndex) : null;
                SkillLocator sl = bodyPrefab ? bodyPrefab.GetComponent<SkillLocator>() : null;
                if (sl != null)
                {
                    // Apply passes these array positions to GetSkillVariant as slot indices, so
                    // they depend on the prefab's GenericSkill component order.
                    skills = bodyPrefab.GetComponents<GenericSkill>();
                    primaryIndex = System.Array.IndexOf(skills, sl.primary);
                    secondaryIndex = System.Array.IndexOf(skills, sl.secondary);
                    utilityIndex = System.Array.IndexOf(skills, sl.utility);
                    specialIndex = System.Array.IndexOf(skills, sl.special);
                    primary2Index = System.Array.FindIndex(skills, g => g.skillName == AC6MechWeaponBaySkills.Primary2SkillName);
                    secondary2Index = System.Array.FindIndex(skills, g => g.skillName == AC6MechWeaponBaySkills.Secondary2SkillName);
                }
            }

            resolved = childLocator != null && bodyIndex != BodyIndex.None && skills != null && primaryIndex >= 0 && secondaryIndex >= 0 && specialIndex >= 0;
        }

        /// <summary>
        /// An absent slot yields uint.MaxValue. An out-of-range variant returns null but keeps its
        /// number, so changes are still detected.
        /// </summary>
        RoR2.Skills.SkillDef Pick(Loadout loadout, int index, out uint variant)
        {
            variant = uint.MaxValue;
            if (index < 0 || index >= skills.Length)
            {
                return null;
            }

            variant = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, index);
            RoR2.Skills.SkillFamily family = skills[index].skillFamily;
            if (family == null || family.variants == null || variant >= family.variants.Length)
            {
                return null;
            }

            return family.variants[(int)variant].skillDef;
        }

        void Apply()
        {
            ResolveOnce();
            if (!resolved)
            {
                return;
            }

            Loadout loadout = CurrentLoadout();
            if (loadout == null || loadout.bodyLoadoutManager == null)
            {
                return;
            }

            RoR2.Skills.SkillDef p1 = Pick(loadout, primaryIndex, out uint v1);
            RoR2.Skills.SkillDef s1 = Pick(loadout, secondaryIndex, out uint vS1);
            RoR2.Skills.SkillDef back = Pick(loadout, specialIndex, out uint vBack);
            RoR2.Skills.SkillDef utilityMissile = Pick(loadout, utilityIndex, out uint vU);
            RoR2.Skills.SkillDef p2 = Pick(loadout, primary2Index, out uint v2);
            RoR2.Skills.SkillDef s2 = Pick(loadout, secondary2Index, out uint vS2);

            // Variant indices are compared rather than definitions, so an unchanged loadout costs
            // no rebuild.
            if (applied && v1 == appliedP1 && vS1 == appliedS1 && vBack == appliedBack && vU == appliedUtility && v2 == appliedP2 && vS2 == appliedS2)
            {
                return;
            }

            applied = true;
            appliedP1 = v1;
            appliedS1 = vS1;
            appliedBack = vBack;
            appliedUtility = vU;
            appliedP2 = v2;
            appliedS2 = vS2;

            // The second-hand weapons are shown only on the sides the bay mode enables; otherwise
            // null is passed for them.
            WeaponBayMode bay = WeaponBayRules.Resolve(utilityMissile, p1, s1, p2, s2);
            WeaponVisuals.Apply(
                childLocator,
                p1,
                s1,
                bay.right ? p2 : null,
                bay.left ? s2 : null,
                back);
        }
    }

    
    /// <summary>
    /// Applies a constant position and rotation offset relative to the transform's first observed
    /// local pose.
    /// </summary>
    public class CssDisplayOffset : MonoBehaviour
    {
        public Vector3 offset;
        public Vector3 eulerOffset;
        Vector3 basePos;
        Quaternion baseRot;
        bool captured;

        void LateUpdate()
        {
            // The pose is captured once, so the offset never accumulates. Example: a base position
            // of (0,1,0) with an offset of (0,0.5,0) stays at (0,1.5,0) every frame.
            if (!captured)
            {
                basePos = transform.localPosition;
                baseRot = transform.localRotation;
                captured = true;
            }

            transform.localPosition = basePos + offset;
            transform.localRotation = baseRot * Quaternion.Euler(eulerOffset);
        }
    }
}
