/*
 * Builds mount records once in the constructor from the particle systems under each Thruster_
 * transform. Each Apply resets every mount to unlit at base lifetime, lets the frame's states
 * light mounts through their profiles, then pushes each mount's wanted state to its particles. A
 * mount lit by several profiles emits once, with the longest lifetime requested. Boost start-up
 * particles play only while the body is in the sprint-start state. The two pile bunker effects
 * each fire once per pile bunker use, at fixed points of pileTime. Mount objects are shared by
 * mounts, byName and profileMounts, so a flag set through a profile shows up in the mounts loop.
 */
using System;
using System.Collections.Generic;
using AC6Mod.Core;
using UnityEngine;

namespace AC6Mod.Mech
{
    // Thruster flame VFX, profile-driven: a profile is a set of thruster locator clusters lit
    // with a flame lifetime. Movement, dodge, sprint, jetpack and override-layer states pick
    // the profiles each frame.
    public class ThrusterVFXController
    {
        /// <summary>
        /// Last state pushed to the boost start-up systems, so Play or Stop runs only when it
        /// changes.
        /// </summary>
        private bool boostStartupActive;

        private readonly GameObject model;
        private readonly List<Mount> mounts = new List<Mount>();
        private readonly List<ParticleSystem> boostStartupSystems = new List<ParticleSystem>();
        /// <summary>
        /// Indexed by (int)ThrusterProfile; entries for profiles missing from thrusterProfiles stay
        /// null, and AddProfile skips them.
        /// </summary>
        private Mount[][] profileMounts;

        private ParticleSystem pileSparkVfx;
        /// <summary>
        /// Set once the spark has played in the current pile bunker use; reset when the pile layer
        /// goes inactive.
        /// </summary>
        private bool pileSparkFired;

        private ParticleSystem pileFireballVfx;
        private bool pileFireballFired;

        public ThrusterVFXController(GameObject model)
        {
            this.model = model;
            BuildMounts();
        }

