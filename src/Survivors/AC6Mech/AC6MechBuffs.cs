/*
 * Registers the armor buff, using the HiddenInvincibility buff's icon, and lets server code add or
 * remove it from a body. Init must run first, since armorBuff is null until then.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Survivors.AC6Mech
{
    public static class AC6MechBuffs
    {
        // armor from body
        public static BuffDef armorBuff;

        public static void Init(AssetBundle assetBundle)
        {
            armorBuff = AC6Mod.Modules.Content.CreateAndAddBuff("AC6MechArmorBuff",
                LegacyResourcesAPI.Load<BuffDef>("BuffDefs/HiddenInvincibility").iconSprite,
                Color.white,
                false,
                false);
        }

        // Adds or removes the windup armor buff (server only).
        public static void SetWindupArmor(CharacterBody body, bool on)
        {
            // Clients and missing bodies return untouched.
            if (!NetworkServer.active || !body) return;
            var has = body.HasBuff(armorBuff);
            // Checking first means repeated calls with the same flag add or remove nothing more.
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
