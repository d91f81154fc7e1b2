/*
 * Runs one Curtis rifle shot as a state, in one of two modes picked by the charged flag. A normal
 * shot fires after a fixed delay and leaves after a recovery time, both measured in state age. A
 * charged shot books a slot in the body's shared Curtis queue and waits for it in world fixed
 * time. Then it plays the clip, extends the back weapons, holds the movement lock and fires
 * partway through the clip. The authority books the slot and sends its offset from now, and other
 * peers rebuild the same start time from that offset.
 */
using AC6Mod.Core;
using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech.States
{
    // Curtis rifle. Normal fire is a single straight hitscan shot. Charged fire
    // waits for its turn in the shot queue, plays the fire clip and fires a wide
    // hitscan ray 0.333s after the clip begins.
    public class FireCurtisShot : FireWeaponBase
    {
        /// <summary>
        /// Set before entry and sent with the state, so every peer runs the same mode; it also
        /// chooses the interrupt priority.
        /// </summary>
        public bool charged;

        /// <summary>
        /// Seconds from entry to the booked slot, written on the authority in OnEnter and read by
        /// other peers after deserialization.
        /// </summary>
        float startOffset;
        bool fired;
        float recoverUntil;
        // --- charged fire ---
        bool animStarted;
        /// <summary>
        /// Charged timings are absolute Time.fixedTime values rather than state age, because the
        /// start can lie well past entry when earlier shots are still queued.
        /// </summary>
        float animStartTime;
        float animEndTime;
        float chargedFireTime;
        bool locked;
        MechContext ctx;
        CurtisFireQueue queue;
        MechMovementLock moveLock;

        protected override WeaponModel Weapon => AC6Names.Weapons.Curtis;

        public override void OnEnter()
        {
            base.OnEnter();
            // Refreshed again every tick in FixedUpdate so the aim stays held for the whole state.
            characterBody.SetAimTimer(2f);
            if (!charged) return;

            PlayCrossfade(ArmLayer, "Empty", 0.05f);
            var fireDur = GetFireAnimDuration();
            ctx = MechContext.Of(gameObject);
            queue = ctx != null ? ctx.CurtisQueue : null;
            if (isAuthority)
            {
                // With no queue the shot starts at once, so the offset sent to other peers is
                // zero.
                animStartTime = queue != null ? queue.Reserve(fireDur) : Time.fixedTime;
                startOffset = animStartTime - Time.fixedTime;
            }
            else
            {
                // Rebuilds the start on this peer's own clock from the received offset and books
                // the same span in the local queue, so later shots line up behind it.
                animStartTime = Time.fixedTime + startOffset;
                if (queue != null) queue.ReserveAt(animStartTime, fireDur);
            }

            animEndTime = animStartTime + fireDur;
            chargedFireTime = animStartTime + AC6MechStaticValues.curtisChargedFireDelay;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterBody.SetAimTimer(2f);

            if (!charged)
            {
                // fired stays true after the shot, so later ticks only wait out the recovery.
                if (!fired)
                {
                    if (fixedAge >= AC6MechStaticValues.curtisNormalFireDelay)
                    {
                        FireShot();
                        // Recovery counts from the tick the shot fired, not from entry.
                        recoverUntil = fixedAge + AC6MechStaticValues.curtisNormalRecovery;
                    }
                }
                else if (fixedAge >= recoverUntil && isAuthority)
                {
                    // Only the authority ends the state; other peers follow its transition.
                    outer.SetNextStateToMain();
                }
                return;
            }

            // --- charged fire ---
            if (!animStarted)
            {
                if (Time.fixedTime >= animStartTime)
                {
                    animStarted = true;
                    PlayCrossfade("Curtis Fire, Override", AC6Names.State.FireCurtis(Hand), 0.1f);
                    // Deploy the back weapons for the charged shot.
                    if (ctx != null && ctx.BackWeapons != null) ctx.BackWeapons.ForceExtend();
                    // The lock is taken only on the authority and only when a motor exists; locked
                    // records that Begin ran, so OnExit calls End only in that case.
                    if (isAuthority && characterMotor != null && ctx != null && ctx.MoveLock != null)
                    {
                        moveLock = ctx.MoveLock;
                        moveLock.Begin(this, 0.26666668f);
                        locked = true;
                    }
                }
                // The tick that starts the clip returns here, so the fire and end checks first run
                // on the next tick.
                return;
            }

            // Ticked every frame after the clip starts, with the same owner that was passed to
            // Begin.
            if (isAuthority && characterMotor != null && moveLock != null) moveLock.Tick(this);

            // The fire check runs before the end check, so a shot due on the same tick as the clip
            // end still goes out before the exit.
            if (!fired && Time.fixedTime >= chargedFireTime)
                FireShot();

            if (Time.fixedTime >= animEndTime && isAuthority)
                outer.SetNextStateToMain();
        }

        // The fire clip plays at half speed, so the queue is sized to twice the
        // clip length, with a fixed duration when the clip can't be found.
        float GetFireAnimDuration()
        {
            // -1 marks a missing clip; any found length, even zero, is divided by the clip speed
            // instead of using the fallback.
            var len = MechAnim.ClipLength(GetModelAnimator(), AC6Names.Clip.CurtisFireFor(Hand), -1f);
            return len >= 0f ? len / AC6Names.CurtisFireClipSpeed : AC6MechStaticValues.curtisFallbackFireAnimDuration;
        }

        void FireShot()
        {
            // Set first so the shot happens once per state; the flash and sound play on every
            // peer, while stock, recoil and the bullet come only from the authority.
            fired = true;
            EffectManager.SimpleMuzzleFlash(charged ? VanillaRefs.RebarMuzzleFlash : VanillaRefs.PistolMuzzleFlash,
                gameObject, MuzzleName, false);
            Util.PlaySound(charged ? "Play_AC6CurtisChargedShot" : "Play_commando_M1", gameObject);
            if (!isAuthority) return;
            if (activatorSkillSlot != null) activatorSkillSlot.DeductStock(charged ? AC6MechStaticValues.curtisChargedStockCost : AC6MechStaticValues.curtisNormalStockCost);

            var aimRay = GetAimRay();
            AddRecoil(charged ? AC6MechStaticValues.curtisChargedRecoil : AC6MechStaticValues.curtisNormalRecoil);

            // Spread is zero in both modes, so the ray follows the aim exactly; the modes differ
            // only in damage, force, proc, radius and effects.
            var bullet = new BulletAttack
            {
                bulletCount = 1u,
                aimVector = aimRay.direction,
                origin = aimRay.origin,
                damage = (charged ? AC6MechStaticValues.curtisChargedDamageCoefficient : AC6MechStaticValues.curtisNormalDamageCoefficient) * damageStat,
                damageColorIndex = DamageColorIndex.Default,
                damageType = HandDamageType,
                falloffModel = BulletAttack.FalloffModel.None,
                maxDistance = AC6MechStaticValues.curtisRange,
                force = charged ? AC6MechStaticValues.curtisChargedForce : AC6MechStaticValues.curtisNormalForce,
                hitMask = LayerIndex.CommonMasks.bullet,
                minSpread = 0f,
                maxSpread = 0f,
                isCrit = RollCrit(),
                owner = gameObject,
                muzzleName = MuzzleName,
                smartCollision = true,
                procCoefficient = charged ? AC6MechStaticValues.curtisChargedProcCoefficient : AC6MechStaticValues.curtisNormalProcCoefficient,
                radius = charged ? AC6MechStaticValues.curtisChargedBulletRadius : AC6MechStaticValues.curtisNormalBulletRadius,
                tracerEffectPrefab = charged ? VanillaRefs.RebarTracer : VanillaRefs.TracerGoldGat,
                hitEffectPrefab = charged ? VanillaRefs.RebarImpact : VanillaRefs.PistolHitEffect
            };
            if (charged)
            {
                // The charged ray pierces enemies; only world geometry stops it.
                bullet.stopperMask = LayerIndex.world.mask;
            }
            else
            {
                // The normal bullet falls off past 40m.
                bullet.modifyOutgoingDamageCallback = ApplyNormalFalloff;
            }
            bullet.Fire();
        }

        static void ApplyNormalFalloff(BulletAttack bulletAttack, ref BulletAttack.BulletHit hitInfo, DamageInfo damageInfo)
        {
            // InverseLerp clamps to 0..1, so hits before the start keep full damage and hits past
            // the end get the minimum multiplier. A hit halfway between start and end gives
            // falloff 0.5, and with a minimum of 0.5 the multiplier is 0.75.
            float falloff = Mathf.InverseLerp(AC6MechStaticValues.curtisNormalFalloffStart, AC6MechStaticValues.curtisNormalFalloffEnd, hitInfo.distance);
            float mult = Mathf.Lerp(1f, AC6MechStaticValues.curtisNormalFalloffMinDamage, falloff);
            damageInfo.damage *= mult;
            // Force is scaled by the same multiplier, so far hits also push less.
            damageInfo.force *= mult;
        }

        public override void OnExit()
        {
            if (locked && moveLock != null)
            {
                moveLock.End(this);
                locked = false;
            }
            // The arm layer is cleared in both modes; only the fire layer depends on the queue.
            PlayCrossfade(ArmLayer, "Empty", 0.1f);
            // A charged shot queued after this one keeps the fire layer.
            if (!charged || queue == null || !queue.HasShotAfter(animEndTime))
                PlayCrossfade("Curtis Fire, Override", "Empty", 0.1f);
            base.OnExit();
        }

        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            // Field order must match OnDeserialize: charged, then startOffset.
            base.OnSerialize(writer);
            writer.Write(charged);
            writer.Write(startOffset);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charged = reader.ReadBoolean();
            startOffset = reader.ReadSingle();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => AC6MechPriority.StateMin(charged ? MechAction.CurtisCharged : MechAction.CurtisUncharged);
    }
}
