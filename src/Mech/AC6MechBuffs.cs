/*
 * Registers one armor buff and adds or removes it on a character body from the server to grant
 * wind-up invulnerability; Init must run before SetWindupArmor.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using AC6Mod.Core;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Buff-based effect flags (server side) the character body reads for invulnerability.
    /// </summary>
    public static class AC6MechBuffs
    {
        public static BuffDef armorBuff;

        public static void Init()
        {
            armorBuff = Content.CreateAndAddBuff("AC6MechArmorBuff", VanillaRefs.HiddenInvincibilityIcon, UnityEngine.Color.white, false, false);
        }

        /// <summary>Grant / remove the wind-up invulnerability.</summary>
        public static void SetWindupArmor(CharacterBody body, bool on)
        {
            // Buffs change only on the server, and a null or destroyed body is ignored.
            if (!NetworkServer.active || !body)
            {
                return;
            }
            // Checking first keeps this method from stacking the buff or removing a missing one.
            bool has = body.HasBuff(armorBuff);
            if (on && !has)
            {
                body.AddBuff(armorBuff);
            }
            else if (!on && has)
            {
                body.RemoveBuff(armorBuff);
            }
        }
    }
}
