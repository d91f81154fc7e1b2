using EntityStates;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using AC6Mod.Survivors.AC6Mech.SkillStates;

namespace AC6Mod.Survivors.AC6Mech
{
    /// <summary>
    /// Describes one equippable weapon: its skill tokens, the hands it may be held in, its mesh
    /// children, and the stock rules that are copied onto its SkillDef.
    /// </summary>
    public class WeaponDef
    {
        public string id;
        public string skillBaseName;
        public string nameToken;
        public string descriptionToken;
        public string iconName;
        /// <summary>
        /// Full-body weapons always run on the Body state machine; otherwise the right hand uses
        /// Weapon and the left hand uses Weapon3.
        /// </summary>
        public string ActivationStateMachine(WeaponHand hand) => fullBody ? "Body" : (hand == WeaponHand.Right ? "Weapon" : "Weapon3");
        public System.Type fireStateType;
        public WeaponHand hands;
        /// <summary>
        /// hands is a flag set, so Both passes both of these checks.
        /// </summary>
        public bool AllowsRight => (hands & WeaponHand.Right) != 0;
        public bool AllowsLeft => (hands & WeaponHand.Left) != 0;
        public bool fullBody;
        public string rightMeshChild;
        public string leftMeshChild;
        public string MeshChild(WeaponHand hand) => hand == WeaponHand.Right ? rightMeshChild : leftMeshChild;
        public int maxStock = 1;
        public int rechargeStock = 1;
        public float rechargeInterval = 0f;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool mustKeyPress = true;
        public bool isCombatSkill = true;
        public EntityStates.InterruptPriority interruptPriority = InterruptPriority.Skill;
    }
    public static class AC6MechWeapons
    {
        public static readonly List<WeaponDef> All = new List<WeaponDef>();
        /// <summary>
        /// Reverse lookup from a built SkillDef to the weapon and hand it was built for;
        /// registering the same def again replaces the old entry.
        /// </summary>
        public static readonly Dictionary<SkillDef, (WeaponDef weapon, WeaponHand hand)> bySkillDef
            = new Dictionary<SkillDef, (WeaponDef, WeaponHand)>();
        public static void RegisterSkillDef(SkillDef def, WeaponDef weapon, WeaponHand hand)
        {
            if (def == null) return;
            bySkillDef[def] = (weapon, hand);
        }

        /// <summary>
        /// Yields each weapon's non-empty mesh child names, covering every weapon model the body
        /// can show.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> AllMeshChildren()
        {
            foreach (var w in All)
            {
                if (!string.IsNullOrEmpty(w.rightMeshChild)) yield return w.rightMeshChild;
                if (!string.IsNullOrEmpty(w.leftMeshChild)) yield return w.leftMeshChild;
            }
        }
        public static void Init(string p)
        {
            // Guard so a second call does not add the catalogue twice; the prefix p is only read
            // on the first call.
            if (All.Count > 0) return;

            // 1820
            All.Add(MachineGun("1820", p + "PRIMARY_MG_NAME", p + "PRIMARY_MG_DESCRIPTION", WeaponHand.Right, typeof(FireMachineGun), "texPrimaryIcon"));
            All.Add(FullBodyMelee("0010", p + "SPECIAL_PILEBUNKER_NAME", p + "SPECIAL_PILEBUNKER_DESCRIPTION", WeaponHand.Left, typeof(PileBunker), 10f, "texSpecialIcon"));

            // 1520
            var w1520 = Gun("1520", p + "WEAPON_1520_NAME", p + "WEAPON_1520_DESCRIPTION", WeaponHand.Both, typeof(FireShotgun)); 
            // Stock is set after Gun() because Gun sets stockToConsume to 0; without this line the
            // weapon would fire without spending stock.
            w1520.maxStock = 1; w1520.rechargeStock = 1; w1520.rechargeInterval = 2f; w1520.requiredStock = 1; w1520.stockToConsume = 1; All.Add(w1520);

            // 1620 charges over time then fires
            var w1620 = Gun("1620", p + "WEAPON_1620_NAME", p + "WEAPON_1620_DESCRIPTION", WeaponHand.Both, typeof(FireCurtis)); 
            // stockToConsume stays 0 so activating does not spend charges; FireCurtis spends them
            // itself, 1 for a normal shot and 6 for a charged one.
            w1620.maxStock = 10; w1620.rechargeStock = 1; w1620.rechargeInterval = 0.75f; w1620.requiredStock = 1; w1620.stockToConsume = 0; All.Add(w1620);

            // 2130
            var w2130 = Gun("2130", p + "WEAPON_2130_NAME", p + "WEAPON_2130_DESCRIPTION", WeaponHand.Both, typeof(FireTherapist));
            w2130.maxStock = 2; w2130.rechargeStock = 1; w2130.rechargeInterval = 2.0f; w2130.requiredStock = 1; w2130.stockToConsume = 1; All.Add(w2130);

            // 2210 
            var w2210 = Gun("2210", p + "WEAPON_2210_NAME", p + "WEAPON_2210_DESCRIPTION", WeaponHand.Both, typeof(FireHML), "texPrimaryIcon");
            w2210.maxStock = 1; w2210.rechargeStock = 1; w2210.rechargeInterval = 3f; w2210.requiredStock = 1; w2210.stockToConsume = 1; All.Add(w2210);
            // 0510 
            All.Add(FullBodyMelee("0510", p + "WEAPON_0510_NAME", p + "WEAPON_0510_DESCRIPTION", WeaponHand.Left, typeof(FireTaiYang), 4f, "texPrimaryIcon"));
        }

        public static WeaponDef Gun(string id, string nameToken, string descToken, WeaponHand hands,
                                    System.Type fireState, string icon = "texPrimaryIcon")
        {
            return new WeaponDef
            {
                id = id,
                skillBaseName = "AC6MechWeapon" + id,
                nameToken = nameToken,
                descriptionToken = descToken,
                iconName = icon,
                fireStateType = fireState,
                hands = hands,
                rightMeshChild = (hands & WeaponHand.Right) != 0 ? "WeaponR_" + id : null,
                leftMeshChild = (hands & WeaponHand.Left) != 0 ? "WeaponL_" + id : null,
                rechargeInterval = 0f,
                stockToConsume = 0,
                mustKeyPress = true,
                interruptPriority = InterruptPriority.Skill,
            };
        }

        // automatic fire: hold to keep firing
        public static WeaponDef MachineGun(string id, string nameToken, string descToken, WeaponHand hands,
                                           System.Type fireState, string icon = "texPrimaryIcon")
        {
            var w = Gun(id, nameToken, descToken, hands, fireState, icon);
            w.mustKeyPress = false;
            // Priority Any, so holding the fire button keeps the skill active while other actions
            // can still take over.
            w.interruptPriority = InterruptPriority.Any;
            return w;
        }

        // heavy melee: occupies the whole body, one press, long cooldown recharge
        public static WeaponDef FullBodyMelee(string id, string nameToken, string descToken, WeaponHand hands,
                                              System.Type fireState, float cooldown = 10f, string icon = "texSpecialIcon")
        {
            var w = Gun(id, nameToken, descToken, hands, fireState, icon);
            w.fullBody = true;
            w.mustKeyPress = true;
            // One use, then it waits out the full cooldown before it can be used again.
            w.stockToConsume = 1;
            w.rechargeInterval = cooldown;
            return w;
        }
    }
}
