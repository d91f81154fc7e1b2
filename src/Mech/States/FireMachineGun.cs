/*
 * Keeps firing assault rifle rounds on a schedule scaled by attack speed until the right-hand
 * trigger is released. Spread bloom, flash and sound run on every peer, while recoil and the
 * bullet come only from the authority.
 */
using AC6Mod.Core;
using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech.States
{
    // Primary: assault rifle. Auto-fires straight down the aim ray while the right-hand trigger is held.
    public class FireMachineGun : BaseSkillState
    {
        float fireInterval;
        float nextFireTime;

        public override void OnEnter()
        {
            base.OnEnter();
            // Base seconds between rounds; each step divides it by the current attack speed.
            fireInterval = 0.2f;
            // Zero makes the first round fire on the first tick.
            nextFireTime = 0f;
            characterBody.SetAimTimer(3f);
            PlayCrossfade("Right Arm, Override", "FireMG", 0.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterBody.SetAimTimer(3f);

            // A loop rather than a single check, so when the interval is shorter than a tick
            // several rounds go out to catch up. At attack speed 2 a round comes every 0.1s, at
            // ages 0, 0.1, 0.2 and so on.
            while (fixedAge >= nextFireTime)
            {
                FireOneRound();
                // Attack speed is read per round, so a change only affects rounds still to come.
                nextFireTime += fireInterval / attackSpeedStat;
            }

            // Stop once the right-hand trigger is released.
            if (isAuthority && !MechInput.HandDown(inputBank, WeaponHand.Right))
                outer.SetNextStateToMain();
        }

        void FireOneRound()
        {
            // Bloom is added on every peer before the authority builds the bullet.
            characterBody.AddSpreadBloom(AC6MechStaticValues.mgSpreadBloomPerShot);
            EffectManager.SimpleMuzzleFlash(VanillaRefs.PistolMuzzleFlash, gameObject, "MuzzleGun", false);
            Util.PlaySound("Play_commando_M1", gameObject);

            if (isAuthority)
            {
                var aimRay = GetAimRay();
                var recoilValue = AC6MechStaticValues.mgRecoil;
                AddRecoil(recoilValue.x, recoilValue.y, recoilValue.z, recoilValue.w);

                // stopperMask is the bullet mask, so each round stops at its first hit, and the
                // DefaultBullet falloff model applies over distance.
                var bullet = new BulletAttack
                {
                    bulletCount = 1u,
                    aimVector = aimRay.direction,
                    origin = aimRay.origin,
                    damage = AC6MechStaticValues.mgDamageCoefficient * damageStat,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericPrimary,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    maxDistance = AC6MechStaticValues.mgRange,
                    force = AC6MechStaticValues.mgForce,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    minSpread = 0f,
                    maxSpread = AC6MechStaticValues.mgSpread,
                    isCrit = RollCrit(),
                    owner = gameObject,
                    muzzleName = "MuzzleGun",
                    smartCollision = true,
                    procChainMask = default,
                    procCoefficient = AC6MechStaticValues.mgProcCoefficient,
                    radius = AC6MechStaticValues.mgBulletRadius,
                    sniper = false,
                    stopperMask = LayerIndex.CommonMasks.bullet,
                    weapon = null,
                    tracerEffectPrefab = VanillaRefs.TracerGoldGat,
                    spreadPitchScale = 1f,
                    spreadYawScale = 1f,
                    queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                    hitEffectPrefab = VanillaRefs.PistolHitEffect
                };

                bullet.Fire();
            }
        }

        public override void OnExit()
        {
            // Clears the arm layer that OnEnter set.
            PlayCrossfade("Right Arm, Override", "Empty", 0.15f);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => AC6MechPriority.StateMin(MechAction.MachineGun);
    }
}
