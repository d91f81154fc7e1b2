using AC6Mod.Modules;
using AC6Mod.Modules.Characters;
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech
{
    /// <summary>
    /// characterUnlockableDef is never assigned here and stays null; only the mastery skin gets an
    /// unlockable.
    /// </summary>
    public static class AC6MechUnlockables
    {
        public static UnlockableDef characterUnlockableDef = null;
        public static UnlockableDef masterySkinUnlockableDef = null;

        public static void Init()
        {
            // Needs CharacterBase<AC6MechSurvivor>.instance and its asset bundle to be loaded
            // before Init runs, or this line throws.
            masterySkinUnlockableDef = AC6Mod.Modules.Content.CreateAndAddUnlockbleDef(
                AC6MechSurvivor.AC6MECH_PREFIX + "masteryUnlockable",
                Tokens.GetAchievementNameToken(AC6MechSurvivor.AC6MECH_PREFIX + "masteryAchievement"),
                CharacterBase<AC6MechSurvivor>.instance.assetBundle.LoadAsset<Sprite>("texMasteryAchievement"));
        }
    }
}
