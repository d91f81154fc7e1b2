/*
 * Registers a global stage-start handler that acts only on the scene cached as dampcavesimple.
 * There it moves and rotates the first matching legendary chest to a fixed position and yaw taken
 * from the static values.
 */
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech {
    public static class AC6StageTweaks {
        const string LegendaryChestToken = "GOLDCHEST_NAME"; // the legendary chest's display name token

        // Moves the Abyssal Depths legendary chest whenever a stage starts.
        public static void Init() {
            // Each call adds another handler, so calling Init twice would run the move twice per
            // stage.
            Stage.onStageStartGlobal += OnStageStart;
        }

        static void OnStageStart(Stage stage) {
            if (stage.sceneDef == null || stage.sceneDef.cachedName != "dampcavesimple") {
                return;
            }
            foreach (var chest in Object.FindObjectsOfType<PurchaseInteraction>()) {
                // A chest matches by display token or by a GoldChest name prefix. Only the first
                // match is moved; the early return also skips the not-found warning.
                if (chest.displayNameToken == LegendaryChestToken || chest.name.StartsWith("GoldChest")) {
                    chest.transform.SetPositionAndRotation(AC6MechStaticValues.abyssalChestPosition, Quaternion.Euler(0f, AC6MechStaticValues.abyssalChestYaw, 0f));
                    Log.Info("[AC6] moved the Abyssal Depths legendary chest.");
                    return;
                }
            }
            Log.Warning("[AC6] Abyssal Depths legendary chest not found - left in its vanilla spot.");
        }
    }
}
