using AC6Mod.Modules;

namespace AC6Mod.Survivors.AC6Mech
{
    /// <summary>
    /// Registers each skill state type with the content pack; a state that is missing here cannot
    /// be entered from a skill.
    /// </summary>
    public static class AC6MechStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.FireMachineGun));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.FireShotgun));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.FireCurtis));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.FireCurtisShot));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.FireBackWeapon));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.BoostDodge));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.PileBunker));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.FireTherapist));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.FireHML));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.FireTaiYang));
            // TaiYangLaunch is registered separately from FireTaiYang, so both states need an
            // entry.
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.TaiYangLaunch));
            Content.AddEntityState(typeof(AC6Mod.Survivors.AC6Mech.SkillStates.AssaultArmor));
        }
    }
}
