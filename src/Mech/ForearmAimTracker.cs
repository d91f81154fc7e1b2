/*
 * Tilts each forearm toward the aim pitch while that arm is firing, on top of the animated pose.
 * Each Apply undoes its own previous offset, eases a per-arm angle toward the target, and rotates
 * the bone about the body's horizontal right axis.
 */
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech {
	public class ForearmAimTracker {
		private readonly Arm[] arms;
		private readonly Transform model;
		private readonly InputBankTest inputBank;
		private readonly CharacterDirection direction;

		public ForearmAimTracker(GameObject model, MechContext ctx) {
			this.model = model.transform;
			ChildLocator locator = model.GetComponent<ChildLocator>();
			this.arms = new Arm[] {
				new Arm { hand = WeaponHand.Right, bone = locator != null ? locator.FindChild("ForearmR") : null },
				new Arm { hand = WeaponHand.Left, bone = locator != null ? locator.FindChild("ForearmL") : null },
			};
			if (ctx != null) {
				inputBank = ctx.InputBank;
				direction = ctx.Direction;
			}
		}

		/// <summary>
		/// Pile bunker, assault armor and a swap on that hand all suppress aiming. The left arm
		/// also counts TaiYang fire as shooting.
		/// </summary>
		public static bool IsShooting(MechAnimFrame f, WeaponHand hand) {
			if (f.PileBunkerActive || f.AssaultArmorActive || f.Swapping(hand)) return false;
			if (hand == WeaponHand.Right)
				return f.rightArmState == MechAnimFrame.sFireMG
					|| f.rightArmState == MechAnimFrame.sChargeCurtis
					|| f.curtisFireState == MechAnimFrame.sFireCurtisBody;
			return f.leftArmState == MechAnimFrame.sFireMG
				|| f.leftArmState == MechAnimFrame.sChargeCurtis
				|| f.curtisFireState == MechAnimFrame.sFireCurtisBodyL
				|| f.taiYangState == MechAnimFrame.sTaiYangFire;
		}

		public void Apply(MechAnimFrame f, float deltaTime) {
			// A missing config entry leaves aiming enabled.
			bool enabled = AC6MechConfig.forearmAimEnabled == null || AC6MechConfig.forearmAimEnabled.Value;
			const float MaxDegrees = 15f;
			// Uses an exponential smoothing factor, so the easing speed doesn't depend on frame
			// rate.
			float speed = 1f - Mathf.Exp(-AC6MechStaticValues.forearmAimSmoothing * deltaTime);

			float desired = 0f;
			bool hasPitch = false;
			if (inputBank != null) {
				Vector3 aim = inputBank.aimDirection;
				if (aim.sqrMagnitude > 0.0001f) {
					aim.Normalize();
					// For example, aim.y of 0.5 gives asin 30°, which is clamped to 15.
					desired = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * Mathf.Rad2Deg, -MaxDegrees, MaxDegrees);
					hasPitch = true;
				}
			}

			Vector3 flatForward = direction != null ? direction.forward : model.forward;
			flatForward.y = 0f;
			Vector3 pitchAxis = flatForward.sqrMagnitude > 1e-6f
				? Vector3.Cross(Vector3.up, flatForward.normalized)
				: model.right;

			foreach (Arm arm in arms) {
				if (arm.bone == null) continue;

				Quaternion animPose = arm.bone.localRotation;
				// If the bone still holds last frame's written rotation, the animator didn't
				// overwrite it. The saved base pose is then restored so offsets don't stack.
				if (arm.touched && Quaternion.Angle(animPose, arm.lastWritten) < 0.001f) {
					animPose = arm.baseRot;
				}
				arm.bone.localRotation = animPose;
				arm.baseRot = animPose;

				float target = enabled && hasPitch && IsShooting(f, arm.hand) ? desired : 0f;
				arm.applied = Mathf.Lerp(arm.applied, target, speed);

				if (Mathf.Abs(arm.applied) > 0.01f) {
					// Negated so a positive, upward pitch raises the forearm.
					arm.bone.rotation = Quaternion.AngleAxis(-arm.applied, pitchAxis) * arm.bone.rotation;
					arm.lastWritten = arm.bone.localRotation;
					arm.touched = true;
				} else {
					// Tiny angles snap to zero and leave the bone to the animator.
					arm.applied = 0f;
					arm.touched = false;
				}
			}
		}

		private class Arm {
			public WeaponHand hand;
			public Transform bone;
			public float applied;
			public bool touched;
			public Quaternion lastWritten;
			public Quaternion baseRot;
		}
	}
}
