using EntityStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;

namespace AC6Mod.Mech.States {
    /// <summary>Curtis held state: runs while fire is HELD. After 1 s of holding the arm plays
    /// the charge animation, and with at least 10 stock the charge loop sound starts. Releasing
    /// hands over to FireCurtisShot, charged when the hold lasted 1 s and at least 10 stock is
    /// left. Starting to sprint during the hold cancels the shot.</summary>
    public class FireCurtis : FireWeaponBase
    {
        private bool chargePlayed;
        private uint chargeLoopId;
        private bool wasSprinting;
        private bool handedToShot;

        protected override WeaponModel Weapon => AC6Names.Weapons.Curtis;

        public override void OnEnter() {
            base.OnEnter();
            characterBody.SetAimTimer(4f);
            wasSprinting = characterBody != null && characterBody.isSprinting;
            PlayCrossfade(ArmLayer, "FireMG", 0.1f);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Refreshed every step so the mech keeps aiming while fire is held.
            characterBody.SetAimTimer(2f);

            if (!chargePlayed && fixedAge >= AC6MechStaticValues.curtisChargeTime) {
                chargePlayed = true;
                PlayCrossfade(ArmLayer, "ChargeCurtis", 0.05f);
            }
            // The loop sound is started only once; a nonzero id means it is already playing.
            if (chargeLoopId == 0 && fixedAge >= AC6MechStaticValues.curtisChargeLoopStartTime
                && activatorSkillSlot != null && activatorSkillSlot.stock >= AC6MechStaticValues.curtisChargedStockCost) {
                chargeLoopId = Util.PlaySound("Play_AC6CurtisChargeLoop", gameObject);
            }

            if (!isAuthority) return;

            // sprint cancels the shot: keyed off the rising edge, so a mech that enters the state
            // already sprinting doesn't cancel
            var isSprinting = characterBody != null && characterBody.isSprinting;
            if (isSprinting && !wasSprinting) { outer.SetNextStateToMain(); return; }
            wasSprinting = isSprinting;

            // Releasing before 1 s, or with fewer than 10 stock, still fires, just uncharged.
            if (FireButtonDown()) return; // keep holding, no commit
            var armed = fixedAge >= AC6MechStaticValues.curtisChargeTime
                        && activatorSkillSlot != null && activatorSkillSlot.stock >= AC6MechStaticValues.curtisChargedStockCost;
            outer.SetNextState(new FireCurtisShot { activatorSkillSlot = activatorSkillSlot, charged = armed });
        }

        public override void ModifyNextState(EntityState nextState) {
            base.ModifyNextState(nextState);
            // Recorded here because OnExit has to know whether a shot followed.
            handedToShot = nextState is FireCurtisShot;
        }

        public override void OnExit() {
            if (!handedToShot) PlayCrossfade(ArmLayer, "Empty", 0.1f); // left without a shot: hand the arm back
            // The charge loop is stopped however the state ends, so it never outlives the hold.
            if (chargeLoopId != 0) { AkSoundEngine.StopPlayingID(chargeLoopId); chargeLoopId = 0; }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => AC6MechPriority.StateMin(MechAction.CurtisUncharged);
    }
}
