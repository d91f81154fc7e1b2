/*
 * Moves the mech's camera away from the standard view and back without a jump. PivotChannel holds
 * a pivot owned by one object, stepping it through Off, Held, CatchUp, Return and back to Off.
 * ShotChannel lets an ICameraShot overwrite the whole camera state and then blends out over a
 * clock. SpawnIntroCamera is one such shot. TrackPlayback turns animator-layer progress into
 * per-owner offsets on an OffsetChannel. Ownership is compared by object reference, and
 * MechCamera.OwnerRunning lets a channel take back an owner that stopped running and hand it to
 * the caller. Callers drive these each frame through Step and Evaluate.
 */
using RoR2;
using RoR2.CameraModes;
using RoR2.UI;
using System.Collections.Generic;
using UnityEngine;

namespace AC6Mod.Mech {
    #pragma warning disable Publicizer001

    // A camera pivot an owner holds away from the standard one; released, it eases back.
    internal class PivotChannel {
        /// <summary>
        /// Return counts as active, so a pivot that is easing back stays live until Step finishes
        /// it.
        /// </summary>
        public bool Active {
            get { return mode != Mode.Off; }
        }

        public Vector3 Position {
            get { return position; }
        }

        /// <summary>
        /// A pivot in Return has no owner, so no object owns it while it eases back.
        /// </summary>
        public bool Owns(object by) {
            return owner == by && (mode == Mode.Held || mode == Mode.CatchUp);
        }

        /// <summary>
        /// The position is seeded from the standard pivot only when coming from Off. A takeover
        /// during Held, CatchUp or Return keeps the current position, so the pivot does not jump.
        /// Zeroing velocity makes any later catch-up start from rest.
        /// </summary>
        public void Hold(object newOwner, Vector3 standard, float now) {
            if (mode == Mode.Off) {
                position = standard;
            }
            owner = newOwner;
            since = now;
            mode = Mode.Held;
            velocity = Vector3.zero;
        }

        /// <summary>
        /// Only the Held owner can move the pivot. During CatchUp the gap in StepCatchUp sets the
        /// position, so moves are ignored.
        /// </summary>
        public void Move(object by, Vector3 worldDelta) {
            if (mode != Mode.Held || owner != by) {
                return;
            }
            position += worldDelta;
        }

        /// <summary>
        /// From Held, velocity is cleared and the gap is re-captured on the next Step. Calling this
        /// again during CatchUp only swaps the settings and keeps the running velocity and gap.
        /// </summary>
        public void CatchUp(object by, CatchUpSettings settings) {
            if (owner != by || (mode != Mode.Held && mode != Mode.CatchUp)) {
                return;
            }
            if (mode == Mode.Held) {
                velocity = Vector3.zero;
                gapReady = false;
            }
            catchUp = settings;
            mode = Mode.CatchUp;
        }

        /// <summary>
        /// Snap works only from Held. It jumps straight to the standard pivot and drops the channel
        /// to Off.
        /// </summary>
        public void Snap(object by, Vector3 standard) {
            if (owner == by && mode == Mode.Held) {
                Finish(standard);
            }
        }

        public void Release(object by, Vector3 standard, float seconds, float now) {
            if (owner != by) {
                return;
            }
            BeginReturn(standard, seconds, now);
        }

        /// <summary>
        /// Ignores the owner. It returns true only when a Held or CatchUp pivot starts its return.
        /// </summary>
        public bool ReleaseAny(Vector3 standard, float seconds, float now) {
            if (mode != Mode.Held && mode != Mode.CatchUp) {
                return false;
            }
            BeginReturn(standard, seconds, now);
            return true;
        }

        // Starts the return when the owner has stopped running and hands that owner back.
        public object ReleaseStale(Vector3 standard, float seconds, float now) {
            // Because && binds tighter than ||, this returns null when the pivot is neither Held
            // nor CatchUp, or when its owner is still running.
            if (mode != Mode.Held && mode != Mode.CatchUp || MechCamera.OwnerRunning(owner, since, now)) {
                return null;
            }
            object stale = owner;
            BeginReturn(standard, seconds, now);
            return stale;
        }

