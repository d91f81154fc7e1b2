/*
 * Moves the legendary chest on the dampcavesimple stage to a fixed position and yaw at each stage
 * start. Init subscribes the handler, which scans all PurchaseInteractions for the chest token or
 * a GoldChest name prefix.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace AC6Mod.Mech {
    /// <summary>Stage fixes: on Abyssal Depths the legendary chest is moved to a fixed
    /// spot when the stage starts.</summary>
    public static class AC6StageTweaks {
        public static void Init() {
            Stage.onStageStartGlobal += OnStageStart;
        }

        const string LegendaryChestToken = "GOLDCHEST_NAME";

        static void OnStageStart(Stage stage) {
            var sceneDef = stage.sceneDef;
            if (sceneDef == null || sceneDef.cachedName != "dampcavesimple") return;
            foreach (var purchase in Object.FindObjectsOfType<PurchaseInteraction>()) {
                if (purchase.displayNameToken != LegendaryChestToken && !purchase.name.StartsWith("GoldChest")) continue;
                purchase.transform.SetPositionAndRotation(AC6MechStaticValues.abyssalChestPosition, Quaternion.Euler(0f, AC6MechStaticValues.abyssalChestYaw, 0f));
                Log.Verbose("[AC6] moved the Abyssal Depths legendary chest.");
                // Stops after the first match, so only one chest is moved and the warning below
                // runs only when the loop found none.
                return;
            }
            Log.Warning("[AC6] Abyssal Depths legendary chest not found - left in its vanilla spot.");
        }
    }
}
