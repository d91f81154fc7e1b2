/*
 * Bit flags for the parts of a camera frame a shot may touch; All is the four bits combined, value
 * 15.
 */
using System;

namespace AC6Mod.Mech
{
    [Flags]
    public enum CameraShotFlags
    {
        None = 0,
        Look = 1,
        Control = 2,
        Hud = 4,
        Crosshair = 8,
        All = Look | Control | Hud | Crosshair
    }
}