        // Called every LateUpdate while the channel is live; the standard pivot moves with the body.
        public void Step(Vector3 standard, float now, float deltaTime) {
            if (mode == Mode.Return) {
                // A duration of zero or less gives t = 1, so the pivot finishes on the first Step.
                // For example, with a 0.5 second return, a Step 0.25 seconds in gives t = 0.5 and
                // keeps 1 - Ease(0.5) of the offset.
                float t = returnDuration <= 0f ? 1f : (now - returnStart) / returnDuration;
                if (t >= 1f) {
                    Finish(standard);
                    return;
                }
                // The offset is added to the current standard pivot, so while it shrinks the pivot
                // still follows the moving body.
                position = standard + returnOffset * (1f - MechCamera.Ease(t));
                return;
            }
            if (mode != Mode.CatchUp) {
                return;
            }
            StepCatchUp(standard, deltaTime);
        }

        // Drops everything, no returns.
        public void Reset() {
            // Position and the return fields are left as they are. Active reads false at once.
            mode = Mode.Off;
            owner = null;
            velocity = Vector3.zero;
        }

        private enum Mode {
            Off,
            Held,
            CatchUp,
            Return
        }

        private Mode mode;
        private object owner;
        private float since;
        private Vector3 position;
        private Vector3 velocity;
        private CatchUpSettings catchUp;
        private Vector3 gap;
        private bool gapReady;
        private Vector3 returnOffset;
        private float returnStart;
        private float returnDuration;

        /// <summary>
        /// The gap to the standard pivot is captured once per catch-up, then damped toward zero.
        /// Because the standard pivot moves with the body, the position is the body plus a
        /// shrinking gap.
        /// </summary>
        private void StepCatchUp(Vector3 standard, float deltaTime) {
            if (!gapReady) {
                gap = position - standard;
                gapReady = true;
            }
            // Zeroing the vertical gap on every step puts the pivot at the standard height
            // immediately and only eases its horizontal position.
            if (catchUp.horizontalOnly) {
                gap.y = 0f;
                velocity.y = 0f;
            }
            // A maxSpeed of zero or less means no limit. Clamping smoothTime to at least 0.0001
            // keeps SmoothDamp from dividing by zero.
            float maxSpeed = catchUp.maxSpeed > 0f ? catchUp.maxSpeed : float.PositiveInfinity;
            gap = Vector3.SmoothDamp(gap, Vector3.zero, ref velocity, Mathf.Max(catchUp.smoothTime, 0.0001f), maxSpeed, deltaTime);

            const float epsilon = 0.001f; // one millimetre
            // Comparing squared lengths avoids a square root. Within 1 mm, the pivot finishes and
            // drops to Off.
            if (gap.sqrMagnitude <= epsilon * epsilon) {
                Finish(standard);
                return;
            }
            position = standard + gap;
        }

        private void BeginReturn(Vector3 standard, float seconds, float now) {
            // Off has nothing to return from, and a return already under way keeps its original
            // start and offset.
            if (mode == Mode.Off || mode == Mode.Return) {
                return;
            }
            returnOffset = position - standard;
            returnStart = now;
            returnDuration = seconds;
            mode = Mode.Return;
            // Clearing the owner makes the old owner's later Move, Snap, Release and Owns calls do
            // nothing.
            owner = null;
        }

        private void Finish(Vector3 standard) {
            position = standard;
            Reset();
        }
    }

    // A shot that replaces the camera state until it finishes or is eased out on a clock.
    internal class ShotChannel {
        public bool Active {
            get { return shot != null; }
        }

        public CameraRigController Rig { get; private set; }

        /// <summary>
        /// With no shot attached, every flag is reported.
        /// </summary>
        public CameraShotFlags Flags {
            get { return shot == null ? CameraShotFlags.All : shot.Flags; }
        }

