/*
 * Charges and fires an area blast. On entry it interrupts sprint flight, forces the back weapons
 * out, plays the charge animation and grants windup armor. On the authority it also locks movement
 * and pulls the camera back. Radius and timing derive from the Vagrant mega nova values. Every
 * peer detonates once at detonateTime, but only the authority deals damage and leaves the state at
 * HoldTime. OnExit undoes the armor, effects, movement lock, camera override and animation,
 * whenever the state ends.
 */
using System;
using AC6Mod.Survivors.AC6Mech;
using AC6Mod.Survivors.AC6Mech.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Survivors.AC6Mech.SkillStates {
    public class AssaultArmor : EntityStates.BaseSkillState {
        const string Layer = "Assault Armor, Override";
        const string State = "AssaultArmorCharge";
        /// <summary>
        /// HoldTime both caps the detonation time and ends the state. StopTime is passed to the
        /// movement lock.
        /// </summary>
        static float HoldTime => 2f;
        static float StopTime => 0.5f;

        float novaRadius;
        float detonateTime;
        /// <summary>
        /// Makes Detonate run once, even though FixedUpdate keeps testing fixedAge until the state
        /// ends.
        /// </summary>
        bool detonated;

        MechMovementLock moveLock;
        RoR2.CameraTargetParams.CameraParamsOverrideHandle cameraHandle;
        /// <summary>
        /// True only while cameraHandle holds an override added by ZoomCamera, so OnExit never
        /// removes a handle it did not add.
        /// </summary>
        bool cameraOverridden;
        GameObject chargeEffect;
        GameObject areaIndicator;
        /// <summary>
        /// Zero means no charge sound is playing.
        /// </summary>
        uint chargeSoundId;

        public override void OnEnter() {
            base.OnEnter();

            var flight = base.characterBody.GetComponent<SprintFlightController>();
            flight?.Interrupt();
            AC6BackWeaponController.Get(base.gameObject).ForceExtend();
            base.PlayCrossfade(Layer, State, 0.1f);
            AC6MechBuffs.SetWindupArmor(base.characterBody, true);

            // 50% larger than the ChargeMegaNova radius, and the charge runs 1.5x faster
            // (capped at the hold time).
            float baseRadius = EntityStates.VagrantMonster.ChargeMegaNova.novaRadius > 0f
                ? EntityStates.VagrantMonster.ChargeMegaNova.novaRadius : AC6MechStaticValues.assaultArmorFallbackNovaRadius;
            // For example, a base radius of 20 gives a novaRadius of 30.
            novaRadius = baseRadius * 1.5f;
            float baseDuration = EntityStates.VagrantMonster.ChargeMegaNova.baseDuration > 0f
                ? EntityStates.VagrantMonster.ChargeMegaNova.baseDuration : 3f;
            // With the fallback baseDuration of 3, 3 / 1.5 = 2, and Min with HoldTime also gives
            // 2. Any longer base duration is capped at 2.
            detonateTime = Mathf.Min(baseDuration / 1.5f, HoldTime);

            // Other peers leave moveLock null, so FixedUpdate and OnExit skip the lock there.
            if (base.isAuthority) {
                moveLock = MechMovementLock.Get(base.gameObject);
                moveLock.Begin(base.characterMotor, StopTime);
                ZoomCamera();
            }

            // Effects spawn on every peer, not only the authority.
            SpawnChargeEffects();
        }

        public override void FixedUpdate() {
            base.FixedUpdate();

            if (base.isAuthority && moveLock != null) {
                moveLock.Tick(base.characterMotor);
            }

            // Detonation is tested before the exit check. So when detonateTime equals HoldTime,
            // the blast still goes off on the tick the state hands back to main.
            if (!detonated && base.fixedAge >= detonateTime) {
                Detonate();
            }

            if (base.fixedAge >= HoldTime && base.isAuthority) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            // Safe to call after Detonate: the sound ID is already zero and the effect fields are
            // null, so this does nothing the second time.
            CleanupChargeEffects();
            AC6MechBuffs.SetWindupArmor(base.characterBody, false);
            if (moveLock != null) {
                moveLock.End(base.characterMotor);
                moveLock = null;
            }
            // If cameraTargetParams is gone by now, the override is not removed, but the flag is
            // still cleared.
            if (cameraOverridden && base.cameraTargetParams) {
                base.cameraTargetParams.RemoveParamsOverride(cameraHandle, AC6MechStaticValues.assaultArmorCameraBlend);
            }
            cameraOverridden = false;
            base.PlayCrossfade(Layer, "Empty", 0.2f);
            base.OnExit();
        }

        void ZoomCamera() {
            if (!base.cameraTargetParams || !base.cameraTargetParams.cameraParams) {
                return;
            }
            // Pull back to double the ideal camera offset for the charge.
            var data = base.cameraTargetParams.cameraParams.data;
            // The edited params data becomes a priority-1 override, blended in over
            // assaultArmorCameraBlend. The same blend time is used when OnExit removes it.
            data.idealLocalCameraPos = data.idealLocalCameraPos.value * AC6MechStaticValues.assaultArmorCameraZoomOut;
            cameraHandle = base.cameraTargetParams.AddParamsOverride(
                new RoR2.CameraTargetParams.CameraParamsOverrideRequest { cameraParamsData = data, priority = 1f },
                AC6MechStaticValues.assaultArmorCameraBlend);
            cameraOverridden = true;
        }

        void SpawnChargeEffects() {
            Vector3 pos = base.characterBody.corePosition;
            if (EntityStates.VagrantMonster.ChargeMegaNova.chargingEffectPrefab) {
                chargeEffect = UnityEngine.Object.Instantiate(EntityStates.VagrantMonster.ChargeMegaNova.chargingEffectPrefab, pos, Quaternion.identity, base.transform);
                // The charge effect is scaled to novaRadius. Its particle duration is set to
                // detonateTime so the buildup ends at the blast.
                chargeEffect.transform.localScale = Vector3.one * novaRadius;
                var scale = chargeEffect.GetComponent<RoR2.ScaleParticleSystemDuration>();
                if (scale) {
                    scale.newDuration = detonateTime;
                }
            }
            if (EntityStates.VagrantMonster.ChargeMegaNova.areaIndicatorPrefab) {
                areaIndicator = UnityEngine.Object.Instantiate(EntityStates.VagrantMonster.ChargeMegaNova.areaIndicatorPrefab, pos, Quaternion.identity, base.transform);
                // Scaled by twice the radius, which is the blast's diameter.
                areaIndicator.transform.localScale = Vector3.one * novaRadius * 2f;
            }
            if (!String.IsNullOrEmpty(EntityStates.VagrantMonster.ChargeMegaNova.chargingSoundString)) {
                // The 1.5 matches the faster charge. The returned playing ID is kept so
                // CleanupChargeEffects can stop the sound early.
                chargeSoundId = RoR2.Util.PlayAttackSpeedSound(EntityStates.VagrantMonster.ChargeMegaNova.chargingSoundString, base.gameObject, 1.5f);
            }
        }

        void CleanupChargeEffects() {
            if (chargeSoundId != 0) {
                AkSoundEngine.StopPlayingID(chargeSoundId);
                chargeSoundId = 0;
            }
            if (chargeEffect) {
                EntityStates.EntityState.Destroy(chargeEffect);
            }
            if (areaIndicator) {
                EntityStates.EntityState.Destroy(areaIndicator);
            }
            // Nulling both fields makes a repeat call, such as the one from OnExit, a no-op for
            // the effects.
            chargeEffect = areaIndicator = null;
        }

        void Detonate() {
            // Set first, so a repeat FixedUpdate tick cannot re-enter even if the code below
            // throws.
            detonated = true;
            // Drop the windup armor and stop the charge effects the instant this goes off,
            // not a frame later from OnExit - and before the explosion sound below starts.
            AC6MechBuffs.SetWindupArmor(base.characterBody, false);
            CleanupChargeEffects();
            Vector3 center = base.characterBody.corePosition;

            RoR2.Util.PlaySound(EntityStates.VagrantMonster.FireMegaNova.novaSoundString, base.gameObject);

            // Local VFX, scaled 1.5x to match the wider charge area, with its particles
            // sped up by the same factor.
            if (EntityStates.VagrantMonster.FireMegaNova.novaEffectPrefab) {
                // The nova is not parented to the mech, so it stays where the blast went off. It
                // is destroyed after 6 seconds.
                var nova = UnityEngine.Object.Instantiate(EntityStates.VagrantMonster.FireMegaNova.novaEffectPrefab, center, Quaternion.identity);
                nova.transform.localScale *= 1.5f;
                foreach (var ps in nova.GetComponentsInChildren<ParticleSystem>(true)) {
                    var m = ps.main;
                    m.simulationSpeed *= 1.5f;
                }
                UnityEngine.Object.Destroy(nova, 6f);
            }

            // Damage comes from the authority; the attacker filter keeps the blast off the user.
            if (!base.isAuthority) {
                return;
            }
            // With no falloff, every target inside novaRadius takes the full
            // assaultArmorDamageCoefficient times damageStat. The force is the vanilla nova force
            // times 1.5.
            var blast = new RoR2.BlastAttack {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.teamComponent.teamIndex,
                attackerFiltering = RoR2.AttackerFiltering.NeverHitSelf,
                position = center,
                radius = novaRadius,
                baseDamage = AC6MechStaticValues.assaultArmorDamageCoefficient * damageStat,
                baseForce = EntityStates.VagrantMonster.FireMegaNova.novaForce * 1.5f,
                crit = base.RollCrit(),
                procCoefficient = 4f,
                falloffModel = RoR2.BlastAttack.FalloffModel.None,
                losType = RoR2.BlastAttack.LoSType.NearestHit,
                damageColorIndex = RoR2.DamageColorIndex.Default,
                damageType = RoR2.DamageTypeCombo.GenericUtility
            };
            // Left unset when the impact prefab is missing; the blast still fires.
            if (EntityStates.VagrantMonster.FireMegaNova.novaImpactEffectPrefab) {
                blast.impactEffect = RoR2.EffectCatalog.FindEffectIndexFromPrefab(EntityStates.VagrantMonster.FireMegaNova.novaImpactEffectPrefab);
            }
            blast.Fire();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
            // The minimum interrupt priority comes from the shared priority table for this action.
            return AC6MechPriority.StateMin(MechAction.AssaultArmor);
        }
    }
}
