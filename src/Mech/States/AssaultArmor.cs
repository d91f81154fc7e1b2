/*
 * Runs a charged area burst as a skill state. OnEnter interrupts sprint flight, extends the back
 * weapons, raises windup armour, roots the body on the authority and spawns charge visuals timed
 * to detonateTime. FixedUpdate ticks the movement lock, calls Detonate once when fixedAge reaches
 * detonateTime, and returns to main after HoldTime. Detonate removes the charge visuals and plays
 * the burst on every peer, but only the authority fires the BlastAttack. OnExit releases the lock,
 * destroys any remaining charge visuals and clears windup armour, so an interrupted charge ends
 * with no blast.
 */
using AC6Mod.Core;
using EntityStates;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech.States
{
    // Assault armor: the vanilla nova charge played at 1.5x speed, then a 30 m
    // burst. The state holds for 2 s, the body is rooted for 1.5 s, and windup
    // armour stays up until the burst.
    public class AssaultArmor : BaseSkillState
    {
        private static float HoldTime => 2f;
        private static float StopTime => 1.5f;

        private float novaRadius;
        private float vfxScale;
        private float detonateTime;
        /// <summary>
        /// Guards Detonate so it runs once, even though FixedUpdate keeps running until HoldTime.
        /// </summary>
        private bool detonated;
        private MechMovementLock moveLock;
        private GameObject chargeEffect, areaIndicator;
        private uint chargeSoundId;

        public override void OnEnter()
        {
            base.OnEnter();
            var ctx = MechContext.Of(gameObject);
            if (ctx != null && ctx.SprintFlight != null) ctx.SprintFlight.Interrupt();
            if (ctx != null && ctx.BackWeapons != null) ctx.BackWeapons.ForceExtend();
            PlayCrossfade("Assault Armor, Override", "AssaultArmorCharge", 0.1f);
            AC6MechBuffs.SetWindupArmor(characterBody, true);
            novaRadius = AC6MechStaticValues.assaultArmorRadius;
            // vfxScale is the ratio of this blast radius to the vanilla nova radius, for example
            // 30 / 12 = 2.5. It scales particles, the burst effect and knockback.
            vfxScale = novaRadius / VanillaRefs.NovaRadius;

            float chargeDuration = VanillaRefs.NovaChargeDuration;
            // The vanilla charge length is divided by the speed factor and capped at HoldTime, so
            // the burst lands before the state exits. For example, a 3 s charge at speed 1.5 gives
            // 2 s, and anything longer is clamped to 2 s.
            detonateTime = Mathf.Min(chargeDuration / AC6MechStaticValues.assaultArmorSpeed, HoldTime);
            if (isAuthority)
            {
                moveLock = ctx != null ? ctx.MoveLock : null;
                if (moveLock != null) moveLock.Begin(this, StopTime);
            }
            SpawnChargeEffects();
            // The debug ring is drawn at the position on entry and lasts one second past
            // detonation.
            ShowHitboxDebug(characterBody.corePosition, detonateTime + 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && moveLock != null) moveLock.Tick(this);
            // The detonation check comes before the exit check, so when detonateTime equals
            // HoldTime the burst still fires on the tick the state hands back to main.
            if (!detonated && fixedAge >= detonateTime) Detonate();
            if (fixedAge >= HoldTime && isAuthority) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (moveLock != null) { moveLock.End(this); moveLock = null; }
            // After Detonate the handles are already cleared, so this does nothing. When the state
            // is interrupted before the burst, it removes the charge visuals and stops the sound.
            CleanupChargeEffects();
            AC6MechBuffs.SetWindupArmor(characterBody, false);
            PlayCrossfade("Assault Armor, Override", "Empty", 0.2f);
            base.OnExit();
        }

        private void SpawnChargeEffects()
        {
            Vector3 core = characterBody.corePosition;
            if (VanillaRefs.NovaChargeEffect)
            {
                // Parented to the body so the charge follows it.
                chargeEffect = Object.Instantiate(VanillaRefs.NovaChargeEffect, core, Quaternion.identity, transform);
                // The root is scaled by the raw radius, while local-mode children get vfxScale
                // through ScaleLocalModeParticles.
                chargeEffect.transform.localScale = Vector3.one * novaRadius;
                ScaleLocalModeParticles(chargeEffect, vfxScale);
                var durationScale = chargeEffect.GetComponent<ScaleParticleSystemDuration>();
                // Makes the charge particle duration match detonateTime instead of the vanilla
                // charge length.
                if (durationScale) durationScale.newDuration = detonateTime;
            }
            if (VanillaRefs.NovaAreaIndicator)
            {
                areaIndicator = Object.Instantiate(VanillaRefs.NovaAreaIndicator, core, Quaternion.identity, transform);
                // The indicator goes out to novaRadius * 2.
                areaIndicator.transform.localScale = Vector3.one * novaRadius * 2f;
                ScaleLocalModeParticles(areaIndicator, vfxScale);
                SyncIndicatorToDetonation(areaIndicator);
            }
            if (!string.IsNullOrEmpty(VanillaRefs.NovaChargeSound))
                chargeSoundId = Util.PlayAttackSpeedSound(VanillaRefs.NovaChargeSound, gameObject, AC6MechStaticValues.assaultArmorSpeed);
        }

        // Child particle systems in local scaling mode don't follow the root's
        // scale, so their transforms are scaled directly.
        private static void ScaleLocalModeParticles(GameObject fx, float scale)
        {
            foreach (var ps in fx.GetComponentsInChildren<ParticleSystem>(true))
            {
                // The root is skipped because the caller sets its scale. Children have vfxScale
                // multiplied onto their existing local scale.
                if (ps.transform == fx.transform) continue;
                if (ps.main.scalingMode == ParticleSystemScalingMode.Local)
                    ps.transform.localScale *= scale;
            }
        }

        private void SyncIndicatorToDetonation(GameObject indicator)
        {
            // The scale curve, the shader alpha fades and the light curves on the indicator all
            // get detonateTime as their end time, so the ring's animation is timed to the burst.
            var scaleCurve = indicator.GetComponent<ObjectScaleCurve>();
            if (scaleCurve)
            {
                scaleCurve.SetTimeMax(detonateTime);
                scaleCurve.ForceExecution();
            }
            foreach (var fade in indicator.GetComponentsInChildren<AnimateShaderAlpha>(true))
                fade.timeMax = detonateTime;
            foreach (var light in indicator.GetComponentsInChildren<LightIntensityCurve>(true))
                light.timeMax = detonateTime;
        }

        private void CleanupChargeEffects()
        {
            // Zero means no sound is playing. Resetting it means a second cleanup won't stop a
            // stale ID.
            if (chargeSoundId != 0) { AkSoundEngine.StopPlayingID(chargeSoundId); chargeSoundId = 0; }
            if (chargeEffect) EntityState.Destroy(chargeEffect);
            if (areaIndicator) EntityState.Destroy(areaIndicator);
            chargeEffect = areaIndicator = null;
        }

        private void Detonate()
        {
            detonated = true;
            // Windup armour drops at the burst, so the rest of the hold time is unarmoured.
            AC6MechBuffs.SetWindupArmor(characterBody, false);
            CleanupChargeEffects();
            Vector3 origin = characterBody.corePosition;

            Util.PlaySound(VanillaRefs.NovaBurstSound, gameObject);

            if (VanillaRefs.NovaBurstEffect)
            {
                // The burst is not parented, so it stays at the detonation point. It destroys
                // itself after 6 s, whatever this state does.
                var burst = Object.Instantiate(VanillaRefs.NovaBurstEffect, origin, Quaternion.identity);
                burst.transform.localScale = Vector3.one * vfxScale;
                ScaleLocalModeParticles(burst, vfxScale);
                foreach (var ps in burst.GetComponentsInChildren<ParticleSystem>(true))
                {
                    // The burst particles play at 1.5x.
                    var main = ps.main;
                    main.simulationSpeed *= AC6MechStaticValues.assaultArmorSpeed;
                }
                Object.Destroy(burst, 6f);
            }

            // The visuals above run on every peer whose fixedAge reaches detonateTime; damage
            // comes only from the authority.
            if (!isAuthority) return;

            // With no falloff, every target the blast reaches within novaRadius takes the full
            // coefficient times damageStat. Knockback grows with vfxScale.
            var attack = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = teamComponent.teamIndex,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = origin,
                radius = novaRadius,
                baseDamage = AC6MechStaticValues.assaultArmorDamageCoefficient * damageStat,
                baseForce = VanillaRefs.NovaForce * vfxScale,
                crit = RollCrit(),
                procCoefficient = AC6MechStaticValues.assaultArmorProcCoefficient,
                falloffModel = BlastAttack.FalloffModel.None,
                losType = BlastAttack.LoSType.NearestHit,
                damageColorIndex = DamageColorIndex.Default,
                damageType = new DamageTypeCombo(DamageType.Generic, (DamageTypeExtended)8192, DamageSource.Utility),
            };
            if (VanillaRefs.NovaImpactEffect)
                attack.impactEffect = EffectCatalog.FindEffectIndexFromPrefab(VanillaRefs.NovaImpactEffect);
            attack.Fire();
        }

        private void ShowHitboxDebug(Vector3 center, float lifetime)
        {
            // Does nothing when the config entry is missing or turned off.
            if (AC6MechConfig.assaultArmorHitboxDebug == null || !AC6MechConfig.assaultArmorHitboxDebug.Value) return;
            var go = new GameObject("AssaultArmorHitboxDebug");
            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.loop = true;
            lr.positionCount = 128;
            lr.widthMultiplier = 0.75f;
            Shader shader = Shader.Find("Sprites/Default");
            if (shader) lr.material = new Material(shader);
            lr.startColor = lr.endColor = new Color(1f, 0.1f, 0.1f, 0.9f);
            // Places 128 points on a horizontal circle of novaRadius, and loop joins the last
            // point to the first. For example, i = 32 gives an angle of π/2 and the point center +
            // (0, 0, novaRadius).
            for (int i = 0; i < 128; i++)
            {
                float ang = i * Mathf.PI * 2f / 128;
                lr.SetPosition(i, center + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * novaRadius);
            }
            Object.Destroy(go, lifetime);
        }

        /// <summary>
        /// The shared per-action priority table decides which states can cut the charge short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => AC6MechPriority.StateMin(MechAction.AssaultArmor);
    }
}
