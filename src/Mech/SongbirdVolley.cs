using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using AC6Mod;

namespace AC6Mod.Mech
{
    /// <summary>
    /// The standalone BSG's volley: one round per shot out of this hand's
    /// barrels, aimed at the reticle. Spawns through ProjectileManager directly.
    /// </summary>
    public class SongbirdVolley : IBackWeaponVolley
    {
        // No locks: every round flies at the reticle.
        public void Begin(CharacterBody body, bool left, List<HurtBox> lockedTargets) { }

        public void FireShot(CharacterBody body, bool left, int index) {
            // With no prefab loaded, the shot is skipped silently and nothing is recorded.
            if (AC6MechAssets.songbirdProjectilePrefab == null) return;
            var ctx = MechContext.Of(body);
            var cl = ctx != null ? ctx.ChildLocator : null;
            // The round leaves at its own barrel (index 0-3 ↔ barrel 1-4).
            var barrel = cl ? cl.FindChild(AC6Names.Child.SongbirdBarrel(
                left ? WeaponHand.Left : WeaponHand.Right, index + 1))
                : null;
            // A missing barrel fires from the body's core position but still aims at the reticle.
            Vector3 origin = barrel ? barrel.position : body.corePosition;

            var pm = ProjectileManager.instance;
            pm.FireProjectile(new FireProjectileInfo {
                projectilePrefab = AC6MechAssets.songbirdProjectilePrefab,
                position = origin,
                // Aim at the reticle, not the gun's own bearing.
                rotation = Quaternion.LookRotation(MechAim.DirectionFrom(body, origin)),
                owner = body.gameObject,
                damage = AC6MechStaticValues.songbirdDamageCoefficient * body.damage,
                force = 0f,
                crit = Util.CheckRoll(body.crit, body.master),
                procChainMask = default,
                damageColorIndex = DamageColorIndex.Default,
                damageTypeOverride = DamageTypeCombo.GenericSpecial,
            });
        }
    }
}
