using RoR2;
using UnityEngine;
using AC6Mod;

namespace AC6Mod.Mech {
    /// <summary>
    /// The <see cref="AutoMissileSkillDef"/>'s runtime half: while it's the
    /// utility skill, mirror enemies into the lock-on dots and, whenever the
    /// body isn't already committed to an attack, trigger the equipped launcher's
    /// own skill at them. All live attack-state entry stays inside the existing
    /// weapon skillDefs, so the weapons' own states still run end-to-end —
    /// this component never spawns a projectile and never touches an animator.
    /// </summary>
    [RequireComponent(typeof(CharacterBody))]
    public class AutoMissileController : MonoBehaviour {
        /// <summary>
        /// Resolved once in Awake from MechContext; every later read assumes the body carries a
        /// MechContext, since Awake dereferences it without a null check.
        /// </summary>
        CharacterBody body;
        MechContext ctx;
        MechHud hud;
        /// <summary>
        /// Raw toggle state; IsAuto also requires the skill to be equipped, so swapping the utility
        /// away turns auto off without touching this flag.
        /// </summary>
        bool auto;
        // Purely a source label handed to MechHud's dot registry.
        readonly object dotSource = new object();

        // True only while TryAutoFire executes a weapon slot, so
        // BlocksManual lets that call through.
        bool triggering;

        // Toggle lockout: a fixed 1s.
        float lockoutUntil;   // Time.time before which another toggle is ignored
        /// <summary>
        /// Throttles the firing attempts to one every 0.1s of fixed time, so the lock search does
        /// not run on every physics step.
        /// </summary>
        float nextCheck;      // next FixedTime an armed firing attempt may run
        float hideDotsUntil;  // after firing, the dots stay hidden for a while

        /// <summary>
        /// Re-read on every access, so a mid-run loadout change takes effect on the next tick.
        /// </summary>
        public bool Equipped => body != null && body.skillLocator != null
            && body.skillLocator.utility != null
            && body.skillLocator.utility.skillDef is AutoMissileSkillDef;
        public bool IsAuto => auto && Equipped;

        /// <summary>True while auto mode is on, except during this component's
        /// own triggering of a weapon slot.</summary>
        public bool BlocksManual => IsAuto && !triggering;
        public bool CanToggle => Time.time >= lockoutUntil;

        void Awake() {
            ctx = MechContext.Of(gameObject);
            body = ctx.Body;
            hud = ctx.Hud;
        }

        // Auto is on whenever the component is enabled.
        void OnEnable() { auto = true; }

        /// <summary>Flips auto mode, unless still inside the toggle lockout.</summary>
        public void Toggle() {
            // While the 1s lockout runs, repeated toggle presses are dropped rather than queued.
            if (!CanToggle) return;
            auto = !auto;
            lockoutUntil = Time.time + AC6MechStaticValues.autoMissileToggleLockout;
            // Dots are cleared on both edges, so a stale preview never survives a mode change.
            ClearDots();
        }

        void FixedUpdate() {
            // Only the authority runs the auto-fire loop.
            if (!IsAuto || !Util.HasEffectiveAuthority(gameObject)) {
                ClearDots();
                return;
            }
            // Throttled ticks return before the dot refresh, so the dots keep their last state
            // until the next check.
            if (Time.fixedTime < nextCheck) return;
            nextCheck = Time.fixedTime + AC6MechStaticValues.autoMissileCheckInterval;

            var skills = body.skillLocator;
            var machine = ctx.BodyMachine;
            // A dead body, or a Body machine outside its main state (mid-dash, spawn intro and the
            // like), counts as committed, and nothing fires.
            bool bodyFree = body.healthComponent != null && body.healthComponent.alive
                && (machine == null || machine.IsInMainState());

            bool fired = false;
            int previewLocks = 0;
            // Slots are tried in this fixed order every check; any slot that can't fire still adds
            // its missile count to the dot preview.
            TryAutoFire(skills.primary, bodyFree, ref fired, ref previewLocks);
            TryAutoFire(skills.secondary, bodyFree, ref fired, ref previewLocks);
            TryAutoFire(skills.special, bodyFree, ref fired, ref previewLocks);

            // Any shot this check hides the dots for 1s of fixed time, so the preview doesn't
            // flash over a salvo in flight.
            if (fired) hideDotsUntil = Time.fixedTime + AC6MechStaticValues.autoMissileDotHideAfterFire;
            // The dots show as many locks as the largest missile count among the slots that
            // couldn't fire; with none waiting, they clear.
            if (previewLocks == 0 || Time.fixedTime < hideDotsUntil) {
                ClearDots();
            } else if (hud != null) {
                hud.SetDots(dotSource, MissileTargeting.Lock(body, previewLocks));
            }
        }

        void TryAutoFire(GenericSkill slot, bool bodyFree,
            ref bool fired, ref int previewLocks) {
            // Slots whose skill isn't a registered missile weapon are ignored entirely, both for
            // firing and for the preview.
            if (slot == null || !MissileWeapons.TryGet(slot.skillDef,
                    out int missiles, out _, out var back)) return;
            if (bodyFree && slot.IsReady() && SlotFree(slot, back)) {
                // Raises triggering only for this call, so BlocksManual lets the slot's own
                // execute path through; finally resets it even if the skill throws.
                triggering = true;
                try { fired |= slot.ExecuteIfReady(); }
                finally { triggering = false; }
            } else {
                // Max, not sum: three blocked slots of 4, 8 and 2 missiles preview 8 dots.
                previewLocks = Mathf.Max(previewLocks, missiles);
            }
        }

        /// <summary>Could this weapon skill actually enter its state now? Back
        /// weapons also need the next launcher free.</summary>
        bool SlotFree(GenericSkill slot, BackWeaponDef back) {
            // Requires the slot's own weapon machine to be idle, so an auto shot never cuts a
            // running weapon state short.
            if (slot.stateMachine == null || !slot.stateMachine.IsInMainState()) return false;
            // For back weapons, the next launcher must also be free; without a BackWeapons
            // controller a back weapon is never free.
            return back == null
                || (ctx.BackWeapons != null && ctx.BackWeapons.IsNextLauncherFree());
        }

        void ClearDots() {
            if (hud != null) hud.ClearDots(dotSource);
        }

        void OnDisable() => ClearDots();
    }
}
