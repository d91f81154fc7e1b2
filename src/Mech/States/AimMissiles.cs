using System;
using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech.States {
    /// <summary>Manual missile acquisition mode: while the skill button is held, the HUD shows
    /// dots on up to the weapon's lock count of targets, refreshed every 0.1 s; releasing the
    /// button (or auto mode) enters the weapon's firing state with freshly locked targets.</summary>
    public class AimMissiles : BaseSkillState
    {
        private int lockTargets;
        private Type fireState;
        private MechHud hud;
        private AutoMissileController auto;
        private bool released;            // the firing state takes over once this flips
        private float nextDotRefresh;

        public override void OnEnter() {
            base.OnEnter();
            // Only the authority aims and chooses the next state; other clients just mirror the
            // state.
            if (!isAuthority) return;
            if (activatorSkillSlot != null) {
                MissileWeapons.TryGet(activatorSkillSlot.skillDef, out lockTargets, out fireState, out _);
            }
            var mech = MechContext.Of(gameObject);
            if (mech != null) {
                hud = mech.Hud;
                auto = mech.AutoMissile;
            }
            if (fireState == null) {
                // A skill with no missile firing state leaves straight away.
                outer.SetNextStateToMain(); // not actually a missile launcher skill — no-op guard
                return;
            }
            if (auto != null && auto.IsAuto) Release(); // auto mode fires straight away
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (!isAuthority || released || fireState == null) return;
            // Auto mode being switched on mid-aim also fires at once.
            if (!ButtonDown() || (auto != null && auto.IsAuto)) {
                Release();
                return;
            }
            // Dot refresh throttled to every 0.1 s rather than every fixed step.
            if (fixedAge >= nextDotRefresh) {
                nextDotRefresh = fixedAge + 0.1f;
                if (hud != null) hud.SetDots(this, MissileTargeting.Lock(characterBody, lockTargets));
            }
        }

        private void Release() {
            released = true;
            if (hud != null) hud.ClearDots(this);
            // re-locked at the release frame (the dots are only a preview)
            var locked = MissileTargeting.Lock(characterBody, lockTargets);
            // The firing state is built from a type, so it needs a parameterless constructor.
            var next = (EntityState)Activator.CreateInstance(fireState);
            // The firing state gets the same skill slot, so stock and skill lookups match the one
            // that started aiming.
            if (next is BaseSkillState skillState) skillState.activatorSkillSlot = activatorSkillSlot;
            if (next is IMissileTargetReceiver receiver) receiver.LockedTargets = locked;
            outer.SetNextState(next);
        }

        private bool ButtonDown() {
            return skillLocator != null && MechInput.SlotDown(inputBank, skillLocator.FindSkillSlot(activatorSkillSlot));
        }

        public override void OnExit() {
            // Dots are cleared on exit too, covering an interrupt before release.
            if (hud != null) hud.ClearDots(this);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => AC6MechPriority.StateMin(MechAction.MissileAim);
    }
}
