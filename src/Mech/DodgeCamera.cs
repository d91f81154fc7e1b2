using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// The camera follows the mech after a dash. The pivot first lags behind
    /// for a fixed delay, then catches up. The dash still starts the moment
    /// the input is accepted: the pivot is not moved to the dash, the dash is
    /// taken away from the pivot.
    ///
    /// There is no animator state to read this input from, so the duration is a
    /// constant that has to match what the dash lasts.
    ///
    /// The pivot does not move along a curve. Each catch-up step is kinematic,
    /// limited in speed, and never overshoots: the velocity along the line to
    /// the mech is bounded by the remaining distance.
    /// </summary>
    public class DodgeCamera : CameraBehaviour
    {
        /// <summary>
        /// Sub-step length for the catch-up integration: a 60 Hz frame (about 0.0167 s) is split
        /// into 4 steps, a 30 Hz frame into 8.
        /// </summary>
        private const float SubStep = 0.004166667f;
        /// <summary>
        /// A per-frame jump of the standard pivot longer than this counts as a teleport and ends
        /// the catch-up without easing.
        /// </summary>
        private const float TeleportMetres = 15f;

        /// <summary>
        /// Always shorter than <see cref="Delay"/>: the camera has no reference
        /// to any state, the constant has to be adjusted if the dash ever
        /// changes length.
        /// </summary>
        private static float DashSeconds => 0.3f;
        /// <summary>
        /// With DashSeconds at 0.3 the lag lasts 0.5 s in all, the extra 0.2 s coming after the
        /// dash has ended.
        /// </summary>
        private static float Delay => AC6MechStaticValues.dodgeCameraCatchUpDelay + DashSeconds;

        private enum Phase { Off, Lag, CatchUp }

        private Phase phase;
        /// <summary>
        /// Set by Begin and consumed on the next Tick, so a dash begun mid-frame is only picked up
        /// on the next camera update.
        /// </summary>
        private bool pending;
        private Vector3 speedBefore;

        /// <summary>
        /// Carried across frames and across a second dash, so the catch-up motion stays continuous;
        /// reset only when a fresh hold starts from Off.
        /// </summary>
        private Vector3 velocity;
        private Vector3 lastStandard;
        private float elapsed;
        private float gapAtCatchUp;
        private float catchUpStart;

        public DodgeCamera(MechCamera camera) : base(camera) { }

        /// <summary>Every dash. Fires on the owner only.</summary>
        public void Begin(Vector3 velocityBefore)
        {
            // Only the local owner may hold the pivot; on any other client the dash is ignored
            // here.
            if (!Camera.HasLocalOwner) return;
            speedBefore = velocityBefore;
            pending = true;
        }

        public override void Tick(float deltaTime)
        {
            // A pending dash is picked up before this frame's move.
            if (pending) StartHold();

            if (phase == Phase.Off) return;

            // The pivot was taken or released by someone else (the watchdog, a drop or another
            // owner), so this behaviour stands down without snapping the pivot.
            if (!Camera.PivotOwnedBy(this))
            {
                Stop();
                return;
            }

            Vector3 standard = Camera.StandardPivotPosition;
            Vector3 pivot = Camera.PivotPosition;

            // A jump of the pivot that is not this camera: a teleport. No easing
            // across metres.
            if ((standard - lastStandard).sqrMagnitude > TeleportMetres * TeleportMetres)
            {
                Finish();
                return;
            }

            elapsed += deltaTime;
            if (phase == Phase.Lag && elapsed >= Delay)
            {
                phase = Phase.CatchUp;
                gapAtCatchUp = Flat(standard - pivot).magnitude;
                catchUpStart = elapsed;
            }

            // Only horizontal motion is followed; the vertical component is copied from the
            // standard pivot further down.
            Vector3 mechVelocity = Flat(standard - lastStandard) / deltaTime;

            // The mech moved between the previous checkpoint and this one along
            // a straight line: each sub-step moves towards a point between the
            // two checkpoints instead of holding the mech still for a whole frame.
            Vector3 camera = pivot;
            // At least one sub-step, even for a deltaTime shorter than SubStep.
            int divisions = Mathf.Max(1, Mathf.CeilToInt(deltaTime / SubStep));
            float h = deltaTime / divisions;
            for (int i = 1; i <= divisions; i++)
                camera += Step(Vector3.Lerp(lastStandard, standard, (float)i / divisions), camera, mechVelocity, h);
            // Stored after the loop because the loop interpolates from the previous checkpoint to
            // this one.
            lastStandard = standard;

            // Caught up within 1 mm; during the lag this only counts once the dash time has
            // passed, so a still-standing mech at dash start does not end the hold at once.
            if (Flat(standard - camera).magnitude <= 0.001f && (phase == Phase.CatchUp || elapsed >= DashSeconds))
            {
                Finish();
                return;
            }

            Vector3 delta = camera - pivot;
            // Vertical motion is never lagged: the pivot's height always follows the mech exactly.
            delta.y = standard.y - pivot.y;
            Camera.MovePivot(this, delta);
        }

        private Vector3 Step(Vector3 mech, Vector3 camera, Vector3 mechVelocity, float h)
        {
            const float ParallelZone = 0.0001f;
            const float Epsilon = 0.0001f;
            // 0.04 s for the acceleration ramp.
            const float ExponentialScale = 0.04f;

            Vector3 flat = Flat(mech - camera);
            float d = flat.magnitude;

            // Under 0.1 mm there is no reliable direction to the mech, so this sub-step adds
            // nothing.
            if (d < ParallelZone) return Vector3.zero;

            Vector3 toMech = flat / d;

            // The required speed along the line to the mech, with the mech's own
            // velocity along that line included.
            float timeConstant = Mathf.Max(ExponentialScale, Epsilon);
            // With the 0.04 s time constant the gain is 0.16, so the upper bound below lets the
            // speed exceed the mech's own by at most d / 0.16 (6.25 m/s per metre of gap).
            float gain = 4f * timeConstant;
            float catchUp = Vector3.Dot(mechVelocity, toMech);
            float required;
            // During the lag the camera only keeps the pre-dash velocity's component towards the
            // mech, never a backward component.
            if (phase == Phase.Lag) required = Mathf.Max(0f, Vector3.Dot(Flat(speedBefore), toMech));
            else
            {
                // d is the whole remaining gap.
                const float BlendWindow = 0.16f;
                const float BlendCap = 80f;
                // Extra speed of d / 0.16 per second, capped at 80 m/s: a 2 m gap gives 12.5 m/s
                // on top of the mech's speed.
                float blend = Mathf.Min(d / Mathf.Max(BlendWindow, Epsilon), BlendCap);
                required = catchUp + blend;
            }

            // Lower and upper bounds of the speed along the line.
            const float LeashTime = 0.6f;
            const float MaxGap = 4f;

            // Lower bound: with gain 0.16 below LeashTime, this is catchUp - (4 - d) / 0.6, so for d
            // above 4 m the required speed must exceed the mech's own speed.
            required = Mathf.Max(required, catchUp - (MaxGap - d) / Mathf.Max(LeashTime, gain));
            // The speed is never negative and never above the mech's speed plus d / gain.
            required = Mathf.Max(0f, Mathf.Min(required, catchUp + d / gain));

            // First-order response: over a 0.004167 s sub-step with the 0.04 s constant the
            // velocity closes about 9.9% of its gap to the target.
            velocity += (toMech * required - velocity) * (1f - Mathf.Exp(-h / timeConstant));

            // The velocity along the line never points away from the mech and
            // never carries the camera past it within one sub-step.
            float along = Vector3.Dot(velocity, toMech);
            // A backward component is removed entirely; a component that would cover more than d
            // in h is cut to exactly d / h.
            if (along < 0f)
                velocity -= toMech * along;
            else if (along * h > d)
                velocity -= toMech * (along - d / h);

            return velocity * h;
        }

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        private void StartHold()
        {
            // Cleared first so that a refused hold does not keep retrying every frame.
            pending = false;

            // A second dash taken while the first catch-up is still running
            // joins it where it is: the current velocity stands.
            bool resume = phase == Phase.Off;

            Camera.HoldPivot(this);
            if (!Camera.PivotOwnedBy(this))
            {
                // The hold was refused: nothing here will take the pivot, so
                // the catch-up is dropped.
                phase = Phase.Off;
                return;
            }

            if (resume)
            {
                // The catch-up starts from the pre-dash horizontal velocity so the pivot keeps
                // moving the way it was before the dash.
                velocity = Flat(speedBefore);
                lastStandard = Camera.StandardPivotPosition;
            }

            // Every accepted dash restarts the full Delay, including one taken during a catch-up.
            elapsed = 0f;
            phase = Phase.Lag;
        }

        private void Finish()
        {
            // Snaps the pivot to the standard pivot, which also ends the jump of a teleport.
            Camera.SnapPivot(this);
            if (Log.VerboseEnabled)
            {
                Log.Info(phase == Phase.CatchUp
                    ? string.Format("[DodgeCamera] v0 {0:0.#} m/s, gap at the catch-up start {1:0.##} m, caught up in {2:0.##} s",
                        Flat(speedBefore).magnitude, gapAtCatchUp, elapsed - catchUpStart)
                    : string.Format("[DodgeCamera] v0 {0:0.#} m/s, caught up during the lag at {1:0.##} s",
                        Flat(speedBefore).magnitude, elapsed));
            }
            phase = Phase.Off;
        }

        /// <summary>
        /// Called by MechCamera on release and drop; leaves the pivot channel alone, because the
        /// caller releases it.
        /// </summary>
        public override void Stop()
        {
            phase = Phase.Off;
            pending = false;
        }
    }
}
