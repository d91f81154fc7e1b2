/*
 * Maps each MechAction to two InterruptPriority levels. StateMin is the level a running action
 * accepts interruptions at, and Activation is the level it requests when it starts. Actions not
 * listed fall back to Any in StateMin and to Skill in Activation.
 */
using EntityStates;

namespace AC6Mod.Survivors.AC6Mech
{
    public static class AC6MechPriority
    {
        /// <summary>
        /// Movement and Jump return Any, so any other state can cut them off. Weapon fire returns
        /// Skill. TaiYang, AssaultArmor, Songbird, CurtisCharged and PileBunker return Pain, so
        /// ordinary skill input cannot break them mid-animation.
        /// </summary>
        public static InterruptPriority StateMin(MechAction a)
        {
            switch (a)
            {
                case MechAction.Movement:     return InterruptPriority.Any;
                case MechAction.Jump:         return InterruptPriority.Any;
                case MechAction.BoostDodge:   return InterruptPriority.PrioritySkill;
                case MechAction.MachineGun:   return InterruptPriority.Skill;
                case MechAction.Shotgun:      return InterruptPriority.Skill;
                case MechAction.CurtisUncharged: return InterruptPriority.Skill;
                case MechAction.BmlMissiles:  return InterruptPriority.Skill;
                case MechAction.Therapist:    return InterruptPriority.Skill;
                case MechAction.HML:          return InterruptPriority.Skill;
                case MechAction.TaiYang:      return InterruptPriority.Pain;
                case MechAction.AssaultArmor: return InterruptPriority.Pain;
                case MechAction.Songbird:     return InterruptPriority.Pain;
                case MechAction.CurtisCharged:return InterruptPriority.Pain;
                case MechAction.PileBunker:   return InterruptPriority.Pain;
                default:                      return InterruptPriority.Any;
            }
        }

        // InterruptPriority for skill activation
        public static InterruptPriority Activation(MechAction a)
        {
            // BoostDodge and AssaultArmor activate at PrioritySkill and Songbird at Pain.
            // BmlMissiles is listed, but it gives the same Skill as the default.
            switch (a)
            {
                case MechAction.BoostDodge:   return InterruptPriority.PrioritySkill;
                case MechAction.AssaultArmor: return InterruptPriority.PrioritySkill;
                case MechAction.Songbird:     return InterruptPriority.Pain;
                case MechAction.BmlMissiles:  return InterruptPriority.Skill;
                default:                      return InterruptPriority.Skill;
            }
        }
    }
}
