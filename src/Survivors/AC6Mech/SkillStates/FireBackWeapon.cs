/*
 * Fires one back-weapon shot and ends on the first tick. The weapon definition is looked up from
 * the activating skill's SkillDef. The authority asks the shared AC6BackWeaponController for the
 * side and the refire flag, and both flags reach other peers through serialization, so every peer
 * calls Fire with the same values.
 */
using AC6Mod.Survivors.AC6Mech;
using AC6Mod.Survivors.AC6Mech.Components;
using RoR2;
using UnityEngine.Networking;

namespace AC6Mod.Survivors.AC6Mech.SkillStates {
    public class FireBackWeapon : EntityStates.BaseSkillState {
        bool fireLeft;
        bool refire;

        public override void OnEnter() {
            base.OnEnter();
            base.characterBody.SetAimTimer(3f);

            var controller = AC6BackWeaponController.Get(base.gameObject);
            RoR2.Skills.SkillDef skillDef = base.activatorSkillSlot != null ? base.activatorSkillSlot.skillDef : null;
            BackWeaponDef def = null;
            if (skillDef != null) {
                AC6MechBackWeapons.bySkillDef.TryGetValue(skillDef, out def);
            }
            if (base.isAuthority) {
                fireLeft = controller.NextSide();
                refire = controller.WouldRefire(def, fireLeft);
            }
            // Fire on every peer at entry; the side and refire flags come from the
            // authority through serialization.
            if (def != null) {
                // A SkillDef missing from bySkillDef leaves def null, and nothing fires.
                controller.Fire(def, fireLeft, refire);
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Only the authority ends the state; other peers follow the state machine.
            if (base.isAuthority) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            writer.Write(fireLeft);
            writer.Write(refire);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            fireLeft = reader.ReadBoolean();
            refire = reader.ReadBoolean();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
            // Any lets this one-tick state be interrupted by anything.
            return EntityStates.InterruptPriority.Any;
        }
    }
}
