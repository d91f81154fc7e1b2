// Stand-in for the game's RoR2 application (not the real library): the load, the console, language tokens, stages and the AI parts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates;
using RoR2.ContentManagement;
using UnityEngine;

namespace RoR2
{
    public static class RoR2Application
    {
        public static bool loadFinished { get; private set; }
        public static event Action onLoad;

        /// <summary>
        /// This stub always returns the same fixed string, whereas the game reports the build it is
        /// actually running.
        /// </summary>
        public static string GetBuildId()
        {
            return "1.0.0-host";
        }

        // The stand-in's game load: content packs run to completion, catalogs are built from the
        // game's own content beside the packs', then the load is announced.
        public static void HostLoad()
        {
            if (loadFinished) return;
            HostContent.LoadAll();
            ContentPack[] packs = ContentManager.LoadProviders();
            foreach (ContentPack p in packs)
                HostLog.Game($"content pack {p.identifier}: bodies {string.Join(" ", p.bodyPrefabs.Select(b => b.name))}, survivors "
                    + $"{string.Join(" ", p.survivorDefs.Select(d => d.cachedName))}, masters {string.Join(" ", p.masterPrefabs.Select(m => m.name))}, "
                    + $"{p.skillDefs.Count()} skills, {p.skillFamilies.Count()} skill families, {p.entityStateTypes.Count()} states, "
                    + $"{p.projectilePrefabs.Count()} projectiles, {p.effectDefs.Count()} effects, {p.buffDefs.Count()} buffs");
            BodyCatalog.Init(HostContent.bodies.Concat(packs.SelectMany(p => p.bodyPrefabs)));
            MasterCatalog.Init(HostContent.masters.Concat(packs.SelectMany(p => p.masterPrefabs)));
            SurvivorCatalog.Init(HostContent.survivors.Concat(packs.SelectMany(p => p.survivorDefs)));
            SkillCatalog.Init(HostContent.skills.Concat(packs.SelectMany(p => p.skillDefs)),
                HostContent.families.Concat(packs.SelectMany(p => p.skillFamilies)));
            EntityStateCatalog.Init(typeof(EntityState).Assembly.GetTypes().Concat(packs.SelectMany(p => p.entityStateTypes)));
            ProjectileCatalog.Init(HostContent.projectiles.Concat(packs.SelectMany(p => p.projectilePrefabs)));
            EffectCatalog.Init(HostContent.effectPrefabs.Select(p => new EffectDef(p)).Concat(packs.SelectMany(p => p.effectDefs)));
            BuffCatalog.Init(HostContent.buffs.Concat(packs.SelectMany(p => p.buffDefs)));
            UnlockableCatalog.Init(packs.SelectMany(p => p.unlockableDefs));
            loadFinished = true;
            onLoad?.Invoke();
        }
    }

    public static class Language
    {
        // The game's own strings the host shows; the plug-in adds its tokens.
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "LOADOUT_SKILL_PRIMARY", "Primary" }, { "LOADOUT_SKILL_SECONDARY", "Secondary" }, { "LOADOUT_SKILL_UTILITY", "Utility" },
            { "LOADOUT_SKILL_SPECIAL", "Special" }, { "LOADOUT_SKIN", "Skin" }, { "DEFAULT_SKIN", "Default" }
        };

        public static void SetStringByToken(string token, string text)
        {
            strings[token] = text;
        }

        // An unknown token reads as itself.
        public static string GetString(string token)
        {
            return token != null && strings.TryGetValue(token, out string text) ? text : token;
        }
    }

    [Flags]
    public enum ConVarFlags
    {
        None = 0,
        ExecuteOnServer = 1,
        Cheat = 2
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName;
        public ConVarFlags flags;
        public string helpText = "";
    }

    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public NetworkUser sender;
        public string commandName;

        public CharacterBody senderBody => sender != null ? sender.GetCurrentBody() : null;
        public int Count => userArgs.Count;
        public string this[int i] => userArgs[i];
    }

    // The game's console: runs the [ConCommand] methods of the opted-in assemblies.
    public class Console
    {
        public static Console instance { get; } = new Console();

        private readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        private void Scan()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!scanned.Add(assembly) || !assembly.IsDefined(typeof(HG.Reflection.SearchableAttribute.OptInAttribute), false)) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        foreach (ConCommandAttribute attribute in method.GetCustomAttributes<ConCommandAttribute>())
                            commands[attribute.commandName] = method;
            }
        }

        // A line typed without a sender comes from the first local user.
        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            if (sender == null) sender = LocalUserManager.GetFirstLocalUser()?.currentNetworkUser;
            // The game's console parses quoted arguments and several commands on one line; this
            // stub splits only on spaces and tabs, and it ignores recordSubmit.
            List<string> words = (cmd ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0) return;
            Scan();
            string name = words[0];
            words.RemoveAt(0);
            if (!commands.TryGetValue(name, out MethodInfo method))
            {
                Debug.Log("\"" + name + "\" is not a recognized console command.");
                return;
            }
            ConCommandArgs args = new ConCommandArgs { sender = sender, userArgs = words, commandName = name };
            try
            {
                // The command runs at once and its ConVarFlags are never checked; the game's
                // console refuses a Cheat command while cheats are off.
                method.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("Command \"" + name + "\" failed: " + e.InnerException);
            }
        }
    }

    public class Stage : MonoBehaviour
    {
        public static event Action<Stage> onStageStartGlobal;

        public static Stage instance { get; private set; }
        public SceneDef sceneDef;

        private void Start()
        {
            instance = this;
            onStageStartGlobal?.Invoke(this);
            HostLog.Game("stage " + sceneDef.cachedName + " started: " + HostPlay.Interactables(gameObject));
        }
    }
}

namespace RoR2.CharacterAI
{
    public partial class BaseAI : MonoBehaviour
    {
        public float aimVectorDampTime = 0.2f;
        public float aimVectorMaxSpeed = 180f;
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType
        {
            CurrentEnemy,
            NearestFriendlyInSkillRange,
            CurrentLeader,
            Custom
        }

        public enum AimType
        {
            None,
            AtMoveTarget,
            AtCurrentEnemy,
            AtCurrentLeader,
            MoveDirection
        }

        public enum MovementType
        {
            Stop,
            ChaseMoveTarget,
            StrafeMovetarget,
            FleeMoveTarget
        }

        public enum ButtonPressType
        {
            Hold,
            Abstain,
            TapContinuous
        }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public Skills.SkillDef requiredSkill;
        public bool requireSkillReady;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool activationRequiresAimConfirmation;
        public bool noRepeat;
        public TargetType moveTargetType;
        public AimType aimType = AimType.AtMoveTarget;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public ButtonPressType buttonPressType = ButtonPressType.Abstain;
    }
}

namespace RoR2.Audio
{
    // A looping sound (only its namespace is used).
    public class LoopSoundDef : ScriptableObject
    {
    }
}

namespace RoR2.ConVar
{
    // A console variable (only its namespace is used).
    public abstract class BaseConVar
    {
    }
}
