/*
 * Turns the mech's prefabs and settings into game definitions (survivor, buff, unlockable,
 * effect), or passes prefabs and state types through unchanged, and appends each one to a static
 * list in ContentPacks. Nothing reaches the game here. The lists are only read when ContentPacks
 * builds its pack, so every call has to come before that load.
 */
using System;
using RoR2;
using UnityEngine;

namespace AC6Mod.Core
{
    /// <summary>
    /// Builds the game's definitions for the mech's content and adds them to ContentPacks.
    /// </summary>
    internal static class Content
    {
        /// <summary>
        /// cachedName drops every "Body" in the prefab name, so "MechBody" gives "Mech". The tokens
        /// are tokenPrefix with a suffix appended as is, so a prefix of "P_" gives "P_NAME" and
        /// "P_OUTRO_FAILURE".
        /// </summary>
        internal static void CreateSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = charColor;
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            survivorDef.displayNameToken = tokenPrefix + "NAME";
            survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;
            ContentPacks.survivorDefs.Add(survivorDef);
        }

        internal static void AddCharacterBodyPrefab(GameObject bodyPrefab)
        {
            ContentPacks.bodyPrefabs.Add(bodyPrefab);
        }

        internal static void AddMasterPrefab(GameObject masterPrefab)
        {
            ContentPacks.masterPrefabs.Add(masterPrefab);
        }

        internal static void AddProjectilePrefab(GameObject projectilePrefab)
        {
            ContentPacks.projectilePrefabs.Add(projectilePrefab);
        }

        /// <summary>
        /// Takes a Type, not an instance. A state class that a skill activates is listed here so
        /// that it goes into the pack's entityStateTypes.
        /// </summary>
        internal static void AddEntityState(Type entityState)
        {
            ContentPacks.entityStates.Add(entityState);
        }

        internal static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            ContentPacks.buffDefs.Add(buffDef);
            // The def is returned as well as listed, so the caller holds the same instance the
            // pack will carry.
            return buffDef;
        }

        internal static UnlockableDef CreateAndAddUnlockableDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;
            // cachedName is the identifier the unlockable is known by. The returned def is what
            // CreateSurvivor or AddSkillToFamily takes as unlockableDef.
            ContentPacks.unlockableDefs.Add(unlockableDef);
            return unlockableDef;
        }

        internal static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);
            ContentPacks.effectDefs.Add(effectDef);
            return effectDef;
        }
    }
}
