using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    // Applies a fixed position / rotation offset on top of the local pose
    // captured on the first LateUpdate.
    public class CssDisplayOffset : MonoBehaviour
    {
        /// <summary>
        /// Added to the captured base each frame, so changing it at runtime moves the object
        /// without drift.
        /// </summary>
        public Vector3 offset;
        public Vector3 eulerOffset;

        Vector3 basePos;
        Quaternion baseRot;
        bool captured;

        void LateUpdate()
        {
            // Captured once on the first LateUpdate; a pose set later by other code is overwritten
            // by base plus offset.
            if (!captured)
            {
                basePos = transform.localPosition;
                baseRot = transform.localRotation;
                captured = true;
            }
            transform.localPosition = basePos + offset;
            // Rotation offset is applied in the base's local frame, after the base rotation.
            transform.localRotation = baseRot * Quaternion.Euler(eulerOffset);
        }
    }

    // Shows the weapon meshes matching the selected loadout on the character-select display.
    // Every candidate weapon mesh is hidden, then the primary is shown on the right hand,
    // the secondary on the left hand and the special's back weapon meshes are shown.
    // The loadout comes from the mannequin slot's network user when there is one,
    // otherwise from the first local user's profile.
    public class CssWeaponDisplay : MonoBehaviour
    {
        ChildLocator childLocator;
        BodyIndex bodyIndex = BodyIndex.None;
        SkillFamily primaryFamily;
        SkillFamily secondaryFamily;
        SkillFamily specialFamily;
        /// <summary>
        /// uint.MaxValue means "nothing applied yet", so the first Apply always rebuilds.
        /// </summary>
        uint lastPrimary = uint.MaxValue;
        uint lastSecondary = uint.MaxValue;
        uint lastSpecial = uint.MaxValue;
        bool resolved;

        // Copy of the slot user's network loadout, refreshed whenever that user's loadout changes.
        readonly Loadout netLoadout = new Loadout();
        /// <summary>
        /// Starts dirty so the first lookup copies the network loadout.
        /// </summary>
        bool netLoadoutDirty = true;
        NetworkUser lastUser;

        void OnEnable()
        {
            // Reset on enable so a re-shown display reapplies even if the selection is unchanged.
            lastPrimary = lastSecondary = lastSpecial = uint.MaxValue;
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
            // Only a change by the user this slot shows invalidates the cached copy.
            if (user != null && user == lastUser)
                netLoadoutDirty = true;
        }

        Loadout CurrentLoadout()
        {
            var controller = GetComponentInParent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            NetworkUser user = controller != null ? controller.networkUser : null;
            if (user != null)
            {
                // A different user on the slot forces a fresh copy.
                if (user != lastUser)
                {
                    lastUser = user;
                    netLoadoutDirty = true;
                }
                // networkLoadout can be null for a moment; keep the last copy and retry next time.
                if (netLoadoutDirty && user.networkLoadout != null)
                {
                    user.networkLoadout.CopyLoadout(netLoadout);
                    netLoadoutDirty = false;
                }
                // May return the previous copy, or an empty one, until the network loadout
                // arrives.
                return netLoadout;
            }
            // Cleared so a user returning to the slot triggers a fresh copy.
            lastUser = null;
            return LocalUserManager.GetFirstLocalUser()?.userProfile?.loadout;
        }

        void Update() { Apply(); } // cheap: only reapplies when a selection changed

        void ResolveOnce()
        {
            // Retried every Apply until all five references resolve, since the body catalog may
            // not be ready at first.
            if (resolved) return;
            if (childLocator == null)
                childLocator = GetComponent<ChildLocator>();
            if (bodyIndex == BodyIndex.None)
                bodyIndex = BodyCatalog.FindBodyIndex("AC6MechBody");

            // Read the skill families off the body prefab's SkillLocator.
            if (primaryFamily == null || secondaryFamily == null || specialFamily == null)
            {
                GameObject prefab = bodyIndex != BodyIndex.None ? BodyCatalog.GetBodyPrefab(bodyIndex) : null;
                var locator = prefab ? prefab.GetComponent<SkillLocator>() : null;
                if (locator != null)
                {
                    if (locator.primary != null) primaryFamily = locator.primary.skillFamily;
                    if (locator.secondary != null) secondaryFamily = locator.secondary.skillFamily;
                    if (locator.special != null) specialFamily = locator.special.skillFamily;
                }
            }

            // Stays false, and Apply does nothing, while any of these is missing.
            resolved = childLocator != null && bodyIndex != BodyIndex.None
                       && primaryFamily != null && secondaryFamily != null && specialFamily != null;
        }

        void Apply()
        {
            ResolveOnce();
            if (!resolved) return;
            Loadout loadout = CurrentLoadout();
            if (loadout == null || loadout.bodyLoadoutManager == null) return;

            // Slot indices 0, 1 and 3 are primary, secondary and special; slot 2 does not change
            // any shown mesh.
            uint primaryVariant = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, 0);
            uint secondaryVariant = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, 1);
            uint specialVariant = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, 3);
            // Skipping here keeps per-frame Update cheap; meshes change only when a variant
            // changes.
            if (primaryVariant == lastPrimary && secondaryVariant == lastSecondary && specialVariant == lastSpecial)
                return;
            lastPrimary = primaryVariant;
            lastSecondary = secondaryVariant;
            lastSpecial = specialVariant;

            // Hide every candidate weapon mesh.
            foreach (string childName in AC6MechWeapons.AllMeshChildren())
                SetChildActive(childName, false);
            // Same for the back weapons' meshes.
            foreach (string childName in AC6MechBackWeapons.AllMeshChildren())
                SetChildActive(childName, false);

            ShowVariant(primaryFamily, primaryVariant, WeaponHand.Right);
            ShowVariant(secondaryFamily, secondaryVariant, WeaponHand.Left);
            ShowBackVariant(specialFamily, specialVariant);
        }

        // The back weapon rides the special slot; show its meshes.
        void ShowBackVariant(SkillFamily family, uint variant)
        {
            // Out-of-range variants or missing skill defs leave the meshes hidden.
            if (family == null || family.variants == null || variant >= family.variants.Length) return;
            var def = family.variants[variant].skillDef;
            if (def == null) return;
            if (AC6MechBackWeapons.bySkillDef.TryGetValue(def, out var w) && w.meshChildren != null)
                foreach (string childName in w.meshChildren) SetChildActive(childName, true);
        }

        void ShowVariant(SkillFamily family, uint variant, WeaponHand hand)
        {
            if (family == null || family.variants == null || variant >= family.variants.Length) return;
            var def = family.variants[variant].skillDef;
            if (def == null) return;
            if (AC6MechWeapons.bySkillDef.TryGetValue(def, out var weapon))
                SetChildActive(weapon.Item1.MeshChild(hand), true);
        }

        void SetChildActive(string childName, bool active)
        {
            // Unknown or empty child names are ignored, so stale table entries cannot throw.
            if (string.IsNullOrEmpty(childName) || childLocator == null) return;
            var go = childLocator.FindChildGameObject(childName);
            if (go != null) go.SetActive(active);
        }
    }
}
