using AC6Mod.Modules;
using AC6Mod.Survivors.AC6Mech.SkillStates;
using System;
using System.Linq;

namespace AC6Mod.Survivors.AC6Mech
{
    /// <summary>
    /// Registers the display texts. Every key is built from AC6MECH_PREFIX, so these keys must
    /// match the tokens the skills and the weapon catalogue look up.
    /// </summary>
    public static class AC6MechTokens
    {
        public static void Init()
        {
            AddAC6MechTokens();
        }
        public static void AddAC6MechTokens()
        {
            // All tokens use this prefix; the skill and unlock setup builds the same keys from it.
            string prefix = AC6MechSurvivor.AC6MECH_PREFIX;

            string desc = "51-016 RF--AC NAME: RAINFALL" + Environment.NewLine + Environment.NewLine + "The independent mercenaries are the best representatives of Core Theory put into practice. Each and every operation of their ACs determines the odds of their survival--and so they have no choice but to perceive their ACs as extensions of their bodies." + Environment.NewLine + Environment.NewLine + "Your AC for this evaluation will be a recreation of a legendary independent mercenary who operates in the shadows, reproduced from the little data available.";

            string outro = "ALLMIND: This concludes the evaluation. We thank you for your cooperation.";
            string outroFail = "PROGRAM ABORTED";

            Language.Add(prefix + "NAME", "C4-621 \"Raven\"");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "Independent Mercenary");
            Language.Add(prefix + "LORE", "A recreation of a legendary independent mercenary who operates in the shadows, reproduced from the little data available. Piloted in evaluation by augmented human C4-621 \"Raven\".");
            Language.Add(prefix + "OUTRO_FLAVOR", outro);
            Language.Add(prefix + "OUTRO_FAILURE", outroFail);
            Language.Add(prefix + "MASTERY_SKIN_NAME", "Alternate");

            Language.Add(prefix + "PASSIVE_NAME", "AC6Mech passive");
            Language.Add(prefix + "PASSIVE_DESCRIPTION", "Sample text.");

            Language.Add(prefix + "PRIMARY_SLASH_NAME", "Sword");
            // The percentages are computed from AC6MechStaticValues when the texts are added, so
            // they follow any tuning change without editing this text.
            Language.Add(prefix + "PRIMARY_SLASH_DESCRIPTION", $"<style=cIsUtility>Agile.</style>" + $"Swing forward for <style=cIsDamage>{100f * AC6Mod.Survivors.AC6Mech.AC6MechStaticValues.swordDamageCoefficient}% damage</style>.");

