/*
 * Flag enum for which hand holds a weapon; Both is Right | Left, value 3.
 */
using System;

namespace AC6Mod
{
    [Flags]
    public enum WeaponHand
    {
        None = 0,
        Right = 1,
        Left = 2,
        Both = Right | Left
    }
}
