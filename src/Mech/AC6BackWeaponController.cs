/*
 * Schedules back-weapon volleys for two launchers, left and right, each tracked by its own Launch
 * record. Fire either starts a volley on an idle launcher or queues one behind the running volley.
 * BeginVolley computes every shot time and a commit end up front, from animation clip lengths when
 * the weapon has a launcher chain and from the weapon definition's timings when it does not.
 * FixedUpdate ticks both launchers, ending a volley once its commit end passes and starting any
 * queued one, and ticks the movement lock while a committed volley runs; LateUpdate fires due
 * chain shots. Shot payloads and the movement lock run only with effective authority, while sounds
 * and animations play on every instance.
 */
using System.Collections.Generic;
using AC6Mod.Core;
using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    [DefaultExecutionOrder(15000)]
    public class AC6BackWeaponController : MonoBehaviour
    {
        private CharacterBody body;
        private MechContext ctx;
        private MechMovementLock moveLock;

        /// <summary>
        /// Per-launcher state. w, vol, startTime, shotTimes and shotsFired describe the running
        /// volley; queued* hold a single follow-up volley; readyHoldUntil is the end of the refire
        /// window; lastW outlives EndVolley, which clears w, so ForceExtend can still find the
        /// launcher layers.
        /// </summary>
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
            public List<HurtBox> lockedTargets;
            public List<HurtBox> queuedTargets;
            public float readyHoldUntil;
            public BackWeaponDef lastW;
        }

        private readonly Launch left = new Launch();
        private readonly Launch right = new Launch();
        private bool fireLeftNext = true;
        private bool leftAvailable = true;
        private bool rightAvailable = true;

        /// <summary>
        /// True when exactly one launcher is available; with neither available it is false and
        /// NextSide keeps alternating.
        /// </summary>
        private bool SingleSide => leftAvailable != rightAvailable;
        private void Awake()
        {
            ctx = MechContext.Of(gameObject);
            body = ctx.Body;
            moveLock = ctx.MoveLock;
        }

        /// <summary>
        /// With one launcher, returns that side without touching the alternation; with both,
        /// returns fireLeftNext and flips it, so successive calls give left, right, left.
        /// </summary>
        public bool NextSide()
        {
            if (SingleSide) return leftAvailable;
            bool goLeft = fireLeftNext;
            fireLeftNext = !fireLeftNext;
            return goLeft;
        }

        /// <summary>
        /// Refire is possible only on an idle launcher inside the window that TickLaunch opens when
        /// a refire-capable volley ends.
        /// </summary>
        public bool WouldRefire(BackWeaponDef w, bool goLeft)
        {
            Launch ls = goLeft ? left : right;
            return w != null && w.SupportsRefire && !ls.active && Time.fixedTime <= ls.readyHoldUntil;
        }
        public bool IsNextLauncherFree()
        {
            // Same side choice as NextSide, but it only peeks and does not flip fireLeftNext.
            Launch ls = (SingleSide ? leftAvailable : fireLeftNext) ? left : right;
            return !ls.active;
        }
        public void SetAvailableLaunchers(bool left, bool right)
        {
            leftAvailable = left;
            rightAvailable = right;
        }

        /// <summary>
        /// An idle launcher starts at once. A busy one keeps one queued volley, so a second call
        /// while busy replaces the earlier queued weapon and targets.
        /// </summary>
        public void Fire(BackWeaponDef w, bool goLeft, bool refire, List<HurtBox> lockedTargets = null)
        {
            if (w == null) return;
            Launch ls = goLeft ? left : right;
            if (!ls.active)
            {
                ls.lockedTargets = lockedTargets;
                BeginVolley(ls, goLeft, w, refire && w.SupportsRefire);
                return;
            }
            ls.queued = true;
            ls.queuedW = w;
            ls.queuedTargets = lockedTargets;
        }

        public void ForceExtend()
        {
            ForceExtend(left, true);
            ForceExtend(right, false);
        }
        private void ForceExtend(Launch ls, bool isLeft)
        {
            // Clearing readyHoldUntil closes the refire window, so the next volley plays its start
            // animation again.
            if (ls.active || ls.lastW == null || !ls.lastW.HasLauncherChain) return;
            ls.readyHoldUntil = 0f;
            CrossFade(isLeft ? ls.lastW.launcherLayerLeft : ls.lastW.launcherLayerRight,
                      ls.lastW.launcherIdleState, 0.1f);
        }

        private void BeginVolley(Launch ls, bool goLeft, BackWeaponDef w, bool refire)
        {
            ls.active = true;
            ls.w = w;
            ls.lastW = w;
            // Without a volley factory the launch still runs its timing, animations and sounds,
            // but fires no payload.
            ls.vol = w.createVolley != null ? w.createVolley() : null;
            ls.startTime = Time.fixedTime;
            ls.shotsFired = 0;
            ls.readyHoldUntil = 0f;

            bool auth = body != null && Util.HasEffectiveAuthority(body.gameObject);
            if (auth && ls.vol != null) ls.vol.Begin(body, goLeft, ls.lockedTargets);
            // Locked targets are handed to the volley once and then dropped, so a later volley
            // never reuses them.
            ls.lockedTargets = null;

            float lockDecel;
            if (w.HasLauncherChain)
            {
                // cursor is the running time since volley start; a refire begins at the first shot
                // clip, so it starts at zero.
                float cursor = refire ? 0f : ClipLength(goLeft, w, w.launcherStartState);  // a refire skips the start animation
                lockDecel = cursor;
                ls.shotTimes = new float[w.launcherShotStates.Length];
                for (int i = 0; i < w.launcherShotStates.Length; i++)
                {
                    int wf = (w.launcherShotFrames != null && i < w.launcherShotFrames.Length) ? w.launcherShotFrames[i] : 1;
                    // A shot fires at its authored frame within its clip: frame 1 or no entry
                    // fires at the clip start, and at 30 frames per second frame 4 fires 0.1 s in.
                    ls.shotTimes[i] = cursor + Mathf.Max(0, wf - 1) / AC6Names.ClipFps;  // shot animations are authored at 30 FPS
                    cursor += ClipLength(goLeft, w, w.launcherShotStates[i]);
                }
                if (w.launcherTailStates != null)
                    foreach (string t in w.launcherTailStates) cursor += ClipLength(goLeft, w, t);
                // Tail clips extend commitEnd, so the launcher stays busy until the whole chain
                // has played.
                ls.commitEnd = cursor;

                CrossFade(goLeft ? w.launcherLayerLeft : w.launcherLayerRight,
                          refire ? w.launcherShotStates[0] : w.launcherStartState, 0.05f);
            }
            else
            {
                // Attack speed, clamped to at least 0.1, shortens only the spacing: delay 0.2,
                // interval 0.3 and speed 1.5 give shots at 0.2, 0.4 and 0.6 s.
                float speed = body != null ? Mathf.Max(0.1f, body.attackSpeed) : 1f;
                ls.shotTimes = new float[w.shots];
                for (int i = 0; i < w.shots; i++)
                    ls.shotTimes[i] = w.fireStartDelay + i * w.shotInterval / speed;
                ls.commitEnd = w.volleyDuration;
                lockDecel = w.lockDecelTime;
                if (!string.IsNullOrEmpty(w.launchSound))
                    Util.PlaySound(w.launchSound, gameObject);
            }

            CrossFade(goLeft ? w.animLayerLeft : w.animLayerRight,
                      goLeft ? w.animStateLeft : w.animStateRight, 0.05f);

            // For a chain weapon the lock's deceleration time is the start clip's length, or zero
            // on a refire.
            if (w.committed && body != null && auth && moveLock != null)
            {
                moveLock.Begin(ls, lockDecel);
                ls.committedHeld = true;
            }
        }

        private void FixedUpdate()
        {
            bool auth = body != null && Util.HasEffectiveAuthority(body.gameObject);
            TickLaunch(left, true, auth);
            TickLaunch(right, false, auth);
            if (moveLock != null)
            {
                // The lock is ticked only for the side that began it, keyed by its Launch record.
                if (left.active && left.committedHeld) moveLock.Tick(left);
                if (right.active && right.committedHeld) moveLock.Tick(right);
            }
        }
        private void LateUpdate()
        {
            bool auth = body != null && Util.HasEffectiveAuthority(body.gameObject);
            // Chain shots are timed against the animation, so they are fired here after the
            // animator has updated; elapsed still uses fixedTime.
            FireDueShots(left, true, auth, true);   // chain launches fire on LateUpdate
            FireDueShots(right, false, auth, true);
        }

        private void FireDueShots(Launch ls, bool goLeft, bool authority, bool chainOnly)
        {
            if (!ls.active || (chainOnly && !ls.w.HasLauncherChain)) return;
            float elapsed = Time.fixedTime - ls.startTime;
            // A loop rather than one check, so a long frame fires every shot that has come due
            // since the last call, in order.
            while (ls.shotsFired < ls.shotTimes.Length && elapsed >= ls.shotTimes[ls.shotsFired])
            {
                if (authority && ls.vol != null) ls.vol.FireShot(body, goLeft, ls.shotsFired);
                if (ls.w.shotSounds != null)
                    foreach (string sound in ls.w.shotSounds)
                        Util.PlaySound(sound, gameObject);
                // Zero means no Wwise node is set.
                if (ls.w.shotSoundNode != 0u)
                    WwiseNode.Play(ls.w.shotSoundNode, gameObject);
                ls.shotsFired++;
            }
        }

        private void TickLaunch(Launch ls, bool goLeft, bool authority)
        {
            if (!ls.active) return;
            float elapsed = Time.fixedTime - ls.startTime;
            // A chain launch normally fires in LateUpdate; at commit end it fires any shots still
            // due here so none are lost when the volley ends.
            if (!ls.w.HasLauncherChain || elapsed >= ls.commitEnd)
                FireDueShots(ls, goLeft, authority, false);
            if (elapsed >= ls.commitEnd)
            {
                // Kept because EndVolley clears ls.w.
                BackWeaponDef def = ls.w;
                EndVolley(ls, goLeft);
                if (def.SupportsRefire)
                    ls.readyHoldUntil = Time.fixedTime + def.readyHoldSeconds;
                if (ls.queued)
                {
                    BackWeaponDef next = ls.queuedW;
                    ls.queued = false;
                    ls.queuedW = null;
                    ls.lockedTargets = ls.queuedTargets;
                    ls.queuedTargets = null;
                    // The queued volley starts in the same tick, as a refire when its weapon
                    // supports it, skipping the start animation.
                    BeginVolley(ls, goLeft, next, next.SupportsRefire);
                }
            }
        }

        private void EndVolley(Launch ls, bool goLeft)
        {
            // Returns the weapon's body animation layer to its "Empty" state.
            CrossFade(goLeft ? ls.w.animLayerLeft : ls.w.animLayerRight, "Empty", 0.1f);
            if (ls.committedHeld && moveLock != null)
            {
                moveLock.End(ls);
                ls.committedHeld = false;
            }
            ls.active = false;
            ls.vol = null;
            ls.w = null;
        }

        // animation length via the shared helper, with the per-backweapon table as a safety net
        private float ClipLength(bool goLeft, BackWeaponDef w, string state)
        {
            // fb stays 0 when the weapon has no fallback entry for this state.
            float fb = 0f;
            if (w.launcherFallbackSeconds != null) w.launcherFallbackSeconds.TryGetValue(state, out fb);
            // The full clip name is the side's clip prefix followed by the state name.
            string clip = (goLeft ? w.launcherClipLeft : w.launcherClipRight) + state;
            return MechAnim.ClipLength(ctx.Animator, clip, fb);
        }

        private void CrossFade(string layer, string state, float duration)
        {
            Animator anim = ctx.Animator;
            // A missing animator, layer name or state makes the crossfade a silent no-op, as does
            // a layer the animator does not have.
            if (anim == null || string.IsNullOrEmpty(layer) || string.IsNullOrEmpty(state)) return;
            int idx = anim.GetLayerIndex(layer);
            if (idx >= 0) anim.CrossFadeInFixedTime(state, duration, idx);
        }
    }
}
