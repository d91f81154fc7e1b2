/*
 * Builds the catalogue of equippable weapons. Init fills All once, using the Gun, MachineGun and
 * FullBodyMelee helpers, then overrides stock and recharge fields per weapon. bySkillDef lets a
 * SkillDef be traced back to its weapon and hand after callers register it. AllMeshChildren lists
 * every mesh name the weapons use.
 */
using System.Collections.Generic;
using EntityStates;
using AC6Mod.Survivors.AC6Mech.SkillStates;
using RoR2.Skills;

namespace AC6Mod.Survivors.AC6Mech
{
    public static class AC6MechWeapons
    {
        /// <summary>
        /// Entries appear in the order Init adds them.
        /// </summary>
        public static readonly List<WeaponDef> All = new List<WeaponDef>();
        /// <summary>
        /// The mapping stays empty until some caller invokes RegisterSkillDef.
        /// </summary>
        public static readonly Dictionary<SkillDef, (WeaponDef weapon, WeaponHand hand)> bySkillDef
            = new Dictionary<SkillDef, (WeaponDef, WeaponHand)>();

        /// <summary>
        /// A null def is ignored. Registering the same def again overwrites its weapon and hand.
        /// </summary>
        public static void RegisterSkillDef(SkillDef def, WeaponDef weapon, WeaponHand hand)
        {
            if (def != null)
                bySkillDef[def] = (weapon, hand);
        }

        /// <summary>
        /// Lazy iterator. A Both-handed weapon yields two names: "1520" yields "WeaponR_1520" then
        /// "WeaponL_1520". The right-only MachineGun "1820" yields just "WeaponR_1820".
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> AllMeshChildren()
        {
            foreach (var w in All)
            {
                if (!string.IsNullOrEmpty(w.rightMeshChild)) yield return w.rightMeshChild;
                if (!string.IsNullOrEmpty(w.leftMeshChild))  yield return w.leftMeshChild;
            }
        }


        /// <summary>
        /// p is the token prefix. The Count guard means a second call adds nothing instead of
        /// duplicating every weapon.
        /// </summary>
        public static void Init(string p)
        {
            if (All.Count > 0) return; // already initialized

            // Gun sets mesh names from the hand flags: Right alone gives only "WeaponR_<id>", Both
            // gives both names. It also leaves rechargeInterval at 0 and stockToConsume at 0
            // unless overridden afterwards.
            All.Add(MachineGun("1820", p+"PRIMARY_MG_NAME", p+"PRIMARY_MG_DESCRIPTION", WeaponHand.Right, typeof(FireMachineGun), "texPrimaryIcon"));
            // The pile bunker uses the Left hand and fullBody, so it activates on the "Body" state
            // machine with a 10 s cooldown.
            All.Add(FullBodyMelee("0010", p+"SPECIAL_PILEBUNKER_NAME", p+"SPECIAL_PILEBUNKER_DESCRIPTION", WeaponHand.Left, typeof(PileBunker), AC6MechStaticValues.pileBunkerCooldown, "texSpecialIcon"));
            var sweetSixteen = Gun("1520", p+"WEAPON_1520_NAME", p+"WEAPON_1520_DESCRIPTION", WeaponHand.Both, typeof(FireShotgun), "texPrimaryIcon");
            // Sweet Sixteen holds one shot that recharges every 3 s. Each activation needs and
            // spends that one stock.
            sweetSixteen.maxStock = 1;
            sweetSixteen.rechargeStock = 1;
            sweetSixteen.rechargeInterval = AC6MechStaticValues.sweetSixteenRechargeInterval;
            sweetSixteen.requiredStock = 1;
            sweetSixteen.stockToConsume = 1;
            All.Add(sweetSixteen);

            var curtis = Gun("1620", p+"WEAPON_1620_NAME", p+"WEAPON_1620_DESCRIPTION", WeaponHand.Both, typeof(FireCurtis), "texPrimaryIcon");
            curtis.maxStock = AC6MechStaticValues.curtisMaxCharges;
            curtis.rechargeStock = 1;
            curtis.rechargeInterval = AC6MechStaticValues.curtisRechargeInterval;
            curtis.requiredStock = 1;
            // Activation requires 1 stock but spends none, while up to 10 stock accumulate at 1
            // per second.
            curtis.stockToConsume = 0; // normal shot spends no stock.
            All.Add(curtis);

            var therapist = Gun("2130", p+"WEAPON_2130_NAME", p+"WEAPON_2130_DESCRIPTION", WeaponHand.Both, typeof(FireTherapist), "texPrimaryIcon");
            therapist.maxStock = AC6MechStaticValues.therapistMaxCharges;
            therapist.rechargeStock = 1;
            therapist.rechargeInterval = AC6MechStaticValues.therapistRechargeInterval;
            therapist.requiredStock = 1;
            therapist.stockToConsume = 1;
            All.Add(therapist);

            var hml = Gun("2210", p+"WEAPON_2210_NAME", p+"WEAPON_2210_DESCRIPTION", WeaponHand.Both, typeof(FireHML), "texPrimaryIcon");
            // HML holds one stock, recharging every 6 s.
            hml.maxStock = 1;
            hml.rechargeStock = 1;
            hml.rechargeInterval = AC6MechStaticValues.hmlRechargeInterval;
            hml.requiredStock = 1;
            hml.stockToConsume = 1;
            All.Add(hml);

            // Because FullBodyMelee sets fullBody, TaiYang runs on "Body" despite the Left hand
            // flag, with the 8 s recharge as its cooldown.
            All.Add(FullBodyMelee("0510", p+"WEAPON_0510_NAME", p+"WEAPON_0510_DESCRIPTION", WeaponHand.Left, typeof(FireTaiYang), AC6MechStaticValues.taiYangRechargeInterval, "texPrimaryIcon"));

        }

        // Convention helpers so the list above stays one-line per weapon.
        public static WeaponDef Gun(string id, string nameToken, string descToken,
            WeaponHand hands, System.Type fireState, string icon = "texPrimaryIcon")
            => new WeaponDef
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


        // Held primary: no key press required, no stock draw
        public static WeaponDef MachineGun(string id, string nameToken, string descToken,
            WeaponHand hands, System.Type fireState, string icon = "texPrimaryIcon")
        {
            // Same as Gun except it fires while held (mustKeyPress false) and requests only Any
            // priority.
            var d = Gun(id, nameToken, descToken, hands, fireState, icon);
            d.mustKeyPress = false;
            d.interruptPriority = InterruptPriority.Any;
            return d;
        }

        // Full-body weapon: uses stock, key press required.
        public static WeaponDef FullBodyMelee(string id, string nameToken, string descToken,
            WeaponHand hands, System.Type fireState, float cooldown = 10f,
            string icon = "texSpecialIcon")
        {
            // Starting from Gun, this marks the weapon fullBody, spends one stock per use, and
            // sets the cooldown as rechargeInterval. The cooldown defaults to 10 when omitted.
            var d = Gun(id, nameToken, descToken, hands, fireState, icon);
            d.fullBody = true;
            d.mustKeyPress = true;
            d.stockToConsume = 1;
            d.rechargeInterval = cooldown;
            return d;
        }
    }
}
