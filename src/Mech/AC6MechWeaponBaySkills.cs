/*
 * Holds shared weapon-bay skill definitions in static fields, which stay null until code elsewhere
 * assigns them, plus two fixed skill-name strings.
 */
using RoR2;
using RoR2.Skills;
using AC6Mod.Core;

namespace AC6Mod.Mech
{
    public static class AC6MechWeaponBaySkills
    {
        public static WeaponBaySwapSkillDef utility;

        public static WeaponBaySwapSkillDef leftSwap;

        public static SkillDef none;

        public const string Primary2SkillName = "Primary2";
        public const string Secondary2SkillName = "Secondary2";
    }
}
