/*
 * Performs a weapon swap for one hand through the weapon bay. OnEnter takes the swap time from the
 * bay, or converts a fallback frame count to seconds when there is no bay, then notifies the bay
 * and starts the swap and loader-rail animations. The swap is applied once: by FixedUpdate when
 * the time passes, or by OnExit if the state ends first. The bay is then told the swap has ended.
 * Hand and target are synced with the state so remote peers apply the same swap.
 */
using AC6Mod.Mech;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech.States
{
    // Weapon swap: plays the swap and loader-rail animations for the hand and
    // applies the swap through the weapon bay once the swap time has passed,
    // or on exit if the state ends early.
    public class SwapWeapon : BaseState
    {
        public bool toWeapon2;
        public WeaponHand hand = WeaponHand.Right;

        private AC6WeaponBayController bay;
        private float swapTime;
        private bool applied;

        public override void OnEnter()
        {
            base.OnEnter();
            var ctx = MechContext.Of(gameObject);
            bay = ctx != null ? ctx.Bay : null;
            // The fallback is frames divided by ClipFps; for example, 12 frames at 30 fps is 0.4
            // s.
            swapTime = bay != null ? bay.SwapSeconds(hand) : (1f / AC6Names.ClipFps) * AC6MechStaticValues.weaponBaySwapFallbackFrame;
            if (bay != null) bay.OnSwapStarted(hand);
            var anim = GetModelAnimator();
            if (anim != null)
            {
                // GetLayerIndex returns -1 for a missing layer, so each animation is skipped when
                // its layer isn't there.
                int layer = anim.GetLayerIndex(AC6Names.Layer.Swap(hand));
                if (layer >= 0) anim.CrossFadeInFixedTime(AC6Names.State.Swap(hand), AC6MechStaticValues.weaponBaySwapCrossfade, layer);
                int rail = anim.GetLayerIndex(AC6Names.Layer.LoaderRail(hand));
                if (rail >= 0) anim.PlayInFixedTime("Extend", rail, 0f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!applied && fixedAge >= swapTime) Apply();
            // On the authority, the swap and the exit happen on the same tick.
            if (applied && isAuthority) outer.SetNextStateToMain();
        }

        private void Apply()
        {
            applied = true;
            if (bay != null) bay.ApplySwap(hand, toWeapon2);
        }

        public override void OnExit()
        {
            // Makes sure the swap still takes effect when the state is interrupted before
            // swapTime.
            if (!applied) Apply();
            if (bay != null) bay.OnSwapEnded(hand);
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The hand goes as one byte, then the bool; OnDeserialize reads them in the same
            // order.
            writer.Write((byte)hand);
            writer.Write(toWeapon2);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            hand = (WeaponHand)reader.ReadByte();
            toWeapon2 = reader.ReadBoolean();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => AC6MechPriority.StateMin(MechAction.WeaponSwap);
    }
}
