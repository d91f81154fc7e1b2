/*
 * Ten plain ordinal values, BoostFwd = 0 to FireMG = 9; unlike the flags enums, these can't be
 * combined.
 */
namespace AC6Mod.Mech
{
    // One mech-locomotion emission signature.
    public enum ThrusterProfile
    {
        BoostFwd,
        BoostBack,
        BoostLeft,
        BoostRight,
        AssaultBoost,
        Jetpack,

        JumpTakeoff,
        PileBunker,
        AssaultBoostShooting,
        FireMG,
    }
}
