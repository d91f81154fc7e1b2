/*
 * Plays a full-screen intro clip over a fading black dim. Prepare loads the video file beside the
 * plugin into a VideoPlayer on a persistent host, along with the additive shader from the bundle.
 * Play fires the sound and restarts the clip, Tick mirrors game pause, and Draw, called from
 * OnGUI, paints the dim and then the current frame. After any error, failed turns Prepare, Play,
 * Tick and Draw into no-ops, though Play still fires the sound. This object owns the host, render
 * texture and material and frees them in Dispose.
 */
using UnityEngine;
using UnityEngine.Video;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Spawn intro: a short clip drawn full-screen over a black dim while the machine spawns. The
    /// clip goes through an additive UI shader (AC6UIAdditive) into a render texture and is drawn
    /// from OnGUI while playing. The sound is a Wwise event; the video carries none
    /// (VideoAudioOutputMode.None). Files missing or a playback error: the spawn proceeds without
    /// the video.
    /// </summary>
    internal class SpawnIntroOverlay
    {
        private const string VideoFile = "Video/SpawnIntro.mp4";
        private const string PlayEvent = "Play_AC6SpawnIntro";

        private GameObject host;
        private VideoPlayer player;
        private RenderTexture target;
        private Material material;
        /// <summary>
        /// Once Fail sets this, nothing in the class clears it.
        /// </summary>
        private bool failed;
        private bool playing;
        /// <summary>
        /// Records whether Tick paused the player, so Tick calls Pause or Play only when the pause
        /// state changes.
        /// </summary>
        private bool pausedByGame;

        /// <summary>Loads and prepares the clip ahead of playback; call early so the first frame
        /// is decoded in time.</summary>
        public void Prepare()
        {
            // Returns at once if already prepared or failed, so repeated calls cost nothing.
            if (failed || player != null) return;
            if (string.IsNullOrEmpty(VideoFile)) { failed = true; return; }
            try
            {
                var path = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(AC6MechPlugin.instance.Info.Location),
                    VideoFile);
                var shader = MechSetup.Bundle != null ? MechSetup.Bundle.LoadAsset<Shader>("AC6UIAdditive") : null;
                // Either missing resource turns the overlay off for good through Fail.
                if (!System.IO.File.Exists(path) || shader == null)
                {
                    Fail(!System.IO.File.Exists(path) ? "no video at " + path
                                                     : "no shader 'AC6UIAdditive' in the bundle (rebuild it)");
                    return;
                }

                material = new Material(shader);
                material.SetColor("_Color", AC6MechStaticValues.spawnIntroVideoTint);

                if (host == null) host = new GameObject("AC6 spawn intro overlay"); // Play may have made it for the sound
                // The host, and the player on it, survive scene loads.
                Object.DontDestroyOnLoad(host);
                player = host.AddComponent<VideoPlayer>();
                player.playOnAwake = false;
                player.isLooping = false;
                player.skipOnDrop = true;
                player.waitForFirstFrame = true;
                player.audioOutputMode = VideoAudioOutputMode.None;
                player.source = VideoSource.Url;
                player.url = path;
                player.renderMode = VideoRenderMode.RenderTexture;
                // An error ends playback through Fail, reaching the clip's end calls Stop, and
                // finished preparation sizes the render texture to the clip.
                player.errorReceived += (p, message) => Fail("video error: " + message);
                player.loopPointReached += p => Stop();
                player.prepareCompleted += p => EnsureTarget();
                // Preparation runs asynchronously; Draw checks player.frame before showing the
                // texture.
                player.Prepare();
            }
            catch (System.Exception e)
            {
                Fail(e.Message);
            }
        }

        /// <summary>Plays the spawn sound and restarts the clip from its first frame.</summary>
        public void Play()
        {
            if (!string.IsNullOrEmpty(PlayEvent))
            {
                if (host == null)
                {
                    host = new GameObject("AC6 spawn intro overlay");
                    Object.DontDestroyOnLoad(host);
                }
                RoR2.Util.PlaySound(PlayEvent, host);
            }

            Prepare(); // no-op if a pre-spawn Prepare already ran (the normal path)
            if (failed || player == null) return;
            try
            {
                // Covers a Play that arrives before preparation finishes: the target starts at
                // 1920x1080, and prepareCompleted later resizes it to the clip.
                EnsureTarget();
                // Rewinds, so a replay starts from the first frame.
                player.frame = 0;
                player.Play();
                playing = true;
                pausedByGame = false;
            }
            catch (System.Exception e)
            {
                Fail(e.Message);
            }
        }

        /// <summary>Game pause (ESC menu, timeScale 0) holds the playback too.</summary>
        public void Tick()
        {
            if (!playing || failed || player == null) return;
            // A timeScale of zero or below counts as paused.
            bool shouldPause = Time.timeScale <= 0f;
            if (shouldPause == pausedByGame) return;
            try
            {
                if (shouldPause) player.Pause();
                else player.Play();
                pausedByGame = shouldPause;
            }
            catch (System.Exception e)
            {
                Fail(e.Message);
            }
        }

        /// <summary>Full-screen draw (call from OnGUI); a no-op outside the play window.</summary>
        public void Draw(Rect area)
        {
            if (!playing || failed || target == null) return;
            // The dim first; the video draws over it once a frame is decoded.
            DrawDim(area);
            if (player.frame < 0) return; // nothing decoded yet: the dim alone
            float videoAspect = (float)target.width / target.height;
            float areaAspect = area.width / area.height;
            // Crops the video to fill area without stretching. A wider area keeps the full width
            // and shows a centred band of the height; a taller area does the reverse. A 16:9 clip
            // in a 21:9 area (1.78 vs 2.33) shows about 76% of the height, from 0.12 to 0.88.
            var uv = areaAspect > videoAspect
                ? new Rect(0f, 0.5f - 0.5f * videoAspect / areaAspect, 1f, videoAspect / areaAspect)
                : new Rect(0.5f - 0.5f * areaAspect / videoAspect, 0f, areaAspect / videoAspect, 1f);
            // The uv rect is mapped onto area through the additive material, with no borders.
            Graphics.DrawTexture(area, target, uv, 0, 0, 0, 0, material);
        }

        private void DrawDim(Rect area)
        {
            // Ramps in over 0.3s at the clip's start and out over 0.3s before its end.
            float t = (float)player.time;
            // Example with a 4 s clip, a 0.3 s ramp and dim alpha 0.8: alpha is 0.4 at t = 0.15,
            // 0.8 from 0.3 to 3.7, and 0.4 at 3.85. The fallback length applies while the clip's
            // length is unknown.
            float length = player.length > 0 ? (float)player.length : AC6MechStaticValues.spawnIntroVideoFallbackSeconds;
            // The floor keeps the division defined when the fade time is zero, which makes the
            // ramp effectively instant.
            float ramp = Mathf.Max(0.0001f, AC6MechStaticValues.spawnIntroDimFadeSeconds);
            float alpha = AC6MechStaticValues.spawnIntroDimAlpha * Mathf.Clamp01(t / ramp) * Mathf.Clamp01((length - t) / ramp);
            if (alpha <= 0f) return;
            var oldColor = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, alpha);
            GUI.DrawTexture(area, Texture2D.whiteTexture); // white * color = the flat dim
            GUI.color = oldColor;
        }

        /// <summary>
        /// Leaves the player and target allocated, so a later Play restarts without preparing
        /// again.
        /// </summary>
        public void Stop()
        {
            playing = false;
            pausedByGame = false;
            if (player != null) player.Stop();
        }

        /// <summary>
        /// Destroying the host removes the VideoPlayer too. failed is not reset, so a failed
        /// overlay stays off, while one that has not failed prepares anew on its next Play.
        /// </summary>
        public void Dispose()
        {
            playing = false;
            if (host != null) Object.Destroy(host);
            if (target != null) { target.Release(); Object.Destroy(target); }
            if (material != null) Object.Destroy(material);
            host = null; player = null; target = null; material = null;
        }

        private void EnsureTarget()
        {
            if (player == null) return;
            // Until the clip reports its size, 1920x1080 is used.
            int w = player.width > 0u ? (int)player.width : 1920;
            int h = player.height > 0u ? (int)player.height : 1080;
            // Reuses the target when its size already matches. Otherwise the old one is released
            // and destroyed before the new one is handed to the player.
            if (target != null && target.width == w && target.height == h) return;
            if (target != null) { target.Release(); Object.Destroy(target); }
            target = new RenderTexture(w, h, 0);
            player.targetTexture = target;
        }

        private void Fail(string why)
        {
            // Only the first failure is logged.
            if (failed) return;
            failed = true;
            playing = false;
            Log.Warning("[AC6] spawn intro overlay off: " + why);
        }
    }
}
