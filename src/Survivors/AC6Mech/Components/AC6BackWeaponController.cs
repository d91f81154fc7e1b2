using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    // Per-body back-weapon driver: one launch channel per side, so back-to-back
    // volleys queue on the matching channel.
    [DefaultExecutionOrder(15000)]
    public class AC6BackWeaponController : MonoBehaviour
    {
        /// <summary>
        /// Each side keeps its own Launch record, so left and right volleys time, queue and end
        /// independently.
        /// </summary>
        private RoR2.CharacterBody body;
        // Shared movement lock: a committed launch holds the mech in place via the character motor.
        private MechMovementLock moveLock;

        public static AC6BackWeaponController Get(GameObject go)
        {
            // Lazily added, so callers such as PileBunker can reach the controller without a prior
            // setup step.
            return go.GetComponent<AC6BackWeaponController>() ?? go.AddComponent<AC6BackWeaponController>();
        }

        private void Awake()
        {
            body = GetComponent<RoR2.CharacterBody>();
        }

        // Alternating side parity.
        public bool NextSide()
        {
            bool v = fireLeftNext;
            fireLeftNext = !fireLeftNext;
            return v;
        }

        // Would a refire on this side currently resolve to a refire?
        public bool WouldRefire(BackWeaponDef w, bool goLeft)
        {
            Launch ls = goLeft ? left : right;
            // A refire is allowed only while the side is idle and still inside the hold window
            // opened when its last volley ended.
            return w != null && w.SupportsRefire && !ls.active && Time.fixedTime <= ls.readyHoldUntil;
        }

        // refire = true to continue the held stance without a windup; false for a
        // normal launch. A press while this side is already firing queues exactly one
        // follow-up volley (latest weapon wins); a further press while one is queued
        // replaces it rather than stacking.
        public void Fire(BackWeaponDef w, bool goLeft, bool refire)
        {
            if (w == null) return;
            Launch ls = goLeft ? left : right;
            if (!ls.active)
            {
                BeginVolley(ls, goLeft, w, refire && w.SupportsRefire);
                return;
            }
            // Overwrites any earlier queued weapon, so at most one follow-up volley is ever
            // pending per side.
            ls.queued = true;
            ls.queuedW = w;
        }

        // A new primary attack is about to fire. Revert each idle side's ready stance
        // so the weapons never show half-way animation poses. Volleys in flight keep
        // their clips — those are mid-shot.
        public void ForceExtend()
        {
            foreach ((Launch ls, bool isLeft) in new[] { (left, true), (right, false) })
            {
                if (ls.active) continue;
                if (ls.lastW == null || !ls.lastW.HasLauncherChain) continue;
                // Clearing the hold also closes the refire window, so the next back press after a
                // primary does a full windup.
                ls.readyHoldUntil = 0f;
                CrossFade(isLeft ? ls.lastW.launcherLayerLeft : ls.lastW.launcherLayerRight, ls.lastW.launcherIdleState, 0.1f);
            }
        }

        private void BeginVolley(Launch ls, bool goLeft, BackWeaponDef w, bool refire)
        {
            ls.active = true;
            ls.w = w;
            ls.lastW = w;
            // The volley object can be null; shot scheduling, sounds and animation still run
            // without it.
            ls.vol = w.createVolley != null ? w.createVolley() : null;
            ls.startTime = Time.fixedTime;
            ls.shotsFired = 0;
            ls.readyHoldUntil = 0f; // committed to a real volley: no refire window

            bool auth = body != null && Util.HasEffectiveAuthority(body.gameObject);
            // Projectile logic runs only with effective authority; the animation and timing run on
            // every peer.
            if (auth) ls.vol?.Begin(body, goLeft);

            float movementFreeze;
            if (w.HasLauncherChain)
            {
                // Timeline from the chain's own clips: windup (skipped on refire), then
                // shot i at its clip start + (launcherShotFrames[i] - 1)/30 s, commit
                // after the whole chain including the tail clips.
                float t = refire ? 0f : ClipLength(goLeft, w, w.launcherStartState);
                // Movement is frozen only through the windup clip, or not at all on a refire where
                // t starts at 0.
                movementFreeze = t;
                ls.shotTimes = new float[w.launcherShotStates.Length];
                for (int i = 0; i < w.launcherShotStates.Length; i++)
                {
                    int frame = w.launcherShotFrames != null && i < w.launcherShotFrames.Length ? w.launcherShotFrames[i] : 1;
                    // Frames are 1-based: frame 1 fires at the clip start, and frame 7 fires 0.2 s
                    // into its clip.
                    ls.shotTimes[i] = t + Mathf.Max(0, frame - 1) / AC6Names.ClipFps;
                    t += ClipLength(goLeft, w, w.launcherShotStates[i]);
                }
                if (w.launcherTailStates != null)
                    foreach (string s in w.launcherTailStates) t += ClipLength(goLeft, w, s);
                ls.commitEnd = t;
                CrossFade(goLeft ? w.launcherLayerLeft : w.launcherLayerRight,
                    refire ? w.launcherShotStates[0] : w.launcherStartState, 0.05f);
            }
            else
            {
                float haste = body != null ? Mathf.Max(0.1f, body.attackSpeed) : 1f;
                ls.shotTimes = new float[w.shots];
                for (int i = 0; i < w.shots; i++)
                    ls.shotTimes[i] = w.fireStartDelay + i * w.shotInterval / haste;
                // A non-chain volley's commit length does not scale with attack speed.
                ls.commitEnd = w.volleyDuration;
                movementFreeze = w.lockDecelTime;

                Util.PlaySound("Play_item_proc_missile_fire", base.gameObject);
            }

            CrossFade(goLeft ? w.animLayerLeft : w.animLayerRight,
                goLeft ? w.animStateLeft : w.animStateRight, 0.05f);

            if (w.committed && body != null && auth)
            {
                moveLock = MechMovementLock.Get(base.gameObject);
                moveLock.Begin(body.characterMotor, movementFreeze);
                ls.committedHeld = true;
            }
        }

        private void FixedUpdate()
        {
            bool auth = body != null && Util.HasEffectiveAuthority(body.gameObject);
            TickLaunch(left, true, auth);
            TickLaunch(right, false, auth);

            // The lock is ticked only while a committed volley is running on either side.
            if (((left.active && left.committedHeld) || (right.active && right.committedHeld)) && moveLock != null && body != null)
                moveLock.Tick(body.characterMotor);
        }

        // Late update so a chain shot's SFX and volley see the pose this frame has
        // walked into, not last frame's.
        private void LateUpdate()
        {
            bool auth = body != null && Util.HasEffectiveAuthority(body.gameObject);
            FireDueShots(left, true, auth, true);
            FireDueShots(right, false, auth, true);
        }

        // Fires every shot whose scheduled time has passed; chainOnly skips volleys
        // without a launcher chain.
        private void FireDueShots(Launch ls, bool goLeft, bool authority, bool chainOnly)
        {
            if (!ls.active || (chainOnly && !ls.w.HasLauncherChain)) return;
            float t = Time.fixedTime - ls.startTime;
            // Catches up on every shot whose time has passed, so a long frame can fire several
            // shots in one call.
            while (ls.shotsFired < ls.shotTimes.Length && t >= ls.shotTimes[ls.shotsFired])
            {
                if (authority) ls.vol?.FireShot(body, goLeft, ls.shotsFired);
                if (ls.w.shotSounds != null)
                    foreach (string s in ls.w.shotSounds) Util.PlaySound(s, base.gameObject);
                ls.shotsFired++;
            }
        }

        private void TickLaunch(Launch ls, bool goLeft, bool authority)
        {
            if (!ls.active) return;
            float t = Time.fixedTime - ls.startTime;

            // Non-chain volleys fire on this tick; chain volleys fire from LateUpdate,
            // with any shots still due flushed once the commit ends.
            if (!ls.w.HasLauncherChain || t >= ls.commitEnd) FireDueShots(ls, goLeft, authority, false);

            if (t >= ls.commitEnd)
            {
                BackWeaponDef finished = ls.w;
                // EndVolley clears ls.w, so the finished weapon is read before the call.
                EndVolley(ls, goLeft);
                // Refire-capable weapons open a refire window: for a short beat the
                // next press continues this weapon's held stance.
                if (finished.SupportsRefire) ls.readyHoldUntil = Time.fixedTime + finished.readyHoldSeconds;
                if (ls.queued)
                {
                    BackWeaponDef next = ls.queuedW;
                    ls.queued = false;
                    ls.queuedW = null;
                    // A queued volley starts immediately as a refire when the weapon supports it,
                    // skipping the windup.
                    BeginVolley(ls, goLeft, next, next.SupportsRefire);
                }
            }
        }

        private void EndVolley(Launch ls, bool goLeft)
        {
            // Fade this side's layer back to its empty state.
            CrossFade(goLeft ? ls.w.animLayerLeft : ls.w.animLayerRight, "Empty", 0.1f);

            if (ls.committedHeld && moveLock != null)
            {
                // Ends the shared lock only if this side took it.
                moveLock.End(body != null ? body.characterMotor : null);
                ls.committedHeld = false;
            }

            ls.active = false;
            ls.vol = null;
            ls.w = null;
        }

        // Clip length for a launcher state (the state names mirror the clip names):
        // the matching animation clip in the model's animator runtime controller,
        // trusted over any declared fallback; unknown clips fall back to the declared seconds.
        private float ClipLength(bool goLeft, BackWeaponDef w, string clip)
        {
            float fallback = 0f;
            if (w.launcherFallbackSeconds != null) w.launcherFallbackSeconds.TryGetValue(clip, out fallback);
            Animator anim = ModelAnimator();
            string want = (goLeft ? w.launcherClipLeft : w.launcherClipRight) + clip;
            if (anim != null && anim.runtimeAnimatorController != null)
            {
                foreach (AnimationClip c in anim.runtimeAnimatorController.animationClips)
                    if (c != null && (c.name == want || c.name.EndsWith("|" + want))) return c.length;
            }
            return fallback;
        }

        private void CrossFade(string layer, string state, float duration)
        {
            Animator anim = ModelAnimator();
            if (anim == null || string.IsNullOrEmpty(layer) || string.IsNullOrEmpty(state)) return;
            int idx = anim.GetLayerIndex(layer);
            // An unknown layer name yields -1 and the crossfade is skipped.
            if (idx >= 0) anim.CrossFadeInFixedTime(state, duration, idx);
        }

        private Animator ModelAnimator()
        {
            Transform mt = body != null && body.modelLocator != null ? body.modelLocator.modelTransform : null;
            return mt != null ? mt.GetComponent<Animator>() : null;
        }

        private readonly Launch left = new Launch();
        private readonly Launch right = new Launch();

        // Starts on the left side.
        private bool fireLeftNext = true;

        private class Launch
        {
            public bool active;
            public BackWeaponDef w;
            public IBackWeaponVolley vol;
            public float startTime;
            public float[] shotTimes;
            public int shotsFired;
            public float commitEnd;
            public bool committedHeld;
            public bool queued;
            public BackWeaponDef queuedW;
            // Refire window: until this time, the next press continues the weapon's
            // held stance instead of a windup.
            public float readyHoldUntil;
            // Last volley weapon per side (survives EndVolley) so a primary press can
            // drop the ready stance while the back weapon is visible.
            public BackWeaponDef lastW;
        }
    }
}
