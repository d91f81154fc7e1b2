/*
 * Builds the back-mounted launcher weapon definitions and the lookups between them and their skill
 * defs. Init fills All once, in the order BML, Songbird, Trueno. Each entry starts from Def, which
 * sets the shared tokens, mesh and stock defaults, and then Init adds that weapon's own launcher
 * timing, animation and volley values from AC6MechStaticValues. RegisterSkillDef fills bySkillDef
 * so a skill def can be traced back to its weapon, and singleLauncherSkillDef holds the opposite
 * direction, keyed by weapon.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Mech {
    // The back-mounted launcher weapons and the skill defs that fire them.
    public static class AC6MechBackWeapons {
        /// <summary>
        /// Init fills this in a fixed order: BML, Songbird, Trueno. Init also uses a non-empty list
        /// as its guard against running twice.
        /// </summary>
        public static readonly List<BackWeaponDef> All = new List<BackWeaponDef>();
        public static readonly Dictionary<SkillDef, BackWeaponDef> bySkillDef = new Dictionary<SkillDef, BackWeaponDef>();

        public static readonly Dictionary<BackWeaponDef, SkillDef> singleLauncherSkillDef = new Dictionary<BackWeaponDef, SkillDef>();

        /// <summary>
        /// A def that converts to false under Unity's object check (null or destroyed) is skipped.
        /// Registering the same def again overwrites the weapon it maps to.
        /// </summary>
        public static void RegisterSkillDef(SkillDef def, BackWeaponDef w) {
            if (def) {
                bySkillDef[def] = w;
            }
        }

        public static void Init() {
            // Repeat calls return here so the three definitions are never added twice; this
            // depends on nothing ever emptying All.
            if (All.Count > 0) {
                return;
            }
            var left = WeaponHand.Left;
            var right = WeaponHand.Right;

            BackWeaponDef bml = Def(AC6Names.Weapons.Bml, "AC6MechBackBML", "texWeapon4251Icon");
            bml.rechargeInterval = AC6MechStaticValues.missileRechargeInterval;
            bml.maxStock = AC6MechStaticValues.missileMaxCharges;
            bml.rechargeStock = AC6MechStaticValues.missileRechargeStock;
            bml.shots = AC6MechStaticValues.missilesPerLauncher;
            bml.shotInterval = AC6MechStaticValues.missileInterval;
            bml.fireStartDelay = 0.13333334f;
            bml.volleyDuration = AC6MechStaticValues.missileVolleyDuration;
            bml.animLayerLeft = "BML Doors L, Override";
            bml.animLayerRight = "BML Doors R, Override";
            bml.animStateLeft = "BMLFireDoorsL";
            bml.animStateRight = "BMLFireDoorsR";
            bml.shotSounds = new string[] { "Play_AC6Missile" };
            bml.shotSoundNode = AC6MechStaticValues.missileLaunchSoundNode;
            // A factory rather than a shared instance, so each call builds a new volley object.
            bml.createVolley = () => new BmlMissileVolley();
            bml.isMissileLauncher = true;
            // Only the BML is marked as a missile launcher, and its lock-target routine comes from
            // its own volley class.
            bml.missileLockTargets = BmlMissileVolley.LockTargets;
            bml.aiRange = AC6MechStaticValues.missileAiRange;
            All.Add(bml);

            BackWeaponDef songbird = Def(AC6Names.Weapons.Songbird, "AC6MechBackSongbird", "texWeapon4410Icon");
            songbird.rechargeInterval = AC6MechStaticValues.songbirdRechargeInterval;
            songbird.maxStock = AC6MechStaticValues.songbirdMaxCharges;
            songbird.rechargeStock = AC6MechStaticValues.songbirdRechargeStock;
            // Two shots match the two entries in launcherShotStates and launcherShotFrames below,
            // which are read by shot index.
            songbird.shots = 2;
            // Of the three weapons, only Songbird sets committed.
            songbird.committed = true;
            songbird.animLayerLeft = "Songbird L, Override";
            songbird.animLayerRight = "Songbird R, Override";
            songbird.animStateLeft = "SongbirdFire";
            songbird.animStateRight = "SongbirdFire";
            songbird.launcherLayerLeft = "Songbird Launcher L";
            songbird.launcherLayerRight = "Songbird Launcher R";
            songbird.launcherClipLeft = AC6Names.Clip.SongbirdPrefix(left);
            songbird.launcherClipRight = AC6Names.Clip.SongbirdPrefix(right);
            songbird.launcherStartState = "ExtendToReady";
            songbird.launcherShotStates = new string[] { "Fire1", "Fire2" };
            songbird.launcherShotFrames = new int[] { 1, 1 };
            songbird.launcherIdleState = "Extend";
            // Keyed by the exact state names set above, so renaming a launcher state also means
            // renaming its key here.
            songbird.launcherFallbackSeconds = new Dictionary<string, float> {
                { "ExtendToReady", AC6MechStaticValues.songbirdFallbackExtendToReady },
                { "Fire1", AC6MechStaticValues.songbirdFallbackFire1 },
                { "Fire2", AC6MechStaticValues.songbirdFallbackFire2 }
            };
            songbird.readyHoldSeconds = 1f;
            songbird.shotSounds = AC6MechStaticValues.songbirdShotSounds;
            songbird.createVolley = () => new SongbirdVolley();
            songbird.aiRange = AC6MechStaticValues.songbirdAiRange;
            All.Add(songbird);

            BackWeaponDef trueno = Def(AC6Names.Weapons.Trueno, "AC6MechBackTrueno", "texWeapon4330Icon");
            trueno.rechargeInterval = AC6MechStaticValues.truenoRechargeInterval;
            trueno.maxStock = AC6MechStaticValues.truenoMaxCharges;
            trueno.rechargeStock = AC6MechStaticValues.truenoRechargeStock;
            trueno.shots = 2;
            trueno.launcherLayerLeft = "Trueno Launcher L";
            trueno.launcherLayerRight = "Trueno Launcher R";
            trueno.launcherClipLeft = AC6Names.Clip.TruenoPrefix(left);
            trueno.launcherClipRight = AC6Names.Clip.TruenoPrefix(right);
            trueno.launcherStartState = "RestToFire";
            trueno.launcherShotStates = new string[] { "Fire1", "Fire2" };
            trueno.launcherShotFrames = new int[] { AC6MechStaticValues.truenoFire1ShotFrame, AC6MechStaticValues.truenoFire2ShotFrame };
            // Unlike Songbird, Trueno plays a tail state after its shots, and that state also has
            // an entry in its fallback table.
            trueno.launcherTailStates = new string[] { "FireToRest" };
            trueno.launcherIdleState = "Rest";
            trueno.launcherFallbackSeconds = new Dictionary<string, float> {
                { "RestToFire", AC6MechStaticValues.truenoFallbackRestToFire },
                { "Fire1", AC6MechStaticValues.truenoFallbackFire1 },
                { "Fire2", AC6MechStaticValues.truenoFallbackFire2 },
                { "FireToRest", AC6MechStaticValues.truenoFallbackFireToRest }
            };
            // Trueno holds 0 seconds at ready, where Songbird holds 1 second.
            trueno.readyHoldSeconds = 0f;
            trueno.shotSounds = AC6MechStaticValues.truenoShotSounds;
            trueno.createVolley = () => new TruenoVolley();
            trueno.aiRange = AC6MechStaticValues.truenoAiRange;
            All.Add(trueno);
        }

        /// <summary>
        /// Name and description tokens come from the model id: an id X gives
        /// AC6_AC6MECH_WEAPON_X_NAME and AC6_AC6MECH_WEAPON_X_DESCRIPTION. Every weapon starts out
        /// needing and using 1 stock per activation, requiring a key press and firing through
        /// FireBackWeapon. Init only changes the other fields.
        /// </summary>
        private static BackWeaponDef Def(WeaponModel model, string skillName, string icon) {
            const string prefix = "AC6_AC6MECH_";
            return new BackWeaponDef {
                model = model,
                id = model.id,
                skillName = skillName,
                nameToken = prefix + "WEAPON_" + model.id + "_NAME",
                descriptionToken = prefix + "WEAPON_" + model.id + "_DESCRIPTION",
                iconName = icon,
                fireStateType = typeof(States.FireBackWeapon),
                meshLeft = model.LauncherMesh(WeaponHand.Left),
                meshRight = model.LauncherMesh(WeaponHand.Right),
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
            };
        }
    }
}
