/*
 * Each LateUpdate picks a tint for the model's paint slots, then applies it or removes it. The
 * tint comes from the body's player when a body exists; otherwise it comes from the selection
 * mannequin's network user. That user's loadout is copied into a reused Loadout only after a user
 * change or a global loadout-changed event for that user. A tint applies only when the skin index
 * passes AC6MechPaint.IsCustomSkin; otherwise any earlier tint is cleared. Slots are found once in
 * Awake, so renderers or materials added later are never tinted.
 */
using System.Collections.Generic;
using AC6Mod.Core;
using RoR2;
using RoR2.SurvivorMannequins;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech
{
    // Recolors a mech model to match its player's paint: per renderer, a MaterialPropertyBlock
    // tints only the 'matFLAT_TAN' material's _Color, so shared untinted meshes stay untinted.
    public class MechPaintController : MonoBehaviour
    {
        /// <summary>
        /// Renderer and material-index pairs found in Awake whose shared material name starts with
        /// the tan prefix and that have _Color.
        /// </summary>
        private readonly List<Slot> slots = new List<Slot>();
        // Reused across frames for the mannequin path (avoids a heap alloc in LateUpdate).
        private readonly Loadout netLoadout = new Loadout();
        /// <summary>
        /// Starts true, so the first mannequin read copies the loadout.
        /// </summary>
        private bool netLoadoutDirty = true;
        /// <summary>
        /// Static and resolved lazily, so every instance shares one lookup made the first time a
        /// mannequin needs it.
        /// </summary>
        private static BodyIndex bodyIndex = BodyIndex.None;

        private struct Slot
        {
            public Renderer renderer;
            public int index;
        }

        private MaterialPropertyBlock block;
        private CharacterModel characterModel;
        private int colorId;
        /// <summary>
        /// applied and appliedColor let Apply skip rewriting blocks for an unchanged color, and let
        /// Clear skip work when nothing is tinted.
        /// </summary>
        private bool applied;
        private Color appliedColor;
        /// <summary>
        /// Static, so the missing-slot warning logs at most once across all instances.
        /// </summary>
        private static bool warnedMissing;
        /// <summary>
        /// The sync lookup below reruns only when the paint user differs from this cached user.
        /// </summary>
        private NetworkUser syncUser;
        private MechPaintSync sync;

        private void OnEnable()
        {
            NetworkUser.onLoadoutChangedGlobal += OnLoadoutChangedGlobal;
        }

        private void OnDisable()
        {
            NetworkUser.onLoadoutChangedGlobal -= OnLoadoutChangedGlobal;
        }

        private void OnLoadoutChangedGlobal(NetworkUser user)
        {
            // Only the user the mannequin path currently follows marks the cached loadout stale;
            // other users' changes are ignored.
            if (user != null && user == lastUser)
                netLoadoutDirty = true;
        }

        /// <summary>
        /// Network user whose loadout netLoadout mirrors; only the mannequin path sets it.
        /// </summary>
        private NetworkUser lastUser;

        private void Awake()
        {
            characterModel = GetComponent<CharacterModel>();
            block = new MaterialPropertyBlock();
            colorId = Shader.PropertyToID("_Color");
            FindSlots();
        }

        private void FindSlots()
        {
            string tanPrefix = "matFLAT_TAN";
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                // Only mesh and skinned mesh renderers are tinted; any other renderer type is
                // skipped.
                if (!(renderer is SkinnedMeshRenderer) && !(renderer is MeshRenderer))
                    continue;
                if (System.Array.IndexOf(AC6Names.Model.PaintExcludedRenderers, renderer.name) >= 0)
                    continue;
                Material[] mats = renderer.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    // i is kept as the material index for the per-material property block in Apply
                    // and Clear.
                    if (mats[i] == null || !mats[i].name.StartsWith(tanPrefix) || !mats[i].HasProperty(colorId))
                        continue;
                    slots.Add(new Slot { renderer = renderer, index = i });
                }
            }
            if (slots.Count == 0 && !warnedMissing)
            {
                warnedMissing = true;
                Log.Warning("[AC6] Custom Paint: no '" + tanPrefix + "' material slot with _Color found on " + name + " - mech stays untinted.");
            }
        }

        private void LateUpdate()
        {
            // With no slots there is nothing to tint or clear.
            if (slots.Count == 0)
                return;

            if (TryGetTarget(out Color color))
                Apply(color);
            else
                Clear();
        }

        private bool TryGetTarget(out Color color)
        {
            color = default;
            NetworkUser paintUser;
            uint skinIndex;

            CharacterBody body = characterModel != null ? characterModel.body : null;
            if (body != null)
            {
                skinIndex = body.skinIndex;
                CharacterMaster master = body.master;
                paintUser = master && master.playerCharacterMasterController ? master.playerCharacterMasterController.networkUser : null;
            }
            else
            {
                // Selection mannequin: no body, so follow the slot's NetworkUser loadout instead.
                SurvivorMannequinSlotController mannequin = GetComponentInParent<SurvivorMannequinSlotController>();
                paintUser = mannequin != null ? mannequin.networkUser : null;
                if (paintUser == null || paintUser.networkLoadout == null)
                    return false;

                // A different user makes the cached copy stale even when no loadout event fired.
                if (paintUser != lastUser)
                {
                    lastUser = paintUser;
                    netLoadoutDirty = true;
                }
                if (netLoadoutDirty)
                {
                    paintUser.networkLoadout.CopyLoadout(netLoadout);
                    netLoadoutDirty = false;
                }

                // If FindBodyIndex returns None, bodyIndex stays None and the lookup repeats on
                // the next frame.
                if (bodyIndex == BodyIndex.None)
                    bodyIndex = BodyCatalog.FindBodyIndex(MechSetup.BodyName);
                skinIndex = netLoadout.bodyLoadoutManager.GetSkinIndex(bodyIndex);
            }

            // A non-custom skin makes LateUpdate call Clear, which removes any earlier tint.
            if (!AC6MechPaint.IsCustomSkin(skinIndex))
                return false;

            if (paintUser != syncUser)
            {
                syncUser = paintUser;
                // The local player gets a null sync, so ColorFor receives no sync component for
                // them.
                sync = paintUser != null && !paintUser.isLocalPlayer ? paintUser.GetComponent<MechPaintSync>() : null;
            }
            color = AC6MechPaint.ColorFor(paintUser, sync);
            return true;
        }

        private void Apply(Color c)
        {
            // Example: the same color on two frames in a row writes the blocks only on the first
            // frame.
            if (applied && c == appliedColor)
                return;
            foreach (Slot s in slots)
            {
                if (s.renderer == null)
                    continue;
                // Reading the renderer's current block first keeps other properties already set on
                // that material slot.
                s.renderer.GetPropertyBlock(block, s.index);
                block.SetColor(colorId, c);
                s.renderer.SetPropertyBlock(block, s.index);
            }
            applied = true;
            appliedColor = c;
        }

        private void Clear()
        {
            if (!applied)
                return;
            // The emptied block holds no overrides, so setting it drops the _Color tint from each
            // slot.
            block.Clear();
            foreach (Slot s in slots)
            {
                if (s.renderer != null)
                    s.renderer.SetPropertyBlock(block, s.index);
            }
            applied = false;
        }
    }
}
