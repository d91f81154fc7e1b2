/*
 * Lets each hand hold two weapons and swap between them, the right hand on the primary skill slot
 * and the left on the secondary, with a second, stowed magazine per hand that recharges while
 * stowed. RefreshMode resolves from the base loadout whether bays are active, clears earlier
 * overrides, reassigns the special and utility slot overrides, limits the back-weapon launchers
 * and refills stowed magazines; FixedUpdate reruns it whenever the base skills change. On the
 * authority, FixedUpdate also recharges stowed magazines, reads swap presses and retries pending
 * swaps by putting a SwapWeapon state on the hand's state machine. ApplySwap exchanges the skill
 * override and magazines, the server records the seated weapon in WeaponBaySync, and
 * non-authoritative clients reconcile to it. Version increments on each mode change and each swap.
 */
using System;
using AC6Mod.Core;
using AC6Mod.Mech.States;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech
{
    [RequireComponent(typeof(CharacterBody))]
    public class AC6WeaponBayController : MonoBehaviour
    {
        // Per-side state. Each side owns two things:
        //   the WEAPON   — which of the two skills (primary/primary2, secondary/
        //                  secondary2) occupies this side's button.
        //   the MAGAZINE — the live magazine sits in GenericSkill.stock; the
        //                  stowed magazine lives here and the two exchange at
        //                  every swap edge.
        private class Bay
        {
            public WeaponHand hand;
            public GenericSkill slot;
            public GenericSkill slot2;
            public SkillDef def1;
            public SkillDef def2;
            public bool swapped;
            /// <summary>
            /// The stowed magazine's stock and recharge clock, exchanged with the slot's live
            /// values by ApplySwap.
            /// </summary>
            public int stowedStock;
            public float stowedStopwatch;
            /// <summary>
            /// Item stock bonuses for weapon 1 and weapon 2; which one is in hand depends on
            /// swapped.
            /// </summary>
            public int bonus1;
            public int bonus2;
            /// <summary>
            /// Fixed time before which a new swap on this side is refused.
            /// </summary>
            public float lockoutUntil;
            /// <summary>
            /// pending means a swap was requested but its state has not been entered yet; swapping
            /// means it is running.
            /// </summary>
            public bool pending;
            public bool swapping;

            /// <summary>
            /// A side counts as having a bay exactly when a second weapon was resolved for it.
            /// </summary>
            public bool HasBay => def2 != null;
            public SkillDef InHand => swapped ? def2 : def1;
            public SkillDef Stowed => !HasBay ? null : (swapped ? def1 : def2);
            public int StowedBonus => swapped ? bonus1 : bonus2;
            public int InHandBonus => swapped ? bonus2 : bonus1;
        }

        private CharacterBody body;
        private MechContext ctx;
        private SkillLocator skillLocator;
        private InputBankTest inputBank;
        private AC6BackWeaponController backWeapons;
        private WeaponBaySync sync;

        private bool modeResolved;
        /// <summary>
        /// Snapshot of the base skills at the last resolution, compared each fixed update to detect
        /// a loadout change.
        /// </summary>
        private SkillDef appliedUtility, appliedRight1, appliedLeft1, appliedRight2, appliedLeft2, appliedSpecial;
        /// <summary>
        /// Stock bonuses the game gave the primary, secondary and special slots at the last stat
        /// recalculation.
        /// </summary>
        private int gamePrimaryBonus, gameSecondaryBonus, gameSpecialBonus;

        private readonly Bay right = new Bay { hand = WeaponHand.Right };
        private readonly Bay left = new Bay { hand = WeaponHand.Left };

        public bool Active { get; private set; }
        /// <summary>
        /// Bumped on every mode change and every applied swap.
        /// </summary>
        public int Version { get; private set; }

        private Bay B(WeaponHand h) => h == WeaponHand.Left ? left : right;
        public bool HasBay(WeaponHand h) => Active && B(h).HasBay;
        public bool BothBays => Active && right.HasBay && left.HasBay;
        public SkillDef InHand(WeaponHand h) => Active ? B(h).InHand : null;
        public SkillDef Stowed(WeaponHand h) => Active ? B(h).Stowed : null;
        public int StowedStock(WeaponHand h) => HasBay(h) ? B(h).stowedStock : 0;
        /// <summary>
        /// Capacity of the stowed magazine including its item bonus, or 0 without a bay.
        /// </summary>
        public int StowedMaxStock(WeaponHand h) => HasBay(h) ? StowedMax(B(h)) : 0;

        // A swap can start only while no swap is pending or running on that side.
        public bool CanSwap(WeaponHand h)
        {
            var b = B(h);
            // Also refuses during the post-swap lockout and while the body is dead or lacks a
            // health component.
            return Active && b.HasBay && !b.pending && !b.swapping
                && Time.fixedTime >= b.lockoutUntil
                && body != null && body.healthComponent != null && body.healthComponent.alive;
        }

        // ANIMATION LOCK — a hand's own skill slot does nothing while that hand
        // is swapping or has a swap pending.
        public bool BlocksHandSkill(GenericSkill slot)
        {
            if (!Active || slot == null) return false;
            // Compares only against the first skill slot of each hand; slot2 is not blocked here.
            if (slot == right.slot) return right.swapping || right.pending;
            if (slot == left.slot) return left.swapping || left.pending;
            return false;
        }

        /// <summary>
        /// Overrides this component placed on the special and utility slots, kept so RefreshMode
        /// can remove exactly these.
        /// </summary>
        private SkillDef appliedSpecialOverride, appliedUtilityOverride;

        // ---- activation / death / respawn ----
        private void Awake()
        {
            ctx = MechContext.Of(gameObject);
            body = ctx.Body;
            skillLocator = ctx.Skills;
            inputBank = ctx.InputBank;
            backWeapons = ctx.BackWeapons;
            sync = GetComponent<WeaponBaySync>();  // null only on characters without the bay
        }

        private void Start()
        {
            if (skillLocator != null)
            {
                right.slot = skillLocator.primary;
                left.slot = skillLocator.secondary;
                // The OTHER skill of each weapon, found by slot name.
                right.slot2 = skillLocator.FindSkill(AC6MechWeaponBaySkills.Primary2SkillName);
                left.slot2 = skillLocator.FindSkill(AC6MechWeaponBaySkills.Secondary2SkillName);
            }
            // Runs after the slots are found, since mode resolution reads them.
            RefreshMode();
        }

        private void OnEnable()
        {
            // Recalculation refreshes the item stock bonuses; the handler is removed again in
            // OnDisable.
            if (body != null) body.onRecalculateStats += OnRecalculateStats;
        }

        private void OnDisable()
        {
            if (body != null) body.onRecalculateStats -= OnRecalculateStats;
        }

        private void FixedUpdate()
        {
            // Re-resolve the mode whenever the base loadout changes.
            if (BaseSkillsChanged()) RefreshMode();
            // Everything below changes stock or starts states, so it runs only on the authority
            // and only with an active bay.
            if (!Active || !Util.HasEffectiveAuthority(gameObject)) return;
            TickStowed(right);
            TickStowed(left);
            PollQueuedPresses();
            if (right.pending) TryStart(right);
            if (left.pending) TryStart(left);
        }

        /// <summary>
        /// Uses the slot's base skill, not its current one, so the swap overrides this component
        /// sets do not count as a loadout change.
        /// </summary>
        private static SkillDef BaseOf(GenericSkill s)
            => s == null ? null : (s.baseSkill != null ? s.baseSkill : s.skillDef);

        private bool BaseSkillsChanged()
        {
            if (skillLocator == null) return false;
            // Until the first resolution modeResolved is false, which forces one.
            return !modeResolved
                || BaseOf(skillLocator.utility) != appliedUtility
                || BaseOf(right.slot) != appliedRight1 || BaseOf(left.slot) != appliedLeft1
                || BaseOf(right.slot2) != appliedRight2 || BaseOf(left.slot2) != appliedLeft2
                || BaseOf(skillLocator.special) != appliedSpecial;
        }

        private void RefreshMode()
        {
            if (skillLocator == null) return;
            modeResolved = true;
            appliedUtility = BaseOf(skillLocator.utility);
            appliedRight1 = BaseOf(right.slot);
            appliedLeft1 = BaseOf(left.slot);
            appliedRight2 = BaseOf(right.slot2);
            appliedLeft2 = BaseOf(left.slot2);
            appliedSpecial = BaseOf(skillLocator.special);

            // Clear stale overrides before resolving the new mode.
            foreach (var b in new[] { right, left })
            {
                // Only a swapped slot carries this component's def2 override, so only that one is
                // unset before the weapon-1 reset below.
                if (b.swapped && b.slot != null && b.def2 != null)
                    b.slot.UnsetSkillOverride(this, b.def2, GenericSkill.SkillOverridePriority.Replacement);
                b.swapped = false;   // the default weapon is seated
                b.pending = false;
                b.swapping = false;
                b.lockoutUntil = 0f;
            }

            if (appliedSpecialOverride != null && skillLocator.special != null)
                skillLocator.special.UnsetSkillOverride(this, appliedSpecialOverride, GenericSkill.SkillOverridePriority.Replacement);
            if (appliedUtilityOverride != null && skillLocator.utility != null)
                skillLocator.utility.UnsetSkillOverride(this, appliedUtilityOverride, GenericSkill.SkillOverridePriority.Replacement);
            appliedSpecialOverride = appliedUtilityOverride = null;
            var mode = WeaponBayRules.Resolve(appliedUtility, appliedRight1,
                                              appliedLeft1, appliedRight2, appliedLeft2);
            Resolve(right, mode.right, appliedRight2, mode.utility);
            Resolve(left, mode.left, appliedLeft2, mode.utility);
            Active = mode.Active;
            // Special and utility overrides are set only while a bay is active; otherwise both
            // stay cleared.
            if (Active && skillLocator.special != null && skillLocator.utility != null)
            {
                // A left bay takes the special slot for its swap; the single-launcher
                // version of the back weapon then moves to the utility slot when
                // the right hand has no bay.
                SkillDef specialOverride = null;
                BackWeaponDef handSpecial;
                // Finds the back weapon behind the base special skill and its single-launcher
                // skill, if registered.
                if (AC6MechBackWeapons.bySkillDef.TryGetValue(appliedSpecial, out handSpecial))
                    AC6MechBackWeapons.singleLauncherSkillDef.TryGetValue(handSpecial, out specialOverride);
                if (left.HasBay)
                {
                    appliedSpecialOverride = AC6MechWeaponBaySkills.leftSwap;
                    if (!right.HasBay) appliedUtilityOverride = specialOverride;
                }
                else appliedSpecialOverride = specialOverride;
                if (appliedSpecialOverride != null)
                    skillLocator.special.SetSkillOverride(this, appliedSpecialOverride, GenericSkill.SkillOverridePriority.Replacement);
                if (appliedUtilityOverride != null)
                    skillLocator.utility.SetSkillOverride(this, appliedUtilityOverride, GenericSkill.SkillOverridePriority.Replacement);
            }

            // A hand bay takes away the back-weapon launcher on the other side.
            backWeapons.SetAvailableLaunchers(!Active || !left.HasBay, !Active || !right.HasBay);

            // Bonuses are set before the refill so StowedMax already includes them.
            ApplyItemBonuses();
            // Fresh magazines on every mode change (e.g. pick up / drop a bay).
            foreach (var b in new[] { right, left })
                if (b.HasBay) { b.stowedStock = StowedMax(b); b.stowedStopwatch = 0f; }

            Version++;
            // The server resets the synced state to weapon 1, matching the swapped = false reset
            // above.
            if (sync != null && NetworkServer.active)
            {
                sync.ServerSet(WeaponHand.Right, false);
                sync.ServerSet(WeaponHand.Left, false);
            }
            // Returns at once on the server and on the authority; only other clients adopt the
            // synced state.
            ReconcileFromSync();
        }

        private void Resolve(Bay b, bool hasBay, SkillDef pick, bool bayUtility)
        {
            // Weapon 1 is always the slot's base skill; weapon 2 exists only when the rules
            // granted a bay.
            b.def1 = BaseOf(b.slot);
            b.def2 = hasBay ? pick : null;

            // A bay whose second weapon is the same as the first is ignored.
            if (bayUtility && !hasBay && pick != null && pick == b.def1
                && WeaponBayRules.IsWeapon(pick))
                Log.Warning("[AC6] weapon bay: " + b.hand + " weapon 2 is the same as "
                    + "weapon 1 (" + pick.skillName + "); bay ignored.");
        }

        // ---- network synchronisation ----
        // Non-authoritative clients adopt the server's seated weapon per hand.
        public void ReconcileFromSync()
        {
            if (sync == null || !Active || NetworkServer.active) return;
            // An authoritative client drives its own swaps, so it never reconciles.
            if (Util.HasEffectiveAuthority(gameObject)) return;
            foreach (var b in new[] { right, left })
                if (b.HasBay && !b.swapping && b.swapped != sync.Swapped(b.hand))
                    ApplySwap(b.hand, sync.Swapped(b.hand));
        }

        public void RequestSwap(WeaponHand h)
        {
            if (!CanSwap(h)) return;
            var b = B(h);
            // Marked pending first so that, if the hand state cannot start now, FixedUpdate keeps
            // retrying TryStart.
            b.pending = true;
            TryStart(b);
        }

        // Swap presses are read while the body machine is outside its main state.
        private void PollQueuedPresses()
        {
            var machine = ctx.BodyMachine;
            if (inputBank == null || machine == null || machine.IsInMainState()) return;
            // No swaps during the spawn intro.
            if (MechSpawnIntro.IsActive(machine)) return;
            // The utility button swaps the right hand and the special button the left, matching
            // the left-bay swap skill set on the special slot.
            if (right.HasBay && MechInput.SlotJustPressed(inputBank, SkillSlot.Utility)) RequestSwap(WeaponHand.Right);
            if (left.HasBay && MechInput.SlotJustPressed(inputBank, SkillSlot.Special)) RequestSwap(WeaponHand.Left);
        }

        private void TryStart(Bay b)
        {
            // A pending swap is dropped if the bay or the hand machine is gone, instead of
            // retrying forever.
            if (!Active || !b.HasBay) { b.pending = false; return; }
            var handMachine = ctx.HandMachine(b.hand);
            if (handMachine == null) { b.pending = false; return; }
            var priority = AC6MechPriority.Activation(MechAction.WeaponSwap);
            // Stays pending while either machine is busy with something the swap may not
            // interrupt.
            if (IsBusyUninterruptible(b, handMachine, priority)) return;
            // toWeapon2 toggles: weapon 1 in hand swaps to weapon 2 and back.
            if (!handMachine.SetInterruptState(new SwapWeapon { hand = b.hand, toWeapon2 = !b.swapped },
                    priority))
                return;  // retry next fixed update
            b.pending = false;
            b.swapping = true;
            // The lockout counts from the swap's start, not its end.
            b.lockoutUntil = Time.fixedTime + AC6MechStaticValues.weaponBaySwapLockout;
        }

        private bool IsBusyUninterruptible(Bay b, EntityStateMachine handMachine, EntityStates.InterruptPriority swapPriority)
        {
            if (!handMachine.CanInterruptState(swapPriority)) return true;
            // A full-body hand weapon stays pending while the body machine
            // cannot be interrupted.
            var handDef = b.InHand;
            var bodyMachine = ctx.BodyMachine;
            if (handDef != null
                && AC6MechWeapons.bySkillDef.TryGetValue(handDef, out var weapon)
                && weapon.def.fullBody
                && bodyMachine != null && !bodyMachine.IsInMainState()
                && !bodyMachine.CanInterruptState(swapPriority))
                return true;
            return false;
        }

        public void OnSwapStarted(WeaponHand h) { if (Active) B(h).swapping = true; }

        public void OnSwapEnded(WeaponHand h)
        {
            B(h).swapping = false;
            ReconcileFromSync();
        }

        public void ApplySwap(WeaponHand h, bool toWeapon2)
        {
            var b = B(h);
            // Already holding the target weapon is a no-op, so a repeated call cannot exchange the
            // magazines twice.
            if (!Active || !b.HasBay || b.slot == null || b.swapped == toWeapon2) return;
            bool authority = Util.HasEffectiveAuthority(gameObject);
            // Decide the exchange before any override lands: is the slot's
            // current skill the weapon recorded in hand?
            bool owns = b.slot.skillDef == b.InHand;
            int liveStock = b.slot.stock;
            float liveClock = b.slot.rechargeStopwatch;
            if (toWeapon2) b.slot.SetSkillOverride(this, b.def2, GenericSkill.SkillOverridePriority.Replacement);
            else b.slot.UnsetSkillOverride(this, b.def2, GenericSkill.SkillOverridePriority.Replacement);
            b.swapped = toWeapon2;
            // Only the left hand changes its bonus here, since the right hand gives both weapons
            // the same primary bonus.
            if (h == WeaponHand.Left)
                b.slot.SetBonusStockFromBody(b.InHandBonus);
            // MAGAZINE EXCHANGE at every swap edge (both directions), on the authority.
            if (authority && owns)
            {
                b.slot.stock = b.stowedStock;
                b.slot.rechargeStopwatch = b.stowedStopwatch;
                b.stowedStock = liveStock;
                b.stowedStopwatch = liveClock;
            }
            if (sync != null && NetworkServer.active) sync.ServerSet(h, toWeapon2);
            Version++;
        }

        /// <summary>
        /// The constant is passed to MechAnim.ClipLength as the fallback length when the swap clip
        /// is not found.
        /// </summary>
        public float SwapSeconds(WeaponHand h) => MechAnim.ClipLength(ctx.Animator, AC6Names.Clip.Swap(h), 0.26666668f);

        private int StowedMax(Bay b)
        {
            var skill = b.Stowed;
            if (skill == null || b.slot == null) return 0;
            // The item bonus is added unless the skill forbids stock beyond its maximum.
            return skill.GetMaxStock(b.slot) + (skill.dontAllowPastMaxStocks ? 0 : b.StowedBonus);
        }

        // ---- the recharge loads the STOWED magazine ----
        private void TickStowed(Bay b)
        {
            var skill = b.Stowed;
            if (skill == null || b.slot == null) return;
            int max = StowedMax(b);
            // A full magazine is clamped to the maximum and its clock held at zero.
            if (b.stowedStock >= max) { b.stowedStock = max; b.stowedStopwatch = 0f; return; }
            float interval = skill.GetRechargeInterval(b.slot);
            // A skill with no positive recharge interval refills at once.
            if (interval <= 0f) { b.stowedStock = max; b.stowedStopwatch = 0f; return; }
            // Scales like a cooldown: interval 4, scale 0.5, flat reduction 0.5 gives max(0.5,
            // 1.5) = 1.5, capped at 4, plus any temporary penalty.
            float need = Mathf.Min(interval, Mathf.Max(0.5f, interval * b.slot.cooldownScale
                - b.slot.flatCooldownReduction)) + b.slot.temporaryCooldownPenalty;
            b.stowedStopwatch += Time.fixedDeltaTime;
            if (b.stowedStopwatch >= need)
            {
                // Gains the skill's recharge amount per completed interval, never beyond the
                // maximum, and restarts the clock.
                b.stowedStock = Mathf.Min(max, b.stowedStock + skill.GetRechargeStock(b.slot));
                b.stowedStopwatch = 0f;
            }
        }

        // ---- item stock bonuses ----
        private void OnRecalculateStats(CharacterBody cb)
        {
            if (skillLocator != null)
            {
                // Reads the bonus stock the game assigned to each slot during recalculation.
                gamePrimaryBonus = BonusOf(skillLocator.primary);
                gameSecondaryBonus = BonusOf(skillLocator.secondary);
                gameSpecialBonus = BonusOf(skillLocator.special);
            }
            ApplyItemBonuses();
        }

        private static int BonusOf(GenericSkill s) => s == null ? 0 : s.bonusStockFromBody;

        private void ApplyItemBonuses()
        {
            if (!Active || left.slot == null) return;
            // Both right-hand weapons share the primary bonus; the left bay's second weapon takes
            // the special slot's bonus, and gets 0 without a bay.
            right.bonus1 = right.bonus2 = gamePrimaryBonus;
            left.bonus1 = gameSecondaryBonus;
            left.bonus2 = left.HasBay ? gameSpecialBonus : 0;
            // Pushes the bonus of the left weapon currently in hand onto the secondary slot.
            left.slot.SetBonusStockFromBody(left.InHandBonus);
        }
    }
}
