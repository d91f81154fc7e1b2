/*
 * Adds every skill state type the mech uses to the mod's Content registry so the game can create
 * them. Only types listed here are registered.
 */
using AC6Mod.Modules;

namespace AC6Mod.Survivors.AC6Mech
{
    public static class AC6MechStates
    {
        public static void Init()
        {
            // FireCurtisShot, FireBackWeapon and TaiYangLaunch are registered here alongside the
            // fire states, although no WeaponDef in AC6MechWeapons names them as fireStateType.
            Content.AddEntityState(typeof(SkillStates.FireMachineGun));
            Content.AddEntityState(typeof(SkillStates.FireShotgun));
            Content.AddEntityState(typeof(SkillStates.FireCurtis));
            Content.AddEntityState(typeof(SkillStates.FireCurtisShot));
            Content.AddEntityState(typeof(SkillStates.FireBackWeapon));
            Content.AddEntityState(typeof(SkillStates.BoostDodge));
            Content.AddEntityState(typeof(SkillStates.PileBunker));
            Content.AddEntityState(typeof(SkillStates.FireTherapist));
            Content.AddEntityState(typeof(SkillStates.FireHML));
            Content.AddEntityState(typeof(SkillStates.FireTaiYang));
            Content.AddEntityState(typeof(SkillStates.TaiYangLaunch));
            Content.AddEntityState(typeof(SkillStates.AssaultArmor));
        }
    }
}
