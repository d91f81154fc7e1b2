using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Issue 6: the weapon-bay loadout rules, the Custom Paint picker and its sync, the display weapons, the
    // auto missile's HUD icon, played through the start.
    public class SelectTests
    {
        private static string After(string log, string text) => log.Substring(log.LastIndexOf(text));

        private static GameRun WithPaint(string hex) =>
            new GameRun(folder =>
            {
                Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
                File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "com.norlevan.ac6mech.cfg"), "[AC6Mech]\nCustom Paint Color = " + hex + "\n");
            });

        [Fact]
        public void WeaponBayRowsFollowTheUtilityAndTheMainPicks()
        {
            string log = new GameRun().Play("lobby", "click Utility WEAPON BAY", "screen", "click Ready",
                "click Primary 2 SWEET", "click Primary SWEET", "tick 1", "screen");
            // the bay rows show with the utility, the main row's weapon greyed there, START greyed with both bays empty
            Assert.Contains("[game] loadout Primary 2: [NONE], MG-014 LUDLOW (greyed), WR-0777 SWEET SIXTEEN", log);
            Assert.Contains("[game] screen: HGButton CharacterSelect/Ready (disabled)", log);
            Assert.Contains("[game] Ready is greyed out", log);
            Assert.Contains("[game] loadout Primary 2: NONE, MG-014 LUDLOW (greyed), [WR-0777 SWEET SIXTEEN]", log);
            // the main row takes the bay's weapon: the bay is reset to its first variant, START greyed again
            string last = After(log, "clicked WR-0777 SWEET SIXTEEN");
            Assert.Contains("[game] loadout Primary 2: [NONE], MG-014 LUDLOW, WR-0777 SWEET SIXTEEN (greyed)", last);
            Assert.Contains("[game] screen: HGButton CharacterSelect/LoadoutPanel/Primary 2/ButtonContainer/WR-0777 SWEET SIXTEEN (disabled)", last);
            Assert.Contains("[game] screen: HGButton CharacterSelect/Ready (disabled)", last);
            Assert.Contains("[game] screen: image CharacterSelect/LoadoutPanel/Primary 2/ButtonContainer/NONE texWeaponBayNoneIcon", last);
        }

        [Fact]
        public void PaintPickerPicksWithMouseAndStickAndSavesOnlyOnConfirm()
        {
            GameRun game = new GameRun();
            string log = game.Play("lobby", "click Skin Custom Paint", "tick 1", "press AimVerticalStick 30", "screen", "click Primary CURTIS",
                "press UICancel 1", "click Skin Custom Paint", "tick 1", "mouse 553 540 4", "tick 1", "screen", "click", "tick 1", "screen");
            // opened over the panel in its own layer: the stick moves the ring up from the grey centre, the panel takes no clicks
            Assert.Contains("[game] screen: top UI layer AC6PaintPickerLayer", log);
            Assert.Contains("[game] screen: texture (356.5, 419.5, 13x13) Texture2D rgba(1, 1, 1, 1)", log);
            Assert.Contains("[game] LR-036 CURTIS is greyed out", log);
            // reopened after the cancel: the mouse on the wheel's right edge is full red, the scroll raises the value
            Assert.Contains("[game] screen: texture (173, 350, 380x380) Texture2D rgba(0.7, 0.7, 0.7, 1)", log);
            Assert.Contains("[game] screen: texture (546.5, 533.5, 13x13) Texture2D rgba(0, 0, 0, 1)", log);
            Assert.Contains("[game] message 19142 to the server: 01 B2 00 00 FF", log);
            Assert.DoesNotContain("top UI layer", After(log, "to the server: 01 B2"));
            Assert.Contains("Custom Paint Color = B20000", File.ReadAllText(game.ConfigPath));
            Assert.Single(Regex.Matches(log, "message 19142 to the server: 01 (?!80 80 80)"));
        }

        [Fact]
        public void DisplayShowsTheChosenWeaponsAtItsOffset()
        {
            string log = new GameRun().Play("lobby", "click Primary CURTIS", "tick 2", "screen");
            // the blank display has no ChildLocator, so CssWeaponDisplay finds no weapon meshes to show
            Assert.Contains("[game] screen: display AC6MechDisplay(Clone) at (0.00, 0.05, 0.00), scale (1.90, 1.90, 1.90), meshes: none", log);
            Assert.Contains("Custom Paint: no 'matFLAT_TAN' material slot with _Color found on AC6MechDisplay(Clone) - mech stays untinted.", log);
        }

        [Fact]
        public void AutoMissileIconIsTintedAndRenamedInManualMode()
        {
            string log = new GameRun().Play("lobby", "click Utility MISSILE OVERRIDE", "run", "press interact 1", "tick 200", "screen", "press skill3 1", "tick 70", "screen");
            // auto mode first; the key turns it to manual and the SkillIcon hook tints the icon
            Assert.StartsWith("HUD/Skill3/IconImage texAutoMissileIcon rgba(1, 1, 1, 1)", log.Substring(log.IndexOf("HUD/Skill3")));
            Assert.StartsWith("HUD/Skill3/IconImage texAutoMissileIcon rgba(1, 0.45, 0.45, 1)", log.Substring(log.LastIndexOf("HUD/Skill3")));
            // its name token follows the mode too
            int auto = log.IndexOf("[game] screen: skill Skill3: MISSILE: AUTO");
            Assert.True(auto >= 0 && auto < log.IndexOf("[game] screen: skill Skill3: MISSILE: MANUAL"));
        }

        [Fact]
        public void SpecialRowHidesOnlyWhenBothBaysHoldAWeapon()
        {
            string log = new GameRun().Play("lobby", "click Utility WEAPON BAY", "click Primary 2 CURTIS", "screen", "click Secondary 2 CURTIS", "click Utility ALULA");
            string[] steps = Regex.Split(log, @"\[game\] clicked ");
            // one bay in use: START open, Special shown; both: Special hidden; another utility: the bays hidden
            Assert.Contains("[game] loadout Special: [BML-G1 P01VTC-04]", steps[2]);
            Assert.Contains("[game] loadout Special (hidden): [BML-G1 P01VTC-04]", steps[3]);
            Assert.Contains("[game] loadout Primary 2 (hidden)", steps[4]);
            Assert.Contains("[game] loadout Special: [BML-G1 P01VTC-04]", steps[4]);
            Assert.Contains("[game] screen: HGButton CharacterSelect/Ready", steps[2]);
            Assert.DoesNotContain("Ready (disabled)", steps[2]);
        }

        [Fact]
        public void HexColourIsReadFromTheConfigAndSavedBack()
        {
            GameRun game = WithPaint("#3366CC");
            string log = game.Play("lobby", "click Skin Custom Paint", "tick 1", "screen", "press UISubmit 1");
            // the wheel opens on the saved colour (value 0.8); confirmed unchanged, it is saved without the '#'
            Assert.Contains("[game] screen: texture (173, 350, 380x380) Texture2D rgba(0.8, 0.8, 0.8, 1)", log);
            Assert.Contains("Custom Paint Color = 3366CC", File.ReadAllText(game.ConfigPath));
        }

        [Fact]
        public void PaintMessageReachesTheServerAndItsSyncReachesTheClient()
        {
            string log = WithPaint("3366CC").Play("lobby", "tick 1");
            // the local player's start sends the saved colour (its net id, RGBA); the server's handler sets the
            // player's MechPaintSync, whose state (dirty bits, has-colour, RGBA) is read back on the client
            Assert.Contains("[game] message 19142 to the server: 01 33 66 CC FF", log);
            Assert.Contains("[game] NetworkUser(Clone) MechPaintSync state to the clients: 01 01 33 66 CC FF", log);
        }
    }
}
