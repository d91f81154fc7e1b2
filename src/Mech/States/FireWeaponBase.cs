using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech.States
{
    // Shared base for every weapon-owned fire state. Handles picking the hand,
    // resolving the arm layer and muzzle, and recoil from a stored profile, so
    // each concrete weapon state only has to declare which WeaponModel it fires
    // and what it does on fire.
    public abstract class FireWeaponBase : BaseSkillState
    {
        protected abstract WeaponModel Weapon { get; }

        protected WeaponHand Hand { get; private set; }
        protected bool isLeftHand => Hand == WeaponHand.Left;
        protected string MuzzleName { get; private set; }
        protected string ArmLayer => AC6Names.Layer.Arm(Hand);
        protected DamageTypeCombo HandDamageType => isLeftHand ? DamageTypeCombo.GenericSecondary : DamageTypeCombo.GenericPrimary;

        public override void OnEnter()
        {
            base.OnEnter();
            // The state machine named "Weapon3" drives the left hand; any other
            // drives the right.
            Hand = outer != null && outer.customName == "Weapon3"
                ? WeaponHand.Left
                : WeaponHand.Right;
            // A weapon with no listed muzzles uses the generic hand muzzle. One with several
            // starts at index 1, and one with a single muzzle uses index 0.
            MuzzleName = Weapon.muzzles == 0
                ? AC6Names.Child.MuzzleWeapon(Hand)
                : Weapon.Muzzle(Hand, Weapon.muzzles > 1 ? 1 : 0);
        }

        protected bool FireButtonDown() => MechInput.HandDown(inputBank, Hand);

        // Applies a recoil profile stored as one Vector4.
        protected void AddRecoil(Vector4 r) => AddRecoil(r.x, r.y, r.z, r.w);

        protected FireWeaponBase() { }
    }
}
