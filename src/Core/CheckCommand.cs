/*
 * Prints a diagnostic report to the Unity log when the "ac6_check" console command runs. The
 * version and content-checksum lines come first and are printed even when MechSetup reports the
 * mech as not loaded. In that case the command stops after a pointer to the load error. Otherwise
 * it adds the hook and vanilla-reference summaries and turns each validator's issue count into
 * text through Result. The animator check only runs if SpawnedMechAnimator finds a live mech body
 * in the current scene.
 */
using AC6Mod.Mech;
using RoR2;
using UnityEngine;

namespace AC6Mod.Core
{
    // Console command "ac6_check": prints the multiplayer content lines and the
    // load checks (hooks, vanilla refs), then re-runs the weapon validation on
    // the prefab model and the animator validation on a spawned mech (only
    // possible once a run exists).
    internal static class CheckCommand
    {
        [ConCommand(commandName = "ac6_check", flags = ConVarFlags.None, helpText = "AC6_Raven: print the multiplayer content lines and the load checks (hooks, vanilla refs), re-run the weapon + animator validation, and print a summary.")]
        private static void CCCheck(ConCommandArgs args)
        {
            Print("[AC6] check: " + AC6MechPlugin.MODNAME + " " + AC6MechPlugin.MODVERSION + " on RoR2 " + RoR2Application.GetBuildId());
            Print("[AC6] content " + ContentCheck.OwnSummary);
            Print("[AC6] " + ContentCheck.GameSummary());
            // Placed after the content lines, so a player whose mech failed still reports the
            // marker that other peers compare.
            if (!MechSetup.Loaded)
            {
                Print("[AC6] the mech isn't loaded (asset bundle missing, or its body couldn't be built): see the [AC6] error in LogOutput.log");
                return;
            }
            Print("[AC6] " + SafeHook.Summary());
            Print("[AC6] " + VanillaRefs.Summary());
            // With no prefab model this uses -1, which Result reports as "couldn't run".
            int weaponIssues = MechSetup.PrefabModel != null ? AC6MechWeaponValidator.Validate(MechSetup.PrefabModel.transform, false) : -1;
            Print("[AC6] weapon validation: " + Result(weaponIssues));
            Animator animator = SpawnedMechAnimator();
            Print(animator != null ? "[AC6] animator validation: " + Result(AC6MechWeaponValidator.ValidateAnimator(animator, true)) : "[AC6] animator validation: skipped (needs a spawned mech: run it again in a run)");
        }

        private static string Result(int issues)
        {
            // Maps a validator count to text. For example, 0 gives "OK", 3 gives "3 issue(s),
            // listed in LogOutput.log", and any negative value gives "couldn't run".
            return issues >= 0 ? (issues == 0 ? "OK" : issues + " issue(s), listed in LogOutput.log") : "couldn't run (see LogOutput.log)";
        }

        // Any spawned AC6MechBody's model animator, to exercise the state machine.
        private static Animator SpawnedMechAnimator()
        {
            BodyIndex index = BodyCatalog.FindBodyIndex(MechSetup.BodyName);
            // If the mech body isn't in the catalog, no spawned instance can match, so the search
            // is skipped.
            if (index == BodyIndex.None)
            {
                return null;
            }
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                // Skips destroyed entries, which Unity compares as null, and every body of another
                // type.
                if (body == null || body.bodyIndex != index)
                {
                    continue;
                }
                MechContext ctx = MechContext.Of(body);
                // The first matching body that has a context and an animator wins. Matching bodies
                // without them do not end the search.
                if (ctx != null && ctx.Animator != null)
                {
                    return ctx.Animator;
                }
            }
            return null;
        }

        private static void Print(string line)
        {
            Debug.Log(line);
        }
    }
}
