/*
 * Builds a SkinDef and its SkinDefParams from the given renderers while SkinDef.Awake is switched
 * off, then switches it back on. The SkinDef keeps no base skins, and every replacement and
 * activation list is empty, so the skin changes only icon, unlock, root and renderer infos.
 * SkinDefAwakeNoOp is a handler with an empty body that, once hooked, stands in for Awake.
 */
using System;
using RoR2;
using UnityEngine;

namespace AC6Mod.Core
{
    // Skins are built with SkinDef.Awake suppressed and with empty replacement lists, so every skin here sets NO
    // meshReplacements.
    internal static class Skins
    {
        internal static SkinDef CreateSkinDef(
            string skinName, string nameToken, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root, UnlockableDef unlockableDef = null)
        {
            // The flag has to be raised before the first CreateInstance, because Unity runs Awake
            // on a ScriptableObject during CreateInstance.
            Hooks.SetSkinDefAwakeSkipped(true);
            try
            {
                SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
                skinDef.baseSkins = Array.Empty<SkinDef>();
                skinDef.icon = skinIcon;
                skinDef.unlockableDef = unlockableDef;
                skinDef.rootObject = root;
                SkinDefParams skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
                skinDefParams.name = skinName + "_Params";
                // Cloning gives the params their own array, so later edits to the caller's
                // defaults don't change this skin.
                skinDefParams.rendererInfos = (CharacterModel.RendererInfo[])defaultRendererInfos.Clone();
                skinDefParams.gameObjectActivations = Array.Empty<SkinDefParams.GameObjectActivation>();
                skinDefParams.meshReplacements = Array.Empty<SkinDefParams.MeshReplacement>();
                skinDefParams.projectileGhostReplacements = Array.Empty<SkinDefParams.ProjectileGhostReplacement>();
                skinDefParams.minionSkinReplacements = Array.Empty<SkinDefParams.MinionSkinReplacement>();
                skinDef.skinDefParams = skinDefParams;
                skinDef.nameToken = nameToken;
                skinDef.name = skinName;
                return skinDef;
            }
            finally
            {
                // Putting this in finally lowers the flag even when a step above throws, so later
                // SkinDefs don't keep skipping Awake.
                Hooks.SetSkinDefAwakeSkipped(false);
            }
        }

        // Hook handler that skips SkinDef.Awake.
        internal static void SkinDefAwakeNoOp(Action<SkinDef> orig, SkinDef self) { }
    }
}
