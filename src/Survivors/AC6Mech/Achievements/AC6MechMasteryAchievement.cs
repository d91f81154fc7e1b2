/*
 * Declares the mech's mastery achievement and its unlockable. The achievement is tied to the body
 * named by MechSetup.BodyName and to a required difficulty coefficient of 3, and both values are
 * handed to BaseMasteryAchievement.
 */
using AC6Mod.Mech;
using AC6Mod.Modules.Achievements;
using RoR2;

namespace AC6Mod.Survivors.AC6Mech.Achievements
{
    //automatically creates language tokens "ACHIEVEMENT_{identifier.ToUpper()}_NAME" and "ACHIEVEMENT_{identifier.ToUpper()}_DESCRIPTION" 
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class AC6MechMasteryAchievement : BaseMasteryAchievement
    {
        /// <summary>
        /// The attribute above turns this identifier into the NAME and DESCRIPTION language-token
        /// keys.
        /// </summary>
        public const string identifier = "AC6_AC6MECH_masteryAchievement";
        public const string unlockableIdentifier = "AC6_AC6MECH_masteryUnlockable";

        public override string RequiredCharacterBody => MechSetup.BodyName;
        public override float RequiredDifficultyCoefficient => 3;
    }
}
