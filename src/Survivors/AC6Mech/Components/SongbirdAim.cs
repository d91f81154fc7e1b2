/*
 * Pitches the two shoulder launcher bones toward the point under the crosshair while their
 * animator layer is in a ready or firing state. SongbirdAim.ReticlePoint raycasts along the aim
 * ray and returns the nearest hit that is not on the shooter. The controller is added once to the
 * model. Start resolves each side's bones, then LateUpdate runs after animation has written its
 * pose. It undoes its own previous rotation where the animator left it in place, computes a
 * clamped pitch delta, smooths it, and applies it about the bone's local X axis.
 */
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    public static class SongbirdAim
    {
        /// <summary>
        /// If nothing is hit, the reticle point is this far along the aim ray.
        /// </summary>
        public const float MaxDistance = 1000f;

        public static Vector3 ReticlePoint(CharacterBody body)
        {
            Ray aim = body.inputBank ? body.inputBank.GetAimRay() : new Ray(body.corePosition, body.transform.forward);
            float dist = MaxDistance;
            // RaycastAll returns hits in no set order, so the loop keeps the smallest distance and
            // skips hurtboxes that belong to the shooter's own HealthComponent.
            foreach (RaycastHit hit in Physics.RaycastAll(aim, MaxDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                HurtBox hb = hit.collider.GetComponent<HurtBox>();
                if (hb != null && hb.healthComponent != null && hb.healthComponent == body.healthComponent) continue;
                if (hit.distance < dist) dist = hit.distance;
            }
            return aim.GetPoint(dist);
        }
    }

    public class SongbirdAimController : MonoBehaviour
    {
        /// <summary>
        /// Per-side names of the animator layer, the pivot bone, the barrel bone, and the
        /// ChildLocator entries for the muzzle and the visible mesh.
        /// </summary>
        readonly Side[] sides = new Side[]
        {
            new Side { layerName = "Songbird Launcher L", boneName = "WP_L_4410_03", barrelBoneName = "WP_L_4410_05", muzzleName = "SongbirdL_Front1", meshName = "WP_L_4410_baked" },
            new Side { layerName = "Songbird Launcher R", boneName = "WP_R_4410_03", barrelBoneName = "WP_R_4410_05", muzzleName = "SongbirdR_Front1", meshName = "WP_R_4410_baked" }
        };

        Animator animator;
        CharacterModel model;
        ChildLocator locator;

        public static void Attach(GameObject modelObject)
        {
            if (modelObject == null || modelObject.GetComponent<SongbirdAimController>() != null) return;
            modelObject.AddComponent<SongbirdAimController>();
        }

        void Start()
        {
            animator = GetComponent<Animator>();
            model = GetComponent<CharacterModel>();
            locator = GetComponent<ChildLocator>();

            foreach (Side s in sides)
            {
                // -1 marks a missing layer; LateUpdate then skips that side entirely.
                s.layer = animator != null ? animator.GetLayerIndex(s.layerName) : -1;
                s.bone = FindDeep(transform, s.boneName);
                s.barrelBone = FindDeep(transform, s.barrelBoneName);
                s.muzzle = locator != null ? locator.FindChild(s.muzzleName) : null;
                s.mesh = locator != null ? locator.FindChild(s.meshName) : null;
            }
        }

        void LateUpdate()
        {
            CharacterBody body = model != null ? model.body : null;
            if (animator == null || body == null) return;

            Vector3 point = Vector3.zero;
            bool pointCached = false;
            // Frame-rate independent smoothing factor. For example, with smoothing 10 and a 0.016
            // s frame, alpha is 1 − e^−0.16 ≈ 0.148.
            float alpha = 1f - Mathf.Exp(-AC6MechStaticValues.songbirdAimSmoothing * Time.deltaTime);

            foreach (Side s in sides)
            {
                if (s.layer < 0 || s.bone == null || s.barrelBone == null || s.muzzle == null) continue;

                Quaternion current = s.bone.localRotation;
                // If the bone still holds exactly the rotation written last frame, the animator
                // did not write it this frame. Reverting to the stored base keeps the offset from
                // stacking frame after frame.
                if (s.touched && Quaternion.Angle(current, s.lastWritten) < 0.001f)
                    current = s.baseRot;
                s.bone.localRotation = current;
                s.baseRot = current;

                // A side with no mesh reference counts as visible; a hidden mesh snaps its offset
                // straight to zero.
                bool live = s.mesh == null || s.mesh.gameObject.activeInHierarchy;
                float target = 0f;
                if (live && InAimState(s.layer))
                {
                    // The raycast runs at most once per frame and is shared by both sides.
                    if (!pointCached) { point = SongbirdAim.ReticlePoint(body); pointCached = true; }
                    target = AimDelta(s, point);
                }

                s.applied = live ? Mathf.Lerp(s.applied, target, alpha) : 0f;
                // Below 0.01 degrees the bone is left alone so the animation keeps full control of
                // it.
                if (Mathf.Abs(s.applied) > 0.01f)
                {
                    s.lastWritten = s.baseRot * Quaternion.AngleAxis(s.applied, Vector3.right);
                    s.bone.localRotation = s.lastWritten;
                    s.touched = true;
                }
                else
                {
                    s.applied = 0f;
                    s.touched = false;
                }
            }
        }

        static readonly int sReady = Animator.StringToHash("Ready");
        static readonly int sFire1 = Animator.StringToHash("Fire1");
        static readonly int sFire2 = Animator.StringToHash("Fire2");

        /// <summary>
        /// Also checks the state being transitioned into, so aiming starts as soon as a blend into
        /// Ready or Fire begins.
        /// </summary>
        bool InAimState(int layer)
        {
            int state = animator.GetCurrentAnimatorStateInfo(layer).shortNameHash;
            if (state == sReady || state == sFire1 || state == sFire2) return true;
            if (animator.IsInTransition(layer))
            {
                int next = animator.GetNextAnimatorStateInfo(layer).shortNameHash;
                return next == sReady || next == sFire1 || next == sFire2;
            }
            return false;
        }

        static float AimDelta(Side s, Vector3 target)
        {
            // Both the barrel direction (barrel bone to muzzle) and the muzzle-to-target direction
            // are projected onto the plane at right angles to the bone's X axis, and the signed
            // angle between them is measured. sign flips the result when the axis is mirrored, so
            // the offset and the up and down limits act the same way on both sides. The final
            // multiply converts the angle back to the bone's own rotation direction.
            Vector3 axis = s.bone.TransformDirection(Vector3.right).normalized;
            Vector3 restDir = Vector3.ProjectOnPlane(s.muzzle.position - s.barrelBone.position, axis);
            Vector3 targetDir = Vector3.ProjectOnPlane(target - s.muzzle.position, axis);
            // Returns no offset when either projected direction is nearly zero, since an angle
            // between them would be meaningless.
            if (restDir.sqrMagnitude < 1e-6f || targetDir.sqrMagnitude < 1e-6f) return 0f;

            float signed = Vector3.SignedAngle(restDir, targetDir, axis);
            float sign = Vector3.Dot(Vector3.Cross(axis, restDir.normalized), Vector3.up) >= 0f ? 1f : -1f;
            return Mathf.Clamp(signed * sign + AC6MechStaticValues.songbirdAimPitchOffset,
                -AC6MechStaticValues.songbirdAimDownLimit, AC6MechStaticValues.songbirdAimUpLimit) * sign;
        }

        /// <summary>
        /// Depth-first search by exact name, checking the node itself first; returns the first
        /// match found.
        /// </summary>
        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                Transform f = FindDeep(c, name);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>
        /// Holds one side's configured names, its resolved transforms, and its per-frame state.
        /// applied is the smoothed angle and touched records whether the bone currently holds the
        /// written rotation. lastWritten and baseRot support the revert check.
        /// </summary>
        class Side
        {
            public string layerName;
            public string boneName;
            public string barrelBoneName;
            public string muzzleName;
            public string meshName;
            public int layer = -1;
            public Transform bone;
            public Transform barrelBone;
            public Transform muzzle;
            public Transform mesh;
            public float applied;
            public bool touched;
            public Quaternion lastWritten;
            public Quaternion baseRot;
        }
    }
}
