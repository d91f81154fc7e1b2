/*
 * Three back-weapon volleys share the IBackWeaponVolley shape: Begin is called once per volley,
 * then FireShot once per shot with a zero-based index. BmlMissileVolley caches its muzzles and
 * targets in Begin, and each FireShot picks a muzzle and a target group from the index.
 * SongbirdVolley keeps no state and resolves its muzzle and aim on every shot. TruenoVolley rolls
 * crit in Begin, so both barrels of one volley share that roll, and then fires hitscan bullets
 * toward SongbirdAim.ReticlePoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    /// <summary>Back-weapon missile volley: homing missiles spread over the acquired targets.</summary>
    public class BmlMissileVolley : IBackWeaponVolley
    {
        const float damageCoefficient = 2.5f;
        const int missileCount = 4;
        const float force = 100f;
        const float searchRange = 150f;
        const float searchAngle = 40f;
        /// <summary>
        /// With missileCount 4 this gives 4 / 2 = 2 target groups at most.
        /// </summary>
        const int missilesPerTarget = 2;
        List<HurtBox> targets;
        Transform[] muzzles;

        /// <summary>
        /// The muzzles and targets are cached here and reused by every FireShot of the volley, so
        /// later missiles keep the targets found at the start. The left flag selects the "L" or "R"
        /// muzzle set.
        /// </summary>
        public void Begin(CharacterBody body, bool left)
        {
            muzzles = GetMuzzles(body, left ? "L" : "R");
            targets = Acquire(body);
        }

        public void FireShot(CharacterBody body, bool left, int index)
        {
            if (AC6MechAssets.missileProjectilePrefab == null) return;
            // An index past the muzzles that were found, or no muzzles at all, falls back to the
            // body's core position.
            var muzzle = muzzles != null && index < muzzles.Length ? muzzles[index] : null;
            var origin = muzzle ? muzzle.position : body.corePosition;
            // Missiles 0,1 chase the first target, missiles 2,3 the second;
            // with fewer targets the groups wrap around.
            HurtBox target = null;
            if (targets != null && targets.Count > 0)
            {
                // The group count is capped by the number of targets. With one target, groups is 1
                // and every missile takes targets[0]. With three targets, groups is 2, so index 3
                // gives group 1 and aims at targets[1].
                int groups = Mathf.Clamp(Mathf.CeilToInt(missileCount / (float)missilesPerTarget), 1, targets.Count);
                int group = index / missilesPerTarget;
                if (group >= groups) group %= groups;
                target = targets[group];
            }
            // Every missile leaves pointing straight up whatever the aim. Crit is rolled per
            // missile, so missiles in one volley can differ, and target stays null when nothing
            // was acquired.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = AC6MechAssets.missileProjectilePrefab,
                position = origin,
                rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward),
                owner = body.gameObject,
                damage = damageCoefficient * body.damage,
                force = force,
                crit = Util.CheckRoll(body.crit, body.master),
                target = target ? target.gameObject : null,
                procChainMask = default,
                damageColorIndex = DamageColorIndex.Default
            });
        }

        /// <summary>
        /// This looks up MuzzleMissile{side}1 to MuzzleMissile{side}4 and skips missing children.
        /// The array can be shorter than missileCount, and it is empty when there is no model or
        /// ChildLocator.
        /// </summary>
        static Transform[] GetMuzzles(CharacterBody body, string side)
        {
            var model = body != null && body.modelLocator != null ? body.modelLocator.modelTransform : null;
            var locator = model ? model.GetComponent<ChildLocator>() : null;
            var muzzles = new List<Transform>();
            if (locator != null)
                for (int i = 1; i <= missileCount; i++)
                {
                    var child = locator.FindChild($"MuzzleMissile{side}{i}");
                    if (child) muzzles.Add(child);
                }
            // Launch order is spatial: innermost muzzle (smallest local x) first.
            if (model != null)
                muzzles = muzzles.OrderBy(t => Mathf.Abs(model.InverseTransformPoint(t.position).x)).ToList();
            return muzzles.ToArray();
        }

        /// <summary>
        /// The search runs from the aim ray, or from the core position facing forward without an
        /// input bank. It finds enemies of the body's team within 150 units and 40 degrees that are
        /// in line of sight, nearest and most central first.
        /// </summary>
        internal static List<HurtBox> Acquire(CharacterBody body)
        {
            var found = new List<HurtBox>();
            var ray = body.inputBank ? body.inputBank.GetAimRay() : new Ray(body.corePosition, body.transform.forward);
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                filterByLoS = true,
                searchOrigin = ray.origin,
                searchDirection = ray.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = searchRange,
                maxAngleFilter = searchAngle
            };
            search.RefreshCandidates();
            // A body with several hurtboxes is counted once, by its HealthComponent, and dead ones
            // are dropped. The list can be empty.
            var seen = new HashSet<HealthComponent>();
            foreach (var hurtBox in search.GetResults())
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive
                    && seen.Add(hurtBox.healthComponent))
                    found.Add(hurtBox);
            return found;
        }
    }

    /// <summary>Back-weapon volley: projectiles fired from the front muzzles toward the reticle.</summary>
    public class SongbirdVolley : IBackWeaponVolley
    {
        const float damageCoefficient = 6f;

        /// <summary>
        /// There is nothing to prepare, because each shot looks up its own muzzle.
        /// </summary>
        public void Begin(CharacterBody body, bool left) { }

        public void FireShot(CharacterBody body, bool left, int index)
        {
            if (AC6MechAssets.songbirdProjectilePrefab == null) return;
            // The zero-based index maps to one-based names, so index 0 on the left is
            // "SongbirdL_Front1".
            string muzzle = $"Songbird{(left ? "L" : "R")}_Front{index + 1}";
            var model = body != null && body.modelLocator != null ? body.modelLocator.modelTransform : null;
            var locator = model ? model.GetComponent<ChildLocator>() : null;
            var t = locator ? locator.FindChild(muzzle) : null;
            var origin = t ? t.position : body.corePosition;
            var dir = SongbirdAim.ReticlePoint(body) - origin;
            // When the muzzle sits almost on the reticle point the direction is near zero. The
            // fallback keeps LookRotation from getting a zero vector.
            if (dir.sqrMagnitude < 0.0001f)
                dir = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = AC6MechAssets.songbirdProjectilePrefab,
                position = origin,
                rotation = Quaternion.LookRotation(dir.normalized),
                owner = body.gameObject,
                damage = damageCoefficient * body.damage,
                force = 0f,
                crit = Util.CheckRoll(body.crit, body.master),
                procChainMask = default,
                damageColorIndex = DamageColorIndex.Default
            });
        }
    }

    /// <summary>Back-weapon volley: outer and inner barrel hitscan shots aimed at the reticle.</summary>
    public class TruenoVolley : IBackWeaponVolley
    {
        bool crit;

        /// <summary>
        /// Crit is rolled once here, so the outer and inner shots of a volley always agree on it.
        /// </summary>
        public void Begin(CharacterBody body, bool left)
        {
            crit = Util.CheckRoll(body.crit, body.master);
        }

        public void FireShot(CharacterBody body, bool left, int index)
        {
            // Outer barrel first, then inner.
            string muzzle = "MuzzleTrueno" + (left ? "L" : "R") + (index == 0 ? "_Outer" : "_Inner");
            var model = body != null && body.modelLocator != null ? body.modelLocator.modelTransform : null;
            var locator = model ? model.GetComponent<ChildLocator>() : null;
            var t = locator ? locator.FindChild(muzzle) : null;
            var origin = t ? t.position : body.corePosition;
            var dir = SongbirdAim.ReticlePoint(body) - origin;
            if (dir.sqrMagnitude < 0.0001f) dir = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            // This reuses FireCurtis's charged muzzle flash, tracer and hit effects.
            EffectManager.SimpleMuzzleFlash(AC6Mod.Survivors.AC6Mech.SkillStates.FireCurtis.ChargedMuzzle,
                body.gameObject, muzzle, true);
            // The shot is a 0.5-radius hitscan with no spread and no falloff at 8× body damage and
            // proc 2. It is stopped by world geometry up to the configured Trueno range.
            new BulletAttack
            {
                owner = body.gameObject,
                weapon = body.gameObject,
                origin = origin,
                aimVector = dir.normalized,
                muzzleName = muzzle,
                damage = 8f * body.damage,
                procCoefficient = 2f,
                isCrit = crit,
                force = AC6MechStaticValues.truenoForce,
                falloffModel = BulletAttack.FalloffModel.None,
                maxDistance = AC6MechStaticValues.truenoRange,
                stopperMask = LayerIndex.world.mask,
                hitMask = LayerIndex.CommonMasks.bullet,
                radius = 0.5f,
                smartCollision = true,
                minSpread = 0f,
                maxSpread = 0f,
                damageType = DamageTypeCombo.GenericSpecial,
                tracerEffectPrefab = AC6Mod.Survivors.AC6Mech.SkillStates.FireCurtis.ChargedTracer,
                hitEffectPrefab = AC6Mod.Survivors.AC6Mech.SkillStates.FireCurtis.ChargedHit
            }.Fire();
        }
    }
}
