using EntityStates;
using AC6Mod.Survivors.AC6Mech.SkillStates;

namespace AC6Mod.Survivors.AC6Mech
{
    /// <summary>
    /// Maps each mech action to the InterruptPriority used while it runs; anything not listed falls
    /// back to Any, so a new action is freely interruptible until a case is added here.
    /// </summary>
    public static class AC6MechPriority
    {
        // priority while the action is mid-animation
        public static InterruptPriority StateMin(MechAction a)
        {
            switch (a)
            {
                // Plain movement and jumps yield to anything.
                case MechAction.Movement:
                case MechAction.Jump:
                    return InterruptPriority.Any;
                // Only a priority skill or stronger can cut a boost dodge short.
                case MechAction.BoostDodge:
                    return InterruptPriority.PrioritySkill;
                // locked in until done
                case MechAction.MachineGun:
                case MechAction.Shotgun:
                case MechAction.CurtisUncharged:
                case MechAction.BmlMissiles:
                case MechAction.Therapist:
                case MechAction.HML:
                    return InterruptPriority.Skill;
                // These heavy actions hold Pain priority, so ordinary skills and priority skills
                // cannot interrupt them once started.
                case MechAction.TaiYang:
                case MechAction.AssaultArmor:
                case MechAction.Songbird:
                case MechAction.CurtisCharged:
                case MechAction.PileBunker:
                    return InterruptPriority.Pain;
                default: return InterruptPriority.Any;
            }
        }

        // priority while you can still "cancel" with a roll
        public static InterruptPriority Activation(MechAction a)
        {
            // Priority at activation time; every action not listed gets Skill, matching the
            // BmlMissiles case.
            switch (a)
            {
                case MechAction.BoostDodge:
                    return InterruptPriority.PrioritySkill; // roll cancel
                case MechAction.AssaultArmor:
                    return InterruptPriority.PrioritySkill; // no regular attacks until it fires
                case MechAction.Songbird:
                    return InterruptPriority.Pain; // keep the two-stage reveal locked-out
                case MechAction.BmlMissiles:
                    return InterruptPriority.Skill;
                default:
                    return InterruptPriority.Skill;
            }
        }
    }
}
