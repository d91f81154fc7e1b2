/*
 * Holds the settings for one back-mounted weapon: skill and token names, the fire state, per-side
 * meshes and animation layers, volley timing and sounds, launcher animation chain states, stock
 * rules and AI range. The helper members derive whether the launcher chain and refire are
 * available and pick a mesh by side.
 */
using System;
using System.Collections.Generic;
using EntityStates;

namespace AC6Mod.Mech {
	public class BackWeaponDef {
		public WeaponModel model;
		public string id;
		public string skillName;
		public string nameToken;
		public string descriptionToken;
		public string iconName;
		public Type fireStateType;
		public string meshLeft;
		public string meshRight;
		/// <summary>
		/// Back weapons run on the Weapon2 machine unless this is overridden.
		/// </summary>
		public string activationStateMachine = MechMachines.Back;
		public InterruptPriority interruptPriority = InterruptPriority.Skill;
		public float rechargeInterval;
		/// <summary>
		/// maxStock, rechargeStock, requiredStock and stockToConsume all default to 1.
		/// </summary>
		public int maxStock = 1;
		public int rechargeStock = 1;
		public float fireStartDelay;
		public bool committed;
		public float lockDecelTime;
		public string animLayerLeft;
		public string animLayerRight;
		public string animStateLeft;
		public string animStateRight;
		public Func<IBackWeaponVolley> createVolley;
		public int shots = 1;
		public float shotInterval = 0.1f;
		public float volleyDuration = 1f;
		public string[] shotSounds;
		public uint shotSoundNode;
		public string launchSound;
		public string launcherLayerLeft;
		public string launcherLayerRight;
		public string launcherClipLeft;
		public string launcherClipRight;
		public string launcherStartState;
		public string[] launcherShotStates;
		public int[] launcherShotFrames;
		public string[] launcherTailStates;
		public string launcherIdleState;
		public Dictionary<string, float> launcherFallbackSeconds;
		public float readyHoldSeconds;
		public int singleLauncherMaxStock = AC6MechStaticValues.weaponBaySingleLauncherMaxStock;
		public int singleLauncherRechargeStock = AC6MechStaticValues.weaponBaySingleLauncherRechargeStock;
		public bool isMissileLauncher;
		public int missileLockTargets;
		public float aiRange = AC6MechStaticValues.aiDefaultRange;
		public int requiredStock = 1;
		public int stockToConsume = 1;
		public bool mustKeyPress = true;

		/// <summary>
		/// A launcher chain is detected only from the left launcher layer; the right one isn't
		/// checked.
		/// </summary>
		public bool HasLauncherChain => !string.IsNullOrEmpty(launcherLayerLeft);
		/// <summary>
		/// Refire also needs a positive ready hold time.
		/// </summary>
		public bool SupportsRefire => HasLauncherChain && readyHoldSeconds > 0f;

		public string Mesh(bool left) => left ? meshLeft : meshRight;
	}
}
