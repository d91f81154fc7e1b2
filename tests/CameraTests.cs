/*
 * These tests drive the mech's camera through GameRun scripts and read it back from the log's
 * "screen: camera on" lines. Those lines print the camera's position, look direction, field of
 * view, pivot and flags, and the screen dump also lists the HUD textures and labels. The tuning
 * tests first switch Camera Tuning on in the written config and then play the ac6_cam_ console
 * commands. The last test calls CameraTrack.Evaluate directly to check key easing without the
 * game.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AC6Mod.Mech;
using Xunit;

namespace Tests
{
    // Issue 5: the mech's camera, its console camera commands and its HUD, played through the start.
    public class CameraTests
    {
        private static readonly string[] Playing = { "run", "press interact 1", "tick 200" };

        /// <summary>
        /// The first, empty Play leaves the config at ConfigPath, and the same GameRun then plays
        /// again with the setting flipped. If the text "Camera Tuning = False" is not there word
        /// for word, Replace changes nothing and every ac6_cam_ command is refused, as in the
        /// refusal test.
        /// </summary>
        private static string Tuning(params string[] lines)
        {
            GameRun game = new GameRun();
            game.Play();
            File.WriteAllText(game.ConfigPath, File.ReadAllText(game.ConfigPath).Replace("Camera Tuning = False", "Camera Tuning = True"));
            return game.Play(lines);
        }

        // The camera lines `screen` printed, in order.
        private static string[] Cameras(string log) => Regex.Matches(log, @"\[game\] screen: camera on .*").Select(m => m.Value).ToArray();

        // The z of the body and of the pivot in a camera line.
        private static (float body, float pivot) Z(string camera)
        {
            // Group 1 takes the third coordinate after "(Clone) ", which is the body, and group 2
            // takes the third coordinate after the pivot's name. The invariant culture reads the
            // log's dot decimals whatever the machine's locale, so "pivot CameraPivot (0.00, 2.00,
            // 0.00)" gives a pivot z of 0.
            Match m = Regex.Match(camera, @"\(Clone\) \(.*?, .*?, (.*?)\):.* pivot \w+ \(.*?, .*?, (.*?)\)");
            return (float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ScreenShowsTheCameraTheBoostGaugeAndTheLockDots()
        {
            string log = new GameRun().Play(Playing.Concat(new[] { "enemy 30", "press skill4", "tick 20", "screen", "release skill4", "tick 100",
                "press skill3 1", "tick 60", "press skill3 1", "tick 60", "press skill3 1", "tick 60", "screen" }).ToArray());
            string[] cameras = Cameras(log);
            // In the standard view the camera sits 11 behind the pivot on z (-11 against 0) and
            // 1.4 above it (3.4 against 2).
            Assert.Contains("at (0.00, 3.40, -11.00) looking (0.00, 0.00, 1.00), fov 60, pivot CameraPivot (0.00, 2.00, 0.00), distance 11, look on, hud on, crosshair on", cameras[0]);
            // The full boost gauge is 700 wide at x 610, which centres it on the 1920-wide screen
            // because 610 + 350 = 960.
            Assert.Contains("[game] screen: texture (610, 1045.1, 700x5) Texture2D rgba(1, 0.99, 0.74, 0.95)", log);
            Assert.Matches(@"screen: texture \([\d.]+, [\d.]+, 7x7\) Texture2D rgba\(1, 0, 0, 0.95\)", log);
            // three boosts leave under a quarter: the fill turns the low colour
            Assert.Contains("[game] screen: texture (610, 1045.1, 70x5) Texture2D rgba(1, 0, 0, 0.95)", log);
        }

        [Fact]
        public void SpawnIntroHoldsAboveThePivotThenZoomsBackOnInteract()
        {
            string log = new GameRun().Play("run", "tick 10", "screen", "press interact 1", "tick 150", "screen", "tick 100", "screen");
            string[] cameras = Cameras(log);
            Assert.Contains("[Warning: AC6_Raven] [SpawnIntroCamera] no 'head' bone in the model: the intro holds at the camera pivot", log);
            Assert.Contains("at (0.00, 3.00, 0.00) looking (0.00, 0.00, 1.00), fov 60, pivot CameraPivot (0.00, 2.00, 0.00), distance 0.4, override camera, look off, hud off, crosshair off", cameras[0]);
            Assert.Contains("[game] screen: label (0, 836, 1920x56) \"Press E\" size 28 rgba(1, 1, 1, 0.9)", log);
            Assert.Contains("[game] sound Play_AC6SpawnIntro on AC6 spawn intro overlay", log);
            Assert.Contains("[game] screen: texture (0, 0, 1920x1080) UnityWhite rgba(0, 0, 0, 0.7)", log);
            Assert.Matches(@"at \(0.00, 3.\d\d, -\d.\d\d\) .*distance \d.\d+, override camera", cameras[1]);
            Assert.Contains("at (0.00, 3.40, -11.00) looking (0.00, 0.00, 1.00), fov 60, pivot CameraPivot (0.00, 2.00, 0.00), distance 11, look on, hud on, crosshair on", cameras[2]);
            // the hint and the gauge: the hint only while the intro holds, the gauge only once it is over
            Assert.Single(Regex.Matches(log, "Press E\" size"));
            Assert.DoesNotContain("1045.1", log.Substring(0, log.IndexOf(cameras[2])));
        }

        [Fact]
        public void SprintNarrowsTheViewAndABoostDodgeLagsThePivot()
        {
            // Five ticks after the skill3 boost the pivot lags. After 95 ticks it has caught up.
            // Then 60 ticks of sprint narrow the field of view from 60 to 46.1.
            string log = new GameRun().Play(Playing.Concat(new[] { "press skill3 1", "tick 5", "screen", "tick 90", "screen", "press sprint 60", "screen" }).ToArray());
            string[] cameras = Cameras(log);
            (float body, float pivot) dodge = Z(cameras[0]);
            Assert.Contains("pivot MechCameraPivot", cameras[0]);
            Assert.True(dodge.pivot < dodge.body - 1f, cameras[0]);
            (float body, float pivot) after = Z(cameras[1]);
            Assert.Contains("pivot CameraPivot", cameras[1]);
            // Exact equality works because both values are parsed from the same two-decimal text.
            Assert.Equal(after.body, after.pivot);
            Assert.Contains("fov 60,", cameras[1]);
            Assert.Contains("fov 46.1", cameras[2]);
        }

        [Fact]
        public void TuningCommandsAreRefusedWhileTheConfigIsOff()
        {
            string log = new GameRun().Play(Playing.Concat(new[] { "ac6_cam_offset 1 1 1 1", "ac6_cam_clear", "ac6_cam_hold", "ac6_cam_catchup", "ac6_cam_intro", "ac6_cam_dump" }).ToArray());
            Assert.Equal(6, Regex.Matches(log, Regex.Escape("[AC6] ac6_cam_*: turn on [Debug] \"Camera Tuning\"")).Count);
        }

        [Fact]
        public void TuningCommandsMoveReturnHoldReplayAndDumpTheCamera()
        {
            // The script walks every branch. Dump and hold before the run give the two not-playing
            // refusals, and a bad offset and an empty offset give the two usage lines. Then come
            // an instant offset (blend 0), a clear, a catch-up with no hold (refused), a hold
            // followed by a catch-up, and an intro replay checked 1 tick in and 300 ticks later.
            string log = Tuning(new[] { "ac6_cam_dump", "lobby", "ac6_cam_hold" }.Concat(Playing).Concat(new[] {
                "ac6_cam_offset 1 x", "ac6_cam_offset", "ac6_cam_offset 0 1 4 1.5 0", "tick 1", "screen", "ac6_cam_dump",
                "ac6_cam_clear", "tick 20", "screen", "ac6_cam_catchup", "ac6_cam_hold", "ac6_cam_catchup 0.5",
                "ac6_cam_intro 1", "tick 1", "screen", "tick 300", "screen" }).ToArray());
            string[] cameras = Cameras(log);
            Assert.Equal(2, Regex.Matches(log, Regex.Escape("[AC6] ac6_cam_*: you aren't playing the mech right now.")).Count);
            Assert.Equal(2, Regex.Matches(log, Regex.Escape("[AC6] usage: ac6_cam_offset <right> <up> <distance> <fovMul> [blendSeconds]")).Count);
            Assert.Contains("[AC6] camera offset: right 0, up 1, distance 4, fov x1.5 (blend 0 s).", log);
            // The offset moves the standard camera 1 up (3.4 to 4.4) and 4 back (-11 to -15). The
            // 1.5 multiplier turns a field of view of 60 into 90, and the dump echoes these as -15
            // and 90.
            Assert.Contains("at (0.00, 4.40, -15.00) looking (0.00, 0.00, 1.00), fov 90, pivot CameraPivot (0.00, 2.00, 0.00), distance 15.03", cameras[0]);
            Assert.Contains("  offset:   new CameraOffset(0f, 1f, 4f, 1.5f)   // right, up, distance, fov x", log);
            Assert.Contains("  as a new standard: public const float cameraDepth = -15f;  public const float cameraFov = 90f;", log);
            Assert.Contains("[AC6] camera: console offset + pivot hold returning to standard", log);
            Assert.Contains("at (0.00, 3.40, -11.00) looking (0.00, 0.00, 1.00), fov 60,", cameras[1]);
            Assert.Contains("[AC6] ac6_cam_catchup: the console isn't holding the pivot (ac6_cam_hold first).", log);
            Assert.Contains("[AC6] camera pivot held.", log);
            Assert.Contains("[AC6] camera pivot catching up (smooth time 0.5 s).", log);
            // The replay lasts 1 + 2 + 1 = 4 s, or 240 ticks, so the 300 ticks before the last
            // screen end it.
            Assert.Contains("[AC6] intro replay: hold 1 s, then 2 s wait + 1 s zoom", log);
            Assert.Contains("at (0.00, 3.00, 0.00) looking (0.00, 0.00, 1.00), fov 60, pivot CameraPivot (0.00, 2.00, 0.00), distance 0.4, override camera, look off, hud off, crosshair off", cameras[2]);
            Assert.Contains("at (0.00, 3.40, -11.00) looking (0.00, 0.00, 1.00), fov 60, pivot CameraPivot (0.00, 2.00, 0.00), distance 11, look on, hud on", cameras[3]);
        }

        // An offset blends in from zero along the smooth step (not linearly), and a clear blends it back out.
        [Fact]
        public void OffsetBlendsInAlongTheSmoothStepAndClearsBack()
        {
            // Smooth step is 3t² - 2t³, which at t = 29/60 ≈ 0.483 is about 0.475. That scales up
            // 1 to 0.475, distance 4 to 1.9, and the fov multiplier to 1 + 0.5 × 0.475 = 1.2375.
            string log = Tuning(Playing.Concat(new[] { "ac6_cam_offset 0 1 4 1.5 1", "tick 30", "ac6_cam_dump", "ac6_cam_clear", "tick 20", "ac6_cam_dump" }).ToArray());
            // the last frame ran 29/60 s into the 1 s blend: smooth step 0.475
            Assert.Contains("  offset:   new CameraOffset(0f, 0.475f, 1.9f, 1.2375f)", log);
            Assert.Contains("  offset:   new CameraOffset(0f, 0f, 0f, 1f)", log);
            Assert.Contains("  moves running: no,", log);
        }

        // A held pivot stays where it was while the mech walks off; the catch-up closes the gap by the smooth damp's
        // critically damped curve and hands back the standard pivot.
        [Fact]
        public void HeldPivotStaysThenCatchesUpAlongTheSmoothDamp()
        {
            string log = Tuning(Playing.Concat(new[] { "ac6_cam_hold", "move 0 1", "tick 60", "move 0 0", "tick 30", "screen",
                "ac6_cam_catchup 0.5", "tick 15", "screen", "tick 300", "screen" }).ToArray());
            string[] cameras = Cameras(log);
            (float body, float pivot) held = Z(cameras[0]);
            Assert.Contains("pivot MechCameraPivot (0.00, 2.00, 0.00)", cameras[0]);
            Assert.True(held.body > 5f, cameras[0]);
            // a quarter second at smooth time 0.5 leaves (1 + 1) / e of the gap
            (float body, float pivot) mid = Z(cameras[1]);
            // The held pivot's z is 0, so held.body is the whole gap. 15 ticks are 0.25 s, and at
            // rate 2 / 0.5 = 4 that is one time constant, which leaves 2/e ≈ 0.736 of the gap.
            Assert.InRange((mid.body - mid.pivot) / held.body, 0.70f, 0.76f);
            Assert.Contains("pivot CameraPivot", cameras[2]);
            Assert.Equal(Z(cameras[2]).body, Z(cameras[2]).pivot);
        }

        // A key eases from the previous key by its own curve; before the first key and after the last they hold.
        [Fact]
        public void TrackKeysEaseByTheirOwnCurve()
        {
            CameraTrack track = new CameraTrack("test", "Body", "State", "Clip", new[]
            {
                new CameraTrackKey(0f, 0f, 0f, 0f, 1f),
                new CameraTrackKey(10f, 0f, 0f, 4f, 1f),
                new CameraTrackKey(20f, 0f, 0f, 8f, 2f, CameraEase.Linear),
                new CameraTrackKey(30f, 0f, 0f, 0f, 1f, CameraEase.Step),
            });
            // 2.5 is a quarter of the way from key 0 to key 1. The default curve gives 3(0.25)² -
            // 2(0.25)³ = 0.15625 of the step from 0 to 4, which is 0.625, so the default ease is a
            // smooth step rather than linear.
            Assert.Equal(0.625f, track.Evaluate(2.5f).distance, 4);
            Assert.Equal(6f, track.Evaluate(15f).distance, 4);
            Assert.Equal(1.5f, track.Evaluate(15f).fovMultiplier, 4);
            // The Step key holds the previous value, 8, until its own time, then jumps to 0 at 30.
            Assert.Equal(8f, track.Evaluate(29.9f).distance, 4);
            Assert.Equal(0f, track.Evaluate(30f).distance, 4);
            // Outside the keys the end values hold: -5 gives the first key's distance and 99 gives
            // the last key's fov multiplier.
            Assert.Equal(0f, track.Evaluate(-5f).distance, 4);
            Assert.Equal(1f, track.Evaluate(99f).fovMultiplier, 4);
        }
    }
}
