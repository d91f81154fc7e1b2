/*
 * Fires one stun projectile after a fixed delay and leaves after a fixed duration; neither time
 * scales with attack speed. The flash and sound play on every peer, while only the authority
 * spawns the projectile, and only when its prefab is loaded.
 */
using AC6Mod.Core;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace AC6Mod.Mech.States
{
    // Therapist: fires a single stunning projectile from the weapon muzzle
    // toward the aim point.
    public class FireTherapist : FireWeaponBase
    {
        bool fired;

        protected override WeaponModel Weapon => AC6Names.Weapons.Therapist;

        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetAimTimer(3f);
            PlayCrossfade(ArmLayer, "FireMG", 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!fired && fixedAge >= AC6MechStaticValues.therapistFireDelay)
            {
                // Set before Fire so the projectile is fired only once per state.
                fired = true;
                Fire();
            }
            if (fixedAge >= AC6MechStaticValues.therapistDuration && isAuthority)
                outer.SetNextStateToMain();
        }

        void Fire()
        {
            EffectManager.SimpleMuzzleFlash(VanillaRefs.PistolMuzzleFlash, gameObject, MuzzleName, false);
            Util.PlaySound("Play_commando_M2_grenade_throw", gameObject);

            if (!isAuthority || AC6MechAssets.therapistProjectilePrefab == null) return;

            // Launches from the muzzle child, or from the aim origin when it is missing, and turns
            // using MechAim.DirectionFrom from that origin rather than the raw aim direction.
            var muzzle = FindModelChild(MuzzleName);
            var origin = muzzle ? muzzle.position : GetAimRay().origin;
            AddRecoil(AC6MechStaticValues.therapistRecoil);

            // The hand's damage type is combined with Stun1s, so hits also stun.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = AC6MechAssets.therapistProjectilePrefab,
                position = origin,
                rotation = Quaternion.LookRotation(MechAim.DirectionFrom(characterBody, origin)),
                owner = gameObject,
                damage = AC6MechStaticValues.therapistDamageCoefficient * damageStat,
                force = AC6MechStaticValues.therapistForce,
                crit = RollCrit(),
                damageColorIndex = DamageColorIndex.Default,
                damageTypeOverride = HandDamageType | DamageType.Stun1s
            });
        }

        public override void OnExit()
        {
            PlayCrossfade(ArmLayer, "Empty", 0.1f);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => AC6MechPriority.StateMin(MechAction.Therapist);
    }
}