        public bool Finished { get; private set; }

        /// <summary>
        /// Clear runs first and removes any earlier crosshair hook, so a new owner replaces the old
        /// one without the old one calling End. The crosshair is hidden only when the shot's flags
        /// leave out Crosshair and the rig has a HUD.
        /// </summary>
        public void Begin(object newOwner, ICameraShot newShot, CameraRigController rig, float now) {
            Clear();
            owner = newOwner;
            shot = newShot;
            Rig = rig;
            since = now;
            if ((newShot.Flags & CameraShotFlags.Crosshair) == 0 && rig.hud) {
                crosshair = rig.hud.GetComponent<CrosshairManager>();
                if (crosshair) {
                    crosshair.shouldShowCrosshairGlobal += hideCrosshair;
                }
            }
        }

        public void End(object by, float seconds, float now) {
            if (shot == null || owner != by) {
                return;
            }
            BeginEnd(seconds, now);
        }

        /// <summary>
        /// Returns false when there is no shot or when its end has already begun. Unlike End, it
        /// ignores the owner.
        /// </summary>
        public bool EndAny(float seconds, float now) {
            if (shot == null || ending) {
                return false;
            }
            BeginEnd(seconds, now);
            return true;
        }

        // Starts the end when the owner has stopped running and hands that owner back.
        public object ReleaseStale(float seconds, float now) {
            if (shot == null || ending || MechCamera.OwnerRunning(owner, since, now)) {
                return null;
            }
            object stale = owner;
            BeginEnd(seconds, now);
            return stale;
        }

        // Called every Compose; what the shot writes is the base the layers above it compose over.
        public void Evaluate(ref CameraState state, float now) {
            // The incoming state is copied so the shot can write into state while still reading
            // the untouched native values.
            var native = state;
            if (Finished) {
                state = native;
            } else if (!ending) {
                // When the shot reports false, the native state passes through and Finished is
                // set. Active stays true until Clear.
                if (!shot.Evaluate(native, ref state)) {
                    state = native;
                    Finished = true;
                }
            } else {
                // The blend runs from the last evaluated state to the live native state. With a
                // 0.4 second end, at 0.2 seconds t = 0.5, so the result is Lerp(endFrom, native,
                // Ease(0.5)).
                float t = endDuration <= 0f ? 1f : (now - endStart) / endDuration;
                if (t >= 1f) {
                    state = native;
                    Finished = true;
                } else {
                    state = Lerp(endFrom, native, MechCamera.Ease(t));
                }
            }
            // This is recorded for BeginEnd, which blends out from it.
            last = state;
            hasLast = true;
        }

        public void Clear() {
            if (crosshair) {
                // The same stored delegate instance is removed here that Begin added, which is
                // what lets -= match the earlier +=.
                crosshair.shouldShowCrosshairGlobal -= hideCrosshair;
            }
            crosshair = null;
            shot = null;
            owner = null;
            Rig = null;
            ending = false;
            hasLast = false;
            Finished = false;
        }

        /// <summary>
        /// Created once per channel so subscribing and unsubscribing use the same delegate object.
        /// </summary>
        private readonly CrosshairManager.ShouldShowCrosshairDelegate hideCrosshair = HideCrosshair;
        private ICameraShot shot;
        private object owner;
        private float since;
        private bool ending;
        private CameraState endFrom;
        private float endStart;
        private float endDuration;
        private CameraState last;
        private bool hasLast;
        private CrosshairManager crosshair;

        private void BeginEnd(float seconds, float now) {
            // A second end request keeps the first request's start time and duration.
            if (ending) {
                return;
            }
            ending = true;
            endStart = now;
            endDuration = seconds;
            endFrom = last;
            if (!hasLast) {
                Finished = true; // the shot was attached but never evaluated
            }
        }

        private static void HideCrosshair(CrosshairManager manager, ref bool shouldShow) {
            shouldShow = false;
        }

