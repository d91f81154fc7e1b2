/*
 * Fires one shotgun blast partway through a duration that shrinks with attack speed, then leaves
 * when the duration ends. The flash and sound play on every peer, while recoil, spread bloom and
 * the pellets come only from the authority.
 */
using AC6Mod.Core;
using EntityStates;
using RoR2;

namespace AC6Mod.Mech.States
{
    // Sweet Sixteen shotgun: a single hitscan blast of 13 pellets in a wide
    // spread, fired straight down the aim ray.
    public class FireShotgun : FireWeaponBase
    {
        float duration;
        bool fired;

        protected override WeaponModel Weapon => AC6Names.Weapons.SweetSixteen;

        public override void OnEnter()
        {
            base.OnEnter();
            // With a base of 1s and attack speed 2 the duration is 0.5s; with a fire fraction of
            // 0.5 the blast then goes out at 0.25s.
            duration = AC6MechStaticValues.sweetSixteenDuration / attackSpeedStat;
            characterBody.SetAimTimer(3f);
            PlayCrossfade(ArmLayer, "FireMG", 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!fired && fixedAge >= duration * AC6MechStaticValues.sweetSixteenFireFraction)
            {
                // Set before Fire so the blast happens once even though later ticks still pass the
                // age check.
                fired = true;
                Fire();
            }
            // Only the authority ends the state; other peers follow its transition.
            if (fixedAge >= duration && isAuthority)
                outer.SetNextStateToMain();
        }

        void Fire()
        {
            EffectManager.SimpleMuzzleFlash(VanillaRefs.PistolMuzzleFlash,
                gameObject, MuzzleName, false);
            Util.PlaySound("Play_AC6SweetSixteen", gameObject);

            // Effects play everywhere; only the authority fires the pellets.
            if (!isAuthority) return;

            var aimRay = GetAimRay();
            AddRecoil(AC6MechStaticValues.sweetSixteenRecoil);
            characterBody.AddSpreadBloom(AC6MechStaticValues.sweetSixteenSpreadBloom);

            // One BulletAttack carries every pellet, so the single crit roll and the damage value
            // apply to each pellet alike, and Buckshot falloff lowers damage with range.
            new BulletAttack
            {
                bulletCount = AC6MechStaticValues.sweetSixteenPelletCount,
                aimVector = aimRay.direction,
                origin = aimRay.origin,
                damage = 0.9230769f * damageStat,
                damageColorIndex = DamageColorIndex.Default,
                damageType = HandDamageType,
                falloffModel = BulletAttack.FalloffModel.Buckshot,
                maxDistance = AC6MechStaticValues.sweetSixteenRange,
                force = AC6MechStaticValues.sweetSixteenForce,
                hitMask = LayerIndex.CommonMasks.bullet,
                minSpread = 0f,
                maxSpread = AC6MechStaticValues.sweetSixteenSpreadDegrees,
                isCrit = RollCrit(),
                owner = gameObject,
                muzzleName = MuzzleName,
                smartCollision = true,
                procCoefficient = AC6MechStaticValues.sweetSixteenProcCoefficient,
                radius = AC6MechStaticValues.sweetSixteenPelletRadius,
                spreadPitchScale = 1f,
                spreadYawScale = 1f,
                tracerEffectPrefab = VanillaRefs.TracerGoldGat,
                hitEffectPrefab = VanillaRefs.PistolHitEffect
            }.Fire();
        }

        public override void OnExit()
        {
            // Clears the arm layer set in OnEnter.
            PlayCrossfade(ArmLayer, "Empty", 0.1f);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => AC6MechPriority.StateMin(MechAction.Shotgun);
    }
}
