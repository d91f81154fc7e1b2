/*
 * Drives the mech model's thruster particles from its Animator every frame. Start resolves the
 * body components and caches the Body layer, and BuildMounts groups each "Thruster_" locator's
 * particle systems into a Mount. Each Update clears every mount's request. ResolveTargets then
 * turns animator states, movement input and the static jetpack set into AddProfile calls, which
 * flag mounts and raise their lifetimes. Apply starts, replays or stops each mount to match the
 * request. Boost-startup particles and the two pile-bunker effects sit outside the mounts and are
 * toggled by their own state checks.
 */
using System.Collections.Generic;
using AC6Mod.Survivors.AC6Mech.SkillStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    // Thruster flame driver. The model's authored flames are childed under
    // locator transforms named "Thruster_*"; the animator state selects which
    // profile (set of locators) emits and with what particle lifetime.
    public class ThrusterVFXController : MonoBehaviour
    {
        /// <summary>
        /// One thruster locator's flame systems; systems is never empty, because a mount is only
        /// created when at least one system qualifies.
        /// </summary>
        private class Mount
        {
            public ParticleSystem[] systems;
            /// <summary>
            /// True while the lead system is playing from our side; Apply uses it to spot a first
            /// start and to stop only once.
            /// </summary>
            public bool active;
            /// <summary>
            /// This frame's request, cleared in Update and set by AddProfile.
            /// </summary>
            public bool emit;
            public float lifetime;
            /// <summary>
            /// Lifetime last written into startLifetime; it starts at -1 so the first Apply always
            /// counts as a change.
            /// </summary>
            public float appliedLifetime;
        }

        private Animator animator;
        private readonly List<Mount> mounts = new List<Mount>();
        // Sprint-initiation startup particles, kept separate from the
        // weighted mounts: on/off control only, no thruster lifetime profile.
        private readonly List<ParticleSystem> boostStartupSystems = new List<ParticleSystem>();
        private EntityStateMachine bodyStateMachine; // resolved lazily
        private InputBankTest inputBank;
        private CharacterDirection characterDirection;
        private CharacterBody body;
        /// <summary>
        /// Locator name to mount; if two locators share a name, only the later one can be reached
        /// by profiles.
        /// </summary>
        private Dictionary<string, Mount> byLocator;
        /// <summary>
        /// Last on/off state applied to the boost-startup systems, so Play and Stop are only called
        /// when it flips.
        /// </summary>
        private bool boostStartupActive;
        private int bodyLayer = -1; // cached Body animation-layer index
        private ParticleSystem pileSparkVfx;
        private ParticleSystem pileFireballVfx;
        /// <summary>
        /// Latches that keep each pile-bunker effect to one Play per entry into the state.
        /// </summary>
        private bool pileSparkFired;
        private bool pileFireballFired;
        /// <summary>
        /// Guards BuildMounts so that systems are gathered and stopped only once.
        /// </summary>
        private bool built;

        // Profiles onto locator children (Thruster_Shoulder{L,R}_01..04,
        // Thruster_Thigh{L,R}_01, Thruster_Booster{L,R}_01, Thruster_Calf{L,R}_01).
        // Sprint startup also drives the Boost_particle systems found on the locators.
        // PileBunker_Sparks / PileBunker_Fireball are driven separately by animation
        // normalized-time markers below.
        private static readonly Dictionary<string, string[]> Profiles = new Dictionary<string, string[]>
        {
            ["BoostFwd"] = new[] {
                "Thruster_BoosterL_01", "Thruster_BoosterR_01",
                "Thruster_CalfL_01", "Thruster_CalfR_01"
            },
            ["BoostBack"] = new[] {
                "Thruster_ShoulderL_01", "Thruster_ShoulderL_04", "Thruster_ShoulderR_01", "Thruster_ShoulderR_04",
                "Thruster_ThighL_01", "Thruster_ThighR_01", "Thruster_BoosterL_01", "Thruster_BoosterR_01"
            },
            ["BoostLeft"] = new[] { // right-shoulder + booster blend (left-move)
                "Thruster_ShoulderR_02", "Thruster_ShoulderR_03", "Thruster_BoosterL_01", "Thruster_BoosterR_01"
            },
            ["BoostRight"] = new[] { // left-shoulder + booster blend (right-move)
                "Thruster_ShoulderL_02", "Thruster_ShoulderL_03", "Thruster_BoosterL_01", "Thruster_BoosterR_01"
            },
            ["AssaultBoost"] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            ["Jetpack"] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            ["JumpTakeoff"] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            ["PileBunker"] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            ["AssaultBoost_Shooting"] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" }
        };

        // Animators of bodies whose jetpack is currently active.
        public static readonly HashSet<Animator> JetpackingAnimators = new HashSet<Animator>();

        // State hashes cached once.
        private static readonly int sGroundMove = Animator.StringToHash("GroundMove");
        private static readonly int sAirborne = Animator.StringToHash("Airborne");
        private static readonly int sSprintStart = Animator.StringToHash("SprintStart");
        private static readonly int sSprint = Animator.StringToHash("Sprint");
        private static readonly int sJumpTakeoff = Animator.StringToHash("JumpTakeoff");
        private static readonly int sAirSprint = Animator.StringToHash("AirSprint");
        private static readonly int sLand = Animator.StringToHash("Land");
        private static readonly int sFireMG = Animator.StringToHash("FireMG");
        private static readonly int sPileBunker = Animator.StringToHash("PileBunker");
        private static readonly int sAssaultBoostShooting = Animator.StringToHash("AssaultBoost_Shooting");
        private static readonly int sBoostDodgeFwd = Animator.StringToHash("BoostDodgeFwd");
        private static readonly int sBoostDodgeBack = Animator.StringToHash("BoostDodgeBack");
        private static readonly int sBoostDodgeLeft = Animator.StringToHash("BoostDodgeLeft");
        private static readonly int sBoostDodgeRight = Animator.StringToHash("BoostDodgeRight");
        private static readonly int pForward = Animator.StringToHash("forwardSpeed");
        private static readonly int pRight = Animator.StringToHash("rightSpeed");
        private static readonly int pIsGrounded = Animator.StringToHash("isGrounded");
        private static readonly int pIsSprinting = Animator.StringToHash("isSprinting");

        /// <summary>
        /// Adds at most one controller to the model object; a repeated call leaves the existing one
        /// in place.
        /// </summary>
        public static void Attach(GameObject modelObject)
        {
            if (modelObject == null)
            {
                Log.Error("[Thruster] model object is null");
                return;
            }
            if (modelObject.GetComponent<ThrusterVFXController>() == null)
                modelObject.AddComponent<ThrusterVFXController>();
        }

        private void Start()
        {
            animator = GetComponent<Animator>();
            // GetLayerIndex returns -1 when the layer is absent, and in that case the base layer 0
            // is used.
            bodyLayer = animator != null ? animator.GetLayerIndex("Body") : -1;
            if (bodyLayer < 0) bodyLayer = 0;
            EnsureRefs();
            BuildMounts();
        }

        /// <summary>
        /// Looks among parents first, then anywhere under the root object, inactive objects
        /// included. Update calls this every frame, so components that are still missing keep being
        /// searched for.
        /// </summary>
        private void EnsureRefs()
        {
            if (inputBank == null) inputBank = GetComponentInParent<InputBankTest>(true);
            if (characterDirection == null) characterDirection = GetComponentInParent<CharacterDirection>(true);
            if (body == null) body = GetComponentInParent<CharacterBody>(true);
            if (inputBank == null || characterDirection == null || body == null)
            {
                Transform root = transform.root;
                if (root != null)
                {
                    if (inputBank == null) inputBank = root.GetComponentInChildren<InputBankTest>(true);
                    if (characterDirection == null) characterDirection = root.GetComponentInChildren<CharacterDirection>(true);
                    if (body == null) body = root.GetComponentInChildren<CharacterBody>(true);
                }
            }
            if (bodyStateMachine == null && body != null)
                bodyStateMachine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
        }

        /// <summary>
        /// Every system is cleared and stopped here, so nothing keeps playing from playOnAwake
        /// until Apply or the boost and pile logic start it.
        /// </summary>
        private void BuildMounts()
        {
            if (built) return;
            built = true;
            byLocator = new Dictionary<string, Mount>();
            List<ParticleSystem> leaves = new List<ParticleSystem>();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (!t.name.StartsWith("Thruster_")) continue;
                ParticleSystem[] sysList = t.GetComponentsInChildren<ParticleSystem>(true);
                if (sysList.Length == 0) continue;
                leaves.Clear();
                for (int i = 0; i < sysList.Length; i++)
                {
                    sysList[i].Clear();
                    sysList[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    // Boost_particle systems are held back from the mount, so profile weights and
                    // lifetimes never touch them.
                    if (sysList[i].gameObject.name.StartsWith("Boost_particle"))
                    {
                        boostStartupSystems.Add(sysList[i]);
                        continue;
                    }
                    leaves.Add(sysList[i]); // emission gated by us
                }
                // A locator that holds only boost-startup systems gets no mount.
                if (leaves.Count == 0) continue;
                Mount m = new Mount { systems = leaves.ToArray(), active = false, emit = false, lifetime = LifetimeBase, appliedLifetime = -1f };
                mounts.Add(m);
                byLocator[t.name] = m;
            }
            // The pile-bunker effects are found by exact name anywhere under the model, whether or
            // not they sit under a thruster locator.
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (ps.gameObject.name == "PileBunker_Sparks") pileSparkVfx = ps;
                else if (ps.gameObject.name == "PileBunker_Fireball") pileFireballVfx = ps;
            }
            ParticleSystem[] pileSystems = new ParticleSystem[] { pileSparkVfx, pileFireballVfx };
            foreach (ParticleSystem ps in pileSystems)
            {
                if (ps == null) continue;
                ps.Clear();
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            Log.Info($"[Thruster] adopted flames on {mounts.Count} locators + {boostStartupSystems.Count} boost-startup particles (on/off control only); pile VFX spark={(pileSparkVfx ? "y" : "n")} fireball={(pileFireballVfx ? "y" : "n")}");
        }

        // Hide authored flames entirely. Emission is disabled and playOnAwake
        // cleared on every particle system under the thruster locators.
        public static void DisableFlames(GameObject modelRoot)
        {
            // Static, so it can be used on a model with no controller. Because emission is left
            // disabled, a later Play on these systems emits nothing.
            if (modelRoot == null) return;
            foreach (Transform t in modelRoot.GetComponentsInChildren<Transform>(true))
            {
                if (!t.name.StartsWith("Thruster_")) continue;
                foreach (ParticleSystem ps in t.GetComponentsInChildren<ParticleSystem>(true))
                {
                    ParticleSystem.MainModule main = ps.main;
                    main.playOnAwake = false;
                    ParticleSystem.EmissionModule em = ps.emission;
                    em.enabled = false;
                    ps.Clear();
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }

        /// <summary>
        /// Order matters: requests are reset first, profiles then add to them, and Apply acts on
        /// the result. Any profile that is not re-added this frame goes out.
        /// </summary>
        private void Update()
        {
            if (animator == null) return;
            EnsureRefs();
            for (int i = 0; i < mounts.Count; i++)
            {
                mounts[i].emit = false;
                // LifetimeBase is the floor, because AddProfile only ever raises the lifetime.
                mounts[i].lifetime = LifetimeBase;
            }
            ResolveTargets();
            for (int i = 0; i < mounts.Count; i++)
                Apply(mounts[i]);
            ApplyBoostStartup();
            ApplyPileBunkerVFX();
        }

        // Normalized-time markers on the PileBunker clip, given as clip-seconds
        // over a 1.30s clip. Fire once per entry into "FullBody, Override" state
        // "PileBunker"; reset the latch when it ends.
        private void ApplyPileBunkerVFX()
        {
            if (pileSparkVfx == null && pileFireballVfx == null) return;
            int layer = animator.GetLayerIndex("FullBody, Override");
            if (layer < 0) return;
            // While a transition is under way, the destination state is checked so the effects
            // react as soon as the animator heads into PileBunker.
            AnimatorStateInfo st = animator.IsInTransition(layer)
                ? animator.GetNextAnimatorStateInfo(layer)
                : animator.GetCurrentAnimatorStateInfo(layer);
            bool pileActive = animator.GetLayerWeight(layer) > 0f && st.shortNameHash == sPileBunker;
            // When the layer's weight falls to zero or its state changes, both latches reset, so
            // the next entry plays both effects again.
            if (!pileActive) { pileSparkFired = false; pileFireballFired = false; return; }
            float t = st.normalizedTime;
            // Markers in normalized time: 0.275/1.30 ≈ 0.21 for the sparks and 1.00/1.30 ≈ 0.77
            // for the fireball.
            if (!pileSparkFired && pileSparkVfx != null && t >= 0.275f / 1.30f)
            {
                pileSparkVfx.Play(true);
                pileSparkFired = true;
            }
            if (!pileFireballFired && pileFireballVfx != null && t >= 1.00f / 1.30f)
            {
                pileFireballVfx.Play(true);
                pileFireballFired = true;
            }
        }

        private void ApplyBoostStartup()
        {
            if (boostStartupSystems.Count == 0) return;
            bool on = InSprintStartup();
            // Edge-triggered, so Play is not called again on every frame the state holds.
            if (on == boostStartupActive) return;
            for (int i = 0; i < boostStartupSystems.Count; i++)
            {
                if (on) boostStartupSystems[i].Play(true);
                else boostStartupSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            boostStartupActive = on;
        }

        private bool InSprintStartup()
        {
            AnimatorStateInfo st = animator.IsInTransition(bodyLayer)
                ? animator.GetNextAnimatorStateInfo(bodyLayer)
                : animator.GetCurrentAnimatorStateInfo(bodyLayer);
            return st.shortNameHash == sSprintStart;
        }

        private void ResolveTargets()
        {
            // An active dodge returns early and wins over everything else, so body-layer, jetpack
            // and override-layer profiles are all skipped that frame.
            if (TryResolveDodge()) return;
            AnimatorStateInfo st = animator.IsInTransition(bodyLayer)
                ? animator.GetNextAnimatorStateInfo(bodyLayer)
                : animator.GetCurrentAnimatorStateInfo(bodyLayer);
            int hash = st.shortNameHash;
            if (hash == sGroundMove || hash == sAirborne)
            {
                float forward, right;
                if (inputBank != null)
                {
                    Vector3 mv = inputBank.moveVector;
                    // The facing is flattened to the ground plane. Cross(up, f) then gives the
                    // right-hand vector: facing +Z yields +X.
                    Vector3 f = characterDirection != null ? characterDirection.forward : transform.forward;
                    f.y = 0f; f.Normalize();
                    Vector3 r = Vector3.Cross(Vector3.up, f);
                    forward = Vector3.Dot(mv, f);
                    right = Vector3.Dot(mv, r);
                }
                else
                {
                    // Without an input bank, the animator's own speed parameters stand in as the
                    // movement split.
                    forward = animator.GetFloat(pForward);
                    right = animator.GetFloat(pRight);
                }
                // Example: a move vector of (-0.7, 0, -0.7) while facing +Z gives forward = -0.7
                // and right = -0.7. BoostBack and BoostLeft then both get weight 0.7 and both
                // fire, and input below 0.1 on an axis lights nothing.
                float fwd = Mathf.Clamp01(forward);
                float back = Mathf.Clamp01(-forward);
                float rgt = Mathf.Clamp01(right);
                float lft = Mathf.Clamp01(-right);
                AddProfile("BoostFwd", fwd, LifetimeBase);
                AddProfile("BoostBack", back, LifetimeBase);
                AddProfile("BoostLeft", lft, LifetimeBase);
                AddProfile("BoostRight", rgt, LifetimeBase);
            }
            else if (hash == sSprint || hash == sAirSprint)
            {
                // Sprinting on the ground or in the air uses the longer 7 s lifetime.
                AddProfile("AssaultBoost", 1f, LifetimeAssaultBoost);
            }
            else if (hash == sJumpTakeoff)
            {
                AddProfile("JumpTakeoff", 1f, LifetimeBase);
            }
            else if (hash == sLand)
            {
                AddProfile("Land", 1f, LifetimeBase);
            }
            // Checked after the state branch, so the jetpack adds to whatever that branch
            // selected.
            if (JetpackActive())
            {
                AddProfile("Jetpack", 1f, LifetimeJetpack);
            }

            // Each override layer passes its current layer weight, which must also exceed
            // ActiveWeight in AddProfile.
            AddOverrideLayer("FullBody, Override", sPileBunker, "PileBunker", LifetimeBase);
            AddOverrideLayer("Sprint Fire, Override", sAssaultBoostShooting, "AssaultBoost_Shooting", LifetimeBase);
            AddOverrideLayer("Right Arm, Override", sFireMG, "FireMG", LifetimeBase);
        }

        private bool TryResolveDodge()
        {
            int layer = animator.GetLayerIndex("Dodge, Override");
            // A missing layer, or one with zero weight, leaves the normal resolution to run.
            if (layer < 0 || animator.GetLayerWeight(layer) <= 0f) return false;
            AnimatorStateInfo st = animator.IsInTransition(layer)
                ? animator.GetNextAnimatorStateInfo(layer)
                : animator.GetCurrentAnimatorStateInfo(layer);
            int hash = st.shortNameHash;
            // A known dodge state maps to the directional boost profile at full weight with the 7
            // s dodge lifetime; any other state on this layer falls through.
            string prof = hash == sBoostDodgeFwd ? "BoostFwd"
                : hash == sBoostDodgeBack ? "BoostBack"
                : hash == sBoostDodgeLeft ? "BoostLeft"
                : hash == sBoostDodgeRight ? "BoostRight" : null;
            if (prof == null) return false;
            AddProfile(prof, 1f, LifetimeDodge);
            return true;
        }

        private void AddOverrideLayer(string layerName, int stateHash, string profileName, float lifetime)
        {
            int layer = animator.GetLayerIndex(layerName);
            if (layer < 0) return;
            float weight = animator.GetLayerWeight(layer);
            if (weight <= 0f) return;
            AnimatorStateInfo st = animator.IsInTransition(layer)
                ? animator.GetNextAnimatorStateInfo(layer)
                : animator.GetCurrentAnimatorStateInfo(layer);
            if (st.shortNameHash != stateHash) return;
            AddProfile(profileName, weight, lifetime);
        }

        private void AddProfile(string name, float weight, float lifetime)
        {
            // Weights at or below 0.1 are ignored. Unknown profile names, and locators with no
            // mount, are skipped silently.
            if (weight <= ActiveWeight) return;
            string[] locs;
            if (!Profiles.TryGetValue(name, out locs)) return;
            for (int i = 0; i < locs.Length; i++)
            {
                if (!byLocator.TryGetValue(locs[i], out Mount m)) continue;
                m.emit = true;
                // Overlapping profiles keep the longest lifetime: Jetpack (5) together with
                // PileBunker (2) on the boosters gives 5.
                if (lifetime > m.lifetime) m.lifetime = lifetime;
            }
        }

        private bool IsBoostDodging()
        {
            return bodyStateMachine != null && bodyStateMachine.state is BoostDodge;
        }

        private bool JetpackActive()
        {
            return animator != null && JetpackingAnimators.Contains(animator);
        }

        private const float ActiveWeight = 0.1f;
        private const bool PlayConstant = false;
        private const float LifetimeBase = 2f;
        private const float LifetimeDodge = 7f;
        private const float LifetimeJetpack = 5f;
        private const float LifetimeAssaultBoost = 7f;

        private void Apply(Mount m)
        {
            // With first true, the lifetime is always written and the system is played, whatever
            // appliedLifetime holds.
            bool first = !m.active;
            bool lifetimeChanged = m.appliedLifetime != m.lifetime;
            if (m.emit)
            {
                if (first || lifetimeChanged)
                {
                    // startLifetime is baked at Play, so a lifetime shift
                    // needs the system re-simulated and replayed before it takes.
                    foreach (ParticleSystem s in m.systems)
                    {
                        ParticleSystem.MainModule mm = s.main;
                        mm.startLifetime = m.lifetime;
                    }
                    ParticleSystem lead = m.systems[0];
                    // When the lifetime grows, restart-simulating for that long fills the trail at
                    // once. When it shrinks, the running system is kept and only replayed if it
                    // has stopped. Example: jetpack on takes 2 to 5, so the system simulates 5 s
                    // and replays; jetpack off takes 5 to 2, so only startLifetime changes.
                    if (first || m.lifetime > m.appliedLifetime)
                    {
                        lead.Simulate(m.lifetime, true, true);
                        lead.Play(true);
                    }
                    else if (!lead.isPlaying)
                    {
                        lead.Play(true);
                    }
                    m.appliedLifetime = m.lifetime;
                    m.active = true;
                }
            }
            else if (m.active)
            {
                // Only the lead system is stopped, with children included. The mount is marked
                // inactive so the next request counts as a fresh start.
                ParticleSystem lead = m.systems[0];
                lead.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                m.active = false;
            }
        }
    }
}
