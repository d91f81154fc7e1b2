using UnityEngine;
using RoR2;
using AC6Mod;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Where the player is actually aiming: the reticle, not a straight line
    /// through the mech.
    /// </summary>
    public static class MechAim
    {
        /// <summary>How far the reticle's ray reaches.</summary>
        public const float MaxDistance = 1000f;

        /// <summary>
        /// Shared growable buffer, used from the main thread only.
        /// </summary>
        static RaycastHit[] hits = new RaycastHit[64];

        /// <summary>
        /// Where the aim ray actually lands — the nearest world surface or
        /// hurtbox (other than our own) along it, or a point
        /// <see cref="MaxDistance"/> down it when nothing is there.
        /// </summary>
        public static Vector3 ReticlePoint(CharacterBody body) {
            var ray = body.inputBank ? body.inputBank.GetAimRay()
                : new Ray(body.corePosition, body.transform.forward);
            var layers = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
            int count = Physics.RaycastNonAlloc(ray, hits, MaxDistance,
                layers, QueryTriggerInteraction.Ignore);
            // A full buffer may have dropped hits, so the cast is repeated with double the size
            // until it is no longer full.
            while (count == hits.Length) {
                hits = new RaycastHit[hits.Length * 2];          // never silently undercount
                count = Physics.RaycastNonAlloc(ray, hits, MaxDistance,
                    layers, QueryTriggerInteraction.Ignore);
            }

            var self = body.healthComponent;
            float best = MaxDistance;
            for (int i = 0; i < count; i++) {
                // Only hurtboxes of our own health component are skipped; every other collider can
                // be the nearest hit.
                if (hits[i].collider.GetComponent<HurtBox>() is HurtBox hurtBox
                    && hurtBox.healthComponent != null
                    && hurtBox.healthComponent == self) continue;   // never our own hurtboxes
                if (hits[i].distance < best) best = hits[i].distance;
            }
            return ray.GetPoint(best);
        }

        /// <summary>The shot direction from `from` to the reticle; degenerates
        /// (reticle practically on `from`) fall back to where the body is
        /// actually looking.</summary>
        public static Vector3 DirectionFrom(CharacterBody body, Vector3 from) {
            var toward = ReticlePoint(body) - from;
            // Below 1cm (squared 1e-4) the direction would normalise badly, so the aim direction
            // is used instead.
            if (toward.sqrMagnitude < 1e-4f)
                toward = body.inputBank ? body.inputBank.aimDirection
                    : body.transform.forward;
            return toward.normalized;
        }
    }
}
