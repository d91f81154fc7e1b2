// Stand-in for the game's RoR2 achievements and run endings (not the real library): achievements per local user, game endings, difficulties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier;
        public readonly string unlockableRewardIdentifier;
        public readonly string prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;

        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.lunarCoinReward = lunarCoinReward;
            this.serverTrackerType = serverTrackerType;
        }
    }

    // One achievement tracked for one local user. With a required body it is told when the user's body
    // becomes that body (met) and when it stops being it (broken).
    public abstract class BaseAchievement
    {
        public LocalUser localUser;
        public RegisterAchievementAttribute registration;
        internal BodyIndex requiredBodyIndex = BodyIndex.None;
        internal bool bodyRequirementMet;

        public virtual BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyIndex.None;
        }

        public virtual void OnBodyRequirementMet()
        {
        }

        public virtual void OnBodyRequirementBroken()
        {
        }

        // Records the achievement in the user's profile, shows it, unlocks its reward and stops tracking it.
        public void Grant()
        {
            UserProfile profile = localUser.userProfile;
            if (profile.achievements.Contains(registration.identifier)) return;
            profile.achievements.Add(registration.identifier);
            string token = "ACHIEVEMENT_" + registration.identifier.ToUpperInvariant();
            HostLog.Game("achievement granted to " + profile.name + ": " + Language.GetString(token + "_NAME") + " (" + Language.GetString(token + "_DESCRIPTION") + ")");
            UnlockableDef reward = UnlockableCatalog.GetUnlockableDef(registration.unlockableRewardIdentifier);
            if (reward != null && !profile.unlockables.Contains(reward))
            {
                profile.unlockables.Add(reward);
                HostLog.Game("unlocked " + reward.cachedName + " in " + profile.name + "'s profile");
            }
            if (!bodyRequirementMet) return;
            bodyRequirementMet = false;
            OnBodyRequirementBroken();
        }
    }

    // The achievements of one local user: one of each [RegisterAchievement] class of the opted-in assemblies
    // that the profile hasn't got yet. Each frame the user's body is checked against their required bodies.
    public class UserAchievementManager : MonoBehaviour
    {
        private LocalUser localUser;
        private readonly List<BaseAchievement> achievements = new List<BaseAchievement>();

        internal static void AddUser(LocalUser user)
        {
            UserAchievementManager manager = new GameObject("UserAchievementManager").AddComponent<UserAchievementManager>();
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.localUser = user;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.IsDefined(typeof(HG.Reflection.SearchableAttribute.OptInAttribute), false)))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                // Neither prerequisiteAchievementIdentifier nor serverTrackerType is used here, so
                // every unearned achievement is tracked at once and no server tracker is made. The
                // game holds an achievement back until its prerequisite is earned.
                foreach (Type type in types.Where(t => !t.IsAbstract && typeof(BaseAchievement).IsAssignableFrom(t)))
                {
                    RegisterAchievementAttribute registration = type.GetCustomAttribute<RegisterAchievementAttribute>();
                    if (registration == null || user.userProfile.achievements.Contains(registration.identifier)) continue;
                    BaseAchievement achievement = (BaseAchievement)Activator.CreateInstance(type);
                    achievement.localUser = user;
                    achievement.registration = registration;
                    achievement.requiredBodyIndex = achievement.LookUpRequiredBodyIndex();
                    manager.achievements.Add(achievement);
                }
            }
        }

        private void Update()
        {
            CharacterBody body = localUser.cachedBody;
            BodyIndex current = body ? body.bodyIndex : BodyIndex.None;
            foreach (BaseAchievement achievement in achievements)
            {
                if (localUser.userProfile.achievements.Contains(achievement.registration.identifier)) continue;
                bool met = current != BodyIndex.None && achievement.requiredBodyIndex == current;
                if (met == achievement.bodyRequirementMet) continue;
                achievement.bodyRequirementMet = met;
                if (met) achievement.OnBodyRequirementMet();
                else achievement.OnBodyRequirementBroken();
            }
        }
    }

    public class GameEndingDef : ScriptableObject
    {
        public string cachedName;
        public bool isWin;

        internal static GameEndingDef Create(string name, bool isWin)
        {
            GameEndingDef ending = CreateInstance<GameEndingDef>();
            ending.name = ending.cachedName = name;
            ending.isWin = isWin;
            return ending;
        }
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
    }

    public static class RoR2Content
    {
        public static class GameEndings
        {
            public static readonly GameEndingDef MainEnding = GameEndingDef.Create("MainEnding", true);
            public static readonly GameEndingDef ObliterationEnding = GameEndingDef.Create("ObliterationEnding", false);
        }
    }

    public enum DifficultyIndex
    {
        Invalid = -1,
        Easy,
        Normal,
        Hard
    }

    public class DifficultyDef
    {
        public readonly string hostName;
        public readonly float scalingValue;

        public DifficultyDef(string hostName, float scalingValue)
        {
            this.hostName = hostName;
            this.scalingValue = scalingValue;
        }
    }

    // The game's difficulties, by index; the lobby's buttons carry their names.
    public static class DifficultyCatalog
    {
        private static readonly DifficultyDef[] difficultyDefs = { new DifficultyDef("Drizzle", 1f), new DifficultyDef("Rainstorm", 2f), new DifficultyDef("Monsoon", 3f) };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex index)
        {
            return index >= 0 && (int)index < difficultyDefs.Length ? difficultyDefs[(int)index] : null;
        }

        internal static DifficultyIndex FindDifficulty(string name)
        {
            return (DifficultyIndex)Array.FindIndex(difficultyDefs, d => d.hostName == name);
        }
    }

    public static class HostRunEnd
    {
        // The run is won (the game's main ending): the clients hear the game is over, then the run goes away.
        public static void Win()
        {
            Run run = Run.instance;
            if (!run)
            {
                HostLog.Game("no run to win");
                return;
            }
            HostLog.Game("run won (" + run.difficulty + ", coefficient " + DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty).scalingValue + ")");
            run.HostGameOver(new RunReport { gameEnding = RoR2Content.GameEndings.MainEnding });
            UnityEngine.Object.Destroy(run.gameObject);
        }
    }
}
