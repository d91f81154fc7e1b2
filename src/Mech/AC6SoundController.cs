/*
 * Turns each frame's animation snapshot into Wwise sound events for the mech. Apply compares the
 * current flags with the previous frame's, so one-shots play only on rising edges. It keeps two
 * loops running through a debounced DriveLoop and times the pile bunker hit from when that state
 * began. Stop ends both loops and the boost shot immediately and clears the edge flags; Apply
 * calls it whenever the frame reports the body dead.
 */
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech {
	public class AC6SoundController {
		/// <summary>
		/// A boost shot older than this is cut, but only once the boost loop is no longer playing.
		/// </summary>
		private const float BoostShotMaxSeconds = 1.6f;
		private const float PileBunkerSoundDelayDefault = 0.41f;
		/// <summary>
		/// Seconds a loop must stay unwanted before its stop event is sent, so brief gaps between
		/// states don't restart it.
		/// </summary>
		private const float LoopOffDebounce = 0.2f;

		private readonly GameObject model;

		/// <summary>
		/// Playing ID of the current boost shot; 0 means no shot is playing.
		/// </summary>
		private uint boostShotId;
		private float boostShotAge;

		private bool assaultActive;
		private bool boostDodgeActive;
		private bool jetpackActive;
		private bool pileBunkerActive;
		private bool pileBunkerSoundFired;
		private float pileBunkerAge;

		private bool assaultLoopPlaying;
		private bool boostLoopPlaying;
		private float assaultLoopOffTimer;
		private float boostLoopOffTimer;

		public AC6SoundController(GameObject model) {
			this.model = model;
		}

		public void Apply(MechAnimFrame f, float deltaTime) {
			if (!f.alive) {
				Stop();
				return;
			}

			bool assaultOn = f.bodyState == MechAnimFrame.sSprint;
			bool pileOn = f.PileBunkerActive;
			bool dodgeOn = f.DodgeActive;
			bool jetOn = f.jetpacking;
			bool boostMoveOn = (((f.bodyState == MechAnimFrame.sGroundMove || f.bodyState == MechAnimFrame.sAirborne) && f.movingInput)
				|| f.bodyState == MechAnimFrame.sJumpTakeoff) || jetOn || dodgeOn;

			if (assaultOn && !assaultActive) PlayEvent("Play_AC6AssaultBoost");
			assaultActive = assaultOn;
			DriveLoop("Play_AC6AssaultBoostLoop", "Stop_AC6AssaultBoostLoop",
				assaultOn, deltaTime, ref assaultLoopPlaying, ref assaultLoopOffTimer);

			// A new dodge or a jetpack start replays the shot, and PlayBoostShot first stops any
			// shot still running.
			if ((dodgeOn && !boostDodgeActive) || (jetOn && !jetpackActive)) PlayBoostShot();
			boostDodgeActive = dodgeOn;
			jetpackActive = jetOn;

			// Assault boost and pile bunker have their own sounds, so the general boost loop is
			// held off during them.
			bool boostLoopWant = boostMoveOn && !assaultOn && !pileOn;
			DriveLoop("Play_AC6BoostSoundsLoop", "Stop_AC6BoostSoundsLoop",
				boostLoopWant, deltaTime, ref boostLoopPlaying, ref boostLoopOffTimer);
			if (boostShotId != 0) {
				boostShotAge += deltaTime;
				if (boostShotAge >= BoostShotMaxSeconds && !boostLoopPlaying) StopBoostShot();
			}

			// The rising edge restarts the delay, so each pile bunker use sounds once.
			if (pileOn && !pileBunkerActive) {
				pileBunkerAge = 0f;
				pileBunkerSoundFired = false;
			}
			if (pileOn) {
				pileBunkerAge += deltaTime;
				// The config value is used when the entry exists; otherwise the delay is 0.41 s.
				float delay = AC6MechConfig.pileBunkerSoundDelay != null ? AC6MechConfig.pileBunkerSoundDelay.Value : PileBunkerSoundDelayDefault;
				if (!pileBunkerSoundFired && pileBunkerAge >= delay) {
					PlayEvent("Play_AC6PileBunker");
					pileBunkerSoundFired = true;
				}
			}
			pileBunkerActive = pileOn;
		}

		private void PlayEvent(string eventName) {
			Util.PlaySound(eventName, model);
		}

		private void PlayBoostShot() {
			StopBoostShot();
			boostShotId = Util.PlaySound("Play_AC6BoostSounds", model);
			boostShotAge = 0f;
		}

		private void StopBoostShot() {
			if (boostShotId == 0) return;
			// Fades out over 150 ms rather than cutting off.
			AkSoundEngine.StopPlayingID(boostShotId, 150, AkCurveInterpolation.AkCurveInterpolation_Linear);
			boostShotId = 0;
		}

		/// <summary>
		/// Any wanted frame resets the off timer, so a stop needs LoopOffDebounce of continuous
		/// unwanted time. At 0.1 s frames, two unwanted frames bring the timer to 0.2 and send the
		/// stop event.
		/// </summary>
		private void DriveLoop(string playEvent, string stopEvent, bool want, float deltaTime,
			ref bool playing, ref float offTimer) {
			if (want) {
				offTimer = 0f;
				if (!playing) {
					Util.PlaySound(playEvent, model);
					playing = true;
					if (Log.VerboseEnabled) Log.Info("[AC6Sound] loop start '" + playEvent + "'");
				}
			} else if (playing) {
				offTimer += deltaTime;
				if (offTimer >= LoopOffDebounce) {
					Util.PlaySound(stopEvent, model);
					playing = false;
					if (Log.VerboseEnabled) Log.Info("[AC6Sound] loop stop '" + stopEvent + "'");
				}
			}
		}

		/// <summary>
		/// Stops at once without the debounce; Stop uses it.
		/// </summary>
		private void StopLoop(string stopEvent, ref bool playing) {
			if (!playing) return;
			Util.PlaySound(stopEvent, model);
			playing = false;
		}

		/// <summary>
		/// Clearing the edge flags means a revived body replays its one-shots on the first matching
		/// frame.
		/// </summary>
		public void Stop() {
			StopLoop("Stop_AC6AssaultBoostLoop", ref assaultLoopPlaying);
			StopLoop("Stop_AC6BoostSoundsLoop", ref boostLoopPlaying);
			StopBoostShot();
			assaultLoopOffTimer = boostLoopOffTimer = 0f;
			assaultActive = false;
			boostDodgeActive = false;
			jetpackActive = false;
			pileBunkerActive = false;
		}
	}
}
