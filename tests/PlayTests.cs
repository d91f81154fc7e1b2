/*
 * Plays the character select and the hand weapons through GameRun and checks the printed log. Each
 * test types a script of commands. Fight supplies the shared opening: the lobby, picking both hand
 * weapons, starting a run and ending the spawn intro. The assertions then count or order log
 * lines. Ticks are frames at 60 a second, as the 1.5 s comment against 90 ticks shows. The enemy
 * starts at 110 health, so each "left" figure is 110 minus the damage summed so far.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Issue 3: the character select, a run, the spawn intro and the hand weapons, played through the start.
    public class PlayTests
    {
        // Picks the hand weapons on the character select, starts a run, ends the intro, then types the lines.
        private static string Fight(string primary, string secondary, params string[] lines)
        {
            // "press interact 1" ends the intro and "tick 200" lets it finish, so the scripted
            // lines start with the mech in its normal state; a click names a variant by part of
            // its shown name.
            string[] start = { "lobby", "click Primary " + primary, "click Secondary " + secondary, "run", "press interact 1", "tick 200" };
            return new GameRun().Play(start.Concat(lines).ToArray());
        }

        /// <summary>
        /// Escape makes brackets, dots and parentheses literal; matches don't overlap, so each
        /// occurrence counts once.
        /// </summary>
        private static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;

        [Fact]
        public void LobbyShowsTheMechWithItsLoadoutRows()
        {
            // Brackets mark the selected variant. The second slots are "(hidden)" until the weapon
            // bay is chosen, and they grey the variant already selected in the matching first
            // slot.
            string log = new GameRun().Play("lobby");
            Assert.Contains("[game] character select: C4-621 \"Raven\"", log);
            Assert.Contains("[game] loadout Primary: [MG-014 LUDLOW], WR-0777 SWEET SIXTEEN, LR-036 CURTIS, WS-1200 THERAPIST, HML-G2/P19MLT-04", log);
            Assert.Contains("[game] loadout Secondary: [PB-033M ASHMEAD], WR-0777 SWEET SIXTEEN, LR-036 CURTIS, WS-1200 THERAPIST, HML-G2/P19MLT-04, DF-ET-09 TAI-YANG-SHOU", log);
            Assert.Contains("[game] loadout Utility: [ALULA/21E], ASSAULT ARMOR, MISSILE OVERRIDE, WEAPON BAY", log);
            Assert.Contains("[game] loadout Special: [BML-G1 P01VTC-04]", log);
            Assert.Contains("[game] loadout Primary 2 (hidden): [NONE], MG-014 LUDLOW (greyed), WR-0777 SWEET SIXTEEN", log);
            Assert.Contains("[game] loadout Secondary 2 (hidden): [NONE], PB-033M ASHMEAD (greyed)", log);
        }

        [Fact]
        public void ClickedVariantIsSelectedAndTheRunUsesIt()
        {
            // Choosing WEAPON BAY drops "(hidden)" from Secondary 2, and its greyed entry follows
            // the new Secondary pick, CURTIS.
            string log = new GameRun().Play("lobby", "click Secondary CURTIS", "click Utility WEAPON BAY", "run");
            Assert.Contains("[game] loadout Secondary: PB-033M ASHMEAD, WR-0777 SWEET SIXTEEN, [LR-036 CURTIS]", log);
            Assert.Contains("[game] loadout Secondary 2: [NONE], PB-033M ASHMEAD, WR-0777 SWEET SIXTEEN, LR-036 CURTIS (greyed)", log);
            Assert.Contains("as the player, level 1, health 110, damage 12, armor 10, with Primary MG-014 LUDLOW, Secondary LR-036 CURTIS, Utility WEAPON BAY", log);
        }

        [Fact]
        public void RunSpawnsTheMechInItsIntroUntilInteractIsPressed()
        {
            // skill1 is held for 300 ticks, well into the intro, yet only the later 10-tick press
            // fires; with no enemy its bullet hits nothing.
            string log = new GameRun().Play("run", "press skill1 300", "press interact 1", "tick 200", "press skill1 10");
            Assert.Contains("[game] AC6MechBody(Clone) Body: MechSpawnIntro", log);
            Assert.Contains("[game] buff HiddenInvincibility added to AC6MechBody(Clone) (1)", log);
            // Invincibility must end before the body leaves the intro state.
            Assert.True(log.IndexOf("HiddenInvincibility removed") < log.IndexOf("Body: GenericCharacterMain"));
            // the key held during the intro fired nothing; after it the machine gun fires
            Assert.Equal(1, Count(log, "Weapon: FireMachineGun"));
            Assert.Contains("bullet from AC6MechBody(Clone) MuzzleGun (10.8 Primary) hit nothing", log);
        }

        [Fact]
        public void LudlowFiresWhileTheKeyIsHeld()
        {
            // A 60-tick hold lands six hits: 6 × 10.8 = 64.8, and 110 − 64.8 = 45.2.
            string log = Fight("LUDLOW", "ASHMEAD", "enemy 20", "aim 0 1 20", "press skill1 60", "tick 60");
            Assert.Equal(6, Count(log, "MuzzleGun (10.8 Primary) hit CommandoBody(Clone)"));
            Assert.Contains("CommandoBody(Clone) took 10.8 damage from AC6MechBody(Clone) (99.2 left)", log);
            Assert.Contains("(45.2 left)", log);
            // Only the text after the last bullet is searched, so the weapon machine must go back
            // to Idle once firing stops.
            Assert.Contains("[game] AC6MechBody(Clone) Weapon: Idle", log.Substring(log.LastIndexOf("MuzzleGun")));
        }

        [Fact]
        public void SweetSixteenFiresThirteenPelletsThenRecharges()
        {
            // Three presses, but only two fire. The 26 pellets are 2 × 13, and 13 × 11.08 = 144.04
            // exceeds 110, so the enemy dies.
            string log = Fight("SWEET SIXTEEN", "ASHMEAD", "enemy 20", "aim 0 1 20", "press skill1 1", "tick 60", "press skill1 1", "tick 80", "press skill1 1", "tick 60");
            Assert.Equal(2, Count(log, "Weapon: FireShotgun"));
            Assert.Equal(26, Count(log, "bullet from AC6MechBody(Clone) MuzzleWeaponR_1520 (11.08 Primary)"));
            Assert.Contains("CommandoBody(Clone) took 11.08 damage from AC6MechBody(Clone) (98.92 left)", log);
            Assert.Contains("CommandoBody(Clone) died", log);
        }

        [Fact]
        public void CurtisTapFiresANormalShotAndAHoldACharged()
        {
            // The 1-tick press is the tap and the 90-tick press the charging hold.
            string log = Fight("CURTIS", "ASHMEAD", "enemy 30", "aim 0 1 30", "press skill1 1", "tick 40", "press skill1 90", "tick 120");
            Assert.Contains("bullet from AC6MechBody(Clone) MuzzleWeaponR_1620 (27 Primary) hit CommandoBody(Clone)", log);
            // The tap leaves 110 − 27 = 83, and the 192 charged shot then exceeds the 83 left,
            // hence the death.
            Assert.Contains("(83 left)", log);
            Assert.Contains("sound Play_AC6CurtisChargeLoop", log);
            Assert.Contains("bullet from AC6MechBody(Clone) MuzzleWeaponR_1620 (192 Primary) hit CommandoBody(Clone)", log);
            Assert.Contains("CommandoBody(Clone) died", log);
        }

        [Fact]
        public void CurtisCannotChargeBelowTenStockUntilItRecharges()
        {
            // the charged shot spends all 10 stock; a second hold 1.5 s later has 2 and fires normally;
            // 10 s later the stock is back and the hold charges again
            string log = Fight("CURTIS", "ASHMEAD", "press skill1 90", "tick 90", "press skill1 90", "tick 600", "press skill1 90", "tick 120");
            // The three holds give two charged shots and one normal shot, with the normal one
            // before the last charged one.
            Assert.Equal(2, Count(log, "MuzzleWeaponR_1620 (192 Primary)"));
            Assert.Equal(1, Count(log, "MuzzleWeaponR_1620 (27 Primary)"));
            Assert.True(log.IndexOf("(27 Primary)") < log.LastIndexOf("(192 Primary)"));
        }

        [Fact]
        public void TherapistProjectileFliesAndGoesOffInItsBlast()
        {
            string log = Fight("THERAPIST", "ASHMEAD", "enemy 30", "aim 0 1 30", "press skill1 1", "tick 60");
            Assert.Contains("[game] projectile AC6MechTherapistProjectile fired", log);
            Assert.Contains("[game] projectile AC6MechTherapistProjectile flying at", log);
            Assert.Matches(@"blast from AC6MechBody\(Clone\) radius 25 at .* hit 1", log);
            // The direct hit is small: 110 − 0.6 = 109.4.
            Assert.Contains("CommandoBody(Clone) took 0.6 damage from AC6MechBody(Clone) (109.4 left)", log);
        }

        [Fact]
        public void HmlLocksTheEnemyInViewAndItsMissilesHomeOnIt()
        {
            // aimed straight ahead, above the enemy: only the lock brings the missiles down onto it
            string log = Fight("LUDLOW", "HML", "enemy 30", "press skill2 30", "tick 200");
            // skill2 drives the second hand, whose machine logs as Weapon3; the 30-tick hold spans
            // the aim phase.
            Assert.Contains("[game] AC6MechBody(Clone) Weapon3: AimMissiles", log);
            Assert.Contains("[game] AC6MechBody(Clone) Weapon3: FireHML", log);
            Assert.Equal(4, Count(log, "projectile AC6MechHmlProjectile hit CommandoBody(Clone)"));
            // Four hits at 18 each: 110 − 72 = 38.
            Assert.Contains("CommandoBody(Clone) took 18 damage from AC6MechBody(Clone) (38 left)", log);
        }

        [Fact]
        public void AshmeadArmoursTheWindUpAndDrivesThePile()
        {
            string log = Fight("LUDLOW", "ASHMEAD", "enemy 2", "press skill2 1", "tick 120");
            Assert.Contains("[game] AC6MechBody(Clone) Body: PileBunker", log);
            // Armor goes from the base 10 to 70 while the buff is on, and back to 10 when it is
            // removed.
            Assert.Contains("[game] buff AC6MechArmorBuff added to AC6MechBody(Clone) (1), armor 70", log);
            Assert.Contains("[game] buff AC6MechArmorBuff removed from AC6MechBody(Clone) (0), armor 10", log);
            Assert.Matches(@"blast from AC6MechBody\(Clone\) radius 2.28 at .* hit 1", log);
            // The enemy stands 2 m away, inside the blast radius of 2.28.
            Assert.Contains("CommandoBody(Clone) took 540 damage", log);
        }

        [Fact]
        public void TaiYangSpraysBlastsAhead()
        {
            string log = Fight("LUDLOW", "TAI-YANG", "enemy 50", "aim 0 1 50", "press skill2 1", "tick 80");
            Assert.Contains("[game] AC6MechBody(Clone) Body: TaiYangLaunch", log);
            // Eleven blasts go off, but the enemy takes a single 60 hit: 110 − 60 = 50.
            Assert.Equal(11, Count(log, "blast from AC6MechBody(Clone) radius 10"));
            Assert.Contains("CommandoBody(Clone) took 60 damage from AC6MechBody(Clone) (50 left)", log);
        }

        [Fact]
        public void EachHandFiresFromItsOwnMuzzleAsItsOwnSlot()
        {
            // Both hands carry the same shotgun, so only the muzzle name, the machine and the slot
            // tell them apart.
            string log = Fight("SWEET SIXTEEN", "SWEET SIXTEEN", "press skill1 1", "tick 40", "press skill2 1", "tick 40");
            Assert.Contains("[game] AC6MechBody(Clone) Weapon: FireShotgun", log);
            Assert.Contains("muzzle flash MuzzleflashPistol at MuzzleWeaponR_1520", log);
            Assert.Contains("bullet from AC6MechBody(Clone) MuzzleWeaponR_1520 (11.08 Primary)", log);
            Assert.Contains("[game] AC6MechBody(Clone) Weapon3: FireShotgun", log);
            Assert.Contains("muzzle flash MuzzleflashPistol at MuzzleWeaponL_1520", log);
            Assert.Contains("bullet from AC6MechBody(Clone) MuzzleWeaponL_1520 (11.08 Secondary)", log);
        }

        [Fact]
        public void EachMachineKeepsItsStateAgainstLowerPriorities()
        {
            // the held machine gun key (priority Any) never restarts its running state (Skill), while the left
            // hand's shotgun starts on its own machine in the middle of the burst
            string log = Fight("LUDLOW", "SWEET SIXTEEN", "press skill1", "tick 30", "press skill2 1", "tick 29", "release skill1", "tick 30");
            Assert.Equal(1, Count(log, "Weapon: FireMachineGun"));
            Assert.Equal(6, Count(log, "bullet from AC6MechBody(Clone) MuzzleGun"));
            int shotgun = log.IndexOf("Weapon3: FireShotgun");
            // The shotgun must start after the machine gun begins and before that machine returns
            // to Idle; the Idle search starts at the first FireMachineGun line.
            Assert.True(log.IndexOf("Weapon: FireMachineGun") < shotgun && shotgun < log.IndexOf("AC6MechBody(Clone) Weapon: Idle", log.IndexOf("Weapon: FireMachineGun")));
        }
    }
}
