using AC6Mod.Core;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Mech
{
    // Aims the Songbird launcher arms toward the game-aim point while their layer is in a
    // Ready/Fire state: the bone gets only a yaw bend on top of the animated pose, and the
    // bend eases back out when the arm leaves the aim state.
    public class SongbirdAimController : MonoBehaviour
    {
        private Animator animator;
        private CharacterModel model;
        private ChildLocator locator;

        /// <summary>
        /// Order is left, then right, and every frame processes both sides in that order.
        /// </summary>
        private readonly Side[] sides = new Side[]
        {
            new Side { hand = WeaponHand.Left },
            new Side { hand = WeaponHand.Right }
        };

        private static readonly int sReady = Animator.StringToHash("Ready");
        private static readonly int sFire1 = Animator.StringToHash("Fire1");
        private static readonly int sFire2 = Animator.StringToHash("Fire2");

        private class Side
        {
            public WeaponHand hand;
            public Transform bone;
            public Transform barrelBone;
            public Transform muzzle;
            public Transform mesh;
            public float applied;     // last blended yaw, degrees
            /// <summary>
            /// True only while lastWritten holds a bend that is still on the bone.
            /// </summary>
            public bool touched;
            public Quaternion lastWritten;
            public Quaternion baseRot;
            public int layer = -1;
        }

        public static void Attach(GameObject modelObject)
        {
            if (modelObject != null && modelObject.GetComponent<SongbirdAimController>() == null)
                modelObject.AddComponent<SongbirdAimController>();
        }

        private void Start()
        {
            animator = GetComponent<Animator>();
            model = GetComponent<CharacterModel>();
            locator = GetComponent<ChildLocator>();
            foreach (Side side in sides)
            {
                bool left = side.hand == WeaponHand.Left;
                side.layer = animator != null
                    ? animator.GetLayerIndex(left ? "Songbird Launcher L" : "Songbird Launcher R")
                    : -1;
                side.bone = TransformSearch.FindDeep(transform, AC6Names.Model.SongbirdAimBone(side.hand));
                side.barrelBone = TransformSearch.FindDeep(
                    transform, AC6Names.Model.SongbirdBarrelBone(side.hand));
                side.muzzle = locator != null
                    ? locator.FindChild(AC6Names.Child.SongbirdBarrel(side.hand, 1)) : null;
                side.mesh = locator != null
                    ? locator.FindChild(AC6Names.Weapons.Songbird.LauncherMesh(side.hand)) : null;
            }
        }

        private void LateUpdate()
        {
            CharacterBody body = model != null ? model.body : null;
            if (animator == null || body == null)
                return;

            // One aim sample per frame, taken only once an arm actually aims.
            Vector3 target = Vector3.zero;
            bool targetSampled = false;

            // The applied yaw eases toward its target instead of snapping.
            float blend = 1f - Mathf.Exp(-AC6MechStaticValues.songbirdAimSmoothing * Time.deltaTime);
            foreach (Side side in sides)
            {
                // A missing layer, bone or muzzle disables that side entirely.
                if (side.layer < 0 || side.bone == null || side.barrelBone == null || side.muzzle == null)
                    continue;
                Quaternion rot = side.bone.localRotation;
                // Our last write is still on the bone (no animation wrote it this frame): start
                // from the base pose so the bend doesn't accumulate.
                if (side.touched && Quaternion.Angle(rot, side.lastWritten) < 0.001f)
                    rot = side.baseRot;
                side.bone.localRotation = rot;
                // baseRot always holds the pose before this controller's bend.
                side.baseRot = rot;

                // A side with no mesh child counts as shown.
                bool shown = side.mesh == null || side.mesh.gameObject.activeInHierarchy;
                float targetYaw = 0f;
                if (shown && InAimState(side.layer))
                {
                    if (!targetSampled)
                    {
                        target = MechAim.ReticlePoint(body);
                        targetSampled = true;
                    }
                    targetYaw = AimDelta(side, target);
                }
                // A hidden arm drops its bend to zero at once, with no easing.
                side.applied = shown
                    ? Mathf.Lerp(side.applied, targetYaw, blend)
                    : 0f;

                // Below 0.01 degrees the bone is left to the animation and the side is marked
                // untouched.
                if (Mathf.Abs(side.applied) > 0.01f)
                {
                    side.lastWritten = side.baseRot * Quaternion.AngleAxis(side.applied, Vector3.right);
                    side.bone.localRotation = side.lastWritten;
                    side.touched = true;
                }
                else
                {
                    side.applied = 0f; // idle: the animated pose plays untouched
                    side.touched = false;
                }
            }
        }

        // Ready/Fire1/Fire2, either playing or being transitioned into.
        private bool InAimState(int layer)
        {
            int hash = animator.GetCurrentAnimatorStateInfo(layer).shortNameHash;
            if (hash == sReady || hash == sFire1 || hash == sFire2)
                return true;
            // Also counts a transition into an aim state, so the bend starts easing in early.
            if (animator.IsInTransition(layer))
            {
                int next = animator.GetNextAnimatorStateInfo(layer).shortNameHash;
                return next == sReady || next == sFire1 || next == sFire2;
            }
            return false;
        }

        // Yaw bend (degrees) that swings the muzzle axis toward the aim target, measured in the
        // plane around the bone's right axis, mirrored per side and clamped.
        private static float AimDelta(Side s, Vector3 target)
        {
            Vector3 axis = s.bone.TransformDirection(Vector3.right).normalized;
            Vector3 current = Vector3.ProjectOnPlane(s.muzzle.position - s.barrelBone.position, axis);
            Vector3 toTarget = Vector3.ProjectOnPlane(target - s.muzzle.position, axis);
            // Degenerate vectors, with the muzzle on the barrel bone or the target on the muzzle,
            // give no bend.
            if (current.sqrMagnitude < 1e-6f || toTarget.sqrMagnitude < 1e-6f)
                return 0f;
            float signed = Vector3.SignedAngle(current, toTarget, axis);
            float sideSign = Vector3.Dot(Vector3.Cross(axis, current.normalized), Vector3.up) >= 0f ? 1f : -1f;
            // Biased by +15 and clamped to [-15, 35] before mirroring. With the target straight
            // ahead (0) the bend is 15; at -40 it clamps to -15; at +30 it clamps to 35.
            return Mathf.Clamp(signed * sideSign + AC6MechStaticValues.songbirdAimPitchOffset, -AC6MechStaticValues.songbirdAimDownLimit, AC6MechStaticValues.songbirdAimUpLimit) * sideSign;
        }
    }
}
