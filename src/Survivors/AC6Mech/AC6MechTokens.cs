/*
 * Registers the mech's display strings. Each key is "AC6_AC6MECH_" plus a suffix, paired with
 * English text. Many descriptions build their damage figure by multiplying a coefficient by 100,
 * so the shown percentage follows the tuning values. The WEAPON_<id> keys use the same ids as
 * AC6MechWeapons.Init (1520, 1620, 2130, 2210, 0510).
 */
using AC6Mod.Modules;

namespace AC6Mod.Survivors.AC6Mech
{
    /// <summary>
    /// Registers the display texts. Every key is built from the same prefix, so these keys must
    /// match the tokens the skills and the weapon catalogue look up.
    /// </summary>
    public static class AC6MechTokens
    {
        /// <summary>
        /// Entry point that simply forwards to AddAC6MechTokens.
        /// </summary>
        public static void Init()
        {
            AddAC6MechTokens();
        }

        public static void AddAC6MechTokens()
        {
            // AC6MechWeapons.Init builds its tokens as p + "PRIMARY_MG_NAME" and so on. Those
            // resolve only if the p passed there equals this prefix.
            string prefix = "AC6_AC6MECH_";
            // Each pair of Environment.NewLine values leaves a blank line between paragraphs. The
            // $ segments contain no holes, so they are plain literals.
            string descString =
$"51-016 RF--AC NAME: RAINFALL" + System.Environment.NewLine + System.Environment.NewLine +
$"The independent mercenaries are the best representatives of Core Theory" +
$" put into practice. Each and every operation of their ACs determines" +
$" the odds of their survival--and so they have no choice but to perceive" +
$" their ACs as extensions of their bodies." + System.Environment.NewLine +
System.Environment.NewLine +
$"Your AC for this evaluation will be a recreation of a legendary" +
$" independent mercenary who operates in the shadows, reproduced from the" +
$" little data available.";

            string outroFlavorText = "ALLMIND: This concludes the evaluation. We thank you for your cooperation.";
            string outroFailureText = "PROGRAM ABORTED";

            Language.Add(prefix + "NAME", "C4-621 \"Raven\"");
            Language.Add(prefix + "DESCRIPTION", descString);
            Language.Add(prefix + "SUBTITLE", "Independent Mercenary");
            Language.Add(prefix + "LORE", $"A recreation of a legendary independent mercenary who operates in the shadows, reproduced from the little data available. Piloted in evaluation by augmented human C4-621 \"Raven\".");
            Language.Add(prefix + "OUTRO_FLAVOR", outroFlavorText);
            Language.Add(prefix + "OUTRO_FAILURE", outroFailureText);
            Language.Add(prefix + "MASTERY_SKIN_NAME", "Alternate");

            // The passive has placeholder text.
            Language.Add(prefix + "PASSIVE_NAME", "AC6Mech passive");
            Language.Add(prefix + "PASSIVE_DESCRIPTION", "Sample text.");

            Language.Add(prefix + "PRIMARY_SLASH_NAME", "Sword");
            // Interpolation example: pile bunker's coefficient 40 gives 100 × 40 = 4000, rendered
            // as "4000% damage". Songbird's 4.5 gives "450% damage".
            Language.Add(prefix + "PRIMARY_SLASH_DESCRIPTION", $"<style=cIsUtility>Agile.</style>Swing forward for <style=cIsDamage>{100f * AC6MechStaticValues.swordDamageCoefficient}% damage</style>.");
            Language.Add(prefix + "PRIMARY_MG_NAME", "MG-014 LUDLOW");
            Language.Add(prefix + "PRIMARY_MG_DESCRIPTION", $"Machine gun developed by Balam. Has excellent rapid-fire output, but somewhat lacking in firepower. <style=cIsDamage>{AC6MechStaticValues.mgDamageCoefficient * 100f}% damage</style>");
            Language.Add(prefix + "SECONDARY_GUN_NAME", "Handgun");
            Language.Add(prefix + "SECONDARY_GUN_DESCRIPTION", $"<style=cIsUtility>Agile.</style>Fire a handgun for <style=cIsDamage>{100f * AC6MechStaticValues.gunDamageCoefficient}% damage</style>.");
            Language.Add(prefix + "SECONDARY_MISSILE_NAME", "BML-G1 P01VTC-04");
            Language.Add(prefix + "SECONDARY_MISSILE_DESCRIPTION", $"Vertical missile launcher developed by Furlong Dynamics. designed to circumvent and deny cover. <style=cIsDamage>{100f * AC6MechStaticValues.missileDamageCoefficient}% damage</style> each.");
            Language.Add(prefix + "SECONDARY_SONGBIRD_NAME", "SONGBIRDS");
            // "each" marks a per-projectile figure, not a total.
            Language.Add(prefix + "SECONDARY_SONGBIRD_DESCRIPTION", $"Grenade cannon developed by Melinite. Its compact size reduces explosive power, but its double barreled format helps the issue. <style=cIsDamage>{100f * AC6MechStaticValues.songbirdDamageCoefficient}% damage</style> each.");
            Language.Add(prefix + "SECONDARY_TRUENO_NAME", "EL-PW-01 TRUENO");
            Language.Add(prefix + "SECONDARY_TRUENO_DESCRIPTION", $"Twin needle launchers developed by Elcano. Fires stakes at high velocity that pierce targets. These are non-explosive and rely on raw physical power <style=cIsDamage>{100f * AC6MechStaticValues.truenoDamageCoefficient}% damage</style> each.");
            Language.Add(prefix + "UTILITY_ROLL_NAME", "Roll");
            // The 300 armor figure is typed into the text and is not read from a constant.
            Language.Add(prefix + "UTILITY_ROLL_DESCRIPTION", "Roll a short distance, gaining <style=cIsUtility>300 armor</style>. <style=cIsUtility>You cannot be hit during the roll.</style>");
            Language.Add(prefix + "UTILITY_DODGE_NAME", "ALULA/21E");
            // No damage figure is interpolated here.
            Language.Add(prefix + "UTILITY_DODGE_DESCRIPTION", $"Booster specialized for the initial thrust, developed by Schneider. It allows for high evasive performance when used in a lightweight assembly.");
            Language.Add(prefix + "UTILITY_ASSAULTARMOR_NAME", "ASSAULT ARMOR");
            Language.Add(prefix + "UTILITY_ASSAULTARMOR_DESCRIPTION", $"Core expansion for use with ACs. Releases a pulse explosion 360 degrees around the user in a large radius. <style=cIsDamage>{100f * AC6MechStaticValues.assaultArmorDamageCoefficient}% damage</style>.");
            Language.Add(prefix + "SPECIAL_BOMB_NAME", "Bomb");
            Language.Add(prefix + "SPECIAL_BOMB_DESCRIPTION", $"Throw a bomb for <style=cIsDamage>{100f * AC6MechStaticValues.bombDamageCoefficient}% damage</style>.");
            Language.Add(prefix + "SPECIAL_PILEBUNKER_NAME", "PB-033M ASHMEAD");
            Language.Add(prefix + "SPECIAL_PILEBUNKER_DESCRIPTION", $"Pile bunker developed by Balam. This weapon gores the target with a massive steel pile, obliterating it through sheer physical force. <style=cIsDamage>{100f * AC6MechStaticValues.pileBunkerDamageCoefficient}% damage</style>.");

            Language.Add(prefix + "WEAPON_1520_NAME", "WR-0777 SWEET SIXTEEN");
            // These weapon descriptions read FireShotgun.totalDamageCoefficient,
            // FireCurtis.normalDamage and FireCurtis.chargedDamage from the skill state classes.
            // They show whatever those fields hold, not the AC6MechStaticValues entries.
            Language.Add(prefix + "WEAPON_1520_DESCRIPTION", $"Special shotgun produced by RaD. Strictly speaking, this unique weapon is not a true shotgun, as it fires individual projectiles from multiple barrels at once. <style=cIsDamage>{100f * SkillStates.FireShotgun.totalDamageCoefficient}% damage</style> ");
            Language.Add(prefix + "WEAPON_1620_NAME", "LR-036 CURTIS");
            // The text shows a range: the normal-shot percent, a hyphen, then the charged-shot
            // percent.
            Language.Add(prefix + "WEAPON_1620_DESCRIPTION", $"Linear rifle developed by Schneider. A special rifle that accelerates rounds using electromagnetism. Charging weapon further increases speed. <style=cIsDamage>{100f * SkillStates.FireCurtis.normalDamage}%</style>-<style=cIsDamage>{100f * SkillStates.FireCurtis.chargedDamage}% </style> ");
            Language.Add(prefix + "WEAPON_2130_NAME", "WS-1200 THERAPIST");
            Language.Add(prefix + "WEAPON_2130_DESCRIPTION", $"Stun launcher developed by RaD. Fires special rounds that disrupt a large area. <style=cIsDamage>{100f * AC6MechStaticValues.therapistDamageCoefficient}% damage</style>.");
            Language.Add(prefix + "WEAPON_2210_NAME", "HML-G2/P19MLT-04");
            Language.Add(prefix + "WEAPON_2210_DESCRIPTION", $"Handheld missile launcher by Furlong Dynamics. A masterpiece of Furlong's second-gen lineup.  <style=cIsDamage>{100f * AC6MechStaticValues.hmlDamageCoefficient}% damage</style> each.");
            Language.Add(prefix + "WEAPON_0510_NAME", "DF-ET-09 TAI-YANG-SHOU");
            Language.Add(prefix + "WEAPON_0510_DESCRIPTION", $"Burst launcher developed by Dafeng. Scatters a spray of explosives to devastate the area ahead of the user. <style=cIsDamage>{100f * AC6MechStaticValues.taiYangDamageCoefficient}% damage</style> ");

            // The name comes from the same achievement identifier that AC6MechUnlockables passes
            // to Tokens.GetAchievementNameToken. Changing it in one place only leaves the
            // unlockable's name unresolved.
            Language.Add(Tokens.GetAchievementNameToken("AC6_AC6MECH_masteryAchievement"), "AC6Mech: Mastery");
            Language.Add(Tokens.GetAchievementDescriptionToken("AC6_AC6MECH_masteryAchievement"), $"As AC6Mech, beat the game or obliterate on Monsoon.");
        }
    }
}
