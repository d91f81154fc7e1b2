/*
 * Decides which hands have a weapon bay swap active. A hand is active only when the utility slot
 * holds the bay skill and that hand's second slot is a registered weapon different from its first
 * slot.
 */
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Mech {
	public struct WeaponBayMode {
		public bool utility;
		public bool right;
		public bool left;

		public bool Active => right || left;
		public bool Both => right && left;
		public bool Has(WeaponHand hand) => hand == WeaponHand.Left ? left : right;
	}

	public static class WeaponBayRules {
		public static bool IsWeapon(SkillDef def) => def != null && AC6MechWeapons.bySkillDef.ContainsKey(def);

		public static WeaponBayMode Resolve(SkillDef utility, SkillDef p1, SkillDef s1, SkillDef p2, SkillDef s2) {
			bool utilityActive = utility != null && utility == AC6MechWeaponBaySkills.utility;
			return new WeaponBayMode {
				utility = utilityActive,
				right = utilityActive && IsWeapon(p2) && p2 != p1,
				left = utilityActive && IsWeapon(s2) && s2 != s1,
			};
		}
	}
}