        /// <summary>
        /// Only position, rotation and fov are blended. Every other CameraState field is left at
        /// its default.
        /// </summary>
        private static CameraState Lerp(CameraState a, CameraState b, float t) {
            return new CameraState {
                position = Vector3.Lerp(a.position, b.position, t),
                rotation = Quaternion.Slerp(a.rotation, b.rotation, t),
                fov = Mathf.Lerp(a.fov, b.fov, t)
            };
        }
    }

    // The opening shot: holds just above the model's head until the zoom press, then eases
    // down to the standard camera over a second before handing back.
    public class SpawnIntroCamera : CameraBehaviour, ICameraShot {
        /// <summary>
        /// Holds either an EntityState or the debug handle from Replay, and Running treats the two
        /// differently.
        /// </summary>
        private object owner;
        private bool shotTaken;
        private bool pressed;
        private float zoomStart;
        private Transform head;
        private bool headLooked;
        /// <summary>
        /// A negative value means no automatic press is scheduled.
        /// </summary>
        private float autoPressAt = -1f;

        public SpawnIntroCamera(MechCamera camera) : base(camera) {
        }

        public CameraShotFlags Flags {
            get { return CameraShotFlags.Control; }
        }

        // True while the intro waits for the zoom press.
        public bool HintVisible {
            get { return owner != null && !pressed && Running(); }
        }

        // Zoom presses this intro has taken while owned locally.
        public int Presses { get; private set; }

        public bool StateRunning {
            get { return owner is EntityStates.EntityState && Running(); }
        }

        /// <summary>
        /// A null owner is ignored. Presses and zoomStart are left as they are.
        /// </summary>
        public void Begin(object by) {
            if (by == null) {
                return;
            }
            owner = by;
            shotTaken = false;
            pressed = false;
            autoPressAt = -1f;
        }

        /// <summary>
        /// Only the current owner's first press counts. A press while not owned locally still
        /// starts the zoom but isn't counted.
        /// </summary>
        public void BeginZoom(object by, float pressTime) {
            if (by == null || by != owner || pressed) {
                return;
            }
            pressed = true;
            zoomStart = pressTime + AC6MechStaticValues.spawnZoomDelaySeconds; // the zoom starts two seconds after the press
            if (Camera.IsOwnedLocally) {
                Presses++;
            }
        }

        public void End(object by) {
            if (by == null || by != owner) {
                return;
            }
            Camera.EndShot(owner);
            owner = null;
        }

        // Played from the start again over whatever is running; false without a local owner
        // or while an intro owned by a live state is running.
        public bool Replay(float holdSeconds) {
            // Any running intro ends first. The debug handle then keeps Running true, and
            // autoPressAt schedules the press holdSeconds from now, with a negative holdSeconds
            // treated as 0.
            if (!Camera.HasLocalOwner || StateRunning) {
                return false;
            }
            if (owner != null) {
                Camera.EndShot(owner);
            }
            Begin(MechCamera.DebugLayer);
            autoPressAt = Time.time + Mathf.Max(0f, holdSeconds);
            return true;
        }

        /// <summary>
        /// Order matters: the intro ends once its owner stops running, any due press fires, and
        /// only then is the shot attached. The scheduled press uses autoPressAt as its press time,
        /// so the zoom timing does not depend on how late the tick arrives.
        /// </summary>
        public override void Tick(float deltaTime) {
            if (owner == null) {
                return;
            }
            if (!Running()) {
                End(owner);
                return;
            }
            if (autoPressAt >= 0f && !pressed && Time.time >= autoPressAt) {
                BeginZoom(owner, autoPressAt);
            }
            if (!shotTaken) {
                TakeShot();
            }
        }

        public override void Stop() {
            owner = null;
            shotTaken = false;
        }

        private bool Running() {
            var state = owner as EntityStates.EntityState;
            if (state != null) {
                // A state counts as running only while it is its state machine's current state.
                return state.outer && state.outer.state == state;
            }
            return owner != null; // a debug handle stays until released
        }

