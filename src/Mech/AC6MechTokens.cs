/*
 * Registers the survivor's display text with R2API's LanguageAPI. This covers the name,
 * description, lore, outro lines, skill names and descriptions, loadout labels, a spawn hint and
 * the mastery achievement strings. Init builds most keys from one shared prefix and sends each key
 * and text through the private Add wrapper. Damage percentages in the descriptions are literal
 * numbers, equal to the AC6MechStaticValues coefficients times 100, not reads of those fields.
 */
using System;
using System.Linq;
using HG;
using R2API;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    public static class AC6MechTokens
    {
        /// <summary>
        /// Most keys are the prefix plus a suffix; for example, prefix + "NAME" gives
        /// "AC6_AC6MECH_NAME".
        /// </summary>
        public static void Init()
        {
            string prefix = "AC6_AC6MECH_";

            // Environment.NewLine is the platform's line separator, so each "" + NewLine yields a
            // blank line: a title line, a blank line, a paragraph, a blank line, then the final
            // paragraph.
            string desc = "51-016 RF--AC NAME: RAINFALL" + Environment.NewLine +
                          "" + Environment.NewLine +
                          "The independent mercenaries are the best representatives of Core Theory put into practice. Each and every operation of their ACs determines the odds of their survival--and so they have no choice but to perceive their ACs as extensions of their bodies." + Environment.NewLine +
                          "" + Environment.NewLine +
                          "Your AC for this evaluation will be a recreation of a legendary independent mercenary who operates in the shadows, reproduced from the little data available.";

            string flavorText = "and so you left, you flew just out of reach";

            string failureText = "PROGRAM ABORTED";

            Add(prefix + "NAME", "C4-621 \"Raven\"");
            Add(prefix + "DESCRIPTION", desc);
            Add(prefix + "SUBTITLE", "Independent Mercenary");
            Add(prefix + "LORE", "A recreation of a legendary independent mercenary who operates in the shadows, reproduced from the little data available. Piloted in evaluation by augmented human C4-621 \"Raven\".");
            Add(prefix + "OUTRO_FLAVOR", flavorText);
            Add(prefix + "OUTRO_FAILURE", failureText);

            // Keyed by the public SpawnPressHint constant rather than the prefix, so any code
            // reading that constant uses the same key as this registration.
            Add(SpawnPressHint, "Press E");
            Add(prefix + "CUSTOM_PAINT_SKIN_NAME", "Custom Paint");
            // The achievement identifier is written out in full; it begins with the same text as
            // prefix but does not use the variable, so changing prefix leaves it as it is.
            Add(Modules.Tokens.GetAchievementNameToken("AC6_AC6MECH_masteryAchievement"), "AC6Mech: Mastery");
            Add(Modules.Tokens.GetAchievementDescriptionToken("AC6_AC6MECH_masteryAchievement"), $"As AC6Mech, beat the game or obliterate on Monsoon.");

            Add(prefix + "WEAPON_1820_NAME", "MG-014 LUDLOW");
            // {90f} interpolates a float literal and renders as 90; it matches mgDamageCoefficient
            // 0.9 times 100 and must be changed by hand along with it.
            Add(prefix + "WEAPON_1820_DESCRIPTION", $"Machine gun developed by Balam. Has excellent rapid-fire output, but somewhat lacking in firepower. <style=cIsDamage>{90f}% damage</style>");

            Add(prefix + "WEAPON_0010_NAME", "PB-033M ASHMEAD");
            // 4500 matches pileBunkerDamageCoefficient 45.
            Add(prefix + "WEAPON_0010_DESCRIPTION", $"Pile bunker developed by Balam. This weapon gores the target with a massive steel pile, obliterating it through sheer physical force. <style=cIsDamage>{4500f}% damage</style>.");

            Add(prefix + "WEAPON_1620_NAME", "LR-036 CURTIS");
            // 225 and 1600 match curtisNormalDamageCoefficient 2.25 and
            // curtisChargedDamageCoefficient 16.
            Add(prefix + "WEAPON_1620_DESCRIPTION", $"Linear rifle developed by Schneider. A special rifle that accelerates rounds using electromagnetism. Charging weapon further increases speed. <style=cIsDamage>{225}%</style>-<style=cIsDamage>{1600}% </style> ");

            Add(prefix + "WEAPON_1520_NAME", "WR-0777 SWEET SIXTEEN");
            Add(prefix + "WEAPON_1520_DESCRIPTION", $"Special shotgun produced by RaD. Strictly speaking, this unique weapon is not a true shotgun, as it fires individual projectiles from multiple barrels at once. <style=cIsDamage>{1200}% damage</style> ");

            Add(prefix + "WEAPON_2130_NAME", "WS-1200 THERAPIST");
            // 5 matches therapistDamageCoefficient 0.05.
            Add(prefix + "WEAPON_2130_DESCRIPTION", $"Stun launcher developed by RaD. Fires special rounds that disrupt a large area. <style=cIsDamage>{5}% damage</style>.");

            Add(prefix + "WEAPON_2210_NAME", "HML-G2/P19MLT-04");
            // 150 matches hmlDamageCoefficient 1.5, stated per missile.
            Add(prefix + "WEAPON_2210_DESCRIPTION", $"Handheld missile launcher by Furlong Dynamics. A masterpiece of Furlong's second-gen lineup.  <style=cIsDamage>{150}% damage</style> each.");

            Add(prefix + "WEAPON_0510_NAME", "DF-ET-09 TAI-YANG-SHOU");
            Add(prefix + "WEAPON_0510_DESCRIPTION", $"Burst launcher developed by Dafeng. Scatters a spray of explosives to devastate the area ahead of the user. <style=cIsDamage>{500}% damage</style> ");

            Add(prefix + "WEAPON_4251_NAME", "BML-G1 P01VTC-04");
            // 125 matches missileDamageCoefficient 1.25, stated per missile.
            Add(prefix + "WEAPON_4251_DESCRIPTION", $"Vertical missile launcher developed by Furlong Dynamics. designed to circumvent and deny cover. <style=cIsDamage>{125}% damage</style> each.");

            Add(prefix + "WEAPON_4410_NAME", "SONGBIRDS");
            Add(prefix + "WEAPON_4410_DESCRIPTION", $"Grenade cannon developed by Melinite. Its compact size reduces explosive power, but its double barreled format helps the issue. <style=cIsDamage>{450}% damage</style> each.");

            Add(prefix + "WEAPON_4330_NAME", "EL-PW-01 TRUENO");
            Add(prefix + "WEAPON_4330_DESCRIPTION", $"Twin needle launchers developed by Elcano. Fires stakes at high velocity that pierce targets. These are non-explosive and rely on raw physical power <style=cIsDamage>{600}% damage</style> each.");

            Add(prefix + "UTILITY_DODGE_NAME", "ALULA/21E");
            Add(prefix + "UTILITY_DODGE_DESCRIPTION", "Booster specialized for the initial thrust, developed by Schneider. It allows for high evasive performance when used in a lightweight assembly.");

            Add(prefix + "UTILITY_ASSAULTARMOR_NAME", "ASSAULT ARMOR");
            // 800 matches assaultArmorDamageCoefficient 8.
            Add(prefix + "UTILITY_ASSAULTARMOR_DESCRIPTION", $"Core expansion for AC. Releases a pulse explosion 360 degrees around the user in a large radius. <style=cIsDamage>{800}% damage</style>.");

            Add(prefix + "UTILITY_AUTOMISSILE_NAME", "MISSILE OVERRIDE");
            Add(prefix + "UTILITY_AUTOMISSILE_AUTO_NAME", "MISSILE: AUTO");
            Add(prefix + "UTILITY_AUTOMISSILE_MANUAL_NAME", "MISSILE: MANUAL");
            Add(prefix + "UTILITY_AUTOMISSILE_DESCRIPTION", "FCS override for tracking missile launchers. When toggled on, launchers fire on their own the moment they are loaded.");

            Add(prefix + "UTILITY_WEAPONBAY_NAME", "WEAPON BAY");
            Add(prefix + "UTILITY_WEAPONBAY_DESCRIPTION", "Unlocks feature for AC shoulders, allowing shoulder weapons to be replaced with additional hand weapons. ");
            Add(prefix + "UTILITY_WEAPONBAY_LEFT_NAME", "WEAPON BAY: LEFT");
            Add(prefix + "UTILITY_WEAPONBAY_LEFT_DESCRIPTION", "Swap the left-hand weapon with the one stowed on the left loader.");

            Add(prefix + "WEAPONBAY_NONE_NAME", "NONE");
            Add(prefix + "WEAPONBAY_NONE_DESCRIPTION", "No second weapon for this hand.");
            Add(prefix + "LOADOUT_PRIMARY2", "Primary 2");
            Add(prefix + "LOADOUT_SECONDARY2", "Secondary 2");
        }

        /// <summary>
        /// Being a public const, its text is copied into any other assembly that reads it, at that
        /// assembly's build.
        /// </summary>
        public const string SpawnPressHint = "AC6_SPAWN_PRESS_HINT";

        /// <summary>
        /// Every registration in Init goes through this one method, so changing how tokens are
        /// registered needs an edit here only.
        /// </summary>
        private static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }
    }
}
