namespace AC6Mod.Mech
{
    /// <summary>How a track gets from its previous key to this one: eased by default (the
    /// MechCamera.Ease curve), pure linear, or a step that jumps at the key frame.</summary>
    public enum CameraEase { Smooth, Linear, Step }

    /// <summary>One keyed CameraOffset along an animation state's frame-time axis (0-based,
    /// 30 fps frames); the offset is a delta from the standard camera (see CameraOffset).
    /// A track's first key holds flat before its frame; the last key holds after.</summary>
    public struct CameraTrackKey
    {
        public float frame;
        public CameraOffset offset;
        public CameraEase ease;

        /// <summary>
        /// An omitted ease defaults to Smooth, matching the first entry of CameraEase.
        /// </summary>
        public CameraTrackKey(float frame, CameraOffset offset, CameraEase ease = CameraEase.Smooth)
        {
            this.frame = frame;
            this.offset = offset;
            this.ease = ease;
        }

        public CameraTrackKey(float frame, float right, float up, float distance, float fovMultiplier,
            CameraEase ease = CameraEase.Smooth)
            : this(frame, new CameraOffset(right, up, distance, fovMultiplier), ease) { }
    }
}