        // Turns the camera mode to the body's facing, then attaches the shot.
        private void TakeShot() {
            var rig = Camera.OwnerRig;
            // Until the owner's rig exists and targets this body, shotTaken stays false, so Tick
            // tries again on each tick.
            if (!rig || rig.target != Camera.gameObject) {
                return;
            }
            shotTaken = true;
            // The camera mode is set to face the body's level forward, so the standard view it
            // returns to already looks along the mech.
            if (rig.cameraMode != null) {
                var state = rig.currentCameraState;
                state.rotation = Quaternion.LookRotation(Facing());
                var context = new CameraModeBase.CameraModeContext();
                context.cameraInfo.cameraRigController = rig;
                rig.cameraMode.MatchState(ref context, ref state);
            }
            // shotTaken is already true, so if this is refused it is not tried again.
            if (!Camera.BeginShot(owner, this)) {
                Log.Verbose("[SpawnIntroCamera] the shot couldn't be taken (another override): standard camera");
            }
        }

        public bool Evaluate(in CameraState native, ref CameraState shot) {
            // Raised a metre above the head.
            var start = HeadPosition() + Vector3.up * AC6MechStaticValues.spawnCameraAboveHead;
            // Before the press, or until zoomStart is reached, the clamp keeps progress at 0 and
            // the camera holds at the start. Halfway through spawnZoomOutSeconds after zoomStart,
            // progress is 0.5.
            float progress = pressed ? Mathf.Clamp01((Time.time - zoomStart) / Mathf.Max(0.0001f, AC6MechStaticValues.spawnZoomOutSeconds)) : 0f;
            if (progress >= 1f) {
                shot = native;
                // A debug owner is dropped here, so HintVisible and Tick treat the intro as over.
                // A state owner is kept until its state stops running.
                if (!(owner is EntityStates.EntityState)) {
                    owner = null;
                }
                // Once the zoom is done, the native state passes through, and false reports the
                // shot as done unless RoR2ParamsOverrideActive is true.
                return Camera.RoR2ParamsOverrideActive;
            }
            float e = MechCamera.Ease(progress);
            // Only the position blends from above the head; rotation and fov follow the native
            // camera throughout.
            shot.position = Vector3.Lerp(start, native.position, e);
            shot.rotation = native.rotation;
            shot.fov = native.fov;
            return true;
        }

        private Vector3 Facing() {
            var mech = MechContext.Of(Camera.gameObject);
            // Falls back to the camera's own forward, then flattens it. A near-zero result falls
            // back to world forward.
            Vector3 direction = mech != null && mech.Direction != null ? mech.Direction.forward : Camera.transform.forward;
            direction.y = 0f;
            return direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.forward;
        }

        // The model's 'head' bone, found once; falls back to the pivot.
        private Vector3 HeadPosition() {
            // headLooked means a missing bone is searched for only once and the warning is logged
            // only once.
            if (!headLooked) {
                headLooked = true;
                var mech = MechContext.Of(Camera.gameObject);
                head = mech != null && mech.Model != null ? FindDeep(mech.Model, "head") : null;
                if (!head) {
                    Log.Warning("[SpawnIntroCamera] no 'head' bone in the model: the intro holds at the camera pivot");
                }
            }
            return head ? head.position : Camera.StandardPivotPosition;
        }

        /// <summary>
        /// Depth-first search that returns the first transform whose name matches exactly.
        /// </summary>
        private static Transform FindDeep(Transform t, string name) {
            if (t.name == name) {
                return t;
            }
            for (int i = 0; i < t.childCount; i++) {
                var found = FindDeep(t.GetChild(i), name);
                if (found) {
                    return found;
                }
            }
            return null;
        }
    }

    // Camera tracks played against animator layers, one per owner.
    internal class TrackPlayback {
        public bool Active {
            get { return playing.Count > 0; }
        }

