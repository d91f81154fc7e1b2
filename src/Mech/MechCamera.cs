using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Drives the camera of a mech through RoR2's standard camera parameters:
    /// an offset folded into the parameters, a pivot moved away from the
    /// mech's 'CameraPivot' child, camera tracks, and shots that take the rig
    /// over as an override camera.
    ///
    /// Only the local owner's rig is driven. The parameters belong to the
    /// body, so while any other rig watches this mech no offset or moved pivot
    /// is applied.
    /// </summary>
    [DefaultExecutionOrder(ExecutionOrder)]
    [RequireComponent(typeof(CharacterBody))]
    public class MechCamera : MonoBehaviour, ICameraStateProvider
    {
        /// <summary>
        /// Negative so this LateUpdate runs before default-order scripts in the same phase.
        /// </summary>
        public const int ExecutionOrder = -50;

        /// <summary>
        /// The anchor child of the mech's body prefab that the standard camera
        /// pivots on.
        /// </summary>
        public const string PivotChildName = "CameraPivot";

        /// <summary>
        /// Sprinting divides the field of view by up to 1.3: 60 becomes about 46.
        /// </summary>
        private const float SprintFovTarget = 1.3f;
        private const float SprintFovSmoothTime = 0.2f;

        private const float MinFov = 1f;
        private const float MaxFov = 170f;

        /// <summary>
        /// 1 means no sprint effect; SmoothDamp moves it towards 1.3 while sprinting and back to 1
        /// otherwise.
        /// </summary>
        private float sprintFovMultiplier = 1f;

        private CharacterBody body;
        private CameraTargetParams targetParams;
        private CharacterCameraParams ownParams;
        private Transform standardPivot;
        private Transform worldPivot;
        private CameraRigController ownerRig;
        /// <summary>
        /// False while no rig watches this body; the next watched tick restarts the sprint
        /// multiplier from 1.
        /// </summary>
        private bool watched;
        private float sprintFovVelocity;
        private bool failed;
        private MechAnimFrame animFrame;

        private readonly OffsetChannel offsets = new OffsetChannel();
        private readonly PivotChannel pivot = new PivotChannel();
        private readonly ShotChannel shot = new ShotChannel();
        private readonly TrackPlayback tracks = new TrackPlayback();
        private readonly List<CameraBehaviour> behaviours = new List<CameraBehaviour>();

        public PileBunkerCamera PileBunker { get; private set; }
        public DodgeCamera Dodge { get; private set; }
        public SpawnIntroCamera SpawnIntro { get; private set; }

        /// <summary>
        /// The rig this camera drives (or drove), for the debug summary.
        /// </summary>
        public CameraRigController OwnerRig => ownerRig;

        /// <summary>
        /// True when the rig's resolved parameters differ from the ones this
        /// camera wrote: something else changed them afterwards.
        /// </summary>
        public bool RoR2ParamsOverrideActive { get; private set; }

        /// <summary>
        /// True while any track is playing or any channel holds something.
        /// </summary>
        public bool Busy => offsets.Active || pivot.Active || shot.Active || tracks.Active;

        /// <summary>
        /// The pivot every channel layers on, in world space. Falls back to the
        /// mech's own position when the 'CameraPivot' child is missing.
        /// </summary>
        public Vector3 StandardPivotPosition => standardPivot != null ? standardPivot.position : transform.position;
        /// <summary>
        /// The held pivot position while the pivot channel is active, else the standard pivot.
        /// </summary>
        public Vector3 PivotPosition => pivot.Active ? pivot.Position : StandardPivotPosition;

        public void SetOffset(object owner, CameraOffset offset, float blendSeconds)
        {
            if (Accepts(owner)) offsets.Set(owner, offset, blendSeconds, Time.time);
        }

        public void ClearOffset(object owner, float blendSeconds)
        {
            // Clears are not gated by Accepts, so an owner can still end what it set after the
            // camera failed or lost its local owner.
            if (owner != null) offsets.Clear(owner, blendSeconds, Time.time);
        }

        public void PlayTrack(object owner, CameraTrack track)
        {
            if (track == null || !Accepts(owner)) return;
            MechContext context = MechContext.Of(gameObject);
            tracks.Play(owner, track, context != null ? context.Animator : null, Time.time);
        }

        public void StopTrack(object owner)
        {
            if (owner != null) tracks.Stop(owner, offsets, Time.time);
        }

        /// <summary>
        /// The animation frame the tracks sample from.
        /// </summary>
        public void UseAnimFrame(MechAnimFrame frame) => animFrame = frame;

        public void HoldPivot(object owner)
        {
            if (Accepts(owner)) pivot.Hold(owner, StandardPivotPosition, Time.time);
        }

        public bool PivotOwnedBy(object owner) => owner != null && pivot.Owns(owner);

        public void MovePivot(object owner, Vector3 worldDelta)
        {
            if (owner != null) pivot.Move(owner, worldDelta);
        }

        public void CatchUpPivot(object owner, CatchUpSettings settings)
        {
            if (owner != null) pivot.CatchUp(owner, settings);
        }

        public void SnapPivot(object owner)
        {
            if (owner != null) pivot.Snap(owner, StandardPivotPosition);
        }

        /// <summary>
        /// Hands the pivot back to the standard pivot over the sprint smoothing time.
        /// </summary>
        public void ReleasePivot(object owner)
        {
            // Also reuses the 0.2 s sprint smoothing time as the return blend.
            if (owner != null) pivot.Release(owner, StandardPivotPosition, SprintFovSmoothTime, Time.time);
        }

        public bool BeginShot(object owner, ICameraShot cameraShot)
        {
            if (cameraShot == null || !Accepts(owner)) return false;

            // The override only goes to this mech's own pilot's rig.
            LocalUser user = MechHud.LocalUserFor(body);
            CameraRigController rig = user?.cameraRigController;
            // A mech in a vehicle never gets a shot, because the vehicle drives the rig.
            if (rig == null || body.currentVehicle != null) return false;

            // Taking the rig away from another override is refused.
            if (rig.hasOverride && !rig.IsOverrideCam(this)) return false;

            ownerRig = rig;
            // The shot is recorded before the override is set, so GetCameraState already finds it
            // when the rig asks.
            shot.Begin(owner, cameraShot, rig, Time.time);
            rig.SetOverrideCam(this, 0f);
            return true;
        }

        public void EndShot(object owner)
        {
            if (owner != null) shot.End(owner, SprintFovSmoothTime, Time.time);
        }

        /// <summary>
        /// The mech's standard camera parameters. Only these fields are set:
        /// the rest keep their defaults.
        /// </summary>
        public static CharacterCameraParamsData StandardData() => new CharacterCameraParamsData
        {
            minPitch = AC6MechStaticValues.cameraMinPitch,
            maxPitch = AC6MechStaticValues.cameraMaxPitch,
            wallCushion = AC6MechStaticValues.cameraWallCushion,
            pivotVerticalOffset = AC6MechStaticValues.cameraVerticalOffset,
            idealLocalCameraPos = new Vector3(0f, 0f, AC6MechStaticValues.cameraDepth),
            fov = AC6MechStaticValues.cameraFov,
        };

        /// <summary>
        /// True while this body belongs to a local user of this client.
        /// </summary>
        public bool IsOwnedLocally => MechHud.LocalUserFor(body) != null;

        /// <summary>
        /// True when this camera may drive anything: it has not failed and the
        /// body belongs to a local user.
        /// </summary>
        public bool HasLocalOwner => !failed && IsOwnedLocally;

        private bool Accepts(object owner) => owner != null && HasLocalOwner;

        /// <summary>
        /// Still running: the debug console's owner, an entity state its state
        /// machine still holds, or any other owner at most 3 s old.
        /// </summary>
        internal static bool OwnerRunning(object owner, float since, float now)
        {
            // The debug console keeps what it set until it clears it.
            if (ReferenceEquals(owner, DebugLayer)) return true;

            // A state counts as running only while its state machine still holds exactly this
            // instance; a later state on the same machine ends it.
            if (owner is EntityState state)
                return state.outer != null && ReferenceEquals(state.outer.state, state);

            // Anything else ends without telling anyone: it gets 3 s.
            return now - since <= AC6MechStaticValues.cameraBehaviourMaxSeconds;
        }

        /// <summary>Repeats <see cref="Mathf.SmoothStep"/> from 0 to 1.</summary>
        internal static float Ease(float t)
        {
            // Out-of-range input is clamped, so progress beyond 1 holds the destination.
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            return t * t * (3f - 2f * t);
        }

        private void Awake()
        {
            // The behaviours are added before the checks below, so they exist and Stop is callable
            // even if the camera then fails.
            PileBunker = Add(new PileBunkerCamera(this));
            Dodge = Add(new DodgeCamera(this));
            SpawnIntro = Add(new SpawnIntroCamera(this));

            body = GetComponent<CharacterBody>();
            targetParams = GetComponent<CameraTargetParams>();
            standardPivot = transform.Find(PivotChildName);

            if (targetParams != null && targetParams.cameraParams != null)
            {
                // A private copy of the parameters, so writing per-frame data never changes the
                // shared asset other bodies use.
                ownParams = Instantiate(targetParams.cameraParams);
                targetParams.cameraParams = ownParams;
            }

            if (ownParams == null || standardPivot == null)
            {
                // Without parameters or the pivot child the camera is off for good: LateUpdate
                // returns at once and HasLocalOwner stays false.
                failed = true;
                Log.Warning("[MechCamera] no camera params or no '" + PivotChildName + "' on " + name + ": the camera stays RoR2's own");
                return;
            }
        }

        private T Add<T>(T behaviour) where T : CameraBehaviour
        {
            behaviours.Add(behaviour);
            return behaviour;
        }

        /// <summary>
        /// Any exception turns the camera moves off for this mech.
        /// </summary>
        private void LateUpdate()
        {
            // A paused frame (deltaTime 0) is skipped, which also keeps the division by deltaTime
            // in DodgeCamera away from zero.
            if (failed || Time.deltaTime <= 0f) return;

            try
            {
                Step(Time.time, Time.deltaTime);
            }
            catch (System.Exception e)
            {
                // After an exception the camera is marked failed and its moves are dropped; it
                // does not retry.
                Fail(e);
            }
        }

        private void Step(float now, float deltaTime)
        {
            LocalUser localUser = MechHud.LocalUserFor(body);
            if (localUser != null)
                ownerRig = localUser.cameraRigController;
            else
            {
                // The local pilot left, or this object is a teammate's mech. A
                // rig that is no longer this body's must not be kept.
                if (Busy) ReleaseAll(now, "no local owner");
                // A rig now following another target is forgotten; one still on this body is kept
                // for the watch check below.
                if (ownerRig != null && ownerRig.target != gameObject)
                    ownerRig = null;
            }

            // Without any rig there is nothing to blend back on, so everything is dropped at once
            // instead of released.
            if (ownerRig == null && Busy) DropAll();

            bool drivingRig = ownerRig != null && ownerRig.target == gameObject;
            bool otherRig = false;
            ReadOnlyCollection<CameraRigController> rigs = CameraRigController.readOnlyInstancesList;
            for (int i = 0; i < rigs.Count; i++)
                if (!ReferenceEquals(rigs[i], ownerRig) && rigs[i].target == gameObject) { otherRig = true; break; }

            // No rig watches and nothing is held: stand down.
            if (!drivingRig && !otherRig && !Busy)
            {
                watched = false;
                return;
            }

            // The behaviours run only for a local owner.
            if (localUser != null)
                for (int i = 0; i < behaviours.Count; i++) behaviours[i].Tick(deltaTime);

            if (tracks.Active)
            {
                object released = tracks.Step(animFrame, offsets, now);
                if (released != null) Released("track", released);
            }

            // Stale owners are released after this frame's behaviour and track updates and before
            // the channels are evaluated.
            if (Busy) Watchdog(now);

            if (pivot.Active) pivot.Step(StandardPivotPosition, now, deltaTime);

            CameraOffset live = offsets.Active ? offsets.Evaluate(now) : CameraOffset.Zero;

            // No rig watches any more but something is still blending: the channels run on, the
            // parameters stay untouched, and only the shot override is handled.
            if (!drivingRig && !otherRig)
            {
                watched = false;
                UpdateShotOverride();
                return;
            }

            // First tick of a watched period: the sprint multiplier starts over.
            if (!watched)
            {
                watched = true;
                sprintFovMultiplier = 1f;
                sprintFovVelocity = 0f;
            }

            sprintFovMultiplier = Mathf.SmoothDamp(sprintFovMultiplier,
                body.isSprinting ? SprintFovTarget : 1f,
                ref sprintFovVelocity, SprintFovSmoothTime, float.PositiveInfinity, deltaTime);

            // The parameters are shared by every rig watching this body: the
            // offset and the moved pivot apply only while the local rig alone
            // watches it.
            bool offsetDriven = drivingRig && !otherRig;
            // While another rig also watches, the parameters are written with a zero offset, so
            // every rig sees the plain standard camera.
            WriteParams(offsetDriven ? live : CameraOffset.Zero);

            Transform anchor = standardPivot;
            if (offsetDriven && pivot.Active)
            {
                anchor = WorldPivot();
                // The moved pivot uses a separate world object so that the body's 'CameraPivot'
                // child is never moved.
                anchor.position = pivot.Position;
            }
            if (targetParams.cameraPivotTransform != anchor)
                targetParams.cameraPivotTransform = anchor;

            // Resolves the parameters right away so the comparison below sees this frame's result.
            targetParams.CalcParams(ref targetParams.currentCameraParamsData);

            // Any difference from the data written here is something else
            // writing after this point.
            RoR2ParamsOverrideActive = !SameCamera(ref targetParams.currentCameraParamsData, ref ownParams.data);

            UpdateShotOverride();
        }

        /// <summary>
        /// The standard parameters with the offset folded into
        /// 'idealLocalCameraPos' and the field of view, divided by the sprint
        /// multiplier.
        /// </summary>
        private void WriteParams(CameraOffset o)
        {
            CharacterCameraParamsData data = StandardData();
            data.idealLocalCameraPos = new Vector3(o.right, o.up, AC6MechStaticValues.cameraDepth - o.distance);
            // The offset's multiplier is clamped to 1..170 degrees first; the sprint division then
            // can take it below 1, e.g. 1 / 1.3 is about 0.77.
            data.fov = Mathf.Clamp(AC6MechStaticValues.cameraFov * o.fovMultiplier, MinFov, MaxFov) / sprintFovMultiplier;
            ownParams.data = data;
        }

        /// <summary>
        /// Whether the camera position, field of view and pivot offset are
        /// exactly the same.
        /// </summary>
        private static bool SameCamera(ref CharacterCameraParamsData a, ref CharacterCameraParamsData b)
            => a.idealLocalCameraPos.value == b.idealLocalCameraPos.value
                && a.fov.value == b.fov.value
                && a.pivotVerticalOffset.value == b.pivotVerticalOffset.value;

        private void UpdateShotOverride()
        {
            if (!shot.Active)
            {
                // Hands the rig back only if this camera still holds it.
                if (ownerRig != null && ownerRig.IsOverrideCam(this))
                    ownerRig.SetOverrideCam(null, 0f);
                return;
            }

            // An override taken away by someone else (another mod, vehicle
            // entry) or a rig that is no longer the owner's ends the shot.
            CameraRigController rig = shot.Rig;
            // A shot stays held only on the same rig that is still the owner's, still under this
            // override and with no vehicle entered.
            bool held = rig != null && ReferenceEquals(rig, ownerRig)
                && rig.IsOverrideCam(this) && body.currentVehicle == null;

            // The shot keeps the rig until it has finished.
            if (held && !shot.Finished) return;

            if (!held) Released("shot (the rig was taken by another override, a vehicle or another player)", null);

            // Given back only when still this camera's, so an override taken by another is never
            // cleared from here.
            if (rig != null && rig.IsOverrideCam(this))
                rig.SetOverrideCam(null, 0f);
            shot.Clear();
        }

        /// <summary>
        /// Releases entries whose owner is no longer running, and logs each at debug.
        /// </summary>
        private void Watchdog(float now)
        {
            object released;
            released = offsets.ReleaseStale(SprintFovSmoothTime, now);
            if (released != null) Released("offset", released);

            released = pivot.ReleaseStale(StandardPivotPosition, SprintFovSmoothTime, now);
            if (released != null) Released("pivot", released);

            released = shot.ReleaseStale(SprintFovSmoothTime, now);
            if (released != null) Released("shot", released);
        }

        /// <summary>
        /// Lets go of everything, blending back where a channel blends.
        /// </summary>
        private void ReleaseAll(float now, string why)
        {
            bool tracksWereActive = tracks.Active;
            tracks.Reset();
            // Non-short-circuiting | makes all three channels release even when an earlier one
            // already reported activity.
            if (!(tracksWereActive | offsets.ClearAll(SprintFovSmoothTime, now)
                  | pivot.ReleaseAny(StandardPivotPosition, SprintFovSmoothTime, now)
                  | shot.EndAny(SprintFovSmoothTime, now)))
                return;

            // Behaviours are stopped and the release logged only when something was actually
            // running.
            for (int i = 0; i < behaviours.Count; i++) behaviours[i].Stop();
            Released("all moves", why);
        }

        /// <summary>
        /// Drops the track, offset, pivot and shot channels at once, hands the
        /// rig back and puts the standard pivot back in place. The behaviours'
        /// own state is dropped through their Stop.
        /// </summary>
        private void DropAll()
        {
            tracks.Reset();
            offsets.Reset();
            pivot.Reset();

            // The shot's own rig comes first, since the owner rig may already have been replaced
            // or cleared.
            CameraRigController rig = shot.Rig != null ? shot.Rig : ownerRig;
            if (rig != null && rig.IsOverrideCam(this))
                rig.SetOverrideCam(null, 0f);
            shot.Clear();

            for (int i = 0; i < behaviours.Count; i++) behaviours[i].Stop();

            // The standard pivot is put back so the rig never keeps the world pivot, which is
            // destroyed together with this component.
            if (targetParams != null && standardPivot != null)
                targetParams.cameraPivotTransform = standardPivot;
        }

        /// <summary>
        /// Reports a release at debug.
        /// </summary>
        private static void Released(string what, object owner)
        {
            if (Log.VerboseEnabled)
                Log.Info(string.Format("[MechCamera] released {0} ({1})", what, owner));
        }

        private void Fail(System.Exception e)
        {
            failed = true;
            Log.Error(string.Format("[MechCamera] camera moves are off for this mech: {0}", e));
            try
            {
                DropAll();
                // Restores the plain standard parameters so the failed mech keeps RoR2's standard
                // camera.
                if (ownParams != null) ownParams.data = StandardData();
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// What this camera has resolved to, for the debug summary only.
        /// </summary>
        internal void Describe(out CameraOffset live, out float verticalOffsetDelta,
            out float pivotGap, out bool pivotIsStandard)
        {
            CharacterCameraParamsData data = targetParams != null
                ? targetParams.currentCameraParamsData
                : StandardData();
            Vector3 at = data.idealLocalCameraPos.value;
            // Inverts WriteParams: the sprint multiplier is multiplied back in, so the result is
            // the offset's own multiplier (clamped).
            live = new CameraOffset(at.x, at.y, AC6MechStaticValues.cameraDepth - at.z, data.fov.value * sprintFovMultiplier / AC6MechStaticValues.cameraFov);
            verticalOffsetDelta = data.pivotVerticalOffset.value - AC6MechStaticValues.cameraVerticalOffset;

            Transform pivot = targetParams != null ? targetParams.cameraPivotTransform : null;
            pivotIsStandard = pivot != null && ReferenceEquals(pivot, standardPivot);
            // -1 when no pivot transform is set.
            pivotGap = pivot != null ? Vector3.Distance(pivot.position, StandardPivotPosition) : -1f;
        }

        internal bool ShotActive => shot.Active;
        internal bool Failed => failed;
        internal float SprintFovMultiplier => sprintFovMultiplier;

        private Transform WorldPivot()
        {
            if (worldPivot == null)
                worldPivot = new GameObject("MechCameraPivot").transform;
            return worldPivot;
        }

        private void OnDisable()
        {
            try { DropAll(); }
            catch (System.Exception e) { Log.Error(string.Format("[MechCamera] {0}", e)); }
        }

        private void OnDestroy()
        {
            if (worldPivot != null) Destroy(worldPivot.gameObject);
            if (ownParams != null) Destroy(ownParams);
        }

        public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
        {
            // Only the rig that the shot took is driven; every other rig keeps its own state.
            if (failed || !shot.Active || !ReferenceEquals(cameraRigController, shot.Rig)) return;
            try { shot.Evaluate(ref cameraState, Time.time); }
            catch (System.Exception e) { Fail(e); }
        }

        /// <summary>
        /// Allowed unless a running shot on this rig withholds looking.
        /// </summary>
        public bool IsUserLookAllowed(CameraRigController cameraRigController)
            => Allows(cameraRigController, CameraShotFlags.Look);

        /// <summary>
        /// Allowed unless a running shot on this rig withholds control.
        /// </summary>
        public bool IsUserControlAllowed(CameraRigController cameraRigController)
            => Allows(cameraRigController, CameraShotFlags.Control);

        /// <summary>
        /// Allowed unless a running shot on this rig hides the HUD.
        /// </summary>
        public bool IsHudAllowed(CameraRigController cameraRigController)
            => Allows(cameraRigController, CameraShotFlags.Hud);

        private bool Allows(CameraRigController rig, CameraShotFlags flag)
            => failed || !shot.Active || !ReferenceEquals(rig, shot.Rig)
                || (shot.Flags & flag) != 0;

        /// <summary>
        /// The owner the debug console uses; it always counts as running.
        /// </summary>
        internal static readonly string DebugLayer = "ac6_cam console";
    }
}
