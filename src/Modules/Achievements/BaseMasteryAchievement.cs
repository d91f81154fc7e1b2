/*
 * Grants an achievement when a client's run ends in a win or in obliteration while the player is
 * on the required body at a high enough difficulty. The game-over handler is subscribed only while
 * the body requirement is met.
 */
using RoR2;

namespace AC6Mod.Modules.Achievements
{
    /// <summary>
    /// Granted when a run is won, or ended by obliteration, as RequiredCharacterBody on a difficulty
    /// whose coefficient is at least RequiredDifficultyCoefficient.
    /// </summary>
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(RequiredCharacterBody);
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnBodyRequirementBroken()
        {
            // Unsubscribes to match the subscription made when the requirement was met, so
            // game-over is watched only while the required body is being played.
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnBodyRequirementBroken();
        }

        private void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            GameEndingDef ending = runReport.gameEnding;
            if (!ending || !(ending.isWin || ending == RoR2Content.GameEndings.ObliterationEnding)) return;
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            // A missing difficulty def grants nothing. With RequiredDifficultyCoefficient 3, a
            // scalingValue of 3 grants and 2.5 does not.
            if (difficulty != null && difficulty.scalingValue >= RequiredDifficultyCoefficient) Grant();
        }
    }
}
