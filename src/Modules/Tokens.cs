namespace AC6Mod.Modules
{
    internal static class Tokens
    {
        // The tokens the game reads for an achievement's name and description, from its identifier.
        internal static string GetAchievementNameToken(string identifier) => $"ACHIEVEMENT_{identifier.ToUpperInvariant()}_NAME";
        internal static string GetAchievementDescriptionToken(string identifier) => $"ACHIEVEMENT_{identifier.ToUpperInvariant()}_DESCRIPTION";
    }
}
