/*
 * Loads the stock game assets and tuning values the mod's modules share into static fields.
 * ResolveSetup loads the legacy-resource set and ResolveLate loads Addressables, an entity-state
 * configuration field and static fields read by reflection. Every lookup goes through a Group that
 * counts attempts and records the labels of misses, and Summary builds a status line from both
 * groups. ResolveLate falls back to TracerGoldGat, so ResolveSetup has to run first for that
 * fallback to be non-null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HG.GeneralSerializer;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace AC6Mod.Core
{
    // Single source for the vanilla assets the modules use, resolved once and shared by reference. Two phases:
    // legacy resources at setup, then Addressables and stock entity-state fields later.
    internal static class VanillaRefs
    {
        // --- phase one ---
        internal static GameObject CommandoBody;
        internal static GameObject CommandoMonsterMaster;
        internal static GameObject StandardCrosshair;
        internal static GameObject FootstepDust;
        internal static Shader HGStandard;
        internal static GameObject CommandoGrenadeProjectile;
        internal static GameObject MissileProjectile;
        internal static BuffDef HiddenInvincibility;
        internal static Sprite HiddenInvincibilityIcon;
        internal static GameObject TracerGoldGat;
        /// <summary>
        /// Reset first, so calling this again recounts from zero instead of adding to the old
        /// totals.
        /// </summary>
        internal static void ResolveSetup()
        {
            setup.Reset();
            CommandoBody = Legacy<GameObject>(setup, "Prefabs/CharacterBodies/CommandoBody");
            CommandoMonsterMaster = Legacy<GameObject>(setup, "Prefabs/CharacterMasters/CommandoMonsterMaster");
            StandardCrosshair = Legacy<GameObject>(setup, "Prefabs/Crosshair/StandardCrosshair");
            FootstepDust = Legacy<GameObject>(setup, "Prefabs/GenericFootstepDust");
            HGStandard = Legacy<Shader>(setup, "Shaders/Deferred/HGStandard");
            CommandoGrenadeProjectile = Legacy<GameObject>(setup, "Prefabs/Projectiles/CommandoGrenadeProjectile");
            MissileProjectile = Legacy<GameObject>(setup, "Prefabs/Projectiles/MissileProjectile");
            HiddenInvincibility = Legacy<BuffDef>(setup, "BuffDefs/HiddenInvincibility");
            // The icon is taken from the buff and isn't tracked separately. A missing buff gives a
            // null icon, and only the buff is listed as missing.
            HiddenInvincibilityIcon = HiddenInvincibility != null ? HiddenInvincibility.iconSprite : null;
            TracerGoldGat = Legacy<GameObject>(setup, "Prefabs/Effects/Tracers/TracerGoldGat");
        }

        // --- phase two ---
        internal static GameObject PistolMuzzleFlash;
        internal static GameObject PistolHitEffect;
        internal static GameObject RebarTracer;
        internal static GameObject RebarImpact;
        internal static GameObject RebarMuzzleFlash;

        // Mega nova charge and burst effects.
        internal static GameObject NovaChargeEffect;
        internal static GameObject NovaAreaIndicator;
        internal static GameObject NovaBurstEffect;
        internal static GameObject NovaImpactEffect;

        // Charge values read off ChargeMegaNova; the defaults stand in when a field is missing.
        internal static string NovaChargeSound = "Play_vagrant_R_charge";
        internal static float NovaRadius = 80f;
        internal static float NovaChargeDuration = 3f;

        // Burst values read off FireMegaNova.
        internal static string NovaBurstSound = "Play_vagrant_R_explode";
        internal static float NovaForce = 4000f;

        /// <summary>
        /// Stays false until ResolveLate finishes, and Summary uses it to flag the late values as
        /// not loaded.
        /// </summary>
        private static bool lateResolved;

        /// <summary>
        /// The pistol effects are read before the rebar fallbacks that may copy them.
        /// </summary>
        internal static void ResolveLate()
        {
            late.Reset();
            PistolMuzzleFlash = StatePrefab(late, "EntityStates.Commando.CommandoWeapon.FirePistol2", "muzzleEffectPrefab");
            PistolHitEffect = StatePrefab(late, "EntityStates.Commando.CommandoWeapon.FirePistol2", "hitEffectPrefab");
            GameObject rebarTracer = Addressable<GameObject>(late, "RoR2/Base/Toolbot/TracerToolbotRebar.prefab");
            GameObject rebarImpact = Addressable<GameObject>(late, "RoR2/Base/Toolbot/ImpactSpear.prefab");
            GameObject rebarMuzzle = ConfigPrefab(late, "RoR2/Base/Toolbot/EntityStates.Toolbot.FireSpear.asset", "muzzleFlashPrefab");
            // A rebar asset that fails to load is still listed as missing in the late group even
            // though a fallback fills the field.
            RebarTracer = rebarTracer != null ? rebarTracer : TracerGoldGat;
            RebarImpact = rebarImpact != null ? rebarImpact : PistolHitEffect;
            RebarMuzzleFlash = rebarMuzzle != null ? rebarMuzzle : PistolMuzzleFlash;
            NovaChargeEffect = StatePrefab(late, "EntityStates.VagrantMonster.ChargeMegaNova", "chargingEffectPrefab");
            NovaAreaIndicator = StatePrefab(late, "EntityStates.VagrantMonster.ChargeMegaNova", "areaIndicatorPrefab");
            // The field's current value is passed as the fallback, so on a repeat call a failed
            // read keeps whatever the field already held.
            NovaChargeSound = StateString(late, "EntityStates.VagrantMonster.ChargeMegaNova", "chargingSoundString", NovaChargeSound);
            NovaRadius = StateFloat(late, "EntityStates.VagrantMonster.ChargeMegaNova", "novaRadius", NovaRadius);
            NovaChargeDuration = StateFloat(late, "EntityStates.VagrantMonster.ChargeMegaNova", "baseDuration", NovaChargeDuration);
            NovaBurstEffect = StatePrefab(late, "EntityStates.VagrantMonster.FireMegaNova", "novaEffectPrefab");
            NovaImpactEffect = StatePrefab(late, "EntityStates.VagrantMonster.FireMegaNova", "novaImpactEffectPrefab");
            NovaBurstSound = StateString(late, "EntityStates.VagrantMonster.FireMegaNova", "novaSoundString", NovaBurstSound);
            // mustBePositive is false here, so a zero or negative force is taken as read and isn't
            // counted as missing.
            NovaForce = StateFloat(late, "EntityStates.VagrantMonster.FireMegaNova", "novaForce", NovaForce, false);
            lateResolved = true;
        }

        /// <summary>
        /// Setup tracks 9 refs and late tracks 14. With one late miss the line reads "vanilla refs
        /// 22/23 (missing: label)", and before ResolveLate runs the total is just the setup count.
        /// </summary>
        internal static string Summary()
        {
            int total = setup.total + late.total;
            int missing = setup.missing.Count + late.missing.Count;
            string summary = string.Format("vanilla refs {0}/{1}", total - missing, total);
            if (missing > 0)
                summary += " (missing: " + string.Join(", ", setup.missing) + (setup.missing.Count > 0 && late.missing.Count > 0 ? ", " : "") + string.Join(", ", late.missing) + ")";
            if (!lateResolved) summary += " (late refs not resolved yet)";
            return summary;
        }

        /// <summary>
        /// Per-phase tally: total counts every lookup, and missing holds the labels of lookups that
        /// failed or came back empty.
        /// </summary>
        private sealed class Group
        {
            public int total;
            public readonly List<string> missing = new();
            public void Reset()
            {
                total = 0;
                missing.Clear();
            }
        }

        private static readonly Group setup = new(), late = new();

        // --- resolution paths, tracked on the given group: 0, null or empty means missing ---
        private static T Legacy<T>(Group g, string path) where T : UnityEngine.Object
        {
            T asset = default;
            // A thrown load is swallowed and leaves asset null, so Track records it as missing.
            try { asset = LegacyResourcesAPI.Load<T>(path); } catch (Exception) { }
            return Track(g, asset, path);
        }

        private static T Addressable<T>(Group g, string key) where T : UnityEngine.Object
        {
            T asset = default;
            // WaitForCompletion blocks until the Addressables load finishes, so this call is
            // synchronous.
            try { asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion(); } catch (Exception) { }
            return Track(g, asset, key);
        }

        private static GameObject ConfigPrefab(Group g, string key, string field)
        {
            GameObject value = null;
            try
            {
                EntityStateConfiguration config = Addressables.LoadAssetAsync<EntityStateConfiguration>(key).WaitForCompletion();
                // The loop has no break, so the last field with a matching name wins. An
                // objectValue that isn't a GameObject yields null and is counted as missing.
                if (config != null)
                    foreach (SerializedField serializedField in config.serializedFieldsCollection.serializedFields)
                        if (serializedField.fieldName == field) value = serializedField.fieldValue.objectValue as GameObject;
            }
            catch (Exception) { }
            // The label joins the key and the field name, so a miss shows which field of which
            // asset failed.
            return Track(g, value, key + " " + field);
        }

        /// <summary>
        /// total goes up on every call. The null test uses Unity's object equality, so a destroyed
        /// asset also counts as missing.
        /// </summary>
        private static T Track<T>(Group g, T asset, string label) where T : UnityEngine.Object
        {
            g.total++;
            if (asset == null) g.missing.Add(label);
            return asset;
        }

        // --- stock entity-state fields by name, so a renamed field reads as missing instead of guessing ---
        private static object StateField(string typeName, string field)
        {
            try
            {
                // FindType looks in RoR2's assembly first and then in every loaded assembly.
                Type type = SafeHook.FindType(typeName);
                // Only static fields are read, which is why GetValue gets a null instance.
                FieldInfo info = type != null ? type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) : null;
                return info != null ? info.GetValue(null) : null;
            }
            catch (Exception) { return null; }
        }

        private static string Label(string typeName, string field)
        {
            // For "EntityStates.VagrantMonster.FireMegaNova" and "novaForce" this gives
            // "FireMegaNova.novaForce".
            return typeName.Substring(typeName.LastIndexOf('.') + 1) + "." + field;
        }

        private static GameObject StatePrefab(Group g, string typeName, string field)
        {
            return Track(g, StateField(typeName, field) as GameObject, Label(typeName, field));
        }

        private static float StateFloat(Group g, string typeName, string field, float fallback, bool mustBePositive = true)
        {
            g.total++;
            // The value has to be a boxed float; a double or an int fails the pattern and falls
            // back. For example a novaRadius of 0 returns the 80 fallback and adds
            // "ChargeMegaNova.novaRadius" to missing.
            if (StateField(typeName, field) is float v && (v > 0f || !mustBePositive)) return v;
            g.missing.Add(Label(typeName, field));
            return fallback;
        }

        private static string StateString(Group g, string typeName, string field, string fallback)
        {
            g.total++;
            // Null, empty, or a value that isn't a string all return the fallback and count as
            // missing.
            if (StateField(typeName, field) is string v && !string.IsNullOrEmpty(v)) return v;
            g.missing.Add(Label(typeName, field));
            return fallback;
        }
    }
}
