/*
 * Binds the mech's user settings through Config.BindAndOptions into static ConfigEntry fields.
 * Player-facing options go under the "AC6Mech" tab and the hitbox, logging, sampler and camera
 * switches go under "Debug". Init must run before any field is read, because each field stays null
 * until it is bound. The second class maps each MechAction to two interrupt priorities: the one a
 * running state must allow before the action can start, and the one the action's own state then
 * runs with.
 */
using BepInEx.Configuration;
using AC6Mod.Core;
using EntityStates;
using UnityEngine;

namespace AC6Mod.Mech {
    public static class AC6MechConfig {
        /// <summary>
        /// All six switches are bound in Init, each with a default of false.
        /// </summary>
        public static ConfigEntry<bool> pileBunkerHitboxDebug, taiYangHitboxDebug, assaultArmorHitboxDebug, verboseLogging, frameTimeSampler, cameraTuning;
        public static ConfigEntry<float> pileBunkerSoundDelay;
        public static ConfigEntry<bool> forearmAimEnabled;
        // Hex "RRGGBB" primary colour for the Custom Paint skin; empty = the mech's own colour.
        public static ConfigEntry<string> customPaintColor;

        public static void Init() {
            const string tab = "AC6Mech";
            // The empty default is what the existing comment above the field means by falling back
            // to the mech's own colour.
            customPaintColor = Config.BindAndOptions(tab, "Custom Paint Color", "",
                "Hex RRGGBB primary colour for the Custom Paint skin (set by the character-select colour wheel). Empty = the mech's own colour");
            forearmAimEnabled = Config.BindAndOptions(tab, "Forearm Aim Tracking", true, "While a hand is shooting, pitch its forearm up/down to follow the reticle");
            // This overload takes the default from AC6MechStaticValues and a range of 0 to 2
            // seconds.
            pileBunkerSoundDelay = Config.BindAndOptions(tab, "Pile Bunker Sound Delay", AC6MechStaticValues.pileBunkerSoundDelay, 0f, 2f, "Seconds from the start of the pile bunker animation until its sound plays");
            const string debugTab = "Debug";
            pileBunkerHitboxDebug = Config.BindAndOptions(debugTab, "Pile Bunker Hitbox", false, "Draw a red wireframe sphere showing the pile bunker melee hit volume when the thrust fires");
            taiYangHitboxDebug = Config.BindAndOptions(debugTab, "Tai-Yang Hitboxes", false, "Spawn a translucent red sphere showing each TAI-YANG-SHOU blast's hit volume as it detonates");
            assaultArmorHitboxDebug = Config.BindAndOptions(debugTab, "Assault Armor Hitbox", false, "Draw a red ring at the Assault Armor nova's exact hit radius from the charge until just after it goes off");
            verboseLogging = Config.BindAndOptions(debugTab, "Verbose Logging", false,
                "Write per-spawn, per-stage and per-action Info lines (sound loops, thruster setup, stage tweaks) to LogOutput.log");
            // No restart note: it can be changed in game.
            frameTimeSampler = Config.BindAndOptions(debugTab, "Frame Time Sampler", false,
                $"In game, press {FrameTimeSampler.Key} to record the next {FrameTimeSampler.Seconds:0} seconds and log frame time + garbage stats (for performance baselines)");
            cameraTuning = Config.BindAndOptions(debugTab, "Camera Tuning", false,
                "Enable the ac6_cam_* console commands (ac6_cam_offset, ac6_cam_clear, ac6_cam_hold, ac6_cam_catchup, ac6_cam_dump): live camera offsets on your own mech, printed as StaticValues lines");
        }
    }

    // StateMin: the weakest interrupt priority a running state needs to let the action in.
    // Activation: the priority the action's own state runs with.
    public static class AC6MechPriority {
        /// <summary>
        /// RoR2's InterruptPriority rises from Any through Skill and PrioritySkill to Pain. So the
        /// weapons need a running state at Skill or lower, BoostDodge and WeaponSwap need
        /// PrioritySkill or lower, and the four heavy actions can cut in up to Pain. BackWeapon and
        /// any unlisted action return Any.
        /// </summary>
        public static InterruptPriority StateMin(MechAction a) {
            switch (a) {
                case MechAction.BoostDodge:     return InterruptPriority.PrioritySkill;
                case MechAction.MachineGun:     return InterruptPriority.Skill;
                case MechAction.Shotgun:        return InterruptPriority.Skill;
                case MechAction.CurtisUncharged:        return InterruptPriority.Skill;
                case MechAction.Therapist:      return InterruptPriority.Skill;
                case MechAction.HML:            return InterruptPriority.Skill;
                case MechAction.MissileAim:     return InterruptPriority.Skill;
                case MechAction.WeaponSwap:     return InterruptPriority.PrioritySkill;
                case MechAction.CurtisCharged:          return InterruptPriority.Pain;
                case MechAction.PileBunker:     return InterruptPriority.Pain;
                case MechAction.TaiYang:        return InterruptPriority.Pain;
                case MechAction.AssaultArmor:   return InterruptPriority.Pain;
                case MechAction.BackWeapon:     return InterruptPriority.Any;
                default:                        return InterruptPriority.Any;
            }
        }
        /// <summary>
        /// Only four actions differ from the Skill default: BoostDodge, AssaultArmor and WeaponSwap
        /// run at PrioritySkill, and AutoMissileToggle runs at Any. AssaultArmor therefore starts
        /// over states up to Pain but then runs at PrioritySkill.
        /// </summary>
        public static InterruptPriority Activation(MechAction a) {
            switch (a) {
                case MechAction.BoostDodge:     return InterruptPriority.PrioritySkill;
                case MechAction.AssaultArmor:   return InterruptPriority.PrioritySkill;
                case MechAction.AutoMissileToggle: return InterruptPriority.Any;
                case MechAction.WeaponSwap:     return InterruptPriority.PrioritySkill;
                default:                        return InterruptPriority.Skill;
            }
        }
    }
}
