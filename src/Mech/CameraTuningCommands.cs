/*
 * Console commands that let the local player move the mech camera at runtime and print the result
 * as code-ready differences from the standard camera. Every command first goes through OwnCamera,
 * which checks the Camera Tuning config switch, finds the camera through the sender body's
 * MechContext and, for commands that move the camera, requires a local owner; only ac6_cam_dump
 * skips that last check. Numbers come from Arg, which yields null for a missing or unparsable
 * argument so each command can fall back to its default. Offsets and pivot holds are both filed
 * under MechCamera.DebugLayer, which is why clear undoes both and catchup only acts when that
 * layer owns the pivot.
 */
using System.Globalization;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Dev console commands for the mech camera, enabled by the [Debug] "Camera Tuning"
    /// config option. They offer offsets and pivot holds on the console's debug layer;
    /// ac6_cam_dump prints the current camera as differences from the standard, ready to
    /// paste into a track.
    /// </summary>
    internal static class CameraTuningCommands
    {
        [ConCommand(commandName = "ac6_cam_offset", flags = ConVarFlags.None,
            helpText = "AC6_Raven (cfg Camera Tuning): ac6_cam_offset <right> <up> <distance> <fovMul> [blendSeconds] - offset your camera from the standard (camera units like cameraDepth; distance > 0 = farther; fovMul 1 = standard).")]
        static void CCOffset(ConCommandArgs args)
        {
            MechCamera cam = OwnCamera(args);
            if (cam == null) return;
            float? right = Arg(args, 0), up = Arg(args, 1), distance = Arg(args, 2), fov = Arg(args, 3);
            // All four leading numbers are required, and fovMul must be above zero because it
            // multiplies the base field of view, so 0 or a negative value prints the usage line
            // instead.
            if (!right.HasValue || !up.HasValue || !distance.HasValue || !fov.HasValue || fov.Value <= 0f)
            {
                Print("[AC6] usage: ac6_cam_offset <right> <up> <distance> <fovMul> [blendSeconds], e.g. ac6_cam_offset -2 0 -2 1 0.3");
                return;
            }
            // A non-number blend argument is not an error: Arg returns null and the 0.2 s default
            // applies, as it does when the argument is left out.
            float blend = Arg(args, 4) ?? 0.2f;
            var offset = new CameraOffset(right.Value, up.Value, distance.Value, fov.Value);
            cam.SetOffset(MechCamera.DebugLayer, offset, blend);
            Print("[AC6] camera offset: " + offset + " (blend " + blend.ToString("0.##") + " s). ac6_cam_clear returns to standard.");
        }

        [ConCommand(commandName = "ac6_cam_clear", flags = ConVarFlags.None,
            helpText = "AC6_Raven (cfg Camera Tuning): ac6_cam_clear - blend your camera's console offset and pivot hold back to the standard.")]
        static void CCClear(ConCommandArgs args)
        {
            MechCamera cam = OwnCamera(args);
            if (cam == null) return;
            // Both calls name the same debug layer that ac6_cam_offset and ac6_cam_hold use, so
            // one clear undoes the offset (faded over 0.2 s) and the hold together.
            cam.ClearOffset(MechCamera.DebugLayer, 0.2f);
            cam.ReleasePivot(MechCamera.DebugLayer);
            Print("[AC6] camera: console offset + pivot hold returning to standard (ac6_cam_dump to check).");
        }

        [ConCommand(commandName = "ac6_cam_hold", flags = ConVarFlags.None,
            helpText = "AC6_Raven (cfg Camera Tuning): ac6_cam_hold - your camera's pivot stops following the mech (PIVOT channel); walk away, then ac6_cam_catchup.")]
        static void CCHold(ConCommandArgs args)
        {
            MechCamera cam = OwnCamera(args);
            if (cam == null) return;
            cam.HoldPivot(MechCamera.DebugLayer);
            Print("[AC6] camera pivot held. Walk away, then ac6_cam_catchup [seconds].");
        }

        [ConCommand(commandName = "ac6_cam_catchup", flags = ConVarFlags.None,
            helpText = "AC6_Raven (cfg Camera Tuning): ac6_cam_catchup [smoothSeconds] - a held pivot catches up with the mech and switches back to the standard pivot.")]
        static void CCCatchUp(ConCommandArgs args)
        {
            MechCamera cam = OwnCamera(args);
            if (cam == null) return;
            // Catch-up only acts on a hold made by the console; without ac6_cam_hold first, this
            // layer has no pivot to hand back.
            if (!cam.PivotOwnedBy(MechCamera.DebugLayer))
            {
                Print("[AC6] ac6_cam_catchup: the console isn't holding the pivot (ac6_cam_hold first).");
                return;
            }
            float smooth = Arg(args, 0) ?? 0.2f;
            // Only the smoothing time comes from the argument (default 0.2 s); maxSpeed is passed
            // as 0 and horizontalOnly as false, so the pivot follows on all three axes.
            cam.CatchUpPivot(MechCamera.DebugLayer, new CatchUpSettings(smoothTime: smooth, maxSpeed: 0f, horizontalOnly: false));
            Print("[AC6] camera pivot catching up (smooth time " + smooth.ToString("0.##") + " s).");
        }

        [ConCommand(commandName = "ac6_cam_intro", flags = ConVarFlags.None,
            helpText = "AC6_Raven (cfg Camera Tuning): ac6_cam_intro [holdSeconds] - replay the stage 1 intro's camera + hint on your mech (hold, then the same as a press). Local only: no state, input or invincibility.")]
        static void CCIntro(ConCommandArgs args)
        {
            MechCamera cam = OwnCamera(args);
            if (cam == null) return;
            // A replay is refused while the real intro state is running on this mech.
            if (cam.SpawnIntro.StateRunning)
            {
                Print("[AC6] ac6_cam_intro: the real stage 1 intro is running on your mech; try again once it's over.");
                return;
            }
            float hold = Arg(args, 0) ?? 2f;
            // Replay reports false when it can't start, and the message then names the missing
            // working camera.
            if (!cam.SpawnIntro.Replay(hold))
            {
                Print("[AC6] ac6_cam_intro: the replay couldn't start (your mech has no working camera right now).");
                return;
            }
            Print("[AC6] intro replay: hold " + hold.ToString("0.##") + " s, then " + AC6MechStaticValues.spawnZoomDelaySeconds.ToString("0.##")
                + " s wait + " + AC6MechStaticValues.spawnZoomOutSeconds.ToString("0.##") + " s zoom (ac6_cam_dump after it to check).");
        }

        [ConCommand(commandName = "ac6_cam_dump", flags = ConVarFlags.None,
            helpText = "AC6_Raven (cfg Camera Tuning): ac6_cam_dump - print your camera right now as differences from the standard, in StaticValues syntax (all 0 / x1 = exactly standard).")]
        static void CCDump(ConCommandArgs args)
        {
            // move: false lets the dump answer while the mech is dead or has no local owner.
            MechCamera cam = OwnCamera(args, move: false);
            if (cam == null) return;
            cam.Describe(out CameraOffset offset, out float pivotUp, out float followForward, out bool standardState);
            Print("[AC6] camera now, as differences from the standard (0 and x1 everywhere = exactly standard):");
            Print("  offset:   new CameraOffset(" + F(offset.right) + ", " + F(offset.up) + ", " + F(offset.distance) + ", " + F(offset.fovMultiplier) + ")   // right, up, distance, fov x");
            Print("  as a key: new CameraTrackKey(FRAME, " + F(offset.right) + ", " + F(offset.up) + ", " + F(offset.distance) + ", " + F(offset.fovMultiplier) + "),");
            // This line folds the current offset into the standard values: the distance offset is
            // subtracted from cameraDepth and the FOV multiplier is multiplied into cameraFov,
            // e.g. distance 1.5 with fov x1.2 prints cameraDepth - 1.5 and cameraFov * 1.2.
            Print("  as a new standard: public const float cameraDepth = " + F(AC6MechStaticValues.cameraDepth - offset.distance) + ";  public const float cameraFov = "
                + F(AC6MechStaticValues.cameraFov * offset.fovMultiplier) + ";  (right / up have no standard field)");
            Print("  pivot:    " + (standardState ? "standard (CameraPivot)" : "world pivot")
                + ", " + Num(followForward) + " m from the standard pivot; pivotVerticalOffset " + Num(pivotUp) + " from the standard");
            Print("  moves running: " + (cam.Busy ? "yes" : "no") + ", shot: " + (cam.ShotActive ? "yes" : "no")
                + ", RoR2 params override: " + (cam.RoR2ParamsOverrideActive ? "yes" : "no")
                + ", sprint widen cancelled: x" + Num(cam.SprintFovMultiplier));
        }

        // Tuning needs the local cfg switch, a local mech, and (for moves) a live one -
        // dump stays answerable while the mech is dead.
        static MechCamera OwnCamera(ConCommandArgs args, bool move = true)
        {
            if (AC6MechConfig.cameraTuning == null || !AC6MechConfig.cameraTuning.Value)
            {
                Print("[AC6] ac6_cam_*: turn on [Debug] \"Camera Tuning\" in BepInEx\\config\\com.norlevan.ac6mech.cfg first (then restart).");
                return null;
            }
            CharacterBody body = args.senderBody;
            // A missing sender body, a body with no MechContext, and a context with no camera all
            // end in the same "not playing the mech" message.
            MechContext context = body != null ? MechContext.Of(body) : null;
            MechCamera cam = context != null ? context.Camera : null;
            if (cam == null)
            {
                Print("[AC6] ac6_cam_*: you aren't playing the mech right now.");
                return null;
            }
            // Failed separates a camera that logged an error from a mech that simply isn't alive,
            // so the player gets the matching message.
            if (move && !cam.HasLocalOwner)
            {
                Print(cam.Failed ? "[AC6] ac6_cam_*: camera moves are off for this mech (MechCamera logged an error)."
                                 : "[AC6] ac6_cam_*: your mech isn't alive, so the camera takes no moves.");
                return null;
            }
            return cam;
        }

        static float? Arg(ConCommandArgs args, int index)
        {
            if (index >= args.Count) return null;
            // The invariant culture makes "0.3" parse the same on every system locale; a failed
            // parse returns null, the same as a missing argument.
            return float.TryParse(args[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : (float?)null;
        }

        static string F(float v) { return Num(v) + "f"; }
        /// <summary>
        /// Values within 0.00005 of zero are snapped to 0, so float noise and -0 print as "0"; the
        /// format keeps at most four decimals, e.g. 1.23456 prints as "1.2346" and 0.00003 as "0".
        /// </summary>
        static string Num(float v) { if (Mathf.Abs(v) < 0.00005f) v = 0f; return v.ToString("0.####", CultureInfo.InvariantCulture); }
        static void Print(string line) { Debug.Log(line); }
    }
}
