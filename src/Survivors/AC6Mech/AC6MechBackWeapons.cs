using AC6Mod.Survivors.AC6Mech.Components;
using AC6Mod.Survivors.AC6Mech.SkillStates;
using EntityStates;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech
{
    // One BackWeaponDef per selectable back weapon.
    public class BackWeaponDef
    {
        public string id;
        public string skillName;       // unique skill/prefab id, e.g. "AC6MechBackBML"
        public string nameToken;
        public string descriptionToken;
        public string iconName;

        /// <summary>
        /// The skill state type that runs this weapon; all three weapons below use FireBackWeapon.
        /// </summary>
        public Type fireStateType;
        // Mesh nodes belonging to this weapon.
        public string[] meshChildren;

        public string activationStateMachine = "Weapon2"; // SkillDef.activationStateMachineName
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float rechargeInterval;
        public float fireStartDelay;   // delay before the first salvo fires, seconds
        public int maxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool mustKeyPress = true;

        public int shots = 1;
        public float shotInterval = 0.1f;
        public float volleyDuration = 1f;
        public bool committed;

        public float lockDecelTime;    // seconds
        public string animLayerLeft;   // Animator layer name for the left side, e.g. "BML Doors L, Override"
        public string animLayerRight;  // Animator layer name for the right side, e.g. "BML Doors R, Override"
        public string animStateLeft;   // Animator state name played on the left layer, e.g. "BMLFireDoorsL"
        public string animStateRight;  // Animator state name played on the right layer, e.g. "BMLFireDoorsR"

        // Factory for this weapon's IBackWeaponVolley implementation.
        public Func<IBackWeaponVolley> createVolley;

        // Per-shot firing sounds. Null/empty = silent.
        public string[] shotSounds;

        // Optional launcher animation chain. Leave null/empty for weapons without a
        // separate launcher.
        public string launcherLayerLeft;   // e.g. "Songbird Launcher L"
        public string launcherLayerRight;  // e.g. "Songbird Launcher R"
        public string launcherClipLeft;    // e.g. "SongbirdL_"
        public string launcherClipRight;   // e.g. "SongbirdR_"
        // Extra tail states played after the fire states (e.g., Trueno's FireToRest).
        public string[] launcherTailStates;
        // Per-state animation length fallbacks (seconds).
        public Dictionary<string, float> launcherFallbackSeconds;
        /// <summary>
        /// Only the left layer is checked, so a weapon with a launcher must set launcherLayerLeft.
        /// </summary>
        public bool HasLauncherChain => !string.IsNullOrEmpty(launcherLayerLeft);

        public string launcherStartState = "ExtendToReady"; // played before the first shot
        public string[] launcherShotStates = { "Fire1", "Fire2" }; // Fire state played per salvo, cycled
        /// <summary>
        /// Indexed in step with launcherShotStates, so both arrays are kept the same length; both
        /// launcher weapons use two entries.
        /// </summary>
        public int[] launcherShotFrames = { 1, 1 }; // per-state frame subdivision
        public string launcherIdleState = "Extend"; // held after firing
        // How long the launcher holds its ready pose after the last shot, seconds.
        public float readyHoldSeconds = 1f;
        /// <summary>
        /// Trueno sets readyHoldSeconds to 0, so it has a launcher chain but no refire; Songbird
        /// holds for 1 s and supports it.
        /// </summary>
        public bool SupportsRefire => HasLauncherChain && readyHoldSeconds > 0;
    }

    // All back weapon definitions + lookups.
    public static class AC6MechBackWeapons
    {
        /// <summary>
        /// Filled once by Init, in the order the weapons are added.
        /// </summary>
        public static readonly List<BackWeaponDef> All = new List<BackWeaponDef>();

        // SkillDef -> BackWeaponDef reverse lookup.
        public static void RegisterSkillDef(SkillDef def, BackWeaponDef w)
        {
            // Null defs are ignored; registering the same SkillDef again replaces its earlier
            // weapon.
            if (def != null) bySkillDef[def] = w;
        }
        public static readonly Dictionary<SkillDef, BackWeaponDef> bySkillDef = new Dictionary<SkillDef, BackWeaponDef>();

        // Every mesh child name of every weapon.
        public static IEnumerable<string> AllMeshChildren()
        {
            foreach (var w in All)
            {
                if (w.meshChildren == null) continue;
                foreach (var m in w.meshChildren) yield return m;
            }
        }

        // skillPrefix: Language token prefix including trailing underscore,
        // e.g. -> "<prefix>SECONDARY_MISSILE_NAME".
        public static void Init(string skillPrefix)
        {
            // A second call does nothing even with a different prefix, so tokens keep the first
            // prefix.
            if (All.Count > 0) return; // double-call guard

            // BML: 2 stocks refilled two at a time every 6 s, each press uses one and fires 4
            // shots 0.1 s apart.
            All.Add(new BackWeaponDef
            {
                id = "4251",
                skillName = "AC6MechBackBML",
                nameToken = skillPrefix + "SECONDARY_MISSILE_NAME",
                descriptionToken = skillPrefix + "SECONDARY_MISSILE_DESCRIPTION",
                iconName = "texSecondaryIcon",
                fireStateType = typeof(FireBackWeapon),
                meshChildren = new[] { "WP_L_4251_baked", "WP_R_4251_baked" },
                rechargeInterval = 6f,
                maxStock = AC6MechStaticValues.missileMaxCharges,
                rechargeStock = AC6MechStaticValues.missileRechargeStock,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                shots = AC6MechStaticValues.missilesPerLauncher,
                shotInterval = AC6MechStaticValues.missileInterval,
                fireStartDelay = 0.13333334f,
                volleyDuration = 1f,
                committed = false,
                animLayerLeft = "BML Doors L, Override",
                animLayerRight = "BML Doors R, Override",
                animStateLeft = "BMLFireDoorsL",
                animStateRight = "BMLFireDoorsR",
                createVolley = () => new BmlMissileVolley(),
            });

            // Songbird: committed, with two shots and a per-shot sound for each.
            All.Add(new BackWeaponDef
            {
                id = "4410",
                skillName = "AC6MechBackSongbird",
                nameToken = skillPrefix + "SECONDARY_SONGBIRD_NAME",
                descriptionToken = skillPrefix + "SECONDARY_SONGBIRD_DESCRIPTION",
                iconName = "texSecondaryIcon",
                fireStateType = typeof(FireBackWeapon),
                meshChildren = new[] { "WP_L_4410_baked", "WP_R_4410_baked" },
                rechargeInterval = AC6MechStaticValues.songbirdRechargeInterval,
                maxStock = AC6MechStaticValues.songbirdMaxCharges,
                rechargeStock = AC6MechStaticValues.songbirdRechargeStock,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                shots = 2,
                committed = true,
                animLayerLeft = "Songbird L, Override",
                animLayerRight = "Songbird R, Override",
                animStateLeft = "SongbirdFire",
                animStateRight = "SongbirdFire",
                launcherLayerLeft = "Songbird Launcher L",
                launcherLayerRight = "Songbird Launcher R",
                launcherClipLeft = "SongbirdL_",
                launcherClipRight = "SongbirdR_",
                launcherStartState = "ExtendToReady",
                launcherShotStates = new[] { "Fire1", "Fire2" },
                launcherShotFrames = new[] { 1, 1 },
                launcherIdleState = "Extend",
                launcherFallbackSeconds = new Dictionary<string, float>
                    { { "ExtendToReady", AC6MechStaticValues.songbirdFallbackExtendToReady },
                      { "Fire1", AC6MechStaticValues.songbirdFallbackFire1 },
                      { "Fire2", AC6MechStaticValues.songbirdFallbackFire2 } },
                readyHoldSeconds = AC6MechStaticValues.songbirdReadyHoldSeconds,
                shotSounds = new[] { "Play_AC6SongbirdPing", "Play_AC6SongbirdExplosion" },
                createVolley = () => new SongbirdVolley(),
            });

            // Trueno: its launcher rests between uses and plays FireToRest after firing, with no
            // ready hold.
            All.Add(new BackWeaponDef
            {
                id = "4330",
                skillName = "AC6MechBackTrueno",
                nameToken = skillPrefix + "SECONDARY_TRUENO_NAME",
                descriptionToken = skillPrefix + "SECONDARY_TRUENO_DESCRIPTION",
                iconName = "texSecondaryIcon",
                fireStateType = typeof(FireBackWeapon),
                meshChildren = new[] { "WP_L_4330_baked", "WP_R_4330_baked" },
                rechargeInterval = AC6MechStaticValues.truenoRechargeInterval,
                maxStock = AC6MechStaticValues.truenoMaxCharges,
                rechargeStock = AC6MechStaticValues.truenoRechargeStock,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                shots = 2,
                committed = false,
                launcherLayerLeft = "Trueno Launcher L",
                launcherLayerRight = "Trueno Launcher R",
                launcherClipLeft = "TruenoL_",
                launcherClipRight = "TruenoR_",
                launcherStartState = "RestToFire",
                launcherShotStates = new[] { "Fire1", "Fire2" },
                launcherShotFrames = new[] { AC6MechStaticValues.truenoFire1ShotFrame, AC6MechStaticValues.truenoFire2ShotFrame },
                launcherTailStates = new[] { "FireToRest" },
                launcherIdleState = "Rest",
                launcherFallbackSeconds = new Dictionary<string, float>
                    { { "RestToFire", AC6MechStaticValues.truenoFallbackRestToFire },
                      { "Fire1", AC6MechStaticValues.truenoFallbackFire1 },
                      { "Fire2", AC6MechStaticValues.truenoFallbackFire2 },
                      { "FireToRest", AC6MechStaticValues.truenoFallbackFireToRest } },
                readyHoldSeconds = 0f,
                createVolley = () => new TruenoVolley(),
            });
        }
    }
}
