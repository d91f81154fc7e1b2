/*
 * Builds the mech's runtime assets from an asset bundle once Init is called with it: the bundled
 * model's materials are converted, its default paint colour is read, a Wwise soundbank is
 * registered from disk, and the projectile and effect prefabs are made. Init stores the bundle in
 * a shared field first, and every later step that loads from the bundle depends on that.
 * Projectiles are clones of vanilla prefabs with their speed, gravity, blast and ghost rewritten.
 * Each finished prefab is registered through Content and kept in a public static field. A failed
 * clone logs an error and leaves its field null.
 */
using RoR2;
using RoR2.Projectile;
using R2API;
using UnityEngine;
using AC6Mod.Core;

namespace AC6Mod.Mech
{
    public static class AC6MechAssets
    {
        /// <summary>
        /// Set only by Init; ConvertMaterials, ReadPaintDefault, CreateTherapistFlash and
        /// CreateFireballEffect all load through it, so none of them may run before Init.
        /// </summary>
        private static AssetBundle _assetBundle;

        /// <summary>
        /// Filled by CreateProjectiles; each of these stays null when its clone fails, and the
        /// blast effect also stays null when the bundled fireball node is missing.
        /// </summary>
        public static GameObject missileProjectilePrefab;
        public static GameObject hmlProjectilePrefab;
        public static GameObject songbirdProjectilePrefab;
        public static GameObject therapistProjectilePrefab;
        public static GameObject taiYangBlastEffect;

        //The WWise soundbank ships next to the plugin dll inside the mod folder (SoundBanks/<name>),
        //not inside the asset bundle: we register its bytes ourselves through R2API.
        public const string SoundBankName = "AC6Mech.bnk";

        /// <summary>
        /// The bundle field must be set before anything reads it; a missing soundbank only logs and
        /// returns, so projectile creation still runs afterwards.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;
            ConvertMaterials();
            ReadPaintDefault();
            LoadSoundBank();
            CreateProjectiles();
        }

