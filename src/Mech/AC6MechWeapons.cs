/*
 * Builds the hand weapon catalogue and maps skill definitions back to the weapon and hand each one
 * stands for. Init fills All once, using three factories. Gun sets the shared defaults, MachineGun
 * drops the key-press requirement and lowers interrupt priority, and FullBody moves the weapon
 * onto the body state machine with a one-stock cooldown. RegisterSkillDef fills bySkillDef, which
 * the missile lookup and the weapon bay rules query.
 */
using System;
using System.Collections.Generic;
using AC6Mod.Mech.States;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Mech {
	public static class AC6MechWeapons {
		public static readonly List<WeaponDef> All = new List<WeaponDef>();

		public static readonly Dictionary<SkillDef, (WeaponDef def, WeaponHand hand)> bySkillDef = new Dictionary<SkillDef, (WeaponDef, WeaponHand)>();

		/// <summary>
		/// A null def is ignored, and registering the same def again overwrites its weapon and
		/// hand.
		/// </summary>
		public static void RegisterSkillDef(SkillDef def, WeaponDef weapon, WeaponHand hand) {
			if (def != null) bySkillDef[def] = (weapon, hand);
		}

		public static void Init() {
			// All is filled only here, so a second call returns early instead of adding every
			// weapon twice.
			if (All.Count > 0) return;

			var ludlow = MachineGun(AC6Names.Weapons.Ludlow, typeof(FireMachineGun), "texWeapon1820Icon");
			ludlow.aiRange = AC6MechStaticValues.mgAiRange;
			All.Add(ludlow);

			var ashmead = FullBody(AC6Names.Weapons.Ashmead, typeof(PileBunker), AC6MechStaticValues.pileBunkerCooldown, "texWeapon0010Icon");
			ashmead.aiRange = AC6MechStaticValues.pileBunkerAiRange;
			ashmead.aiCloseIn = true;
			All.Add(ashmead);

			var sixteen = Gun(AC6Names.Weapons.SweetSixteen, typeof(FireShotgun), "texWeapon1520Icon");
			sixteen.maxStock = AC6MechStaticValues.sweetSixteenMaxCharges;
			sixteen.rechargeInterval = AC6MechStaticValues.sweetSixteenRechargeInterval;
			sixteen.stockToConsume = 1;
			sixteen.aiRange = AC6MechStaticValues.sweetSixteenAiRange;
			sixteen.aiCloseIn = true;
			All.Add(sixteen);

			var curtis = Gun(AC6Names.Weapons.Curtis, typeof(FireCurtis), "texWeapon1620Icon");
			curtis.maxStock = AC6MechStaticValues.curtisMaxCharges;
			curtis.rechargeInterval = AC6MechStaticValues.curtisRechargeInterval;
			curtis.stockToConsume = 0;
			curtis.aiRange = AC6MechStaticValues.curtisAiRange;
			All.Add(curtis);

			var therapist = Gun(AC6Names.Weapons.Therapist, typeof(FireTherapist), "texWeapon2130Icon");
			therapist.maxStock = AC6MechStaticValues.therapistMaxCharges;
			therapist.rechargeInterval = AC6MechStaticValues.therapistRechargeInterval;
			therapist.stockToConsume = 1;
			therapist.aiRange = AC6MechStaticValues.therapistAiRange;
			All.Add(therapist);

			// maxStock stays at the WeaponDef default of 1.
			var hml = Gun(AC6Names.Weapons.Hml, typeof(FireHML), "texWeapon2210Icon");
			hml.rechargeInterval = AC6MechStaticValues.hmlRechargeInterval;
			hml.stockToConsume = 1;
			hml.isMissileLauncher = true;
			// The lock count comes from the fire state itself, so the definition and the state use
			// one value.
			hml.missileLockTargets = FireHML.LockTargets;
			hml.aiRange = AC6MechStaticValues.hmlAiRange;
			All.Add(hml);

			var taiyang = FullBody(AC6Names.Weapons.TaiYang, typeof(FireTaiYang), AC6MechStaticValues.taiYangRechargeInterval, "texWeapon0510Icon");
			taiyang.aiRange = AC6MechStaticValues.taiYangAiRange;
			All.Add(taiyang);
		}

		/// <summary>
		/// The skill name and tokens are built from model.id, so an id X yields the token
		/// AC6_AC6MECH_WEAPON_X_NAME. Meshes are looked up only for the hands the model allows and
		/// stay null for the rest. Recharge and consume start at zero, so each caller sets any
		/// cooldown it needs.
		/// </summary>
		public static WeaponDef Gun(WeaponModel model, Type fireState, string icon = "texPrimaryIcon") {
			return new WeaponDef {
				model = model,
				id = model.id,
				skillBaseName = "AC6MechWeapon" + model.id,
				nameToken = "AC6_AC6MECH_WEAPON_" + model.id + "_NAME",
				descriptionToken = "AC6_AC6MECH_WEAPON_" + model.id + "_DESCRIPTION",
				iconName = icon,
				fireStateType = fireState,
				hands = model.hands,
				rightMeshChild = model.Allows(WeaponHand.Right) ? model.HandMesh(WeaponHand.Right) : null,
				leftMeshChild = model.Allows(WeaponHand.Left) ? model.HandMesh(WeaponHand.Left) : null,
				stowMeshRight = model.Allows(WeaponHand.Right) ? model.StowMesh(WeaponHand.Right) : null,
				stowMeshLeft = model.Allows(WeaponHand.Left) ? model.StowMesh(WeaponHand.Left) : null,
				rechargeInterval = 0f,
				stockToConsume = 0,
				mustKeyPress = true,
				interruptPriority = InterruptPriority.Skill,
			};
		}

		/// <summary>
		/// With mustKeyPress off, the skill keeps firing while the key is held. Priority Any lets
		/// other states interrupt it.
		/// </summary>
		public static WeaponDef MachineGun(WeaponModel model, Type fireState, string icon = "texPrimaryIcon") {
			WeaponDef weapon = Gun(model, fireState, icon);
			weapon.mustKeyPress = false;
			weapon.interruptPriority = InterruptPriority.Any;
			return weapon;
		}

		/// <summary>
		/// Setting fullBody makes ActivationStateMachine return the Body machine. Each use consumes
		/// one stock, and cooldown becomes the rechargeInterval.
		/// </summary>
		public static WeaponDef FullBody(WeaponModel model, Type fireState, float cooldown, string icon) {
			WeaponDef weapon = Gun(model, fireState, icon);
			weapon.fullBody = true;
			weapon.mustKeyPress = true;
			weapon.stockToConsume = 1;
			weapon.rechargeInterval = cooldown;
			return weapon;
		}
	}
}
