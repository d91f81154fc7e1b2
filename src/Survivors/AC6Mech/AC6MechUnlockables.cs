/*
 * Creates the mastery skin unlockable, named with the mastery achievement token and using an icon
 * loaded from MechSetup.Bundle. characterUnlockableDef is never assigned here and stays null.
 */
using AC6Mod.Core;
using AC6Mod.Mech;
using AC6Mod.Modules;
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech
{
    public static class AC6MechUnlockables
    {
        public static UnlockableDef characterUnlockableDef = null;
        public static UnlockableDef masterySkinUnlockableDef = null;

        public static void Init()
        {
            // Needs MechSetup.Bundle loaded first. The achievement token must match AC6MechTokens.
            masterySkinUnlockableDef = Content.CreateAndAddUnlockableDef(
            "AC6_AC6MECH_masteryUnlockable",
            Tokens.GetAchievementNameToken("AC6_AC6MECH_masteryAchievement"),
            MechSetup.Bundle.LoadAsset<Sprite>("texMasteryAchievement"));
        }
    }
}
