using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>CameraTrack.Validate's problem count when nothing is wrong.</summary>
    public static class Validation
    {
        public const int Ok = 0;
    }

    /// <summary>
    /// A camera track: keyed CameraOffset deltas over an animation state's frame-time
    /// axis (0-based, 30 fps frames).
    /// </summary>
    public class CameraTrack
    {
        // A key's easing goes from its PREVIOUS key to it (the first key holds flat).
        public CameraTrack(string name, string layer, string state, string clip, CameraTrackKey[] keys,
            float frameCount = 0f, float returnSeconds = -1f)
        {
            this.name = name;
            this.layer = layer;
            this.state = state;
            this.clip = clip;
            this.keys = keys ?? new CameraTrackKey[0];
            this.frameCount = frameCount;
            // A negative value means "use the default" of 0.2 s. Zero is kept as an instant
            // return.
            this.returnSeconds = returnSeconds < 0f ? AC6MechStaticValues.cameraReturnSeconds : returnSeconds;
            stateHash = Animator.StringToHash(state);
        }

        public readonly string name;       // for warnings and debug lines
        public readonly string layer;
        public readonly string state;      // the frame-time source, also in warnings
        public readonly string clip;
        public readonly int stateHash;
        public readonly CameraTrackKey[] keys;
        public readonly float frameCount;  // optional full frame count
        public readonly float returnSeconds;

        /// <summary>Frames the clip spans (clip seconds at 30 fps, frames 0-based);
        /// frameCount wins when set. 0 when the clip is unknown.</summary>
        public float FramesOn(Animator anim)
        {
            if (frameCount > 0f) return frameCount;
            float len = MechAnim.ClipLength(anim, clip, -1f);
            // Frames are 0-based and inclusive. A 1 s clip at 30 fps spans frames 0 to 30, which
            // is 31 frames.
            return len < 0f ? 0f : len * AC6Names.ClipFps + 1f;
        }

        public CameraOffset Evaluate(float frame)
        {
            if (keys.Length == 0) return CameraOffset.Zero;
            if (frame <= keys[0].frame) return keys[0].offset;
            for (int i = 1; i < keys.Length; i++)
            {
                CameraTrackKey k = keys[i];
                // Keys must ascend, as Validate checks. Duplicate frames are skipped here rather
                // than dividing by zero.
                if (frame >= k.frame) continue;
                CameraTrackKey a = keys[i - 1];
                // Example: keys at frames 10 and 20 with frame 15 give t = 0.5 before easing.
                float t = (frame - a.frame) / (k.frame - a.frame);
                return CameraOffset.Lerp(a.offset, k.offset, Shape(k.ease, t));
            }
            return keys[keys.Length - 1].offset;
        }

        static float Shape(CameraEase ease, float t)
        {
            switch (ease)
            {
                // Step holds the previous key's value right up to the key frame.
                case CameraEase.Step: return 0f;          // jump at the key frame
                case CameraEase.Smooth: return MechCamera.Ease(t);
                default: return t;                        // linear
            }
        }

        /// <summary>Startup check: the layer must exist and be one MechAnimFrame reads a
        /// time for, the state must resolve on it, the named clip must exist, keys must
        /// ascend, and frameCount (if set) must agree with the clip. Returns the problem
        /// count.</summary>
        public int Validate(Animator anim, bool log = true)
        {
            int problems = 0;
            // Every failing check counts separately, so a single track can report several
            // problems.
            void Warn(string what) { problems++; if (log) Log.Warning("[AC6] camera track '" + name + "': " + what + "; the track is skipped."); }

            int layerIndex = anim.GetLayerIndex(layer);
            if (layerIndex < 0) Warn("layer '" + layer + "' missing");
            else if (!anim.HasState(layerIndex, stateHash)) Warn("state '" + state + "' missing on layer '" + layer + "'");
            // This check is independent of the layer lookup, so an unknown layer can warn twice.
            if (!MechAnimFrame.TracksLayer(layer)) Warn("MechAnimFrame doesn't read layer '" + layer + "''s time (add it there)");

            float len = MechAnim.ClipLength(anim, clip, -1f);
            if (len < 0f) Warn("clip '" + clip + "' missing");
            else if (frameCount > 0f && Mathf.Abs(len * AC6Names.ClipFps + 1f - frameCount) > 0.5f)
                Warn("frame count " + frameCount.ToString("0.#") + ", but clip '" + clip + "' has " + (len * AC6Names.ClipFps + 1f).ToString("0.#")
                    + " frames (its keys would be off)");

            for (int i = 1; i < keys.Length; i++)
                if (keys[i].frame <= keys[i - 1].frame)
                    Warn("key " + i + " (frame " + keys[i].frame + ") isn't after key " + (i - 1));
            return problems;
        }
    }
}
