/*
 * Sets up the mod once the plugin loader calls Awake. Awake first initialises logging, then
 * resolves early references and installs setup hooks, then builds the mech inside a try/catch.
 * Later steps depend on MechSetup.Loaded: game hooks and content packs are only added when the
 * build succeeded. If it failed, an error with the reference summary is logged. OnGameLoaded runs
 * once the game has finished loading, either right away or through RoR2Application.onLoad, and
 * only resolves late references and installs UI hooks for a loaded mech.
 */
using System;
using BepInEx;
using RoR2;
using UnityEngine;
using R2API.Utils;
using R2API;
using BepInEx.Configuration;
using AC6Mod.Core;
using AC6Mod.Mech;

[assembly: HG.Reflection.SearchableAttribute.OptIn]

namespace AC6Mod {
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.Prefab.PrefabAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.RecalculateStats.RecalculateStatsAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.Language.LanguageAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(R2API.Sound.SoundAPI.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class AC6MechPlugin : BaseUnityPlugin {
        public const string MODUID = "com.norlevan.ac6mech";
        public const string MODNAME = "AC6_Raven";
        public const string MODVERSION = "1.1.0";
        public const string DEVELOPER_PREFIX = "AC6";

        public static AC6MechPlugin instance;

        /// <summary>
        /// Log.Init must run first, because every Log method uses the stored log source without
        /// checking it for null. The later steps log through it.
        /// </summary>
        private void Awake() {
            instance = this;
            Log.Init(Logger);

            VanillaRefs.ResolveSetup();
            Hooks.InstallSetup();

            // A throwing setup is caught here so Awake still finishes. MechSetup.Loaded then
            // decides what else gets installed.
            try { MechSetup.Run(); }
            catch (Exception ex) { Log.Error($"[AC6] mech setup failed: {ex}"); }

            if (MechSetup.Loaded) Hooks.InstallGame();
            else Log.Error($"[AC6] the mech is NOT loaded (see the [AC6] error above). " +
                           $"{VanillaRefs.Summary()}");

            // Subscribing after the game has already loaded would never fire, so a finished load
            // calls the handler directly instead.
            if (RoR2Application.loadFinished) OnGameLoaded();
            else                              RoR2Application.onLoad += OnGameLoaded;

            // The null-conditional compare treats a missing config entry as off.
            if (AC6MechConfig.frameTimeSampler?.Value == true)
                gameObject.AddComponent<FrameTimeSampler>();

            ContentCheck.Register(MechSetup.Loaded);

            if (MechSetup.Loaded) new ContentPacks().Initialize();
        }

        /// <summary>
        /// Every failure in here is caught and logged. The content summary is logged even when the
        /// mech did not load.
        /// </summary>
        private static void OnGameLoaded() {
            try {
                if (MechSetup.Loaded) {
                    VanillaRefs.ResolveLate();
                    Hooks.InstallUi();

                    Log.Info($"[AC6] {SafeHook.Summary()}");
                    Log.Info($"[AC6] {VanillaRefs.Summary()}");
                }
                Log.Info($"[AC6] {ContentCheck.GameSummary()}");
            }
            catch (Exception ex) { Log.Error($"[AC6] load checks failed: {ex}"); }
        }
    }

    /// <summary>
    /// A thin wrapper over the BepInEx log source. Any call made before Init throws, because
    /// _logSource is still null.
    /// </summary>
    internal static class Log {
        internal static BepInEx.Logging.ManualLogSource _logSource;
        internal static void Init(BepInEx.Logging.ManualLogSource logSource) { _logSource = logSource; }

        internal static void Debug(object data)   => _logSource.LogDebug(data);
        internal static void Error(object data)   => _logSource.LogError(data);
        internal static void Fatal(object data)   => _logSource.LogFatal(data);
        internal static void Info(object data)    => _logSource.LogInfo(data);

        /// <summary>when "Verbose logging" is on</summary>
        internal static bool VerboseEnabled => AC6MechConfig.verboseLogging?.Value == true;
        /// <summary>
        /// Verbose output goes out at Info level, and only while the config switch is on.
        /// </summary>
        internal static void Verbose(object data) { if (VerboseEnabled) _logSource.LogInfo(data); }

        internal static void Message(object data) => _logSource.LogMessage(data);
        internal static void Warning(object data)=> _logSource.LogWarning(data);
    }
}
