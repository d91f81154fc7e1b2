using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Every authored camera track.
    /// </summary>
    public static class CameraTracks
    {
        /// <summary>
        /// Each track here is one that the startup Validate can check.
        /// </summary>
        public static readonly CameraTrack[] All = {
            PileBunkerCamera.Track,
        };
    }
}
