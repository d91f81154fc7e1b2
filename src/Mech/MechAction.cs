/*
 * Implicitly numbered from BoostDodge = 0 to BackWeapon = 13, and the blank lines don't change the
 * numbering. Inserting or reordering members shifts the values of every member after that point.
 */
namespace AC6Mod.Mech
{
    // A discrete mech action.
    public enum MechAction
    {
        BoostDodge,

        MachineGun,
        Shotgun,
        CurtisUncharged,
        Therapist,

        HML,
        CurtisCharged,
        PileBunker,
        TaiYang,

        AssaultArmor,

        MissileAim,
        AutoMissileToggle,

        WeaponSwap,

        BackWeapon,
    }
}
