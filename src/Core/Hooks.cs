/*
 * Installs runtime detours through SafeHook in three groups: setup, game and UI. Each group has
 * its own entry point. Only the SkinDef.Awake detour is kept in a field, installed with a final
 * argument of true. SetSkinDefAwakeSkipped later applies or undoes that stored detour. The game
 * and UI detours route network-manager start-up, loadout-panel rebuilds and skill-icon ticks to
 * mech paint and missile-skill handlers.
 */
using RoR2;
using RoR2.Networking;
using RoR2.UI;
using RoR2.Skills;
using RoR2.ConVar;
using System;

namespace AC6Mod.Core
{
    internal static class Hooks
    {
        /// <summary>
        /// Null until InstallSetup has stored a hook. While it is null, SetSkinDefAwakeSkipped does
        /// nothing.
        /// </summary>
        private static MonoMod.RuntimeDetour.Hook skinDefAwake;

        internal static void InstallSetup()
        {
            // SkinDef.Awake no-op hook, applied and undone through
            // SetSkinDefAwakeSkipped.
            skinDefAwake = SafeHook.Install("RoR2.SkinDef", new[] { "Awake" }, typeof(Skins),
                nameof(Skins.SkinDefAwakeNoOp), true);
        }

        internal static void InstallGame()
        {
            // Mech paint setup when the network manager initializes, and when
            // the server starts.
            SafeHook.Install("RoR2.Networking.NetworkManagerSystem", new[] { "Init" }, typeof(Mech.AC6MechPaint),
                nameof(Mech.AC6MechPaint.OnNetworkManagerInit), false);
            SafeHook.Install("RoR2.Networking.NetworkManagerSystem", new[] { "OnStartServer" }, typeof(Mech.AC6MechPaint),
                nameof(Mech.AC6MechPaint.OnStartServer), false);
        }

        internal static void InstallUi()
        {
            // Refresh the paint entry when the loadout panel rebuilds.
            SafeHook.Install("RoR2.UI.LoadoutPanelController", new[] { "Rebuild" }, typeof(Mech.AC6MechPaint),
                nameof(Mech.AC6MechPaint.OnLoadoutPanelRebuild), false);

            // Missile skill icon tick.
            SafeHook.Install("RoR2.UI.SkillIcon", new[] { "LateUpdate", "Update" }, typeof(Mech.AutoMissileSkillDef),
                nameof(Mech.AutoMissileSkillDef.SkillIconTick), false);
        }

        internal static void SetSkinDefAwakeSkipped(bool skipped)
        {
            // Called before InstallSetup, or with no stored hook, the toggle is silently ignored.
            if (skinDefAwake == null) return;
            try
            {
                // Passing true applies the detour and false undoes it.
                if (skipped) skinDefAwake.Apply();
                else skinDefAwake.Undo();
            }
            catch (Exception e)
            {
                // Only the message is logged, as a warning. The exception does not reach the
                // caller, so the hook's state may be unchanged.
                Log.Warning("[AC6] SkinDef.Awake hook: " + e.Message);
            }
        }
    }
}
