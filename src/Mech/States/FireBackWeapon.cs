using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech.States {
    /// <summary>Shared fire state for the back weapons: fires the activating skill's back weapon
    /// once through the holder's AC6BackWeaponController. The authority picks the side and
    /// whether it is a refire; both are serialized so every client fires the same shot. Control
    /// goes back to the main state on the next fixed frame.</summary>
    public class FireBackWeapon : BaseSkillState, IMissileTargetReceiver
    {
        private bool fireLeft;
        private bool refire;

        // set by the missile aim state before this state is entered
        public System.Collections.Generic.List<RoR2.HurtBox> LockedTargets { private get; set; }

        public override void OnEnter() {
            base.OnEnter();
            // Keeps the aim pose up for 3 s after the shot.
            characterBody.SetAimTimer(3f);

            var mech = MechContext.Of(gameObject);
            var backWeaponController = mech != null ? mech.BackWeapons : null;
            if (backWeaponController == null) return;
            var skillDef = activatorSkillSlot != null ? activatorSkillSlot.skillDef : null;
            BackWeaponDef def = null;
            if (skillDef != null) AC6MechBackWeapons.bySkillDef.TryGetValue(skillDef, out def);
            if (isAuthority) {
                // Side and refire are chosen only on the authority and serialized, so every client
                // fires the same arm.
                fireLeft = backWeaponController.NextSide();
                refire = backWeaponController.WouldRefire(def, fireLeft);
            }
            // non-authority clients use the authority's fireLeft/refire from OnDeserialize
            if (def != null) backWeaponController.Fire(def, fireLeft, refire, isAuthority ? LockedTargets : null);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Only the authority leaves the state; the change reaches other clients over the
            // network.
            if (isAuthority) outer.SetNextStateToMain();
        }

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            // Order must match OnDeserialize: fireLeft first, then refire.
            writer.Write(fireLeft);
            writer.Write(refire);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            fireLeft = reader.ReadBoolean();
            refire = reader.ReadBoolean();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => AC6MechPriority.StateMin(MechAction.BackWeapon);
    }
}
