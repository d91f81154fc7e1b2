/*
 * Checks whether a skill fires a missile launcher, looking at back weapon registrations before
 * hand weapons. back is set only for a back weapon match, and a null or unregistered skill returns
 * false with all outputs cleared.
 */
using AC6Mod.Mech.States;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Mech {
	public static class MissileWeapons {
		public static bool TryGet(SkillDef def, out int lockTargets, out System.Type fireState, out BackWeaponDef back) {
			lockTargets = 0;
			fireState = null;
			back = null;
			if (def == null) return false;
			if (AC6MechBackWeapons.bySkillDef.TryGetValue(def, out var backDef) && backDef.isMissileLauncher) {
				back = backDef;
				lockTargets = backDef.missileLockTargets;
				fireState = backDef.fireStateType;
				return true;
			}
			if (AC6MechWeapons.bySkillDef.TryGetValue(def, out var pair) && pair.def.isMissileLauncher) {
				lockTargets = pair.def.missileLockTargets;
				fireState = pair.def.fireStateType;
				return true;
			}
			return false;
		}
	}
}