        private void BuildMounts()
        {
            Dictionary<string, Mount> byName = new Dictionary<string, Mount>();
            List<ParticleSystem> clusterSystems = new List<ParticleSystem>();
            foreach (Transform transform in model.GetComponentsInChildren<Transform>(true))
            {
                // Every transform named Thruster_… is a candidate cluster, and each of its
                // descendant particle systems joins that cluster.
                if (!transform.name.StartsWith("Thruster_"))
                    continue;
                ParticleSystem[] systems = transform.GetComponentsInChildren<ParticleSystem>(true);
                if (systems.Length == 0)
                    continue;

                // Boost start-up particles are kept apart from the steady flames.
                clusterSystems.Clear();
                for (int i = 0; i < systems.Length; i++)
                {
                    // Every adopted system is stopped and emptied, so no flame shows until Apply
                    // lights its mount.
                    systems[i].Clear();
                    systems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    if (systems[i].gameObject.name.StartsWith("Boost_particle"))
                        boostStartupSystems.Add(systems[i]);
                    else
                        clusterSystems.Add(systems[i]);
                }
                // A cluster holding only Boost_particle systems gets no mount.
                if (clusterSystems.Count == 0)
                    continue;

                // active false makes the first emission count as a first play, and appliedLifetime
                // -1 differs from any lifetime the statics supply.
                Mount mount = new Mount
                {
                    systems = clusterSystems.ToArray(),
                    active = false,
                    emit = false,
                    lifetime = AC6MechStaticValues.thrusterLifetimeBase,
                    appliedLifetime = -1f
                };
                mounts.Add(mount);
                // If two clusters share a name, byName keeps the later one, but both stay in
                // mounts.
                byName[transform.name] = mount;
            }

            // The array is sized to the enum's value count, so indexing by (int)profile needs
            // every profile value to fall below that count.
            int profileKinds = Enum.GetValues(typeof(ThrusterProfile)).Length;
            profileMounts = new Mount[profileKinds][];
            foreach (var entry in AC6MechStaticValues.thrusterProfiles)
            {
                List<Mount> members = new List<Mount>();
                foreach (string locator in entry.Value)
                {
                    Mount member;
                    // Locator names with no matching Thruster_ mount are skipped without a
                    // message.
                    if (byName.TryGetValue(locator, out member))
                        members.Add(member);
                }
                profileMounts[(int)entry.Key] = members.ToArray();
            }

            // The pile effects are found anywhere under the model by exact object name; with
            // duplicates, the last one found is kept.
            foreach (ParticleSystem system in model.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (system.gameObject.name == "PileBunker_Sparks")
                    pileSparkVfx = system;
                else if (system.gameObject.name == "PileBunker_Fireball")
                    pileFireballVfx = system;
            }
            foreach (ParticleSystem vfx in new[] { pileSparkVfx, pileFireballVfx })
            {
                if (vfx != null)
                {
                    vfx.Clear();
                    vfx.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }

            Log.Verbose($"[Thruster] adopted flames on {mounts.Count} locators + {boostStartupSystems.Count} boost-startup particles (on/off control only); pile VFX spark={(pileSparkVfx ? "y" : "n")} fireball={(pileFireballVfx ? "y" : "n")}");
        }

        // Turns off autoplay and emission on every thruster particle system under a model root.
        public static void DisableFlames(GameObject modelRoot)
        {
            if (modelRoot == null)
                return;
            foreach (Transform transform in modelRoot.GetComponentsInChildren<Transform>(true))
            {
                if (!transform.name.StartsWith("Thruster_"))
                    continue;
                foreach (ParticleSystem system in transform.GetComponentsInChildren<ParticleSystem>(true))
                {
                    // With autoplay off and emission disabled, the systems start nothing on awake,
                    // and a later Play spawns no particles.
                    var main = system.main;
                    main.playOnAwake = false;
                    var emission = system.emission;
                    emission.enabled = false;
                    system.Clear();
                    system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }

        public void Apply(MechAnimFrame f)
        {
            // Per-frame reset: every mount starts unlit at base lifetime, so only profiles chosen
            // this frame light it.
            for (int i = 0; i < mounts.Count; i++)
            {
                mounts[i].emit = false;
                mounts[i].lifetime = AC6MechStaticValues.thrusterLifetimeBase;
            }

            // When the frame is not alive, nothing is resolved, so the loop below stops every
            // mount that was active.
            if (f.alive)
                ResolveTargets(f);

            for (int i = 0; i < mounts.Count; i++)
                Apply(mounts[i]);

            ApplyBoostStartup(f);
            ApplyPileBunkerVFX(f);
        }

        private void ApplyPileBunkerVFX(MechAnimFrame f)
        {
            if (pileSparkVfx == null && pileFireballVfx == null)
                return;
            // Clearing the fired flags while the pile layer is inactive arms both effects for the
            // next use.
            if (!f.alive || !f.PileBunkerActive)
            {
                pileSparkFired = false;
                pileFireballFired = false;
                return;
            }

            float cur = f.pileTime;
            // Each effect plays on the first frame pileTime reaches its threshold and not again
            // until reset; if pileTime passes both thresholds within one frame, both play that
            // frame.
            if (!pileSparkFired && pileSparkVfx != null && cur >= 0.21153846f)
            {
                pileSparkVfx.Play(true);
                pileSparkFired = true;
            }
            if (!pileFireballFired && pileFireballVfx != null && cur >= 0.7692308f)
            {
                pileFireballVfx.Play(true);
                pileFireballFired = true;
            }
        }

        private void ApplyBoostStartup(MechAnimFrame f)
        {
            if (boostStartupSystems.Count == 0)
                return;
            // Comparing with the last pushed state keeps Play from restarting the start-up burst
            // on every frame.
            bool want = f.alive && f.bodyState == MechAnimFrame.sSprintStart;
            if (want == boostStartupActive)
                return;
            for (int i = 0; i < boostStartupSystems.Count; i++)
            {
                if (want)
                    boostStartupSystems[i].Play(true);
                else
                    boostStartupSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            boostStartupActive = want;
        }

        private void ResolveTargets(MechAnimFrame f)
        {
            // A dodge returns early, so it also skips the jetpack and override-layer profiles for
            // that frame.
            if (TryResolveDodge(f))
                return;

            int state = f.bodyState;
            if (state == MechAnimFrame.sGroundMove || state == MechAnimFrame.sAirborne)
            {
                // Each axis lights one side through clamping. Example: fwd 0.6 and right -0.4 give
                // BoostFwd 0.6, BoostBack 0, BoostLeft 0.4 and BoostRight 0. Each weight must
                // still exceed thrusterActiveWeight.
                float fwd = f.inputForward;
                float right = f.inputRight;
                AddProfile(ThrusterProfile.BoostFwd, Mathf.Clamp01(fwd), AC6MechStaticValues.thrusterLifetimeBase);
                AddProfile(ThrusterProfile.BoostBack, Mathf.Clamp01(-fwd), AC6MechStaticValues.thrusterLifetimeBase);
                AddProfile(ThrusterProfile.BoostLeft, Mathf.Clamp01(-right), AC6MechStaticValues.thrusterLifetimeBase);
                AddProfile(ThrusterProfile.BoostRight, Mathf.Clamp01(right), AC6MechStaticValues.thrusterLifetimeBase);
            }
            else if (state == MechAnimFrame.sSprint)
            {
                AddProfile(ThrusterProfile.AssaultBoost, 1f, AC6MechStaticValues.thrusterLifetimeAssaultBoost);
            }
            else if (state == MechAnimFrame.sJumpTakeoff)
            {
                AddProfile(ThrusterProfile.JumpTakeoff, 1f, AC6MechStaticValues.thrusterLifetimeBase);
            }
            // The jetpack adds to whatever the body state chose; it is not an else branch.
            if (f.jetpacking)
                AddProfile(ThrusterProfile.Jetpack, 1f, AC6MechStaticValues.thrusterLifetimeJetpack);

            // Custom animation layers - one profile lit per layer, gated on that layer
            // actually playing its state (weight alone also runs on the transition).
            AddOverrideLayer(f.pileWeight, f.pileState, MechAnimFrame.sPileBunker, ThrusterProfile.PileBunker);
            AddOverrideLayer(f.sprintFireWeight, f.sprintFireState, MechAnimFrame.sAssaultBoostShooting, ThrusterProfile.AssaultBoostShooting);
            AddOverrideLayer(f.rightArmWeight, f.rightArmState, MechAnimFrame.sFireMG, ThrusterProfile.FireMG);
        }

        // A boost dodge lights the profile of its direction and overrides the other movement profiles.
        private bool TryResolveDodge(MechAnimFrame f)
        {
            int dodge = f.dodgeState;
            ThrusterProfile profile;
            if (dodge == MechAnimFrame.sBoostDodgeFwd)
                profile = ThrusterProfile.BoostFwd;
            else if (dodge == MechAnimFrame.sBoostDodgeBack)
                profile = ThrusterProfile.BoostBack;
            else if (dodge == MechAnimFrame.sBoostDodgeLeft)
                profile = ThrusterProfile.BoostLeft;
            else if (dodge == MechAnimFrame.sBoostDodgeRight)
                profile = ThrusterProfile.BoostRight;
            else
                return false;

            AddProfile(profile, 1f, AC6MechStaticValues.thrusterLifetimeDodge);
            return true;
        }

        private void AddOverrideLayer(float weight, int state, int stateHash, ThrusterProfile profile)
        {
            // A positive weight alone is not enough: the layer's current state must also be the
            // expected one.
            if (weight <= 0f || state != stateHash)
                return;
            AddProfile(profile, weight, AC6MechStaticValues.thrusterLifetimeBase);
        }
        private void AddProfile(ThrusterProfile profile, float weight, float lifetime)
        {
            // Weight only gates on or off and never scales emission; a weight equal to the
            // threshold leaves the profile unlit.
            if (weight <= AC6MechStaticValues.thrusterActiveWeight)
                return;
            Mount[] located = profileMounts[(int)profile];
            if (located == null)
                return;
            for (int i = 0; i < located.Length; i++)
            {
                Mount m = located[i];
                m.emit = true;
                // Lifetime keeps the largest value among all profiles lighting this mount this
                // frame. Example: base and jetpack both lighting one mount leave it with the
                // larger of the two.
                if (lifetime > m.lifetime)
                    m.lifetime = lifetime;
            }
        }

        // Acts only when the mount starts emitting or its lifetime changes; stops it when it no
        // longer emits.
        private void Apply(Mount m)
        {
            bool want = m.emit;
            // Only systems[0] is simulated, played and stopped, with children included, so the
            // other systems follow only when they are its children.
            ParticleSystem first = m.systems[0];
            if (want)
            {
                bool firstPlay = !m.active;
                // An exact float compare is enough here, because lifetime is only ever assigned
                // from the same static fields.
                bool lifetimeChanged = m.appliedLifetime != m.lifetime;
                if (firstPlay || lifetimeChanged)
                {
                    for (int i = 0; i < m.systems.Length; i++)
                    {
                        ParticleSystem.MainModule main = m.systems[i].main;
                        main.startLifetime = m.lifetime;
                    }
                    // A first play or a longer lifetime restarts the system and pre-simulates one
                    // full lifetime, so the flame appears at full length at once.
                    if (firstPlay || m.lifetime > m.appliedLifetime)
                    {
                        first.Simulate(m.lifetime, true, true, false);
                        first.Play(true);
                    }
                    else if (!first.isPlaying)
                    {
                        first.Play(true);
                    }
                    m.appliedLifetime = m.lifetime;
                    m.active = true;
                }
            }
            else if (m.active)
            {
                // Stopping with StopEmittingAndClear removes the flame at once instead of letting
                // particles die out.
                first.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                m.active = false;
            }
        }

        /// <summary>
        /// One thruster cluster. emit and lifetime are this frame's request; active and
        /// appliedLifetime record what was last pushed to the particles.
        /// </summary>
        private class Mount
        {
            public ParticleSystem[] systems;
            public bool active;
            public bool emit;
            public float lifetime;
            public float appliedLifetime;
        }
    }
}
