/*
 * Runs a timed melee strike that roots the mech, turns it toward the aim and hits once per target
 * inside a sphere during a short window of the animation. OnEnter scales every timing by attack
 * speed, starts the movement lock and windup armor, and caches the hitbox anchor. FixedUpdate
 * steers the facing, sends both weapon state machines back to their main state, opens the hit
 * window, and returns to the main state once the duration has passed. While the window is open,
 * the server runs a sphere search each tick, and a shared set ensures each health component is
 * damaged once per use. OnExit releases the lock, the armor and any debug sphere.
 */
using System.Collections.Generic;
using AC6Mod.Survivors.AC6Mech.Components;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Survivors.AC6Mech.SkillStates
{
    public class PileBunker : BaseSkillState
    {
        /// <summary>
        /// Base length of the strike in seconds, before dividing by attack speed.
        /// </summary>
        public static float baseDuration = AC6MechStaticValues.pileBunkerClipFrames / AC6Names.ClipFps;
        public static float damageCoefficient = 45f;
        public static float procCoefficient = 4f;
        public static float pushForce = 3000f;
        /// <summary>
        /// The fractions are multiplied by the scaled duration. With a duration of 1.3 s the hit
        /// window runs from 1.0 s to 1.075 s, turning stops at 0.875 s, and the movement lock
        /// covers the first 1.0 s.
        /// </summary>
        public static float hitStartFraction = 50f / 65f;
        public static float hitEndFraction = 53.75f / 65f;
        public static float stopFraction = 50f / 65f;
        public static float rotateUntilFraction = 43.75f / 65f;

        private const string HitboxGroupName = "PileBunker";

        private float duration;
        private bool windowEntered;
        private bool isCrit;
        private Transform hitboxAnchor;
        private HashSet<HealthComponent> alreadyHit;
        private Animator animator;
        private MechMovementLock moveLock;
        private Vector3 facingDir;
        private EntityStateMachine weaponSM;
        private EntityStateMachine weapon2SM;
        private GameObject debugSphere;
        private Material debugMaterial;

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 2 every phase of the strike takes half as long.
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            StartAimMode(duration + 0.5f, false);

            // Cancels sprint flight and drops any idle back-weapon ready stance, so the strike
            // starts from a neutral pose.
            characterBody.GetComponent<SprintFlightController>()?.Interrupt();
            AC6BackWeaponController.Get(gameObject).ForceExtend();

            moveLock = MechMovementLock.Get(gameObject);
            // Holds the mech in place until the hit window opens.
            moveLock.Begin(characterMotor, stopFraction * duration);

            // Facing is kept flat; a near-vertical direction falls back to the transform's
            // forward.
            facingDir = characterDirection ? characterDirection.forward : transform.forward;
            facingDir.y = 0f;
            if (facingDir.sqrMagnitude < 0.0001f) facingDir = transform.forward;
            facingDir.Normalize();

            weaponSM = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            weapon2SM = EntityStateMachine.FindByCustomName(gameObject, "Weapon2");

            // The playback-rate parameter stretches the clip to the scaled duration.
            PlayAnimation("FullBody, Override", HitboxGroupName, "PileBunker.playbackRate", duration, 0f);

            // The armor lasts through the windup and is removed when the hit window opens.
            AC6MechBuffs.SetWindupArmor(base.characterBody, true);

            // One crit roll is shared by every target the strike hits.
            isCrit = RollCrit();
            alreadyHit = new HashSet<HealthComponent>();

            // Falls back to the body position when the group has no usable first hitbox.
            HitBoxGroup g = FindHitBoxGroup(HitboxGroupName);
            if (g != null && g.hitBoxes != null && g.hitBoxes.Length > 0 && g.hitBoxes[0] != null)
                hitboxAnchor = g.hitBoxes[0].transform;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            moveLock.Tick(characterMotor);

            if (isAuthority && characterDirection)
            {
                // After this point the facing is frozen but still written every tick, so nothing
                // else can turn the mech.
                if (fixedAge < rotateUntilFraction * duration)
                {
                    Vector3 aim = GetAimRay().direction;
                    aim.y = 0f;
                    if (aim.sqrMagnitude > 0.0001f)
                    {
                        aim.Normalize();
                        // One full turn per second. At a 0.02 s step that is about 0.126 rad per
                        // tick.
                        float maxChange = 2f * Mathf.PI * Time.fixedDeltaTime;
                        facingDir = Vector3.RotateTowards(facingDir, aim, maxChange, 0f);
                        facingDir.y = 0f;
                        facingDir.Normalize();
                    }
                }
                characterDirection.forward = facingDir;
            }

            // Any weapon machine that has left Idle is sent back to its main state each tick, so
            // no other weapon skill runs during the strike.
            LockWeaponMachine(weaponSM);
            LockWeaponMachine(weapon2SM);

            // A window shorter than one fixed step (very high attack speed) still gets the first
            // tick past its start.
            if (fixedAge >= hitStartFraction * duration && (fixedAge <= hitEndFraction * duration || !windowEntered))
            {
                if (!windowEntered)
                {
                    // The first tick in the window also drops the windup armor, kicks the camera
                    // and may spawn the debug sphere.
                    windowEntered = true;
                    AC6MechBuffs.SetWindupArmor(base.characterBody, false);
                    if (isAuthority) AddRecoil(-2f, -3f, -1f, 1f);
                    TrySpawnHitboxDebug();
                }

                UpdateHitboxDebug();

                // Damage is applied only on the server; clients just move the debug sphere.
                if (NetworkServer.active)
                    FireSphere();
            }

            // The authority ends the state once the scaled duration has elapsed.
            if (fixedAge >= duration && isAuthority)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Defensive releases.
            if (moveLock != null) moveLock.End(characterMotor);
            AC6MechBuffs.SetWindupArmor(base.characterBody, false);
            // Removes the debug sphere and its material copy when the state ends, including when
            // it is interrupted.
            if (debugSphere) Destroy(debugSphere);
            if (debugMaterial) Destroy(debugMaterial);
            debugSphere = null;
            base.OnExit();
        }

        // Origin point of the sphere, parameterized against the live clip hitbox:
        // forward from the hitbox centre along the owner's facing, slightly up and to the side.
        private Vector3 GetSphereOrigin()
        {
            // Without a hitbox anchor, the sphere is placed relative to the body position.
            Vector3 hitboxPos = hitboxAnchor ? hitboxAnchor.position : transform.position;
            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude > 0.0001f) forward.Normalize();

            // The cross product of up and forward points to the right of a left-handed Unity
            // forward, giving a small sideways offset of 0.2 m.
            Vector3 right = Vector3.Cross(Vector3.up, forward);
            if (right.sqrMagnitude > 0.0001f) right.Normalize();

            return hitboxPos
                + Vector3.up * AC6MechStaticValues.pileBunkerHitHeightOffset
                + forward * AC6MechStaticValues.pileBunkerHitForwardOffset
                + right * AC6MechStaticValues.pileBunkerHitRightOffset;
        }

        private void FireSphere()
        {
            Vector3 origin = GetSphereOrigin();

            var search = new SphereSearch
            {
                origin = origin,
                radius = AC6MechStaticValues.pileBunkerHitRadius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
            };

            search.RefreshCandidates();
            // Only enemy-team hurtboxes are kept, and each entity is reduced to one hurtbox.
            search.FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(base.GetTeam()));
            search.FilterCandidatesByDistinctHurtBoxEntities();

            HurtBox[] hits = search.GetHurtBoxes();
            if (hits == null) return;

            foreach (HurtBox hurtBox in hits)
            {
                if (hurtBox == null || hurtBox.healthComponent == null) continue;
                HealthComponent hc = hurtBox.healthComponent;
                // Add returns false for a target already hit on an earlier tick of this use, so it
                // is skipped.
                if (!alreadyHit.Add(hc)) continue;

                Vector3 pos = hurtBox.transform.position;
                Vector3 pushDir = pos - origin;
                pushDir.y = 0f;
                // A target directly above or below the origin is pushed along the stored facing
                // instead.
                pushDir = pushDir.sqrMagnitude > 0.0001f ? pushDir.normalized : facingDir;

                var damageType = DamageType.Generic;
                damageType |= DamageType.IgniteOnHit;
                damageType |= DamageType.Stun1s;

                var damageInfo = new DamageInfo
                {
                    attacker = base.gameObject,
                    inflictor = base.gameObject,
                    damage = damageCoefficient * base.damageStat,
                    damageColorIndex = DamageColorIndex.Bleed,
                    damageType = damageType,
                    crit = isCrit,
                    procCoefficient = procCoefficient,
                    position = pos,
                    force = pushDir * pushForce
                };

                hc.TakeDamage(damageInfo);
                // The global hit events run after the damage so that on-hit and on-all item
                // effects apply to this strike.
                GlobalEventManager.instance.OnHitEnemy(damageInfo, hc.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, hc.gameObject);

                if (FirePistol2.hitEffectPrefab)
                {
                    EffectManager.SimpleImpactEffect(
                        FirePistol2.hitEffectPrefab,
                        pos,
                        -pushDir,
                        true);
                }
            }
        }


        private static void LockWeaponMachine(EntityStateMachine esm)
        {
            if (esm && esm.state is not Idle) esm.SetNextStateToMain();
        }

        private void TrySpawnHitboxDebug()
        {
            // The debug sphere is created only when the config entry exists and is enabled.
            if (AC6MechConfig.pileBunkerHitboxDebug == null || !AC6MechConfig.pileBunkerHitboxDebug.Value) return;

            debugSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Collider col = debugSphere.GetComponent<Collider>();
            // The collider is removed so that the visual sphere has no physics effect.
            if (col) Destroy(col);

            Material mat = debugMaterial = MakeDebugMaterial();
            if (mat)
            {
                Renderer r = debugSphere.GetComponent<Renderer>();
                if (r) r.sharedMaterial = mat;
            }

            UpdateHitboxDebug();
        }

        private void UpdateHitboxDebug()
        {
            if (!debugSphere) return;
            debugSphere.transform.position = GetSphereOrigin();
            // Drawn at a fixed scale of 6 units.
            debugSphere.transform.localScale = Vector3.one * 6f;
        }

        private Material MakeDebugMaterial()
        {
            // Copies the first renderer material on the model and tints it red. Any failure
            // returns null, and the sphere then keeps its default material.
            try
            {
                Transform modelTransform = GetModelTransform();
                Renderer r = modelTransform ? modelTransform.GetComponentInChildren<Renderer>() : null;
                if (r == null || r.sharedMaterial == null) return null;
                Material mat = new Material(r.sharedMaterial);
                if (mat.HasProperty("_Color")) mat.SetColor("_Color", new Color(1f, 0.1f, 0.1f, 0.5f));
                if (mat.HasProperty("_EmColor")) mat.SetColor("_EmColor", new Color(1f, 0f, 0f));
                if (mat.HasProperty("_EmPower")) mat.SetFloat("_EmPower", 4f);
                return mat;
            }
            catch { return null; }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The minimum interrupt priority comes from the mod's shared priority table for this
            // action.
            return AC6MechPriority.StateMin(MechAction.PileBunker);
        }
    }
}
