using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech.States
{
    // Tai-Yang back launcher: resolves an 11-missile volley fanned across the
    // aim, then hands off to TaiYangLaunch for the rest of the fire clip.
    public class FireTaiYang : BaseSkillState
    {
        bool handedOff;

        static float LaunchTime => 0.13333334f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Sprint flight is interrupted and the back weapons are deployed
            // so the volley launches from the armed pose.
            var context = MechContext.Of(gameObject);
            if (context != null && context.SprintFlight != null)
                context.SprintFlight.Interrupt();
            if (context != null && context.BackWeapons != null)
                context.BackWeapons.ForceExtend();
            StartAimMode(2f, false);
            PlayCrossfade("TaiYang, Override", "TaiYangFire", 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The handedOff check keeps SetNextState to one call while the state is leaving.
            if (!isAuthority || handedOff || fixedAge < LaunchTime) return;
            handedOff = true;
            outer.SetNextState(new TaiYangLaunch
            {
                points = ResolveVolley(),
                crit = RollCrit(),
                // Whatever this clip still has left to play.
                holdSeconds = Mathf.Max(0f, ClipLength() - fixedAge)
            });
        }

        public override void OnExit()
        {
            // Only an interrupted fire reaches here still owning the layer;
            // the normal exit is the handoff above.
            if (!handedOff && isAuthority)
                PlayCrossfade("TaiYang, Override", "Empty", 0.1f);
            base.OnExit();
        }

        // One ray per missile, fanned sideways around the direction from the
        // first tube to the reticle point. Each ray ends at the first world hit
        // or at its full length.
        Vector3[] ResolveVolley()
        {
            var rayCount = AC6MechStaticValues.taiYangRayCount;
            var spreadDegrees = AC6MechStaticValues.taiYangRaySpreadDegrees;
            // For 11 rays spaced 10° apart, the outer rays sit at ±50°.
            var halfFanDegrees = (rayCount - 1) * 0.5f * spreadDegrees;

            // Every ray starts at tube 0 on the left hand. If that tube is missing, the aim ray
            // origin is used.
            var firstTube = FindModelChild(AC6Names.Weapons.TaiYang.Muzzle(WeaponHand.Left, 0));
            var origin = firstTube ? firstTube.position : GetAimRay().origin;
            var reticlePoint = MechAim.ReticlePoint(characterBody);
            var direction = reticlePoint - origin;
            // Stops a zero direction when the reticle point sits on the tube.
            if (direction.sqrMagnitude < 1E-4f)
                direction = GetAimRay().direction;
            direction.Normalize();

            var rotation = Quaternion.LookRotation(direction, Vector3.up);
            // The fan turns around the up axis of this rotation, so it spreads sideways, not up
            // and down.
            var aimUp = rotation * Vector3.up;
            var mask = LayerIndex.world.mask | LayerIndex.defaultLayer.mask;

            var rays = new Vector3[rayCount];
            for (int i = 0; i < rayCount; i++)
            {
                // Goes from +50° down to -50°; i = 5 is the centre ray.
                var fanAngle = halfFanDegrees - i * spreadDegrees;
                var rayDirection = Quaternion.AngleAxis(fanAngle, aimUp) * direction;
                // Dividing by cos makes every ray reach 50m forward. The ±50° rays are about 77.8m
                // long, so the ends lie on a straight line, not an arc.
                var castDistance = AC6MechStaticValues.taiYangRange / Mathf.Cos(fanAngle * Mathf.Deg2Rad);
                rays[i] = Physics.Raycast(origin, rayDirection, out var hit, castDistance, mask, QueryTriggerInteraction.Ignore)
                    ? hit.point
                    : origin + rayDirection * castDistance;
            }
            return rays;
        }

        /// <summary>
        /// Uses 0.2667s if the clip isn't found.
        /// </summary>
        float ClipLength() => MechAnim.ClipLength(GetModelAnimator(), "TaiYangFire", 0.26666668f);

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => AC6MechPriority.StateMin(MechAction.TaiYang);
    }
}
