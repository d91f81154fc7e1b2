/*
 * Describes one equippable weapon: tokens, icon, fire state, which hands may hold it, mesh names,
 * and stock and priority settings. ActivationStateMachine returns "Body" for any fullBody weapon
 * regardless of hand, "Weapon" for Right, and "Weapon3" for anything else, Both included.
 * MeshChild returns the right mesh name only for Right and the left one otherwise.
 */
using System;
using EntityStates;
using RoR2.Skills;
using AC6Mod.Survivors.AC6Mech.SkillStates;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech
{
    public class WeaponDef
    {
        public string id;
        public string skillBaseName; // "AC6MechWeapon{id}"
        public string nameToken;
        public string descriptionToken;
        public string iconName;
        public Type fireStateType;

        public WeaponHand hands;
        public bool fullBody;
        public string rightMeshChild;
        public string leftMeshChild;
        public float rechargeInterval;
        /// <summary>
        /// These test the same bits Gun uses to set mesh names, so a weapon built by Gun allows a
        /// hand exactly when it has that hand's mesh name.
        /// </summary>
        public bool AllowsRight { get { return (hands & WeaponHand.Right) != 0; } }
        public bool AllowsLeft { get { return (hands & WeaponHand.Left) != 0; } }
        public string ActivationStateMachine(WeaponHand hand)
        {
            if (fullBody)
                return "Body";

            if (hand == WeaponHand.Right)
                return "Weapon";

            return "Weapon3";
        }

        /// <summary>
        /// Any hand other than Right, including Both, gets leftMeshChild, which can be null for a
        /// right-only weapon.
        /// </summary>
        public string MeshChild(WeaponHand hand)
        {
            if (hand == WeaponHand.Right) return rightMeshChild;
            return leftMeshChild;
        }

        /// <summary>
        /// These defaults apply only when a WeaponDef is built without the helpers. Gun itself
        /// resets stockToConsume to 0.
        /// </summary>
        public int maxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool mustKeyPress = true;
        public bool isCombatSkill = true;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
    }
}
