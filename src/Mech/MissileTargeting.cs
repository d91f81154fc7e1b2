using System.Collections.Generic;
using UnityEngine;
using RoR2;
using RoR2.Orbs;
using AC6Mod;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Sight-line target acquisition for missile salvos, shared by the
    /// missile-launcher backweapon launches, the <see cref="AutoMissileController"/>
    /// dot preview, and the standalone BML volley: one BullseyeSearch per
    /// salvo along the actual aim ray. <see cref="LockCount"/> picks how many
    /// boxes to lock and <see cref="TargetFor"/> spreads the fires round-robin
    /// over them.
    /// </summary>
    public static class MissileTargeting
    {
        /// <summary>Every live, sight-lined enemy hurtbox within 150m and 40°
        /// of the aim ray (not the body's forward), one per health component,
        /// in the search's distance-and-angle order.</summary>
        public static List<HurtBox> Acquire(CharacterBody body) {
            var targets = new List<HurtBox>();
            // An empty list, never null, when there is no body or team.
            if (body == null || body.teamComponent == null) return targets;

            var ray = body.inputBank ? body.inputBank.GetAimRay()
                : new Ray(body.corePosition, body.transform.forward);
            var search = new BullseyeSearch {
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                filterByLoS = true,
                searchOrigin = ray.origin,
                searchDirection = ray.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = AC6MechStaticValues.missileSearchRange,
                maxAngleFilter = AC6MechStaticValues.missileSearchAngle,
            };
            search.RefreshCandidates();

            // Dedup by health component: the search can surface two hurtboxes
            // on the same target, which would consume two round-robin boxes.
            var seen = new HashSet<HealthComponent>();
            foreach (var hurtBox in search.GetResults())
                if (IsAlive(hurtBox) && seen.Add(hurtBox.healthComponent))
                    targets.Add(hurtBox);
            return targets;            // acquisition order
        }

        /// <summary>Up to `lockCount` targets (at least one) — the same
        /// acquisition, truncated.</summary>
        public static List<HurtBox> Lock(CharacterBody body, int lockCount) {
            var targets = Acquire(body);
            // Lock counts of zero or below still keep one target.
            int limit = Mathf.Clamp(lockCount, 1, int.MaxValue);
            if (targets.Count > limit) targets.RemoveRange(limit, targets.Count - limit);
            return targets;
        }

        /// <summary>How many boxes a fan locks — one per `perTarget` missiles,
        /// never fewer than one. The BML passes 2 since two launchers share a
        /// lock.</summary>
        public static int LockCount(int missiles, int perTarget) =>
            Mathf.Max(1, Mathf.CeilToInt(missiles / (float)Mathf.Max(1, perTarget)));

        /// <summary>Launch #`index` tracks locks round-robin, `perTarget`
        /// launches per target.</summary>
        public static HurtBox TargetFor(List<HurtBox> locked, int index, int perTarget) {
            if (locked == null || locked.Count == 0) return null;
            // Wraps past the last lock; with locks A,B and perTarget 2, indices 0-5 go
            // A,A,B,B,A,A.
            return locked[(index / Mathf.Max(1, perTarget)) % locked.Count];
        }

        /// <summary>
        /// A salvo's shared locks as they stand at fire time: dead boxes drop
        /// and the fan re-acquires when there were none or none survive.
        /// </summary>
        public static List<HurtBox> Refresh(CharacterBody body, List<HurtBox> locked, int lockCount) {
            if (locked == null) return Lock(body, lockCount);
            // An empty, non-null list stays empty: a volley begun with no locks is not
            // re-acquired.
            if (locked.Count == 0) return locked;
            var alive = locked.FindAll(IsAlive);
            return alive.Count > 0 ? alive : Lock(body, lockCount);
        }

        /// <summary>A locked box the missile should still track: the hurtbox
        /// and its health component still exist, and it is alive.</summary>
        public static bool IsAlive(HurtBox hb) =>
            hb && hb.healthComponent && hb.healthComponent.alive;
    }
}
