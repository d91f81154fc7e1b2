/*
 * Cross-checks the static weapon registries against one spawned model. Validate walks the arm and
 * back weapon lists, counts each mesh name the model's ChildLocator cannot resolve and each back
 * weapon without a volley factory, then logs one summary. The animator-layer pass is deferred:
 * Validate attaches the private AnimatorLayerCheck component, whose Start calls ValidateAnimator
 * and then removes the component. A static flag lets that layer pass run at most once per process,
 * so later models get only the mesh and volley pass.
 */
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech {
    /// <summary>
    /// Diagnostics-only startup check: reports any ChildLocator mesh name the weapon
    /// registries reference that the model lacks, any back weapon without a volley, and
    /// (once, on the first model with an Animator) any back-weapon animator layer missing
    /// from the model. It only logs; it changes nothing at runtime.
    /// </summary>
    public static class AC6MechWeaponValidator {
        /// <summary>
        /// Static, so once one ValidateAnimator run gets past its guard, every later call returns
        /// early; nothing in this class resets it.
        /// </summary>
        static bool animatorChecked;
        public static void Validate(Transform modelTransform) {
            // Both early returns skip every check, including attaching the animator checker.
            if (modelTransform == null) {
                Log.Warning("[AC6] weapon validation skipped: no model transform.");
                return;
            }
            var cl = modelTransform.GetComponent<ChildLocator>();
            if (cl == null) {
                Log.Warning("[AC6] weapon validation skipped: model has no ChildLocator.");
                return;
            }

            // Shared by both registry loops; only a total of zero produces the success log.
            int issues = 0;
            foreach (var w in AC6MechWeapons.All) {
                // Each side is checked only when the weapon allows it. A null or empty mesh name
                // on an allowed side counts as missing, because HasChild rejects it.
                if (w.AllowsRight && !HasChild(cl, w.rightMeshChild)) {
                    Log.Warning("[AC6] arm weapon '" + w.id + "': right mesh '" + w.rightMeshChild + "' not in ChildLocator.");
                    issues++;
                }
                if (w.AllowsLeft && !HasChild(cl, w.leftMeshChild)) {
                    Log.Warning("[AC6] arm weapon '" + w.id + "': left mesh '" + w.leftMeshChild + "' not in ChildLocator.");
                    issues++;
                }
            }
            foreach (var b in AC6MechBackWeapons.All) {
                // A null meshChildren array is not an issue, but a null or empty entry inside the
                // array is counted.
                if (b.meshChildren != null) {
                    foreach (var m in b.meshChildren) {
                        if (!HasChild(cl, m)) {
                            Log.Warning("[AC6] back weapon '" + b.id + "': mesh '" + m + "' not in ChildLocator.");
                            issues++;
                        }
                    }
                }
                if (b.createVolley == null) {
                    Log.Warning("[AC6] back weapon '" + b.id + "': no createVolley set (won't fire).");
                    issues++;
                }
            }

            if (issues == 0) {
                Log.Info("[AC6] weapon validation OK: " + AC6MechWeapons.All.Count + " arm + " +
                         AC6MechBackWeapons.All.Count + " back weapons wired.");
            } else {
                Log.Warning("[AC6] weapon validation: " + issues + " issue(s) above. Those parts degrade (mesh hidden / shot skipped) but the run stays playable.");
            }

            // Check the animator layers too - a registry/model layer mismatch would
            // otherwise be invisible (the fire just won't animate).
            if (modelTransform.GetComponent<Animator>() != null && modelTransform.GetComponent<AnimatorLayerCheck>() == null) {
                // The layer check cannot run here, so it is pushed to the component's Start. The
                // null check above stops a second Validate on the same model from adding a
                // duplicate before the first one runs.
                modelTransform.gameObject.AddComponent<AnimatorLayerCheck>();
            }
        }

        static void ValidateAnimator(Animator anim) {
            // The flag is set only after this guard, so a null Animator leaves the check open for
            // a later model.
            if (animatorChecked || anim == null) {
                return;
            }
            animatorChecked = true;
            int issues = 0;
            foreach (var b in AC6MechBackWeapons.All) {
                if (b.animLayerLeft != null && !HasLayer(anim, b.animLayerLeft)) {
                    Log.Warning("[AC6] back weapon '" + b.id + "': animator layer '" + b.animLayerLeft + "' missing."); issues++;
                }
                if (b.animLayerRight != null && !HasLayer(anim, b.animLayerRight)) {
                    Log.Warning("[AC6] back weapon '" + b.id + "': animator layer '" + b.animLayerRight + "' missing."); issues++;
                }
                // Launcher layers are checked only for weapons with a launcher chain. Unlike the
                // side layers above, a null launcher name is not skipped; HasLayer reports it as
                // missing.
                if (b.HasLauncherChain) {
                    if (!HasLayer(anim, b.launcherLayerLeft)) {
                        Log.Warning("[AC6] back weapon '" + b.id + "': launcher layer '" + b.launcherLayerLeft + "' missing (launcher won't animate; shots use fallback timing)."); issues++;
                    }
                    if (!HasLayer(anim, b.launcherLayerRight)) {
                        Log.Warning("[AC6] back weapon '" + b.id + "': launcher layer '" + b.launcherLayerRight + "' missing (launcher won't animate; shots use fallback timing)."); issues++;
                    }
                }
            }
            if (issues == 0) {
                Log.Info("[AC6] animator validation OK: all back-weapon layers present.");
            } else {
                Log.Warning("[AC6] animator validation: " + issues + " layer issue(s) above (those animations won't play; the run stays playable).");
            }
        }

        /// <summary>
        /// False for a null or empty name, otherwise true when FindChild resolves the name.
        /// </summary>
        static bool HasChild(ChildLocator cl, string name) =>
            !string.IsNullOrEmpty(name) && cl.FindChild(name) != null;

        /// <summary>
        /// GetLayerIndex returns -1 for a name the Animator does not have, so any negative index
        /// counts as missing.
        /// </summary>
        static bool HasLayer(Animator anim, string layer) =>
            !string.IsNullOrEmpty(layer) && anim.GetLayerIndex(layer) >= 0;

        // Runs the animator check once on Start, then removes itself.
        class AnimatorLayerCheck : MonoBehaviour {
            /// <summary>
            /// Destroy(this) removes only this checker component; the model and its Animator stay.
            /// </summary>
            void Start() {
                AC6MechWeaponValidator.ValidateAnimator(GetComponent<Animator>());
                Destroy(this);
            }
        }
    }
}
