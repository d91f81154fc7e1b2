/*
 * Describes one hand weapon: its model, skill names and tokens, fire state, allowed hands, meshes
 * per hand, and its stock, interrupt and AI settings. The helper members pick the state machine
 * and the meshes for a given hand.
 */
using System;
using EntityStates;

namespace AC6Mod.Mech {
	public class WeaponDef {
		public WeaponModel model;
		public string id;
		public string skillBaseName;
		public string nameToken;
		public string descriptionToken;
		public string iconName;
		public Type fireStateType;
		public WeaponHand hands;
		public bool fullBody;
		public string rightMeshChild;
		public string leftMeshChild;
		public string stowMeshRight;
		public string stowMeshLeft;
		public InterruptPriority interruptPriority = InterruptPriority.Skill;
		public float rechargeInterval;
		public int maxStock = 1;
		public int rechargeStock = 1;
		public int requiredStock = 1;
		public int stockToConsume = 1;
		public bool mustKeyPress = true;
		public bool isCombatSkill = true;
		public bool isMissileLauncher;
		public int missileLockTargets;
		public float aiRange = AC6MechStaticValues.aiDefaultRange;
		public bool aiCloseIn;

		/// <summary>
		/// hands is tested bitwise, so one value can allow both hands.
		/// </summary>
		public bool AllowsRight => (hands & WeaponHand.Right) != 0;
		public bool AllowsLeft => (hands & WeaponHand.Left) != 0;
		/// <summary>
		/// A full-body weapon runs on the Body machine whichever hand equips it.
		/// </summary>
		public string ActivationStateMachine(WeaponHand hand) => fullBody ? MechMachines.Body : MechMachines.Hand(hand);
		public string MeshChild(WeaponHand hand) => hand == WeaponHand.Right ? rightMeshChild : leftMeshChild;
		public string StowMeshChild(WeaponHand hand) => hand == WeaponHand.Right ? stowMeshRight : stowMeshLeft;
	}
}