            // Some names come from each state's weaponName field, so renaming a weapon in its
            // state also renames its skill.
            Language.Add(prefix + "PRIMARY_MG_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.FireMachineGun.weaponName);
            Language.Add(prefix + "PRIMARY_MG_DESCRIPTION", $"Machine gun developed by Balam. Has excellent rapid-fire output, but somewhat lacking in firepower. <style=cIsDamage>{100f * AC6Mod.Survivors.AC6Mech.AC6MechStaticValues.mgDamageCoefficient}% damage</style>");

            Language.Add(prefix + "SECONDARY_GUN_NAME", "Handgun");
            Language.Add(prefix + "SECONDARY_GUN_DESCRIPTION", $"<style=cIsUtility>Agile.</style>" + $"Fire a handgun for <style=cIsDamage>{100f * AC6Mod.Survivors.AC6Mech.AC6MechStaticValues.gunDamageCoefficient}% damage</style>.");

            Language.Add(prefix + "SECONDARY_MISSILE_NAME", "BML-G1 P01VTC-04");
            Language.Add(prefix + "SECONDARY_MISSILE_DESCRIPTION", $"Vertical missile launcher developed by Furlong Dynamics. designed to circumvent and deny cover. <style=cIsDamage>{100f * AC6Mod.Survivors.AC6Mech.AC6MechStaticValues.missileDamageCoefficient}% damage</style> each.");

            Language.Add(prefix + "SECONDARY_SONGBIRD_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.FireBackWeapon.weaponName);
            Language.Add(prefix + "SECONDARY_SONGBIRD_DESCRIPTION", $"Grenade cannon developed by Melinite. Its compact size reduces explosive power, but its double barreled format helps the issue. <style=cIsDamage>{100f * AC6Mod.Survivors.AC6Mech.AC6MechStaticValues.songbirdDamageCoefficient}% damage</style> each.");

            Language.Add(prefix + "SECONDARY_TRUENO_NAME", "EL-PW-01 TRUENO");
            Language.Add(prefix + "SECONDARY_TRUENO_DESCRIPTION", $"Twin needle launchers developed by Elcano. Fires stakes at high velocity that pierce targets. These are non-explosive and rely on raw physical power <style=cIsDamage>{100f * AC6Mod.Survivors.AC6Mech.AC6MechStaticValues.truenoDamageCoefficient}% damage</style> each.");

            Language.Add(prefix + "UTILITY_ROLL_NAME", "Roll");
            Language.Add(prefix + "UTILITY_ROLL_DESCRIPTION", "Roll a short distance, gaining <style=cIsUtility>300 armor</style>. <style=cIsUtility>You cannot be hit during the roll.</style>");
            Language.Add(prefix + "UTILITY_DODGE_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.BoostDodge.weaponName);
            Language.Add(prefix + "UTILITY_DODGE_DESCRIPTION", "Booster specialized for the initial thrust, developed by Schneider. It allows for high evasive performance when used in a lightweight assembly.");
            Language.Add(prefix + "UTILITY_ASSAULTARMOR_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.AssaultArmor.weaponName);
            Language.Add(prefix + "UTILITY_ASSAULTARMOR_DESCRIPTION", $"Core expansion for use with ACs. Releases a pulse explosion 360 degrees around the user in a large radius. <style=cIsDamage>{100f * AC6MechStaticValues.assaultArmorDamageCoefficient}% damage</style>.");

            Language.Add(prefix + "SPECIAL_BOMB_NAME", "Bomb");
            Language.Add(prefix + "SPECIAL_BOMB_DESCRIPTION", $"Throw a bomb for <style=cIsDamage>{AC6MechStaticValues.bombDamageCoefficient * 100f}% damage</style>.");

            Language.Add(prefix + "SPECIAL_PILEBUNKER_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.PileBunker.weaponName);
            Language.Add(prefix + "SPECIAL_PILEBUNKER_DESCRIPTION", $"Pile bunker developed by Balam. This weapon gores the target with a massive steel pile, obliterating it through sheer physical force. <style=cIsDamage>{AC6MechStaticValues.pileBunkerDamageCoefficient * 100f}% damage</style>.");

            Language.Add(prefix + "WEAPON_1620_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.FireCurtis.weaponName);
            // Shows a range from the normal to the charged damage, read from FireCurtis rather
            // than from the static values.
            Language.Add(prefix + "WEAPON_1620_DESCRIPTION", $"Linear rifle developed by Schneider. A special rifle that accelerates rounds using electromagnetism. Charging weapon further increases speed. <style=cIsDamage>{100f * AC6Mod.Survivors.AC6Mech.SkillStates.FireCurtis.normalDamage}%</style>-<style=cIsDamage>{100f * AC6Mod.Survivors.AC6Mech.SkillStates.FireCurtis.chargedDamage}% </style> ");
            Language.Add(prefix + "WEAPON_1520_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.FireShotgun.weaponName);
            Language.Add(prefix + "WEAPON_1520_DESCRIPTION", $"Special shotgun produced by RaD. Strictly speaking, this unique weapon is not a true shotgun, as it fires individual projectiles from multiple barrels at once. <style=cIsDamage>{100f * FireShotgun.totalDamageCoefficient}% damage</style> ");
            Language.Add(prefix + "WEAPON_2130_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.FireTherapist.weaponName);
            Language.Add(prefix + "WEAPON_2130_DESCRIPTION", $"Stun launcher developed by RaD. Fires special rounds that disrupt a large area. <style=cIsDamage>{100f * AC6MechStaticValues.therapistDamageCoefficient}% damage</style>.");
            Language.Add(prefix + "WEAPON_2210_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.FireHML.weaponName);
            Language.Add(prefix + "WEAPON_2210_DESCRIPTION", $"Handheld missile launcher by Furlong Dynamics. A masterpiece of Furlong's second-gen lineup.  <style=cIsDamage>{100f * AC6MechStaticValues.hmlDamageCoefficient}% damage</style> each.");
            Language.Add(prefix + "WEAPON_0510_NAME", AC6Mod.Survivors.AC6Mech.SkillStates.FireTaiYang.weaponName);
            Language.Add(prefix + "WEAPON_0510_DESCRIPTION", $"Burst launcher developed by Dafeng. Scatters a spray of explosives to devastate the area ahead of the user. <style=cIsDamage>{100f * AC6MechStaticValues.taiYangDamageCoefficient}% damage</style> ");

            // This key must match the achievement token used by the mastery unlockable in
            // AC6MechUnlockables.
            Language.Add(Tokens.GetAchievementNameToken(AC6MechSurvivor.AC6MECH_PREFIX + "masteryAchievement"), "AC6Mech: Mastery");
            Language.Add(Tokens.GetAchievementDescriptionToken(AC6MechSurvivor.AC6MECH_PREFIX + "masteryAchievement"), "As AC6Mech, beat the game or obliterate on Monsoon.");
        }
    }
}
