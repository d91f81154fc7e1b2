using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    // Boost, jetpack and pile bunker SFX for the AC6 mech, driven by polling the Animator.
    // Every cue goes through RoR2.Util.PlaySound.
    //
    //   one-shot (played on the transition INTO the state):
    //     Play_AC6AssaultBoost  -> Sprint / AirSprint
    //     Play_AC6BoostSounds   -> Boost_Dodge directional override
    //     Play_AC6BoostSounds   -> animator registered as jetpacking
    //     Play_AC6PileBunker    -> Override 'PileBunker', after a configurable delay, once per cast
    //
    //   looped:
    //     Play_AC6AssaultBoostLoop + Stop -> while sprinting
    //     Play_AC6BoostSoundsLoop  + Stop -> while moving, not sprinting and not in the pile bunker
    public class AC6SoundController : MonoBehaviour
    {
        // --- wwise event names ---
        private const string evAssaultBoost = "Play_AC6AssaultBoost";
        /// <summary>
        /// The Stop events must pair with these Play events; DriveLoop and StopLoop only ever post
        /// the matching stop for a loop they started.
        /// </summary>
        private const string evAssaultLoopPlay = "Play_AC6AssaultBoostLoop";
        private const string evAssaultLoopStop = "Stop_AC6AssaultBoostLoop";
        private const string evBoost = "Play_AC6BoostSounds";
        private const string evBoostLoopPlay = "Play_AC6BoostSoundsLoop";
        private const string evBoostLoopStop = "Stop_AC6BoostSoundsLoop";
        private const string evPileBunker = "Play_AC6PileBunker";

        // --- state cache ---
        private static readonly int sSprint = Animator.StringToHash("Sprint");
        private static readonly int sAirSprint = Animator.StringToHash("AirSprint");
        private static readonly int sGroundMove = Animator.StringToHash("GroundMove");
        private static readonly int sAirborne = Animator.StringToHash("Airborne");
        private static readonly int sJumpTakeoff = Animator.StringToHash("JumpTakeoff");
        private static readonly int sPileBunker = Animator.StringToHash("PileBunker");
        private static readonly int sBoostDodgeFwd = Animator.StringToHash("BoostDodgeFwd");
        private static readonly int sBoostDodgeBack = Animator.StringToHash("BoostDodgeBack");
        private static readonly int sBoostDodgeLeft = Animator.StringToHash("BoostDodgeLeft");
        private static readonly int sBoostDodgeRight = Animator.StringToHash("BoostDodgeRight");
        private static readonly int pForward = Animator.StringToHash("forwardSpeed");
        private static readonly int pRight = Animator.StringToHash("rightSpeed");

        /// <summary>
        /// Found on the same GameObject in Start; Update does nothing while it is null.
        /// </summary>
        private Animator animator;
        /// <summary>
        /// Falls back to layer 0 when the controller has no "Body" layer, so BodyState always reads
        /// a valid layer.
        /// </summary>
        private int bodyLayer = -1;
        private InputBankTest inputBank;
        private CharacterDirection characterDirection;

        /// <summary>
        /// These flags hold last frame's value so each one-shot fires only on the false-to-true
        /// edge.
        /// </summary>
        private bool assaultActive;        // sprint state
        private bool boostDodgeActive;     // Boost_Dodge directional override state
        private bool jetpackActive;        // animator registered as jetpacking
        private bool pileBunkerActive;     // pile bunker override state

        // How long a loop keeps playing after it is no longer wanted.
        private const float LoopStopGrace = 0.2f;
        private bool assaultLoopPlaying;
        private bool boostLoopPlaying;
        private float assaultLoopOffTimer;
        private float boostLoopOffTimer;

        // pile bunker: configurable start delay + fire-once-per-cast.
        private bool pileBunkerSoundFired;  // fire-once latch for the current cast
        private float pileBunkerAge;        // seconds since the override went active

        // fire a one-shot event.
        private void PlayEvent(string eventName)
        {
            Util.PlaySound(eventName, gameObject);
        }

        /// <summary>
        /// Idempotent: calling twice on the same model adds no second controller.
        /// </summary>
        public static void Attach(GameObject modelObject)
        {
            if (modelObject == null)
            {
                Log.Error("[AC6Sound] model object is null");
                return;
            }
            if (modelObject.GetComponent<AC6SoundController>() == null)
            {
                modelObject.AddComponent<AC6SoundController>();
            }
        }

        private void Start()
        {
            animator = GetComponent<Animator>();
            bodyLayer = animator != null ? animator.GetLayerIndex("Body") : -1;
            if (bodyLayer < 0)
            {
                bodyLayer = 0;
            }
            EnsureRefs();
            Log.Info($"[AC6Sound] Start: animator={animator != null} (Wwise playback via Util.PlaySound)");
        }

        /// <summary>
        /// Called every Update because the body's InputBankTest and CharacterDirection may not
        /// exist yet when Start runs; it tries parents first, then anywhere under the root.
        /// </summary>
        private void EnsureRefs()
        {
            if (inputBank == null) inputBank = GetComponentInParent<InputBankTest>(true);
            if (characterDirection == null) characterDirection = GetComponentInParent<CharacterDirection>(true);
            if (inputBank == null || characterDirection == null)
            {
                var root = transform.root;
                if (root != null)
                {
                    if (inputBank == null) inputBank = root.GetComponentInChildren<InputBankTest>(true);
                    if (characterDirection == null) characterDirection = root.GetComponentInChildren<CharacterDirection>(true);
                }
            }
        }

        private void Update()
        {
            if (animator == null) { return; }
            EnsureRefs();

            // Reading the upcoming state during a transition makes the cues fire at the start of a
            // blend, not after it finishes.
            int body = BodyState();
            bool sprinting = body == sSprint || body == sAirSprint;
            bool bunkering = OverrideActive("FullBody, Override", sPileBunker);
            bool dodging = DodgeActive();
            // Membership in a shared set kept by ThrusterVFXController stands in for a jetpack
            // state on this animator.
            bool jetpacking = ThrusterVFXController.JetpackingAnimators.Contains(animator);

            // JumpTakeoff, jetpack and dodge count as moving regardless of input; GroundMove and
            // Airborne need move input too.
            bool moving = ((body == sGroundMove || body == sAirborne) && MovingInput())
                || body == sJumpTakeoff
                || jetpacking
                || dodging;

            // Assault: fire on the sprint transition, then hold a loop while sprinting.
            if (sprinting && !assaultActive) PlayEvent(evAssaultBoost);
            // Written after the edge check; swapping these lines would stop the one-shot from ever
            // firing.
            assaultActive = sprinting;
            DriveLoop(evAssaultLoopPlay, evAssaultLoopStop, sprinting, ref assaultLoopPlaying, ref assaultLoopOffTimer);

            // one-shot on entering the dodge override
            if (dodging && !boostDodgeActive) PlayEvent(evBoost);
            boostDodgeActive = dodging;

            // one-shot on starting to jetpack
            if (jetpacking && !jetpackActive) PlayEvent(evBoost);
            jetpackActive = jetpacking;

            // boost loop: held while moving, but neither sprinting nor in the pile bunker.
            bool wantBoostLoop = moving && !sprinting && !bunkering;
            DriveLoop(evBoostLoopPlay, evBoostLoopStop, wantBoostLoop, ref boostLoopPlaying, ref boostLoopOffTimer);

            // pile bunker: re-arm when the override goes active, fire once after the delay.
            if (bunkering && !pileBunkerActive)
            {
                pileBunkerAge = 0f;
                pileBunkerSoundFired = false;
            }
            if (bunkering)
            {
                pileBunkerAge += Time.deltaTime;
                // Without a config entry the delay falls back to LoopStopGrace, 0.2 s; a delay of
                // 0 fires on the first active frame.
                float delay = AC6MechConfig.pileBunkerSoundDelay != null ? AC6MechConfig.pileBunkerSoundDelay.Value : LoopStopGrace;
                if (!pileBunkerSoundFired && pileBunkerAge >= delay)
                {
                    PlayEvent(evPileBunker);
                    pileBunkerSoundFired = true;
                }
            }
            pileBunkerActive = bunkering;
        }

        // current/upcoming state on the Body layer.
        private int BodyState()
        {
            var info = animator.IsInTransition(bodyLayer)
                ? animator.GetNextAnimatorStateInfo(bodyLayer)
                : animator.GetCurrentAnimatorStateInfo(bodyLayer);
            return info.shortNameHash;
        }

        // True when the named override layer is active (weight > 0) and in the
        // given state. A transition counts too so the cue fires on entry.
        private bool OverrideActive(string layerName, int stateHash)
        {
            int layer = animator.GetLayerIndex(layerName);
            // A missing layer or a layer at zero weight counts as inactive, even if its state
            // machine sits in the target state.
            if (layer < 0 || animator.GetLayerWeight(layer) <= 0f) { return false; }
            var info = animator.IsInTransition(layer)
                ? animator.GetNextAnimatorStateInfo(layer)
                : animator.GetCurrentAnimatorStateInfo(layer);
            return info.shortNameHash == stateHash;
        }

        // True while the dodge override layer is active (weight > 0) and in one of
        // the directional Boost_Dodge states. A transition counts so the cue fires on entry.
        private bool DodgeActive()
        {
            int layer = animator.GetLayerIndex("Dodge, Override");
            if (layer < 0 || animator.GetLayerWeight(layer) <= 0f) { return false; }
            var info = animator.IsInTransition(layer)
                ? animator.GetNextAnimatorStateInfo(layer)
                : animator.GetCurrentAnimatorStateInfo(layer);
            int h = info.shortNameHash;
            return h == sBoostDodgeFwd || h == sBoostDodgeBack
                || h == sBoostDodgeLeft || h == sBoostDodgeRight;
        }

        // moving = horizontal move input above a small threshold; falls back to the
        // animator's speed parameters when there is no input bank.
        private bool MovingInput()
        {
            if (inputBank != null)
            {
                var m = inputBank.moveVector;
                // Only horizontal input counts; 0.02 squared magnitude is about 0.14 of full stick
                // deflection.
                m.y = 0f;
                return m.sqrMagnitude > 0.02f;
            }
            // Fallback threshold is 0.1 on either speed parameter, in its absolute value, so
            // backward and left movement count too.
            return Mathf.Abs(animator.GetFloat(pForward)) > 0.1f || Mathf.Abs(animator.GetFloat(pRight)) > 0.1f;
        }

        // ---------------------------------------------------------- loop driver
        // Starts the loop when wanted; once no longer wanted, stops it after
        // LoopStopGrace seconds. ``playing`` tracks whether the loop is running.
        private void DriveLoop(string playEvent, string stopEvent, bool want,
            ref bool playing, ref float offTimer)
        {
            if (want)
            {
                // Any frame that wants the loop resets the grace timer, so the stop needs
                // LoopStopGrace seconds of continuous not-wanting.
                offTimer = 0f;
                if (!playing)
                {
                    Util.PlaySound(playEvent, gameObject);
                    playing = true;
                    Log.Info($"[AC6Sound] loop start '{playEvent}'");
                }
            }
            else if (playing)
            {
                offTimer += Time.deltaTime;
                if (offTimer >= LoopStopGrace)
                {
                    Util.PlaySound(stopEvent, gameObject);
                    playing = false;
                    Log.Info($"[AC6Sound] loop stop '{stopEvent}'");
                }
            }
        }

        // kill a loop instantly (death / disable) -- no grace tail.
        private void StopLoop(string stopEvent, ref bool playing)
        {
            if (playing)
            {
                Util.PlaySound(stopEvent, gameObject);
                playing = false;
            }
        }

        /// <summary>
        /// Stops loops at once with no grace tail, and clears the edge flags so the one-shots fire
        /// again after re-enable.
        /// </summary>
        private void OnDisable()
        {
            StopLoop(evAssaultLoopStop, ref assaultLoopPlaying);
            StopLoop(evBoostLoopStop, ref boostLoopPlaying);
            assaultActive = boostDodgeActive = jetpackActive = pileBunkerActive = false;
        }
    }
}
