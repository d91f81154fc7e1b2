/*
 * Shows or hides the mech's weapon meshes to match the skills loaded in the primary, secondary and
 * special slots. Awake caches the body and skill locator, Start makes a first attempt, and
 * FixedUpdate tries again while no attempt has succeeded or once any slot's base skill differs
 * from the one last applied. Each application first hides every mesh child listed by the
 * hand-weapon and back-weapon tables. It then reveals the meshes for the right hand (primary), the
 * left hand (secondary) and the back (special).
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    internal class AC6MechWeaponComponent : MonoBehaviour
    {
        private RoR2.CharacterBody body;
        private SkillLocator skillLocator;

        // Which side the next back-weapon volley fires from.
        public bool fireLeftMissilesNext = true;

        // Base skills last applied, so the per-frame check is a few comparisons
        // and a loadout change repaints promptly.
        private bool visualsApplied;
        private SkillDef appliedPrimary;
        private SkillDef appliedSecondary;
        private SkillDef appliedSpecial;

        private void Awake()
        {
            body = GetComponent<RoR2.CharacterBody>();
            skillLocator = GetComponent<SkillLocator>();
        }

        // Apply once on start; FixedUpdate reapplies whenever the base skills change.
        private void Start()
        {
            TryApplyWeaponVisuals();
        }

        private void FixedUpdate()
        {
            // visualsApplied stays false when the model or its ChildLocator is missing, so this
            // retries every tick until both exist.
            if (!visualsApplied || BaseSkillsChanged())
                TryApplyWeaponVisuals();
        }

        public void TryApplyWeaponVisuals()
        {
            // Fetches the locator again in case it was not on the object yet when Awake ran.
            if (skillLocator == null) skillLocator = GetComponent<SkillLocator>();

            Transform modelTransform = body != null && body.modelLocator != null ? body.modelLocator.modelTransform : null;
            if (modelTransform == null) return;

            ChildLocator cl = modelTransform.GetComponent<ChildLocator>();
            if (cl == null) return;

            // Hide every weapon mesh this mod controls, then reveal only the ones
            // the equipped skills use.
            foreach (string n in AC6MechWeapons.AllMeshChildren()) SetChildActive(cl, n, false);
            foreach (string n in AC6MechBackWeapons.AllMeshChildren()) SetChildActive(cl, n, false);

            ShowForSlot(cl, skillLocator?.primary, WeaponHand.Right);
            ShowForSlot(cl, skillLocator?.secondary, WeaponHand.Left);
            ShowBackForSlot(cl, skillLocator?.special);

            // Records the base skills only after the meshes are shown, so BaseSkillsChanged
            // compares against what is actually on screen.
            appliedPrimary = Base(skillLocator?.primary);
            appliedSecondary = Base(skillLocator?.secondary);
            appliedSpecial = Base(skillLocator?.special);
            visualsApplied = true;
        }

        // The skill a slot was loaded with, falling back to its current skill.
        private static SkillDef Base(GenericSkill slot)
        {
            return slot != null ? (slot.baseSkill ?? slot.skillDef) : null;
        }

        private bool BaseSkillsChanged()
        {
            // Returns false without a locator; retries then depend only on visualsApplied.
            return skillLocator != null &&
                   (Base(skillLocator.primary) != appliedPrimary ||
                    Base(skillLocator.secondary) != appliedSecondary ||
                    Base(skillLocator.special) != appliedSpecial);
        }

        private static void ShowBackForSlot(ChildLocator cl, GenericSkill slot)
        {
            SkillDef baseSkill = Base(slot);
            if (baseSkill == null) return;
            // A special skill missing from the back-weapon table leaves every back mesh hidden.
            if (AC6MechBackWeapons.bySkillDef.TryGetValue(baseSkill, out BackWeaponDef d) && d.meshChildren != null)
                foreach (string name in d.meshChildren) SetChildActive(cl, name, true);
        }

        private static void ShowForSlot(ChildLocator cl, GenericSkill slot, WeaponHand hand)
        {
            SkillDef baseSkill = Base(slot);
            if (baseSkill == null) return;

            // The mesh is picked by the hand passed in for the slot, not by the hand stored in the
            // table entry.
            if (AC6MechWeapons.bySkillDef.TryGetValue(baseSkill, out (WeaponDef def, WeaponHand hand) w))
                SetChildActive(cl, w.def.MeshChild(hand), true);
        }

        private static void SetChildActive(ChildLocator cl, string childName, bool active)
        {
            // Empty names and children the locator cannot find are skipped.
            if (string.IsNullOrEmpty(childName)) return;
            GameObject go = cl.FindChildGameObject(childName);
            if (go != null) go.SetActive(active);
        }
    }
}
