/*
 * Starts and stops the pile bunker camera track on the mech camera, keyed by the object passed as
 * owner.
 */
namespace AC6Mod.Mech
{
    public class PileBunkerCamera : CameraBehaviour
    {
        public static readonly CameraTrack Track = new CameraTrack(
            "pile bunker", "FullBody, Override", "PileBunker", "PileBunker",
            AC6MechStaticValues.pileBunkerCameraTrack, AC6Names.PileBunkerClipFrames, -1f);

        public PileBunkerCamera(MechCamera camera) : base(camera) { }

        /// <summary>
        /// Does nothing for a null owner, or while the mech camera has failed or has no local
        /// owner.
        /// </summary>
        public void Begin(object owner)
        {
            Camera.PlayTrack(owner, Track);
        }

        public void End(object owner)
        {
            Camera.StopTrack(owner);
        }
    }
}
