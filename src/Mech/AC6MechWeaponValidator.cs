using System.Collections.Generic;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Build sanity check for the mech's weapons. Logs every mismatch between the weapon
    /// catalogs, the declared model names and the built model: a weapon the model name lists
    /// do not know, a back weapon that cannot fire, a missile launcher without lock support, a
    /// declared name missing from the ChildLocator. Nothing is fixed automatically: the run
    /// stays playable, the affected parts degrade.
    /// </summary>
    public static class AC6MechWeaponValidator
    {
        /// <summary>
        /// Static, so the animator check runs once per game session, not per model, unless forced.
        /// </summary>
        private static bool animatorChecked = false;
        /// <summary>
        /// Checks every weapon against the built model. Returns the number of warnings
        /// logged, -1 when there was nothing to check (no model built yet).
        /// </summary>
        public static int Validate(Transform modelTransform, bool attachAnimatorCheck = true)
        {
            if (modelTransform == null)
            {
                Log.Warning("[AC6] weapon validation skipped: no model transform.");
                return -1;
            }
            ChildLocator locator = modelTransform.GetComponent<ChildLocator>();
            if (locator == null)
            {
                Log.Warning("[AC6] weapon validation skipped: model has no ChildLocator.");
                return -1;
            }
            int warnings = 0;

            // Ids are collected into sets so each weapon lookup below is constant time; duplicate
            // ids collapse.
            HashSet<string> handIds = new HashSet<string>();
            foreach (WeaponModel hand in AC6Names.Weapons.Hand)
            {
                handIds.Add(hand.id);
            }
            HashSet<string> backIds = new HashSet<string>();
            foreach (WeaponModel back in AC6Names.Weapons.Back)
            {
                backIds.Add(back.id);
            }
            foreach (WeaponDef def in AC6MechWeapons.All)
            {
                // an arm weapon missing from AC6Names.Weapons.Hand: the prefab builder won't expect its meshes
                if (!handIds.Contains(def.id))
                {
                    Log.Warning($"[AC6] arm weapon '{def.id}': not in AC6Names.Weapons.Hand (the prefab builder won't expect its meshes).");
                    warnings++;
                }
                if (def.isMissileLauncher)
                {
                    warnings += ValidateMissile("arm weapon", def.id, def.missileLockTargets, def.fireStateType);
                }
            }
            foreach (BackWeaponDef def in AC6MechBackWeapons.All)
            {
                // a back weapon missing from AC6Names.Weapons.Back: its launchers are never hidden / shown
                if (!backIds.Contains(def.id))
                {
                    Log.Warning($"[AC6] back weapon '{def.id}': not in AC6Names.Weapons.Back (the prefab builder won't hide / show its launchers).");
                    warnings++;
                }
                if (def.createVolley == null)
                {
                    Log.Warning($"[AC6] back weapon '{def.id}': no createVolley set (won't fire).");
                    warnings++;
                }
                if (def.isMissileLauncher)
                {
                    warnings += ValidateMissile("back weapon", def.id, def.missileLockTargets, def.fireStateType);
                }
            }
            // checkedNames counts distinct names only, for the summary log.
            warnings += ValidateChildLocator(locator, out int checkedNames);
            if (warnings == 0)
            {
                Log.Info($"[AC6] weapon validation OK: {AC6MechWeapons.All.Count} arm + {AC6MechBackWeapons.All.Count} back weapons wired, {checkedNames} model names found.");
            }
            else
            {
                Log.Warning($"[AC6] weapon validation: {warnings} issue(s) above. Those parts degrade (mesh hidden / shot from the body / effect skipped) but the run stays playable.");
            }
            // The component is added at most once, and only when the model has an Animator to
            // check.
            if (attachAnimatorCheck && modelTransform.GetComponent<Animator>() != null && modelTransform.GetComponent<AnimatorCheck>() == null)
            {
                // the one-shot check runs from Start, once the Animator is set up, then removes itself
                modelTransform.gameObject.AddComponent<AnimatorCheck>();
            }
            return warnings;
        }

        /// <summary>
        /// Every name declared by AC6Names.ChildLocatorNames must resolve in the built ChildLocator.
        /// Each distinct name is checked once.
        /// </summary>
        private static int ValidateChildLocator(ChildLocator locator, out int checkedNames)
        {
            int warnings = 0;
            checkedNames = 0;
            HashSet<string> seen = new HashSet<string>();
            foreach (string name in AC6Names.ChildLocatorNames())
            {
                if (!seen.Add(name))
                {
                    continue; // already checked
                }
                checkedNames++;
                if (locator.FindChild(name) == null)
                {
                    Log.Warning($"[AC6] model: '{name}' not in the ChildLocator (rebuild the prefab + bundle, or check the Blender name).");
                    warnings++;
                }
            }
            return warnings;
        }

        /// <summary>
        /// The animation end of the declarations: the Animator must carry every declared
        /// layer (with its states), every declared parameter and every clip the fires time
        /// against; the PileBunker clip must have the declared frame count and the camera
        /// tracks must validate. Runs once unless forced.
        /// </summary>
        public static int ValidateAnimator(Animator anim, bool force = false)
        {
            // Parsed as (animatorChecked && !force) || anim == null: a null Animator always
            // returns -1, even when forced.
            if (animatorChecked && !force || anim == null)
            {
                return -1;
            }
            // Marked checked before validating, so a failed run is not repeated either.
            animatorChecked = true;

            int warnings = 0;
            int layersChecked = 0;
            int statesChecked = 0;
            foreach (AC6Names.LayerStates layer in AC6Names.AnimatorLayers)
            {
                // GetLayerIndex returns -1 for an unknown layer; its states are then skipped, not
                // counted as missing.
                int index = anim.GetLayerIndex(layer.layer);
                if (index < 0)
                {
                    Log.Warning($"[AC6] animator: layer '{layer.layer}' missing (its animations won't play).");
                    warnings++;
                    continue;
                }
                layersChecked++;
                foreach (string state in layer.states)
                {
                    if (anim.HasState(index, Animator.StringToHash(state)))
                    {
                        statesChecked++;
                    }
                    else
                    {
                        Log.Warning($"[AC6] animator: state '{state}' missing on layer '{layer.layer}'.");
                        warnings++;
                    }
                }
            }
            HashSet<string> haveParams = new HashSet<string>();
            foreach (AnimatorControllerParameter p in anim.parameters)
            {
                haveParams.Add(p.name);
            }
            foreach (string param in AC6Names.AnimatorParams)
            {
                if (!haveParams.Contains(param))
                {
                    Log.Warning($"[AC6] animator: parameter '{param}' missing.");
                    warnings++;
                }
            }
            int clipsChecked = 0;
            foreach (string clip in AC6Names.TimedClips())
            {
                if (MechAnim.HasClip(anim, clip))
                {
                    clipsChecked++;
                }
                else
                {
                    Log.Warning($"[AC6] animator: clip '{clip}' missing (that timing falls back to a StaticValues default).");
                    warnings++;
                }
            }
            // a PileBunker clip with another frame count would not throw: the hit and VFX frames
            // would just be off
            float bunkerLength = MechAnim.ClipLength(anim, "PileBunker", 0f);
            // For example a clip of 2 seconds gives 2 * 30 + 1 = 61 frames.
            float bunkerFrames = bunkerLength * AC6Names.ClipFps + 1f; // 30 fps, both end frames counted
            // A zero length means no clip, which the clip loop has already reported; the 0.5
            // tolerance absorbs float rounding.
            if (bunkerLength > 0f && Mathf.Abs(bunkerFrames - AC6Names.PileBunkerClipFrames) > 0.5f)
            {
                Log.Warning($"[AC6] animator: the PileBunker clip has {bunkerFrames:0.#} frames, AC6Names.PileBunkerClipFrames says {AC6Names.PileBunkerClipFrames} (its hit / VFX frames would be off).");
                warnings++;
            }
            // the keyed camera tracks validate themselves
            int tracksChecked = 0;
            foreach (CameraTrack track in CameraTracks.All)
            {
                int w = track.Validate(anim, true);
                // Only tracks with no warnings count toward the OK total; all warnings still add
                // up.
                if (w == 0)
                {
                    tracksChecked++;
                }
                warnings += w;
            }
            if (warnings == 0)
            {
                Log.Info($"[AC6] animator validation OK: {layersChecked} layers, {statesChecked} states, {AC6Names.AnimatorParams.Length} parameters and {clipsChecked} clips present, camera tracks OK: {tracksChecked}.");
            }
            else
            {
                Log.Warning($"[AC6] animator validation: {warnings} issue(s) above (those animations or timings degrade; the run stays playable).");
            }
            return warnings;
        }
        private static int ValidateMissile(string kind, string id, int lockTargets, System.Type fireState)
        {
            int warnings = 0;
            if (lockTargets < 1)
            {
                Log.Warning($"[AC6] {kind} '{id}': missile launcher with missileLockTargets < 1 (no dots; locks 1 target).");
                warnings++;
            }
            // A null fire state is reported as not implementing the interface.
            if (fireState == null || !typeof(IMissileTargetReceiver).IsAssignableFrom(fireState))
            {
                Log.Warning($"[AC6] {kind} '{id}': missile launcher fire state '{(fireState != null ? fireState.Name : "null")}' doesn't implement IMissileTargetReceiver (fires without the aimed lock).");
                warnings++;
            }
            return warnings;
        }

        private class AnimatorCheck : MonoBehaviour
        {
            /// <summary>
            /// Start runs after the Animator is initialised, so its layers and parameters can be
            /// queried; removing the component keeps the check one-shot.
            /// </summary>
            private void Start()
            {
                AC6MechWeaponValidator.ValidateAnimator(GetComponent<Animator>());
                Destroy(this);
            }
        }
    }
}