        //reads the soundbank from disk and hands its bytes to R2API's SoundAPI
        private static void LoadSoundBank()
        {
            try
            {
                // The path is the plugin dll's folder plus SoundBanks and the bank name, so a dll
                // in <mod folder> resolves to <mod folder>/SoundBanks/AC6Mech.bnk.
                string path = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(AC6MechPlugin.instance.Info.Location),
                    "SoundBanks", SoundBankName);
                if (!System.IO.File.Exists(path))
                {
                    Log.Error("[AC6Sound] soundbank missing on disk: " + path);
                    return;
                }
                byte[] bytes = System.IO.File.ReadAllBytes(path);
                // The whole file is read into memory and handed over; any IO or registration
                // exception lands in the catch below and is only logged, so sounds from this bank
                // stay silent.
                R2API.SoundAPI.SoundBanks.Add(bytes);
                Log.Info($"[AC6Sound] registered Wwise soundbank '{SoundBankName}' ({bytes.Length} bytes) via R2API");
            }
            catch (System.Exception e)
            {
                Log.Error($"[AC6Sound] failed to load soundbank: {e}");
            }
        }

        //ConvertDefaultShaderToHopoo catches materials of the bundled model still on the engine Standard shader
        private static void ConvertMaterials()
        {
            // A bundle without the model skips conversion without any log.
            GameObject model = _assetBundle.LoadAsset<GameObject>("mdlAC6Mech");
            if (model == null)
            {
                return;
            }
            // The true argument includes inactive children, so renderers on hidden objects are
            // converted too.
            foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true))
            {
                // sharedMaterials are the bundle's material assets themselves, so conversion here
                // affects every later instance of the model; empty slots are null and skipped.
                foreach (Material mat in r.sharedMaterials)
                {
                    if (mat != null)
                    {
                        Materials.ConvertDefaultShaderToHopoo(mat);
                    }
                }
            }
        }

        //reads the default paint colour (the _Color of matFLAT_TAN) from the bundled model
        private static void ReadPaintDefault()
        {
            GameObject model = _assetBundle.LoadAsset<GameObject>("mdlAC6Mech");
            if (model != null)
            {
                foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (Material mat in r.sharedMaterials)
                    {
                        // The first slot holding a material named exactly matFLAT_TAN that has a
                        // _Color property wins, and the early return skips the warning below.
                        if (mat != null && mat.name == "matFLAT_TAN" && mat.HasProperty("_Color"))
                        {
                            AC6MechPaint.DefaultColor = mat.GetColor("_Color");
                            return;
                        }
                    }
                }
            }
            // Reached when the model is missing or no slot matches; AC6MechPaint.DefaultColor then
            // keeps whatever value it already had.
            Log.Warning("[AC6] Custom Paint: no matFLAT_TAN in the model, default colour stays grey");
        }

        private static void CreateProjectiles()
        {
            CreateMissileProjectile();
            CreateHmlProjectile();
            CreateSongbirdProjectile();
            CreateTherapistProjectile();
            // Unlike the songbird fireball, this blast carries a sound, and it is only stored in
            // its field, not attached to any projectile here.
            taiYangBlastEffect = CreateFireballEffect("AC6MechTaiYangBlast", AC6MechStaticValues.taiYangFireballScale, "Play_commando_M2_grenade_explo");
        }

        //THERAPIST: straight flight without gravity, splash on impact
        private static void CreateTherapistProjectile()
        {
            // The grenade clone is the base for the Rigidbody, ProjectileSimple and
            // ProjectileController looked up below.
            therapistProjectilePrefab = Asset.CloneProjectilePrefab(VanillaRefs.CommandoGrenadeProjectile, "AC6MechTherapistProjectile");
            if (therapistProjectilePrefab == null)
            {
                Log.Error("could not clone CommandoGrenadeProjectile for THERAPIST");
                return;
            }

            Rigidbody rb = therapistProjectilePrefab.GetComponent<Rigidbody>();
            if (rb)
            {
                // Without gravity the shell flies straight along its launch direction at the
                // ProjectileSimple speed.
                rb.useGravity = false;
            }

            ProjectileSimple simple = therapistProjectilePrefab.GetComponent<ProjectileSimple>();
            if (simple == null)
            {
                // Added only when the clone lacks one, so speed and lifetime end up on exactly one
                // ProjectileSimple.
                simple = therapistProjectilePrefab.AddComponent<ProjectileSimple>();
            }
            simple.desiredForwardSpeed = AC6MechStaticValues.therapistProjectileSpeed;
            simple.lifetime = AC6MechStaticValues.therapistProjectileLifetime;

            // The cloned explosion is removed and a fresh one added, so none of the grenade's
            // blast settings carry over except what is set below.
            Object.Destroy(therapistProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            ProjectileImpactExplosion expl = therapistProjectilePrefab.AddComponent<ProjectileImpactExplosion>();
            expl.blastRadius = AC6MechStaticValues.therapistBlastRadius;
            expl.blastDamageCoefficient = 1f;
            expl.blastProcCoefficient = 1f;
            expl.falloffModel = BlastAttack.FalloffModel.None; //splash: whole radius takes full damage
            expl.destroyOnEnemy = true;
            expl.destroyOnWorld = true;
            // With timerAfterImpact false the lifetime timer counts from spawn, so a shell that
            // hits nothing detonates once therapistProjectileLifetime runs out, the same length
            // ProjectileSimple uses.
            expl.timerAfterImpact = false;
            expl.lifetime = AC6MechStaticValues.therapistProjectileLifetime;
            //the THERAPIST impact: an additive flash sphere
            expl.explosionEffect = CreateTherapistFlash();

            ProjectileController pc = therapistProjectilePrefab.GetComponent<ProjectileController>();
            // The proc coefficient sits on the controller, and the blastProcCoefficient of 1 above
            // scales it: a therapistProcCoefficient of 0.5 times 1 gives blasts a proc coefficient
            // of 0.5.
            pc.procCoefficient = AC6MechStaticValues.therapistProcCoefficient;
            Content.AddProjectilePrefab(therapistProjectilePrefab);
        }

        /// <summary>
        /// Always returns a registered effect prefab; without the bundled shader it is an invisible
        /// object that still plays its sound.
        /// </summary>
        private static GameObject CreateTherapistFlash()
        {
            //a unit sphere, scaled up, as the flash
            GameObject sphereSource = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The collider is stripped before cloning so the flash prefab cannot block or be hit
            // by anything.
            Object.DestroyImmediate(sphereSource.GetComponent<Collider>());
            GameObject sphere = PrefabAPI.InstantiateClone(sphereSource, "AC6MechTherapistFlash", false);
            // CreatePrimitive places the source in the open scene, so it is destroyed once the
            // clone has taken its mesh.
            Object.DestroyImmediate(sphereSource); //kept only as the mesh donor
            // A unit sphere is 1 unit across, so the flash spans 30 units; applyScale is off
            // below, so spawn data does not resize it.
            sphere.transform.localScale = Vector3.one * 30f;
            //the bundled flash shader
            MeshRenderer visualRenderer = sphere.GetComponent<MeshRenderer>();
            Shader shader = _assetBundle.LoadAsset<Shader>("AC6FlashSphere");
            if (shader != null)
            {
                Material material = new Material(shader)
                {
                    name = "matAC6TherapistFlash"
                };
                material.SetColor("_Color", AC6MechStaticValues.therapistFlashColor);
                material.SetFloat("_Intensity", 1f);
                visualRenderer.sharedMaterial = material;
                visualRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                visualRenderer.receiveShadows = false;
                // FlashFade gets the same duration as the DestroyOnTimer below, so the fade and
                // the object's removal share one length.
                FlashFade fade = sphere.AddComponent<FlashFade>();
                fade.startIntensity = AC6MechStaticValues.therapistFlashBrightness;
                fade.duration = AC6MechStaticValues.therapistFlashDuration;
            }
            else
            {
                Log.Warning("[AC6] no shader 'AC6FlashSphere' in the bundle (rebuild it): the THERAPIST impact has no flash, only its sound");
                // Removing the renderer leaves an invisible object that still carries the
                // EffectComponent and its sound.
                Object.DestroyImmediate(visualRenderer); //a sphere without its shader is bright white
            }
            EffectComponent effect = sphere.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.positionAtReferencedTransform = false;
            effect.parentToReferencedTransform = false;
            effect.soundName = "Play_AC6TherapistFlash";
            VFXAttributes vfx = sphere.AddComponent<VFXAttributes>();
            // Always priority keeps this effect from being skipped when many effects are active.
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            DestroyOnTimer kill = sphere.AddComponent<DestroyOnTimer>();
            kill.duration = AC6MechStaticValues.therapistFlashDuration;
            // Registered as an effect def before it is returned, so the explosion can spawn it by
            // prefab reference.
            Content.CreateAndAddEffectDef(sphere);
            return sphere;
        }

        //SONGBIRD: fast straight shells with splash on impact
        private static void CreateSongbirdProjectile()
        {
            // Same grenade base as THERAPIST; the difference lies in the AC6MechStaticValues
            // values, the fireball burst, the sphere ghost and the silenced start sound.
            songbirdProjectilePrefab = Asset.CloneProjectilePrefab(VanillaRefs.CommandoGrenadeProjectile, "AC6MechSongbirdProjectile");
            if (songbirdProjectilePrefab == null)
            {
                Log.Error("could not clone CommandoGrenadeProjectile for songbird");
                return;
            }

            //gravity off + a fast flight
            Rigidbody songbirdRb = songbirdProjectilePrefab.GetComponent<Rigidbody>();
            if (songbirdRb)
            {
                songbirdRb.useGravity = false;
            }
            ProjectileSimple songbirdSimple = songbirdProjectilePrefab.GetComponent<ProjectileSimple>();
            if (songbirdSimple == null)
            {
                songbirdSimple = songbirdProjectilePrefab.AddComponent<ProjectileSimple>();
            }
            songbirdSimple.desiredForwardSpeed = AC6MechStaticValues.songbirdProjectileSpeed;
            songbirdSimple.lifetime = AC6MechStaticValues.songbirdProjectileLifetime;

            // As for THERAPIST, the grenade's explosion is swapped for a fresh one;
            // blastProcCoefficient is left at the new component's own default.
            Object.Destroy(songbirdProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            ProjectileImpactExplosion impactExplosion = songbirdProjectilePrefab.AddComponent<ProjectileImpactExplosion>();
            impactExplosion.blastRadius = AC6MechStaticValues.songbirdBlastRadius;
            impactExplosion.blastDamageCoefficient = 1f;
            impactExplosion.falloffModel = BlastAttack.FalloffModel.None; //splash: whole radius takes full damage
            impactExplosion.destroyOnEnemy = true;
            impactExplosion.destroyOnWorld = true;
            impactExplosion.timerAfterImpact = false;
            impactExplosion.lifetime = AC6MechStaticValues.songbirdProjectileLifetime;

            //the bundled fireball as the impact burst
            GameObject projectileExplosion = CreateFireballEffect("AC6MechSongbirdFireball", AC6MechStaticValues.songbirdFireballScale, null);

            // CreateFireballEffect returns null when the fireball node is missing, and then the
            // shells explode with no visual burst.
            if (projectileExplosion != null)
            {
                impactExplosion.explosionEffect = projectileExplosion;
            }

            //a plain sphere as the in-flight visual
            ProjectileController controller = songbirdProjectilePrefab.GetComponent<ProjectileController>();
            // The sphere replaces the grenade's ghost, so the grenade's own model never shows in
            // flight.
            GameObject songbirdGhost = CreateSongbirdSphereGhost();
            if (songbirdGhost != null)
            {
                controller.ghostPrefab = songbirdGhost;
            }
            controller.procCoefficient = AC6MechStaticValues.songbirdProcCoefficient;
            //fired rounds stay silent
            controller.startSound = "";
            Content.AddProjectilePrefab(songbirdProjectilePrefab);
        }

        //a unit sphere, sized down, tinted through its own material
        private static GameObject CreateSongbirdSphereGhost()
        {
            // Same donor pattern as the flash: strip the collider, clone as a non-networked
            // prefab, then destroy the scene copy.
            GameObject primitive = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Object.DestroyImmediate(primitive.GetComponent<Collider>());
            GameObject ghost = PrefabAPI.InstantiateClone(primitive, "AC6MechSongbirdSphereGhost", false);
            Object.DestroyImmediate(primitive); //donor only, keep it out of the active prefab
            // The scale equals the sphere's diameter, since the primitive is one unit across.
            ghost.transform.localScale = Vector3.one * AC6MechStaticValues.songbirdGhostDiameter;
            // Falls back to the engine Standard shader when the game's HGStandard reference is not
            // available.
            Material material = new Material(VanillaRefs.HGStandard != null ? VanillaRefs.HGStandard : Shader.Find("Standard"))
            {
                name = "matAC6SongbirdSphere"
            };
            material.SetColor("_Color", AC6MechStaticValues.songbirdGhostColor);
            Renderer renderer = ghost.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            // ProjectileGhostController lets this ghost track the projectile it is spawned for.
            ghost.AddComponent<ProjectileGhostController>();
            return ghost;
        }

        //clones the bundled "PileBunker_Fireball" into a scaled-up effect prefab
        private static GameObject CreateFireballEffect(string name, float scale, string sound)
        {
            // Each call loads the model again and searches its whole hierarchy by name.
            GameObject model = _assetBundle.LoadAsset<GameObject>("mdlAC6Mech");
            Transform source = model ? TransformSearch.FindDeep(model.transform, "PileBunker_Fireball") : null;
            if (source == null)
            {
                Log.Warning($"[AC6] PileBunker_Fireball not found in mdlAC6Mech; {name} has no fireball");
                return null;
            }

            // lossyScale is the node's world scale inside the model; the clone becomes a root, so
            // that scale moves into localScale, e.g. a world scale of 0.02 with scale 3 becomes
            // 0.06.
            Vector3 localScale = source.lossyScale; //keep the mesh's own scale
            GameObject effect = PrefabAPI.InstantiateClone(source.gameObject, name, false);
            // The clone is activated in case the node sits inactive in the model, and reset to the
            // origin so it spawns where it is placed rather than at the node's offset.
            effect.SetActive(true);
            effect.transform.localPosition = Vector3.zero;
            effect.transform.localRotation = Quaternion.identity;
            effect.transform.localScale = localScale * scale;
            foreach (ParticleSystem ps in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = ps.main;
                // Each spawn plays a single burst on its own instead of looping; DestroyOnTimer
                // removes the object after 4 seconds.
                main.playOnAwake = true;
                main.loop = false;
            }
            EffectComponent ec = effect.AddComponent<EffectComponent>();
            ec.applyScale = false;
            ec.positionAtReferencedTransform = false;
            ec.parentToReferencedTransform = false;
            // A null or empty sound leaves soundName unset, which is how the songbird fireball
            // stays silent.
            if (!string.IsNullOrEmpty(sound))
            {
                ec.soundName = sound;
            }
            VFXAttributes vfx = effect.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.Always;
            DestroyOnTimer kill = effect.AddComponent<DestroyOnTimer>();
            kill.duration = 4f;
            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        private static void CreateMissileProjectile()
        {

            // Both missile prefabs clone the same vanilla MissileProjectile and differ only in the
            // proc coefficient passed to SetupMissile.
            missileProjectilePrefab = Asset.CloneProjectilePrefab(VanillaRefs.MissileProjectile, "AC6MechMissileProjectile");

            if (missileProjectilePrefab == null)
            {
                Log.Error("could not clone MissileProjectile for AC6 missiles");
                return;
            }

            
            SetupMissile(missileProjectilePrefab, AC6MechStaticValues.missileProcCoefficient);
            Content.AddProjectilePrefab(missileProjectilePrefab);
        }

        private static void CreateHmlProjectile()
        {
            hmlProjectilePrefab = Asset.CloneProjectilePrefab(VanillaRefs.MissileProjectile, "AC6MechHmlProjectile");
            if (hmlProjectilePrefab == null)
            {
                Log.Error("could not clone MissileProjectile for HML-G2");
                return;
            }
            SetupMissile(hmlProjectilePrefab, AC6MechStaticValues.hmlProcCoefficient);
            Content.AddProjectilePrefab(hmlProjectilePrefab);
        }

        //shared setup of the cloned MissileProjectile prefabs
        private static void SetupMissile(GameObject prefab, float procCoefficient)
        {
            // Each component is looked up with a null check, so a clone missing one keeps that
            // part unchanged.
            ProjectileController controller = prefab.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.procCoefficient = procCoefficient;
                // With prediction off, clients do not spawn their own predicted copy ahead of the
                // server's missile.
                controller.allowPrediction = false;
            }
            ProjectileNetworkTransform net = prefab.GetComponent<ProjectileNetworkTransform>();
            if (net)
            {
                net.positionTransmitInterval = AC6MechStaticValues.missileNetSendInterval; //15 updates per second
            }
            // Both steps work only on components of the prefab's root object.
            SetMissileLifetime(prefab);
            StripProjectileSound(prefab);
        }

        //removes the cloned prefab's own Wwise components (AkEvent + AkGameObj), so its flight loop does not play
        private static void StripProjectileSound(GameObject prefab)
        {
            try
            {
                // Every AkEvent on the root is removed before the AkGameObj; components on child
                // objects stay.
                AkEvent[] akEvents = prefab.GetComponents<AkEvent>();
                foreach (AkEvent akEvent in akEvents)
                {
                    Object.DestroyImmediate(akEvent);
                }
                AkGameObj akGameObj = prefab.GetComponent<AkGameObj>();
                if (akGameObj != null)
                {
                    Object.DestroyImmediate(akGameObj);
                }
            }
            catch (System.Exception e)
            {
                // On failure the prefab stays usable, only with its original sounds.
                Log.Warning($"[AC6] {prefab.name}: could not remove the projectile's own sound, so its flight loop stays: {e.Message}");
            }
        }

        //caps the missile's flight time at 7 seconds
        private static void SetMissileLifetime(GameObject prefab)
        {
            MissileController missile = prefab.GetComponent<MissileController>();
            if (missile == null)
            {
                Log.Warning($"{prefab.name}: no MissileController, lifetime unchanged");
                return;
            }
            missile.deathTimer = AC6MechStaticValues.missileLifetime;
            // The give-up time can only drop to missileLifetime, never rise: with missileLifetime
            // 7, a giveupTimer of 8 becomes 7 while 3 stays 3.
            missile.giveupTimer = Mathf.Min(missile.giveupTimer, AC6MechStaticValues.missileLifetime);
        }
    }
}
