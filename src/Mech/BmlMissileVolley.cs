/*
 * Fires a hand's missile launcher shots, one missile per shot. Begin must run before FireShot,
 * because it caches this hand's muzzles and the shared locks that FireShot reads. Each shot
 * records itself in the body's MissileBudget and then picks its muzzle by index and its lock
 * round-robin. If Begin hasn't run, a shot leaves from the body's core with no target.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using AC6Mod;

namespace AC6Mod.Mech
{
    /// <summary>
    /// The standalone BML's volley: missiles from this hand's four launchers,
    /// two per shared lock.
    /// </summary>
    public class BmlMissileVolley : IBackWeaponVolley
    {
        // Four launchers per hand, two per lock.
        public static int LockTargets => MissileTargeting.LockCount(AC6MechStaticValues.missilesPerLauncher, AC6MechStaticValues.missilesPerTarget);
        /// <summary>
        /// Locks shared by the whole volley, refreshed once per Begin rather than per shot.
        /// </summary>
        List<HurtBox> targets;
        Transform[] muzzles;     // resolved off `left` in Begin()

        public void Begin(CharacterBody body, bool left, List<HurtBox> lockedTargets)
        {
            muzzles = GetMuzzles(body, left ? WeaponHand.Left : WeaponHand.Right);
            // A null list re-acquires, but an empty list stays empty, so every missile then flies
            // untracked.
            targets = MissileTargeting.Refresh(body, lockedTargets, LockTargets);
        }

        public void FireShot(CharacterBody body, bool left, int index)
        {
            // With no prefab the shot returns before recording, so the budget only counts missiles
            // that spawn.
            if (AC6MechAssets.missileProjectilePrefab == null) return;
            var ctx = MechContext.Of(body);
            if (ctx != null) ctx.Missiles.Record(1);   // the missile budget sees every launcher shot

            // Indices past the muzzles actually found fall back to the core position.
            Transform muzzle = muzzles != null && index < muzzles.Length ? muzzles[index] : null;
            Vector3 origin = muzzle ? muzzle.position : body.corePosition;
            // With missilesPerTarget 2, shots 0 and 1 track lock 0 and shots 2 and 3 track lock 1.
            // The modulo wraps, so a single lock takes all four.
            var target = MissileTargeting.TargetFor(targets, index,
                perTarget: AC6MechStaticValues.missilesPerTarget);           // two launchers (one hand) per lock

            var pm = ProjectileManager.instance;
            var info = new FireProjectileInfo {
                projectilePrefab = AC6MechAssets.missileProjectilePrefab,
                position = origin,
                rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward),
                owner = body.gameObject,
                damage = AC6MechStaticValues.missileDamageCoefficient * body.damage,
                force = AC6MechStaticValues.missileForce,
                crit = Util.CheckRoll(body.crit, body.master),
                target = target ? target.gameObject : null,
                procChainMask = default,
                damageColorIndex = DamageColorIndex.Default,
                damageTypeOverride = DamageTypeCombo.GenericSpecial,
            };
            pm.FireProjectile(info);
        }

        /// <summary>This hand's missile muzzles 1-4 that exist on the model,
        /// sorted inner → outer.</summary>
        static Transform[] GetMuzzles(CharacterBody body, WeaponHand side)
        {
            var ctx = MechContext.Of(body);
            var cl = ctx != null ? ctx.ChildLocator : null;
            var named = new System.Collections.Generic.List<Transform>();
            if (cl != null) {
                // Muzzles missing from the model are skipped, so the array can be shorter than
                // four and later indices shift down.
                for (int i = 1; i <= 4; i++) {
                    var exact = cl.FindChild(AC6Names.Child.MissileMuzzle(side, i));
                    if (exact) named.Add(exact);
                }
            }
            var muzzles = named.ToArray();
            if (ctx != null && ctx.Model != null) SortInnerToOuter(muzzles, ctx.Model);
            return muzzles;
        }

        static void SortInnerToOuter(Transform[] muzzles, Transform model)
        {
            var offsets = new float[muzzles.Length];
            for (int i = 0; i < muzzles.Length; i++)
                offsets[i] = Mathf.Abs(model.InverseTransformPoint(muzzles[i].position).x);
            // Insertion sort with a strict > comparison, so muzzles at equal offsets keep their
            // name order. For example, offsets 0.6, 0.2, 0.4 become 0.2, 0.4, 0.6.
            for (int i = 1; i < muzzles.Length; i++) {
                var transform = muzzles[i];
                float offset = offsets[i];
                int j = i - 1;
                while (j >= 0 && offsets[j] > offset) {
                    muzzles[j + 1] = muzzles[j];
                    offsets[j + 1] = offsets[j];
                    j--;
                }
                muzzles[j + 1] = transform;
                offsets[j + 1] = offset;
            }
        }
    }
}
