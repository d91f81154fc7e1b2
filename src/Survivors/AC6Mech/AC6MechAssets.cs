/*
 * Builds and registers the mech's load-time content: a network sound event, a Wwise soundbank read
 * from disk, four projectile prefabs cloned from stock projectiles and then reconfigured, and a
 * scaled fireball blast effect. Init has to store the asset bundle before CreateProjectiles runs,
 * because CreateFireballEffect loads the mech model from it. Each projectile builder clones a
 * stock prefab. If the clone fails, it logs and returns and leaves its public field null;
 * otherwise it edits components and hands the prefab to Content.
 */
using AC6Mod.Modules;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using System;
using System.Linq;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech
{
    public static class AC6MechAssets
    {
        public static NetworkSoundEventDef swordHitSoundEvent;

        public const string SoundBankName = "AC6Mech.bnk";

        public static GameObject missileProjectilePrefab;
        public static GameObject hmlProjectilePrefab;
        public static GameObject songbirdProjectilePrefab;
        public static GameObject therapistProjectilePrefab;

        public static GameObject taiYangBlastEffect;

        /// <summary>
        /// Set by Init. CreateFireballEffect loads mdlAC6Mech from this bundle on every call.
        /// </summary>
        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            // Must come before CreateProjectiles, since the songbird fireball and the Tai-Yang
            // blast both read this bundle.
            _assetBundle = assetBundle;

            swordHitSoundEvent = Content.CreateAndAddNetworkSoundEventDef("AC6MechSwordHit");

            // A soundbank failure is logged and never thrown, so the projectiles are still
            // created.
            LoadSoundBank();
            CreateProjectiles();
        }

        // Load + register the AC6Mech Wwise soundbank.
        private static void LoadSoundBank()
        {
            try
            {
                // The soundbank is read from the SoundBanks folder beside the plugin and
                // registered from its bytes.
                var bnkPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(AC6MechPlugin.instance.Info.Location), "SoundBanks", SoundBankName);

                // A missing file is logged and nothing is registered. Init carries on without the
                // custom sounds.
                if (!System.IO.File.Exists(bnkPath))
                {
                    Log.Error($"[AC6Sound] soundbank missing on disk: {bnkPath}");
                    return;
                }

                var soundBank = System.IO.File.ReadAllBytes(bnkPath);
                // The raw file bytes are handed to R2API's SoundAPI for registration.
                SoundAPI.SoundBanks.Add(soundBank);

                Log.Info($"[AC6Sound] registered Wwise soundbank '{SoundBankName}' ({soundBank.Length} bytes) via R2API");
            }
            catch (Exception e)
            {
                // Any IO or registration exception stops here, so Init still reaches
                // CreateProjectiles.
                Log.Error($"[AC6Sound] failed to load soundbank: {e}");
            }
        }

        private static void CreateProjectiles()
        {
            // Each builder sets only its own field, so a failure in one leaves the others
            // unaffected.
            CreateMissileProjectile();
            CreateHmlProjectile();
            CreateSongbirdProjectile();
            CreateTherapistProjectile();

            // Tai-Yang-Shou: the model's fireball effect scaled up, with the grenade explosion sound.
            taiYangBlastEffect = CreateFireballEffect("AC6MechTaiYangBlast", AC6MechStaticValues.taiYangFireballScale, "Play_commando_M2_grenade_explo");
        }

        private static void CreateTherapistProjectile()
        {
            therapistProjectilePrefab = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "AC6MechTherapistProjectile");

            if (therapistProjectilePrefab == null)
            {
                Log.Error("could not clone CommandoGrenadeProjectile for THERAPIST");
                return;
            }

            var rb = therapistProjectilePrefab.GetComponent<Rigidbody>();
            // With gravity off, the grenade clone flies straight at ProjectileSimple's speed
            // instead of arcing.
            if (rb) rb.useGravity = false;

            var simple = therapistProjectilePrefab.GetComponent<ProjectileSimple>()
                      ?? therapistProjectilePrefab.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = AC6MechStaticValues.therapistProjectileSpeed;
            // The 5 s flight lifetime matches the explosion lifetime below, so an unhit shot
            // detonates as it expires.
            simple.lifetime = 5f;

            var oldExplosion = therapistProjectilePrefab.GetComponent<ProjectileImpactExplosion>();
            // The stock effect reference is read before the component is destroyed so the new
            // explosion can reuse it.
            var oldEffect = oldExplosion ? oldExplosion.explosionEffect : null;
            UnityEngine.Object.Destroy(oldExplosion);

            // Uses full damage across the whole radius (no falloff). It detonates at once on enemy
            // or world contact, or at 5 s.
            var explosion = therapistProjectilePrefab.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = AC6MechStaticValues.therapistBlastRadius;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.falloffModel = RoR2.BlastAttack.FalloffModel.None;
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.timerAfterImpact = false;
            explosion.lifetime = 5f;
            // If the stock prefab had no explosion or no effect, the new explosion keeps no
            // effect.
            if (oldEffect)
            {
                explosion.explosionEffect = oldEffect;
            }

            // Not null-checked, so the cloned grenade must carry a ProjectileController.
            therapistProjectilePrefab.GetComponent<ProjectileController>().procCoefficient = 5f;

            // Only reached when the clone succeeded.
            Content.AddProjectilePrefab(therapistProjectilePrefab);
        }

        private static void CreateSongbirdProjectile()
        {
            songbirdProjectilePrefab = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "AC6MechSongbirdProjectile");

            if (songbirdProjectilePrefab == null)
            {
                Log.Error("could not clone CommandoGrenadeProjectile for songbird");
                return;
            }

            var rb = songbirdProjectilePrefab.GetComponent<Rigidbody>();
            if (rb) rb.useGravity = false;

            var simple = songbirdProjectilePrefab.GetComponent<ProjectileSimple>()
                      ?? songbirdProjectilePrefab.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = AC6MechStaticValues.songbirdProjectileSpeed;
            simple.lifetime = 4f;

            // Unlike THERAPIST, the stock explosion effect is discarded. The fireball below
            // replaces it when available.
            UnityEngine.Object.Destroy(songbirdProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            var explosion = songbirdProjectilePrefab.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = AC6MechStaticValues.songbirdBlastRadius;
            explosion.blastDamageCoefficient = 1f;
            explosion.falloffModel = RoR2.BlastAttack.FalloffModel.None;
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.timerAfterImpact = false;
            explosion.lifetime = 4f;
            // Registers a network sound for when the 4 s lifetime runs out without an impact.
            explosion.lifetimeExpiredSound = Content.CreateAndAddNetworkSoundEventDef("AC6MechSongbirdExplosion");

            // Returns null when the model or its fireball child is missing. The explosion then has
            // no effect.
            var fireball = CreateFireballEffect("AC6MechSongbirdFireball", AC6MechStaticValues.songbirdFireballScale);
            if (fireball != null)
            {
                explosion.explosionEffect = fireball;
            }

            var controller = songbirdProjectilePrefab.GetComponent<ProjectileController>();
            // The grenade's visual is swapped for a procedural sphere, unless that sphere could
            // not be built.
            var sphereGhost = CreateSongbirdSphereGhost();
            if (sphereGhost != null)
            {
                controller.ghostPrefab = sphereGhost;
            }
            controller.procCoefficient = 2f;
            // An empty startSound clears the grenade's launch sound.
            controller.startSound = "";

            Content.AddProjectilePrefab(songbirdProjectilePrefab);
        }

        // Procedural sphere ghost with a gunmetal grey material (#525457).
        private static GameObject CreateSongbirdSphereGhost()
        {
            // CreatePrimitive makes a live scene object with a collider. The collider is removed
            // so the ghost is visual only.
            var primitiveSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            UnityEngine.Object.DestroyImmediate(primitiveSphere.GetComponent<Collider>());

            // The prefab copy is taken first, and only then is the scene primitive destroyed.
            var sphere = PrefabAPI.InstantiateClone(primitiveSphere, "AC6MechSongbirdSphereGhost", false);
            UnityEngine.Object.DestroyImmediate(primitiveSphere);
            // A Unity sphere primitive has diameter 1, so the scale factor equals the wanted
            // diameter.
            sphere.transform.localScale = UnityEngine.Vector3.one * AC6MechStaticValues.songbirdGhostDiameter;

            // Uses the hotpoo shader when it is loaded, otherwise Unity's Standard shader.
            var material = new Material(AC6Mod.Modules.Materials.hotpoo != null ? AC6Mod.Modules.Materials.hotpoo : UnityEngine.Shader.Find("Standard"));
            material.name = "matAC6SongbirdSphere";
            material.SetColor("_Color", new UnityEngine.Color32(82, 84, 87, 255));
            sphere.GetComponent<MeshRenderer>().sharedMaterial = material;
            // ProjectileGhostController lets this object serve as a
            // ProjectileController.ghostPrefab.
            sphere.AddComponent<ProjectileGhostController>();

            return sphere;
        }

        // Builds a fireball explosion effect from the model's own PileBunker_Fireball
        // particle system.
        private static GameObject CreateFireballEffect(string name, float scale, string sound = null)
        {
            var asset = _assetBundle.LoadAsset<GameObject>("mdlAC6Mech");
            // Null when the model asset or the named child is missing, and both cases lead to the
            // warning below.
            var source = asset ? FindDeep(asset.transform, "PileBunker_Fireball") : null;

            if (source == null)
            {
                Log.Warning($"PileBunker_Fireball not found in mdlAC6Mech; {name} has no fireball");
                return null;
            }

            // The clone has no parent, so the source's world scale must be read now, while it
            // still sits in the model hierarchy. For example, a lossy scale of (0.5, 0.5, 0.5)
            // with scale 3 gives (1.5, 1.5, 1.5).
            var sourceLossyScale = source.lossyScale;

            var effect = PrefabAPI.InstantiateClone(source.gameObject, name, false);
            // The node may be inactive inside the model, so the clone is switched on to play when
            // spawned.
            effect.SetActive(true);

            // Clears the offset and rotation the node had in the model, so the effect centers on
            // its spawn point.
            effect.transform.localPosition = UnityEngine.Vector3.zero;
            effect.transform.localRotation = UnityEngine.Quaternion.identity;
            // bake the source's own world scale in first, then layer the per-attack scale on top.
            effect.transform.localScale = sourceLossyScale * scale;

            foreach (var ps in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                var particleMain = ps.main;
                // every cloned emitter plays on awake and only once, so the explosion
                // plays when spawned.
                particleMain.playOnAwake = true;
                particleMain.loop = false;
            }

            var effectComponent = effect.AddComponent<EffectComponent>();
            // applyScale is off so the scale baked above is kept rather than replaced by a
            // per-spawn scale.
            effectComponent.applyScale = false;
            effectComponent.positionAtReferencedTransform = false;
            effectComponent.parentToReferencedTransform = false;
            // The songbird passes no sound. The Tai-Yang blast passes the grenade explosion sound.
            if (!string.IsNullOrEmpty(sound))
            {
                effectComponent.soundName = sound;
            }
            var vfxAttributes = effect.AddComponent<VFXAttributes>();
            vfxAttributes.vfxPriority = VFXAttributes.VFXPriority.Always;

            // Each spawned instance is removed 4 s after it appears.
            var duration = effect.AddComponent<DestroyOnTimer>();
            duration.duration = 4f;

            Content.CreateAndAddEffectDef(effect);

            return effect;
        }

        private static Transform FindDeep(Transform t, string name)
        {
            // Searches depth-first in preorder, starting with the root itself. Returns the first
            // match, or null if nothing matches.
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                var f = FindDeep(c, name);
                // Uses Unity's bool conversion for Transform, so a null result moves on to the
                // next child.
                if (f) return f;
            }
            return null;
        }

        private static void CreateMissileProjectile()
        {
            missileProjectilePrefab = Asset.CloneProjectilePrefab("MissileProjectile", "AC6MechMissileProjectile");

            if (missileProjectilePrefab == null)
            {
                Log.Error("could not clone MissileProjectile for AC6 missiles");
                return;
            }

            // proc coefficient raised to 1.5 (stock 1.0).
            var controller = missileProjectilePrefab.GetComponent<ProjectileController>();
            // A missing controller only skips the proc change; the prefab is still registered.
            if (controller)
            {
                controller.procCoefficient = 1.5f;
            }

            Content.AddProjectilePrefab(missileProjectilePrefab);
        }

        private static void CreateHmlProjectile()
        {
            // Same settings as the missile clone, but under its own name, so the two are separate
            // registered prefabs.
            hmlProjectilePrefab = Asset.CloneProjectilePrefab("MissileProjectile", "AC6MechHmlProjectile");

            if (hmlProjectilePrefab == null)
            {
                Log.Error("could not clone MissileProjectile for HML-G2");
                return;
            }

            var controller = hmlProjectilePrefab.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.procCoefficient = 1.5f;
            }

            Content.AddProjectilePrefab(hmlProjectilePrefab);
        }
    }
}
