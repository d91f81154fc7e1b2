/*
 * Names the mech's actions and a flags enum for the hands used, in which Both is the bitwise union
 * of Right and Left.
 */
using System;
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech
{
    public enum MechAction
    {
        Movement, Jump, BoostDodge, MachineGun, Shotgun,
        CurtisUncharged, BmlMissiles, Therapist, HML, Songbird,
        CurtisCharged, PileBunker, TaiYang, AssaultArmor
    }

    [Flags]
    public enum WeaponHand
    {
        None = 0,
        Right = 1,
        Left = 2,
        Both = Right | Left
    }
}
