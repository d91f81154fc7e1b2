/*
 * Checks what the game prints at start-up and how the plug-in's check command and config file
 * behave. Each test runs the launcher once or twice through GameRun. One test deletes the asset
 * bundle in the copied folder before launch, to show the game still runs without the mech. Another
 * plays the same folder twice, so the config file written by the first start is read by the
 * second.
 */
using System.IO;
using Xunit;

namespace Tests
{
    // Issue 2: the start loads the plug-in, its check command and its config file.
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheMechAndRegistersItsContent()
        {
            // Playing with no lines types only "quit", so this log holds start-up output alone.
            string log = new GameRun().Play();
            Assert.Contains("Loading [AC6_Raven 1.1.0]", log);
            // The content line carries an 8-hex-digit hash and an entry count.
            Assert.Matches(@"\[AC6\] content [0-9a-f]{8} \(\d+ entries\)", log);
            Assert.Contains("[AC6] hooks 5/5", log);
            Assert.Contains("[AC6] vanilla refs", log);
            Assert.Contains("game content (must match every other player's in multiplayer): bodies", log);
            Assert.Contains("AC6MechBody", log);
            Assert.DoesNotContain("NOT loaded", log);
            // the body takes a copy of the bundle's model: the engine refuses to move the prefab itself
            Assert.DoesNotContain("resides in a Prefab Asset", log);
        }

        [Fact]
        public void WithoutTheBundleTheMechIsNotLoadedAndTheGameRuns()
        {
            // The prepare callback runs on the copy, so the bundle is gone before the game first
            // starts.
            GameRun game = new GameRun(folder => File.Delete(Path.Combine(folder, "AssetBundles", "ac6mechassets")));
            string log = game.Play("ac6_check");
            Assert.Contains("asset bundle missing or unreadable", log);
            Assert.Contains("the mech is NOT loaded", log);
            Assert.Contains("content MECH-NOT-LOADED", log);
            Assert.Contains("[AC6] the mech isn't loaded", log);
        }

        [Fact]
        public void CheckCommandPrintsItsLinesAndUnknownCommandsAreRefused()
        {
            string log = new GameRun().Play("ac6_check", "no_such_command");
            Assert.Contains("[AC6] check: AC6_Raven 1.1.0 on RoR2 ", log);
            // the blank placeholder model has no ChildLocator, which the validation reports
            Assert.Contains("weapon validation skipped: model has no ChildLocator", log);
            Assert.Contains("[AC6] weapon validation: couldn't run", log);
            Assert.Contains("[AC6] animator validation: skipped (needs a spawned mech", log);
            Assert.Contains("no_such_command", log);
        }

        [Fact]
        public void ConfigFileIsWrittenAndAnEditedValueIsReadAtTheNextStart()
        {
            GameRun game = new GameRun();
            game.Play();
            string cfg = File.ReadAllText(game.ConfigPath);
            Assert.Contains("Verbose Logging = False", cfg);
            Assert.Contains("Camera Tuning = False", cfg);
            // The hand edit writes lowercase "true", which the next start must still accept.
            File.WriteAllText(game.ConfigPath, cfg.Replace("Verbose Logging = False", "Verbose Logging = true"));
            string log = game.Play();
            Assert.Matches(@"\[AC6\] registered \d+ entity states", log);
            // The file now reads "True", so the second start parsed the edited value and wrote it
            // back.
            Assert.Contains("Verbose Logging = True", File.ReadAllText(game.ConfigPath));
        }
    }
}
