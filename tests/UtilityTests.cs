/*
 * Plays the utilities, back weapons, weapon bay, stamina and flight through GameRun. Each test
 * clicks loadout buttons by name, starts a run, ends the intro and types its script. Counts and
 * positions in the log show what fired, and an "enemy" line often serves as a marker that splits
 * the log into before and after. Ticks are frames, and the enemy starts at 110 health, so each
 * "left" figure is 110 minus the damage so far.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Issue 4: the utilities, the back weapons, the weapon bay, stamina, sprint flight and the jetpack.
    public class UtilityTests
    {
        // Clicks the loadout buttons on the character select, starts a run, ends the intro, then types the lines.
        private static string Play(string[] clicks, params string[] lines)
        {
            // Each click name gets "click " in front; an empty array keeps the default loadout.
            string[] start = new[] { "lobby" }.Concat(clicks.Select(c => "click " + c)).Concat(new[] { "run", "press interact 1", "tick 200" }).ToArray();
            return new GameRun().Play(start.Concat(lines).ToArray());
        }

        private static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

        [Fact]
        public void BoostDodgeDashesAlongTheFacingOrTheMoveInput()
        {
            // The first dodge has no move input. The second runs with "move 1 0", and "move 0 0"
            // then clears the input.
            string log = Play(new string[0], "press skill3 1", "tick 90", "move 1 0", "press skill3 1", "tick 60", "move 0 0", "tick 90");
            Assert.Equal(2, Count(log, "[game] AC6MechBody(Clone) Body: BoostDodge"));
            // 2.5 times the move speed of 24, along the facing; then along the move input, sideways
            Assert.Contains("[game] AC6MechBody(Clone) moving at 58.67 m/s from (0.00, 0.00, 0.00)", log);
            // The first dodge ends on the z axis alone, the way the mech faces; the second adds
            // 45.04 on x and leaves z at 38.62.
            Assert.Contains("[game] AC6MechBody(Clone) stopped at (0.00, 0.00, 38.62)", log);
            Assert.Contains("[game] AC6MechBody(Clone) stopped at (45.04, 0.00, 38.62)", log);
        }

        [Fact]
        public void AssaultArmorArmoursTheChargeThenItsNovaHitsTheEnemiesWithinThirtyMetres()
        {
            // Enemies stand 20 and 40 m out from the mech at the origin.
            string log = Play(new[] { "Utility ASSAULT ARMOR" }, "enemy 20", "enemy 40", "press skill3 1", "tick 150");
            Assert.Contains("[game] AC6MechBody(Clone) Body: AssaultArmor", log);
            Assert.Contains("[game] buff AC6MechArmorBuff added to AC6MechBody(Clone) (1), armor 70", log);
            int removed = log.IndexOf("[game] buff AC6MechArmorBuff removed from AC6MechBody(Clone) (0), armor 10");
            int blast = log.IndexOf("[game] blast from AC6MechBody(Clone) radius 30 at (0.00, 0.00, 0.00) hit 1");
            // The armor must drop before the nova goes off.
            Assert.True(removed > 0 && removed < blast);
            // Only the 20 m enemy is hit, once: 110 − 96 = 14. The 40 m one lies outside the 30 m
            // radius.
            Assert.Equal(1, Count(log, "CommandoBody(Clone) took 96 damage from AC6MechBody(Clone) (14 left)"));
        }

        [Fact]
        public void AutoMissileFiresAtTheEnemyOnlyInAuto()
        {
            // the key turns auto off; an enemy in view draws nothing; the key again turns auto on and it fires
            string log = Play(new[] { "Utility MISSILE OVERRIDE" }, "press skill3 1", "tick 400", "enemy 30", "tick 120", "enemy 60", "press skill3 1", "tick 120");
            // The two enemy lines bound the stretch in which auto is off.
            int first = log.IndexOf("[game] enemy CommandoBody(Clone) at (0.00, 0.00, 30.00)");
            int second = log.IndexOf("[game] enemy CommandoBody(Clone) at (0.00, 0.00, 60.00)");
            Assert.DoesNotContain("Weapon2: AimMissiles", log.Substring(first, second - first));
            Assert.Contains("[game] AC6MechBody(Clone) Weapon2: AimMissiles", log.Substring(second));
            Assert.Contains("projectile AC6MechMissileProjectile hit CommandoBody(Clone)", log.Substring(second));
        }

        [Fact]
        public void BmlLocksTwoEnemiesAndFiresTwoMissilesAtEach()
        {
            // Two enemies spawn after aims to the left and the right; then, aiming at the middle,
            // skill4 is held 30 ticks to lock them.
            string log = Play(new string[0], "aim -10 4 30", "tick 1", "enemy 30", "aim 10 4 30", "tick 1", "enemy 30", "aim 0 4 30", "press skill4 30", "tick 150");
            Assert.Contains("[game] AC6MechBody(Clone) Weapon2: AimMissiles", log);
            Assert.Contains("[game] AC6MechBody(Clone) Weapon2: FireBackWeapon", log);
            Assert.Equal(4, Count(log, "projectile AC6MechMissileProjectile fired"));
            // Each enemy takes two 15 hits, 110 → 95 → 80, so each line is printed once per enemy,
            // twice in all.
            Assert.Equal(2, Count(log, "CommandoBody(Clone) took 15 damage from AC6MechBody(Clone) (95 left)"));
            Assert.Equal(2, Count(log, "CommandoBody(Clone) took 15 damage from AC6MechBody(Clone) (80 left)"));
        }

        [Fact]
        public void SongbirdFiresTwoGrenadesThatGoOffInTheirBlast()
        {
            string log = Play(new[] { "Special SONGBIRD" }, "enemy 30", "aim 0 4 30", "press skill4 1", "tick 60");
            Assert.Equal(2, Count(log, "projectile AC6MechSongbirdProjectile fired"));
            // Both grenades go off at the same point just short of the enemy at 30 m, and each
            // blast hits it.
            Assert.Equal(2, Count(log, "blast from AC6MechBody(Clone) radius 10 at (0.00, 0.12, 29.17) hit 1"));
            // Two 54 hits: 110 − 108 = 2 left.
            Assert.Contains("CommandoBody(Clone) took 54 damage from AC6MechBody(Clone) (2 left)", log);
        }

        [Fact]
        public void TruenoNeedlesPierceEveryEnemyOnTheirLine()
        {
            // aimed at the nearer enemy: the reticle lies on its hurtbox
            string log = Play(new[] { "Special TRUENO" }, "enemy 30", "enemy 45", "aim 0 1 30", "press skill4 1", "tick 60");
            // Each needle hits both enemies at 30 and 45 m. Two 72 hits make 144, which exceeds
            // 110, so both die.
            Assert.Equal(2, Count(log, "bullet from AC6MechBody(Clone) MuzzleTruenoL_Outer (72 Special) hit CommandoBody(Clone)"));
            Assert.Equal(2, Count(log, "bullet from AC6MechBody(Clone) MuzzleTruenoL_Inner (72 Special) hit CommandoBody(Clone)"));
            Assert.Equal(2, Count(log, "CommandoBody(Clone) died"));
        }

        [Fact]
        public void LeftWeaponBaySwapsOnSpecialAndMovesTheSingleLauncherToUtility()
        {
            // The script runs in this order: skill4 swaps the left bay, and skill2 fires the
            // swapped-in shotgun. skill3 then tries the single launcher twice. Finally skill4
            // swaps back and skill2 drives the pile.
            string log = Play(new[] { "Utility WEAPON BAY", "Secondary 2 SWEET SIXTEEN", "Special TRUENO" },
                "press skill4 1", "tick 90", "press skill2 1", "tick 30", "press skill3 1", "tick 60", "press skill3 1", "tick 60",
                "press skill4 1", "tick 90", "press skill2 1", "tick 120");
            Assert.Equal(2, Count(log, "[game] AC6MechBody(Clone) Weapon3: SwapWeapon"));
            Assert.Contains("bullet from AC6MechBody(Clone) MuzzleWeaponL_1520 (11.08 Secondary)", log);
            // the single launcher is the right one, with one stock
            Assert.Equal(1, Count(log, "Weapon2: FireBackWeapon"));
            Assert.Contains("bullet from AC6MechBody(Clone) MuzzleTruenoR_Outer (72 Special)", log);
            Assert.DoesNotContain("MuzzleTruenoL", log);
            int shotgun = log.IndexOf("Weapon3: FireShotgun");
            // The shotgun fires before the second swap and the pile bunker only after it, so that
            // swap restores the first left weapon.
            Assert.True(shotgun < log.LastIndexOf("Weapon3: SwapWeapon") && log.LastIndexOf("Weapon3: SwapWeapon") < log.IndexOf("Body: PileBunker"));
        }

        [Fact]
        public void SprintInTheAirFliesUntilStaminaRunsOutThenFalls()
        {
            // The jump gets the mech airborne before sprint is pressed, so the sprint turns into
            // flight.
            string log = Play(new string[0], "press jump 1", "tick 30", "press sprint 1", "tick 400");
            // the body's sprint speed: 24 x 1.3
            Assert.Contains("AC6MechBody(Clone) moving at 31.2 m/s from (0.00, 7.26, 0.00)", log);
            // four seconds at 25 stamina a second at the flight's height, then the fall
            Match landed = Regex.Match(log, @"AC6MechBody\(Clone\) landed at \(0\.00, 0\.00, ([\d.]+)\) from 7\.3 m up");
            Assert.True(landed.Success);
            // The landing must lie past 100 on z, showing the mech kept flying forward before it
            // fell.
            Assert.True(float.Parse(landed.Groups[1].Value, CultureInfo.InvariantCulture) > 100f);
        }

        [Fact]
        public void HeldJumpBurnsTheJetpackUntilStaminaRunsOut()
        {
            // A one-tick jump is the baseline: a 14 m peak.
            string jump = Play(new string[0], "press jump 1", "tick 300");
            Assert.Contains("[game] AC6MechBody(Clone) landed at (0.00, 0.00, 0.00) from 14 m up", jump);
            // half a second free, then 100 stamina at 40 a second: three seconds of lift
            string log = Play(new string[0], "press jump 240", "tick 400");
            int on = log.IndexOf("[game] AC6MechBody(Clone) Jet: JetpackOn");
            int off = log.IndexOf("[game] AC6MechBody(Clone) Jet: Idle", on);
            Assert.True(on > 0 && off > on);
            // The held jump reaches 79 m, against 14 m for the tap.
            Assert.Contains("[game] AC6MechBody(Clone) landed at (0.00, 0.00, 0.00) from 79 m up", log);
        }

        [Fact]
        public void StaminaPaysThreeDodgesRefusesTheFourthAndComesBackAfterAPause()
        {
            // Four dodges are pressed 30 ticks apart. The enemy line marks the end of them, and a
            // fifth dodge is pressed 200 ticks later.
            string log = Play(new string[0], "press skill3 1", "tick 30", "press skill3 1", "tick 30", "press skill3 1", "tick 30", "press skill3 1", "tick 30",
                "enemy 10", "tick 200", "press skill3 1", "tick 30");
            int enemy = log.IndexOf("[game] enemy CommandoBody(Clone)");
            // Only three of the first four dodges run, and the fourth is refused.
            Assert.Equal(3, Count(log.Substring(0, enemy), "Body: BoostDodge"));
            // After the pause, stamina is back and the last dodge runs.
            Assert.Equal(1, Count(log.Substring(enemy), "Body: BoostDodge"));
        }

        [Fact]
        public void BaySwapKeepsEachWeaponsOwnStock()
        {
            // Curtis's charged shot empties its 10 stock; after a swap to the shotgun and back it has too few to
            // charge (a fresh magazine would charge again)
            string log = Play(new[] { "Primary CURTIS", "Utility WEAPON BAY", "Primary 2 SWEET SIXTEEN" },
                "press skill1 90", "tick 90", "press skill3 1", "tick 90", "press skill1 1", "tick 30", "press skill3 1", "tick 90", "press skill1 90", "tick 90");
            // With Primary 2 filled, skill3 swaps the right hand, whose machine logs as Weapon.
            Assert.Equal(2, Count(log, "[game] AC6MechBody(Clone) Weapon: SwapWeapon"));
            Assert.Equal(1, Count(log, "Weapon: FireShotgun"));
            Assert.Equal(1, Count(log, "MuzzleWeaponR_1620 (192 Primary)"));
            // Only one charged shot is fired: the last 90-tick hold, after swapping back, gives
            // the normal 27 shot instead.
            Assert.True(log.IndexOf("Weapon: FireShotgun") < log.IndexOf("MuzzleWeaponR_1620 (27 Primary)"));
        }

        [Fact]
        public void LaunchersAlternateUnlessARightBayLeavesOnlyTheLeftOne()
        {
            // Four presses give three shots.
            string both = Play(new[] { "Special TRUENO" }, "press skill4 1", "tick 60", "press skill4 1", "tick 60", "press skill4 1", "tick 420", "press skill4 1", "tick 60");
            // Matches come in log order, so the array is the firing order of the two launchers.
            Assert.Equal(new[] { "L", "R", "L" }, Regex.Matches(both, @"bullet from AC6MechBody\(Clone\) MuzzleTrueno(\w)_Outer").Select(m => m.Groups[1].Value));
            string single = Play(new[] { "Utility WEAPON BAY", "Primary 2 SWEET SIXTEEN", "Special TRUENO" }, "press skill4 1", "tick 60", "press skill4 1", "tick 480", "press skill4 1", "tick 60");
            // With the right bay in use, only the left launcher fires, and three presses give two
            // shots.
            Assert.Equal(new[] { "L", "L" }, Regex.Matches(single, @"bullet from AC6MechBody\(Clone\) MuzzleTrueno(\w)_Outer").Select(m => m.Groups[1].Value));
        }
    }
}
