using RoR2;

namespace AC6Mod.Mech
{
    public interface ICameraShot
    {
        CameraShotFlags Flags { get; }

        // Reads native, writes shot; false hands the frame back untouched.
        bool Evaluate(in CameraState native, ref CameraState shot);
    }
}