        /// <summary>
        /// The layer index is looked up and cached per track, and a track with no valid layer or
        /// zero frames is refused. An owner that is already playing reuses its entry, so each owner
        /// has at most one playback. entered is reset so the new track waits for its own state.
        /// </summary>
        public bool Play(object owner, CameraTrack track, Animator anim, float now) {
            int layer = LayerFor(track, anim);
            float frames = layer >= 0 ? track.FramesOn(anim) : 0f;
            if (frames <= 0f) {
                return false;
            }
            var play = Find(owner);
            if (play == null) {
                play = spare.Count > 0 ? spare.Pop() : new Playing();
                playing.Add(play);
            }
            play.owner = owner;
            play.track = track;
            play.layer = layer;
            play.frames = frames;
            play.entered = false;
            play.since = now;
            return true;
        }

        public void Stop(object owner, OffsetChannel offsets, float now) {
            // Iterates backwards because End removes entries from playing.
            for (int i = playing.Count - 1; i >= 0; i--) {
                if (playing[i].owner == owner) {
                    End(i, offsets, now);
                }
            }
        }

        // Advances every playback off the body's state machine; an owner whose state ended hands
        // itself back, so there's nothing for anything to poll.
        public object Step(MechAnimFrame frame, OffsetChannel offsets, float now) {
            // Only the first stale owner found is returned, but every stale playback is ended.
            object stale = null;
            for (int i = playing.Count - 1; i >= 0; i--) {
                var play = playing[i];
                if (!MechCamera.OwnerRunning(play.owner, play.since, now)) {
                    if (stale == null) {
                        stale = play.owner;
                    }
                    End(i, offsets, now);
                    continue;
                }
                int state;
                float normalized;
                // When there is no frame, or the layer isn't reported, the playback is left
                // untouched this step.
                if (frame != null && frame.TrackLayer(play.layer, out state, out normalized)) {
                    if (state == play.track.stateHash) {
                        play.entered = true;
                        // The track is sampled at normalized time times frame count. For example,
                        // 0.5 of a 60-frame state gives frame 30.
                        offsets.Set(play.owner, play.track.Evaluate(normalized * play.frames), 0f, now);
                    } else if (play.entered) {
                        End(i, offsets, now);
                    }
                }
            }
            return stale;
        }

        /// <summary>
        /// Unlike Stop, this clears no offsets. It only returns the entries to the pool.
        /// </summary>
        public void Reset() {
            for (int i = playing.Count - 1; i >= 0; i--) {
                Remove(i);
            }
        }

        private void End(int i, OffsetChannel offsets, float now) {
            var play = playing[i];
            // The owner's offset eases out over the track's returnSeconds.
            offsets.Clear(play.owner, play.track.returnSeconds, now);
            Remove(i);
        }

        private void Remove(int i) {
            var play = playing[i];
            playing.RemoveAt(i);
            // Pooled entries drop their references so they don't keep owners or tracks alive.
            play.owner = null;
            play.track = null;
            spare.Push(play);
        }

        private Playing Find(object owner) {
            for (int i = 0; i < playing.Count; i++) {
                if (playing[i].owner == owner) {
                    return playing[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A failed lookup is cached as -1, so each track is validated only once. The cache is
        /// keyed by track alone, so the index comes from the first Animator it was resolved
        /// against.
        /// </summary>
        private int LayerFor(CameraTrack track, Animator anim) {
            if (layers.TryGetValue(track, out int layer)) {
                return layer;
            }
            layer = anim != null && track.Validate(anim, false) == Validation.Ok ? anim.GetLayerIndex(track.layer) : -1;
            layers[track] = layer;
            return layer;
        }

        private class Playing {
            public object owner;
            public CameraTrack track;
            public int layer;
            public float frames;
            public bool entered;
            public float since;
        }

        private readonly List<Playing> playing = new List<Playing>();
        private readonly Stack<Playing> spare = new Stack<Playing>();
        private readonly Dictionary<CameraTrack, int> layers = new Dictionary<CameraTrack, int>();
    }
    #pragma warning restore Publicizer001
}
