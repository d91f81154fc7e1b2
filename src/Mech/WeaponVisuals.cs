using AC6Mod.Core;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Mech
{
    // Toggles the weapon mesh children on a model's ChildLocator: the in-hand and stowed hand
    // weapons, the bay and back rails, and the back weapon's meshes.
    public static class WeaponVisuals
    {
        /// <summary>
        /// Built on first call and cached. Catalog changes after that are not picked up.
        /// </summary>
        private static string[] weaponMeshes;

        public static void Apply(ChildLocator cl, SkillDef rightInHand, SkillDef leftInHand,
            SkillDef rightStowed, SkillDef leftStowed, SkillDef back)
        {
            if (cl == null)
                return;
            // Everything is hidden first, so only the meshes requested below end up active.
            foreach (string mesh in WeaponMeshes())
                SetActive(cl, mesh, false);

            ShowHand(cl, rightInHand, WeaponHand.Right, false);
            ShowHand(cl, leftInHand, WeaponHand.Left, false);
            // A null stowed skill means nothing is stowed on that side.
            bool rightStowedHere = rightStowed != null;
            bool leftStowedHere = leftStowed != null;
            if (rightStowedHere)
                ShowHand(cl, rightStowed, WeaponHand.Right, true);
            if (leftStowedHere)
                ShowHand(cl, leftStowed, WeaponHand.Left, true);

            // A stowed weapon shows its bay rail and hides the back rail on that side.
            SetActive(cl, AC6Names.Child.BayRail(WeaponHand.Right), rightStowedHere);
            SetActive(cl, AC6Names.Child.BayRail(WeaponHand.Left), leftStowedHere);
            SetActive(cl, AC6Names.Child.BackRail(WeaponHand.Right), !rightStowedHere);
            SetActive(cl, AC6Names.Child.BackRail(WeaponHand.Left), !leftStowedHere);

            // The back weapon shows only on the sides without a stowed weapon.
            if (back != null && AC6MechBackWeapons.bySkillDef.TryGetValue(back, out BackWeaponDef def))
            {
                // Each side of the back weapon is shown independently of the other side.
                if (!leftStowedHere)
                    SetActive(cl, def.meshLeft, true);
                if (!rightStowedHere)
                    SetActive(cl, def.meshRight, true);
            }
        }

        private static void ShowHand(ChildLocator cl, SkillDef def, WeaponHand hand, bool stowed)
        {
            // Skills not in the weapon catalog show no mesh.
            if (def != null && AC6MechWeapons.bySkillDef.TryGetValue(def, out var pair))
                SetActive(cl, stowed ? pair.def.StowMeshChild(hand) : pair.def.MeshChild(hand), true);
        }

        // Every weapon mesh child in the catalogs, hand and back weapons alike (stow meshes included).
        private static string[] WeaponMeshes()
        {
            if (weaponMeshes != null)
                return weaponMeshes;
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            foreach (WeaponDef w in AC6MechWeapons.All)
            {
                string[] children = {
                    w.rightMeshChild, w.leftMeshChild, w.stowMeshRight, w.stowMeshLeft
                };
                foreach (string childName in children)
                {
                    if (!string.IsNullOrEmpty(childName)) names.Add(childName);
                }
            }
            foreach (BackWeaponDef w in AC6MechBackWeapons.All)
            {
                // Back meshes are added without filtering. SetActive ignores null or empty names.
                names.Add(w.meshLeft);
                names.Add(w.meshRight);
            }
            weaponMeshes = names.ToArray();
            return weaponMeshes;
        }

        private static void SetActive(ChildLocator cl, string childName, bool active)
        {
            if (string.IsNullOrEmpty(childName))
                return;
            GameObject child = cl.FindChildGameObject(childName);
            if (child != null)
                child.SetActive(active);
        }
    }
}
