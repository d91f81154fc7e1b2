/*
 * Fires one homing missile salvo a set time after entry, then leaves a little later. The launcher
 * clip and sounds play on every peer. Only the authority refreshes the locked targets, records the
 * salvo and spawns the missiles. Missile i starts at its own muzzle, aimed at the reticle point,
 * and is given a target picked from the refreshed list by its index and the missiles-per-target
 * count.
 */
using System.Collections.Generic;
using AC6Mod.Core;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace AC6Mod.Mech.States
{
    // Missile launcher. Fires one missile per muzzle, each homing on one of the
    // locked targets that are still valid.
    public class FireHML : FireWeaponBase, IMissileTargetReceiver
    {
        bool fired;

        /// <summary>
        /// Number of distinct targets one salvo can hold, derived from the missile count and how
        /// many missiles share each target.
        /// </summary>
        public static int LockTargets => MissileTargeting.LockCount(AC6MechStaticValues.hmlMissileCount, AC6MechStaticValues.hmlMissilesPerTarget);

        // Handed over by SkillDef activation before OnEnter runs.
        public List<HurtBox> LockedTargets { private get; set; }

        protected override WeaponModel Weapon => AC6Names.Weapons.Hml;

        static float LaunchTime => 0.1f;
        static float ReleaseTime => 0.26666668f;

        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetAimTimer(3f);
            PlayCrossfade(ArmLayer, "FireMG", 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!fired && fixedAge >= LaunchTime)
            {
                fired = true;
                this.PlayAnimation(AC6Names.Layer.HmlLauncher(Hand), "Fire");
                Util.PlaySound("Play_AC6Missile", gameObject);
                WwiseNode.Play(0u, gameObject);
                // Only the authority spawns the missiles.
                if (isAuthority) FireMissiles();
            }
            // Exit depends only on age; since LaunchTime is below ReleaseTime and the launch check
            // runs first, the salvo has always gone out before the exit.
            if (fixedAge >= ReleaseTime && isAuthority)
                outer.SetNextStateToMain();
        }

        void FireMissiles()
        {
            // A missing prefab skips the whole salvo, including the record in the context.
            if (AC6MechAssets.hmlProjectilePrefab == null) return;
            // Drops locks that are no longer valid, capped at LockTargets.
            var targets = MissileTargeting.Refresh(characterBody, LockedTargets, LockTargets);
            var reticlePoint = MechAim.ReticlePoint(characterBody);

            // One roll is shared by the whole salvo, so all missiles either
            // crit or none do.
            bool crit = RollCrit();
            int missiles = AC6MechStaticValues.hmlMissileCount;

            var context = MechContext.Of(characterBody);
            if (context != null) context.Missiles.Record(missiles);

            for (int i = 0; i < missiles; i++)
            {
                // Each missile launches from its own muzzle toward the reticle point.
                var muzzle = FindModelChild(Weapon.Muzzle(Hand, i + 1));
                var origin = muzzle ? muzzle.position : GetAimRay().origin;
                var toReticle = reticlePoint - origin;
                // When the origin sits on the reticle point the difference is near zero and gives
                // LookRotation no usable direction, so the aim direction is used instead.
                if (toReticle.sqrMagnitude < 1E-4f) toReticle = GetAimRay().direction;
                // A null target still launches the missile, only without a homing target.
                var target = MissileTargeting.TargetFor(targets, i, AC6MechStaticValues.hmlMissilesPerTarget);

                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = AC6MechAssets.hmlProjectilePrefab,
                    position = origin,
                    rotation = Quaternion.LookRotation(toReticle.normalized),
                    owner = gameObject,
                    damage = AC6MechStaticValues.hmlDamageCoefficient * damageStat,
                    force = AC6MechStaticValues.hmlForce,
                    crit = crit,
                    target = target ? target.gameObject : null,
                    damageColorIndex = DamageColorIndex.Default,
                    damageTypeOverride = HandDamageType
                });
            }
        }

        public override void OnExit()
        {
            PlayCrossfade(ArmLayer, "Empty", 0.1f);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => AC6MechPriority.StateMin(MechAction.HML);
    }
}
