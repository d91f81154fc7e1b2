/*
 * These tests check the mech's AI, its per-copy missile volleys, the Monsoon mastery unlock, the
 * damp caves chest move and the F8 frame sampler from end to end. Each test builds a fresh
 * GameRun, passes Play a script of commands such as "run", "ai 40" and "tick 120", and asserts on
 * lines of the returned log. Most assertions match whole log lines character for character, so a
 * change in wording, number format or object names breaks them even when behaviour is unchanged.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // Issue 7: the mech's AI master, the mastery achievement, the stage tweak and the frame-time sampler.
    public class AiTests
    {
        /// <summary>
        /// Builds a GameRun whose folder callback writes the mod's config file into the game
        /// folder. The file holds only a [Debug] section with the given lines, such as "Verbose
        /// Logging = true". The directory is created first because writing the file into a missing
        /// folder would throw.
        /// </summary>
        private static GameRun WithConfig(string debugLines)
        {
            return new GameRun(folder =>
            {
                string config = Path.Combine(folder, "BepInEx", "config");
                Directory.CreateDirectory(config);
                File.WriteAllText(Path.Combine(config, "com.norlevan.ac6mech.cfg"), "[Debug]\n" + debugLines + "\n");
            });
        }

        // The placeholder mech model has no hurtbox, so the player is the game's own Commando here. The master's
        // Commando drivers, which the load destroys, are gone when the AI spawns right after the run starts.
        [Fact]
        public void AiMechFiresItsBackWeaponThenItsMachineGunAtThePlayer()
        {
            string log = new GameRun().Play("lobby", "click Commando", "run", "ai 40", "tick 120");
            Assert.Contains("[game] AI AC6MechMonsterMaster(Clone) spawned AC6MechBody(Clone) at (0.00, 0.00, 40.00) with AC6MechAssaultArmor (Utility)", log);
            Assert.Contains("[game] AC6MechBody(Clone) AI: AC6MechBackBML (Special)", log);
            Assert.Contains("[game] AC6MechBody(Clone) Weapon2: FireBackWeapon", log);
            Assert.Contains("[game] AC6MechBody(Clone) AI: AC6MechWeapon1820_R (Primary)", log);
            Assert.Contains("bullet from AC6MechBody(Clone) MuzzleGun (10.8 Primary) hit CommandoBody(Clone)", log);
            // 10.8 damage leaving 99.2 means the Commando had 110 health before the shot. The
            // bullet line and the damage line must carry the same 10.8.
            Assert.Contains("CommandoBody(Clone) took 10.8 damage from AC6MechBody(Clone) (99.2 left)", log);
        }

        // Issue 10: each copy of the mech keeps its own launchers: the AI's volley leaves the AI, and a volley
        // cut short by a new run doesn't go on from the new run's mech.
        [Fact]
        public void EachMechKeepsItsOwnVolley()
        {
            string log = new GameRun().Play("run", "press interact 1", "tick 200", "ai 30", "tick 120");
            // The AI was spawned with "ai 30", so a missile flying at z 30 left the AI's
            // launchers. A -0.00 z, at the player's mech, would mean the AI's volley came out of
            // the player's copy.
            Assert.Contains("[game] projectile AC6MechMissileProjectile flying at (0.00, 5.83, 30.00)", log);
            Assert.DoesNotContain("flying at (0.00, 5.83, -0.00)", log);
            log = new GameRun().Play("run", "press interact 1", "tick 200", "press skill4 30", "tick 3",
                "run", "press interact 1", "tick 200", "press skill4 30", "tick 60");
            // IndexOf returns -1 when no missile fired, which fails the check, so at least one
            // missile must fire. Every firing must also come after the last FireBackWeapon, the
            // second run's. A missile left over from the volley cut short after 3 ticks would
            // appear earlier in the log.
            Assert.True(log.IndexOf("projectile AC6MechMissileProjectile fired") > log.LastIndexOf("Weapon2: FireBackWeapon"));
        }

        [Fact]
        public void BeyondTheMachineGunsRangeTheAiDoesNotUseIt()
        {
            // At 70 units the mech still uses its back weapon and dodges but never picks the
            // machine gun, which it did use at 40 in the first test.
            string log = new GameRun().Play("lobby", "click Commando", "run", "tick 60", "ai 70", "tick 120");
            Assert.Contains("[game] AC6MechBody(Clone) AI: AC6MechBackBML (Special)", log);
            Assert.Contains("[game] AC6MechBody(Clone) AI: AC6MechBoostDodge (Utility)", log);
            Assert.DoesNotContain("AI: AC6MechWeapon1820_R", log);
            Assert.DoesNotContain("FireMachineGun", log);
        }

        [Fact]
        public void WinningOnMonsoonAsTheMechGrantsMasteryAndUnlocksItsReward()
        {
            string log = new GameRun().Play("lobby", "click Monsoon", "run", "tick 1", "win");
            Assert.Contains("[game] run won (Monsoon, coefficient 3)", log);
            Assert.Contains("[game] achievement granted to Player: AC6Mech: Mastery (As AC6Mech, beat the game or obliterate on Monsoon.)", log);
            Assert.Contains("[game] unlocked AC6_AC6MECH_masteryUnlockable in Player's profile", log);
        }

        [Fact]
        public void WinningOnRainstormOrAsAnotherBodyGrantsNothing()
        {
            // Each run misses one condition: the first is the mech on Rainstorm (coefficient 2),
            // the second is Commando on Monsoon.
            string log = new GameRun().Play("lobby", "click Rainstorm", "run", "tick 1", "win",
                "lobby", "click Monsoon", "click Commando", "run", "tick 1", "win");
            Assert.Contains("[game] run won (Rainstorm, coefficient 2)", log);
            Assert.Contains("CommandoBody(Clone) as the player", log);
            Assert.Contains("[game] run won (Monsoon, coefficient 3)", log);
            Assert.DoesNotContain("achievement granted", log);
            Assert.DoesNotContain("unlocked", log);
        }

        [Fact]
        public void DampCavesLegendaryChestIsMovedWhenTheStageStarts()
        {
            string log = WithConfig("Verbose Logging = true").Play("stage dampcavesimple", "tick 1", "stage dampcavesimple", "tick 1");
            Assert.Contains("[game] stage dampcavesimple: GoldChest (GOLDCHEST_NAME) at (-61.50, -140.20, -95.80), Chest1", log);
            Assert.Contains("[AC6] moved the Abyssal Depths legendary chest.", log);
            // every visit: the old stage's chest is gone before the new one starts
            Assert.Equal(2, log.Split("[game] stage dampcavesimple started: GoldChest (GOLDCHEST_NAME) at (104.42, -178.76, -135.26), Chest1 (CHEST1_NAME) at (20.30, -152.00, -60.70)").Length - 1);
        }

        [Fact]
        public void WithoutTheChestTheStageTweakWarns()
        {
            GameRun game = new GameRun(folder =>
            {
                string stages = Path.Combine(folder, "Stages.txt");
                File.WriteAllLines(stages, File.ReadAllLines(stages).Where(l => !l.Contains("GoldChest")));
            });
            string log = game.Play("stage dampcavesimple", "tick 1");
            Assert.Contains("[AC6] Abyssal Depths legendary chest not found - left in its vanilla spot.", log);
            Assert.DoesNotContain("moved the Abyssal Depths", log);
        }

        [Fact]
        public void F8RecordsFiveSecondsAndLogsTheFrameSample()
        {
            string log = WithConfig("Frame Time Sampler = true").Play("press F8 1", "tick 320");
            Assert.Contains("[AC6] frame sample #1: recording 5 s...", log);
            // Every tick lasts 1/60 s, so each frame is 16.67 ms, and the average, median, 99th
            // percentile and max all match. 300 × 16.67 ms gives the 5.00 s.
            Assert.Contains("[AC6] frame sample #1: 300 frames in 5.00 s | avg 16.67 ms (60 fps) | median 16.67 | 99th pct 16.67 | max 16.67 ms", log);
        }
    }
}
