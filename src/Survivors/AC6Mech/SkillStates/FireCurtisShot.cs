/*
 * Defines the mech's weapon-firing entity states: the Curtis rifle, a four-pod missile launcher, a
 * machine gun, a shotgun, the two-stage TaiYang volley and a stun projectile launcher. Most of
 * them derive from FireWeaponBase, which reads the owning state machine's name to decide whether
 * the left or right arm fires and builds muzzle and animation-layer names from that. Each state
 * plays effects and sounds on every copy, but only the authority deducts stock, fires bullets or
 * projectiles and returns the machine to its main state. The Curtis and TaiYang states also
 * serialize their timing or aim data so that remote copies line up with the authority.
 */
using AC6Mod;
using AC6Mod.Survivors.AC6Mech.Components;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Survivors.AC6Mech.SkillStates
{
    /// <summary>
    /// Fires the Curtis rifle either as a quick uncharged shot or as a charged full-body shot whose
    /// animation slot is booked in a CurtisFireQueue shared on the same GameObject, so that several
    /// charged shots play one after another rather than overlapping.
    /// </summary>
    public class FireCurtisShot : FireWeaponBase
    {
        /// <summary>
        /// Set before the state is entered and sent over the network, so remote copies pick the
        /// same path.
        /// </summary>
        public bool charged;
        /// <summary>
        /// Delay from entry to the booked animation start, computed on the authority and read on
        /// remote copies; it is relative so that clocks on different machines need not agree.
        /// </summary>
        private float startOffset;
        private const string FullBodyCurtisLayer = "Curtis Fire, Override";
        protected override string WeaponId => "1620";
        private const string FireStateRight = "FireCurtisBody";
        private const string FireStateLeft = "FireCurtisBody_L";
        private bool fired;
        private float recoverUntil;
        private bool animStarted;
        private float animStartTime;
        private float animEndTime;
        private float chargedFireTime;
        private bool locked;
        private CurtisFireQueue queue;
        private MechMovementLock moveLock;

        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetAimTimer(2f);
            if (!charged) return;
            PlayCrossfade(ArmLayer, "Empty", 0.05f);
            float clipLength = GetFireAnimDuration();
            // One queue per GameObject, created by the first charged shot and reused by later
            // ones.
            queue = gameObject.GetComponent<CurtisFireQueue>() ?? gameObject.AddComponent<CurtisFireQueue>();
            if (isAuthority)
            {
                // Reserve returns the time this shot's clip may begin, which can lie in the future
                // when an earlier charged shot still holds the queue.
                animStartTime = queue.Reserve(clipLength);
                startOffset = animStartTime - Time.fixedTime;
            }
            else
            {
                // Expects OnDeserialize to have filled startOffset; the same offset is then booked
                // on this copy's queue so later shots here are also pushed back.
                animStartTime = Time.fixedTime + startOffset;
                queue.ReserveAt(animStartTime, clipLength);
            }
            animEndTime = animStartTime + clipLength;
            // The charged bullet leaves fireDelay after the clip starts, not after entry, so
            // queued shots fire in order.
            chargedFireTime = animStartTime + FireCurtis.fireDelay;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterBody.SetAimTimer(2f);
            // Uncharged path: fire once after normalFireDelay, then hold for the recovery time
            // before handing back control.
            if (!charged)
            {
                if (!fired)
                {
                    if (fixedAge >= FireCurtis.normalFireDelay)
                    {
                        FireShot();
                        // Recovery counts from the firing moment, e.g. a delay of 0.1 and recovery
                        // of 0.3 ends the state at 0.4.
                        recoverUntil = fixedAge + FireCurtis.recovery;
                    }
                }
                else if (fixedAge >= recoverUntil && isAuthority) outer.SetNextStateToMain();
                return;
            }
            // Charged shots wait idle until the booked start time, then start the clip, extend the
            // back weapon and, on the authority, lock movement exactly once.
            if (!animStarted)
            {
                if (Time.fixedTime >= animStartTime)
                {
                    animStarted = true;
                    PlayCrossfade(FullBodyCurtisLayer, isLeftHand ? FireStateLeft : FireStateRight, 0.1f);
                    AC6BackWeaponController.Get(gameObject).ForceExtend();
                    if (isAuthority && characterMotor != null)
                    {
                        moveLock = MechMovementLock.Get(gameObject);
                        // The frame count is divided by 15, so a momentumStopFrame of 6 passes 0.4
                        // to Begin.
                        moveLock.Begin(characterMotor, FireCurtis.momentumStopFrame / 15f);
                        locked = true;
                    }
                }
                return;
            }
            // The lock is ticked every step until OnExit ends it.
            if (isAuthority && characterMotor != null && moveLock != null) moveLock.Tick(characterMotor);
            if (!fired && Time.fixedTime >= chargedFireTime) FireShot();
            // The state lasts until the end of its own clip, which also marks the end of its queue
            // slot.
            if (Time.fixedTime >= animEndTime && isAuthority) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Looks up the hand-specific Curtis clip in the animator and scales its length by
        /// ClipSpeed, e.g. a 1.2 s clip at ClipSpeed 1.5 gives 0.8 s; the fallback duration is used
        /// when no animator or matching clip exists.
        /// </summary>
        private float GetFireAnimDuration()
        {
            Animator anim = GetModelAnimator();
            if (anim != null && anim.runtimeAnimatorController != null)
            {
                foreach (AnimationClip clip in anim.runtimeAnimatorController.animationClips)
                {
                    if (clip == null) continue;
                    // The right-hand test excludes names ending in "Curtis Fire L" because that
                    // name also ends in "Curtis Fire" minus the suffix check.
                    if (isLeftHand ? clip.name.EndsWith("Curtis Fire L") : (clip.name.EndsWith("Curtis Fire") && !clip.name.EndsWith("Curtis Fire L")))
                        return clip.length / FireCurtis.ClipSpeed;
                }
            }
            return FireCurtis.fallbackFireAnimDuration;
        }

        /// <summary>
        /// Plays the muzzle flash and sound on every copy, then on the authority deducts stock and
        /// fires one hitscan bullet whose damage, force, radius and effects depend on charged.
        /// </summary>
        private void FireShot()
        {
            // Set first so both the uncharged and charged paths fire only once.
            fired = true;
            EffectManager.SimpleMuzzleFlash(
                charged ? FireCurtis.ChargedMuzzle : EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab,
                gameObject, MuzzleName, false);
            Util.PlaySound(charged ? "Play_AC6CurtisChargedShot" : "Play_commando_M1", gameObject);
            if (!isAuthority) return;

            // Stock is spent when the shot leaves rather than on entry, with different costs for
            // charged and uncharged shots.
            if (activatorSkillSlot != null) activatorSkillSlot.DeductStock(charged ? FireCurtis.chargedStockCost : FireCurtis.normalStockCost);

            Ray aimRay = GetAimRay();
            AddRecoil(charged ? -3f : -1.5f, charged ? -4f : -2.5f, -1f, 1f);

            var bullet = new BulletAttack
            {
                bulletCount = 1,
                aimVector = aimRay.direction,
                origin = aimRay.origin,
                damage = (charged ? FireCurtis.chargedDamage : FireCurtis.normalDamage) * damageStat,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageTypeCombo.GenericPrimary,
                falloffModel = BulletAttack.FalloffModel.None,
                maxDistance = FireCurtis.range,
                force = charged ? FireCurtis.chargedForce : FireCurtis.normalForce,
                hitMask = LayerIndex.CommonMasks.bullet,
                minSpread = 0f,
                maxSpread = 0f,
                isCrit = RollCrit(),
                owner = gameObject,
                muzzleName = MuzzleName,
                smartCollision = true,
                procCoefficient = 3f,
                radius = charged ? FireCurtis.chargedBulletRadius : AC6MechStaticValues.curtisNormalBulletRadius,
                tracerEffectPrefab = charged ? FireCurtis.ChargedTracer : FireCurtis.tracerEffectPrefab,
                hitEffectPrefab = charged ? FireCurtis.ChargedHit : EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab
            };
            if (charged)
            {
                // With only the world layer as stopper, the charged bullet is halted by terrain
                // but not by the bodies it hits.
                bullet.stopperMask = LayerIndex.world.mask;
            }
            else
            {
                // Uncharged shots have no built-in falloff and instead scale damage by distance
                // through this callback.
                bullet.modifyOutgoingDamageCallback = ApplyNormalFalloff;
            }
            bullet.Fire();
        }

        /// <summary>
        /// Scales damage and force by hit distance: full value up to the start distance, falling
        /// linearly to the minimum multiplier at the end distance and clamped beyond it. With start
        /// 20, end 60 and minimum 0.5, a hit at 40 gives t 0.5 and a multiplier of 0.75.
        /// </summary>
        private static void ApplyNormalFalloff(BulletAttack bulletAttack, ref BulletAttack.BulletHit hitInfo, DamageInfo damageInfo)
        {
            float t = Mathf.InverseLerp(AC6MechStaticValues.curtisNormalFalloffStart, AC6MechStaticValues.curtisNormalFalloffEnd, hitInfo.distance);
            float mult = Mathf.Lerp(1f, AC6MechStaticValues.curtisNormalFalloffMinDamage, t);
            damageInfo.damage *= mult;
            damageInfo.force *= mult;
        }

        public override void OnExit()
        {
            // Releases the movement lock only if this state took it.
            if (locked && moveLock != null) { moveLock.End(characterMotor); locked = false; }
            PlayCrossfade(ArmLayer, "Empty", 0.1f);
            // Only clear the full-body override when no other Curtis shot still
            // needs it.
            if (!(charged && queue != null && queue.HasShotAfter(animEndTime))) PlayCrossfade(FullBodyCurtisLayer, "Empty", 0.1f);
            base.OnExit();
        }
        /// <summary>
        /// Written order must match the read order in OnDeserialize.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(charged);
            writer.Write(startOffset);
        }
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charged = reader.ReadBoolean();
            startOffset = reader.ReadSingle();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return charged ? AC6MechPriority.StateMin(MechAction.CurtisCharged) : AC6MechPriority.StateMin(MechAction.CurtisUncharged);
        }
    }

    /// <summary>
    /// Fires four homing-capable missiles at once, one from each numbered pod muzzle, shortly after
    /// entry and then returns to main.
    /// </summary>
    public class FireHML : FireWeaponBase
    {
        private const string FireClip = "FireMG";
        private static float LaunchTime => 0.1f;
        /// <summary>
        /// Release at 4/15 s, about 0.27 s, leaving a short window after launch at 0.1 s.
        /// </summary>
        private static float ReleaseTime => 4f / 15f;
        private bool fired;
        protected override string WeaponId => "2210";
        private string LauncherLayer => isLeftHand ? "HML Launcher L" : "HML Launcher R";

        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetAimTimer(3f);
            PlayCrossfade(ArmLayer, FireClip, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The launcher animation and sound play on all copies; only the authority spawns
            // projectiles.
            if (!fired && fixedAge >= LaunchTime)
            {
                fired = true;
                this.PlayAnimation(LauncherLayer, "Fire");
                Util.PlaySound("Play_item_proc_missile_fire", gameObject);
                if (isAuthority) FireMissiles();
            }
            if (fixedAge >= ReleaseTime && isAuthority) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Aims every pod at the reticle point rather than along the aim ray, so pods spread across
        /// the launcher converge on one spot.
        /// </summary>
        private void FireMissiles()
        {
            GameObject prefab = AC6MechAssets.hmlProjectilePrefab;
            // Without a projectile prefab nothing is fired.
            if (prefab == null) return;

            var volley = BmlMissileVolley.Acquire(characterBody);
            Vector3 aimed = SongbirdAim.ReticlePoint(characterBody);
            // Crit is rolled once, so all four missiles share it.
            bool crit = RollCrit();
            const int PODS = 4;
            for (int i = 0; i < PODS; i++)
            {
                Transform muzzle = FindModelChild(MuzzleName + "_" + (i + 1));
                // A missing pod muzzle falls back to the aim ray origin.
                Vector3 origin = muzzle ? muzzle.position : GetAimRay().origin;
                Vector3 dir = aimed - origin;
                // When the muzzle sits on the reticle point the direction would be near zero, so
                // the aim direction is used instead.
                if (dir.sqrMagnitude < 0.0001f) dir = GetAimRay().direction;
                // Since i stays below PODS, integer division makes i / PODS zero, so every pod
                // gets the first entry of the volley; an empty volley leaves the missiles without
                // a target.
                HurtBox lockTarget = volley.Count > 0 ? volley[(i / PODS) % volley.Count] : null;
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = prefab,
                    position = origin,
                    rotation = Quaternion.LookRotation(dir.normalized),
                    owner = gameObject,
                    damage = 2.5f * damageStat,
                    force = AC6MechStaticValues.hmlForce,
                    crit = crit,
                    target = lockTarget ? lockTarget.gameObject : null,
                    damageColorIndex = DamageColorIndex.Default
                });
            }
        }

        public override void OnExit()
        {
            PlayCrossfade(ArmLayer, "Empty", 0.1f);
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return AC6MechPriority.StateMin(MechAction.HML);
        }
    }

    /// <summary>
    /// Full-auto machine gun that fires for as long as the primary button is held, always from the
    /// right arm and its fixed muzzle.
    /// </summary>
    public class FireMachineGun : EntityStates.BaseSkillState
    {
        public static float damageCoefficient = 0.9f;
        public static float fireRate = 5f;
        public static float procCoefficient = 0.9f;
        public static float force = 120f;
        public static float recoil = 1f;
        public static float range = 256f;
        public static float baseSpread = 0.5f;
        public static GameObject tracerEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");
        private const string MuzzleName = "MuzzleGun";
        private const string ArmLayer = "Right Arm, Override";
        private float fireInterval;
        private float nextFireTime;

        public override void OnEnter()
        {
            base.OnEnter();
            // fireRate 5 gives a base interval of 0.2 s.
            fireInterval = 1f / fireRate;
            // Starting at zero fires the first round on the first fixed step.
            nextFireTime = 0f;
            characterBody.SetAimTimer(3f);
            PlayCrossfade(ArmLayer, "FireMG", 0.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterBody.SetAimTimer(3f);
            // The loop can fire several rounds in one step after a long frame; each gap is divided
            // by the current attack speed, so at attack speed 2 rounds come every 0.1 s.
            while (fixedAge >= nextFireTime)
            {
                FireOneRound();
                nextFireTime += fireInterval / attackSpeedStat;
            }
            // Only the authority reads input, and releasing the primary button ends the burst.
            if (isAuthority && inputBank != null && !inputBank.skill1.down) outer.SetNextStateToMain();
        }

        private void FireOneRound()
        {
            // Bloom, flash and sound run on every copy, while the bullet itself is authority-only.
            characterBody.AddSpreadBloom(AC6MechStaticValues.mgSpreadBloomPerShot);
            EffectManager.SimpleMuzzleFlash(EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab, gameObject, MuzzleName, false);
            Util.PlaySound("Play_commando_M1", gameObject);
            if (!isAuthority) return;
            Ray aimRay = GetAimRay();
            AddRecoil(-0.4f * recoil, -0.8f * recoil, -0.3f * recoil, 0.3f * recoil);
            new BulletAttack
            {
                bulletCount = 1,
                aimVector = aimRay.direction,
                origin = aimRay.origin,
                damage = damageCoefficient * damageStat,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageTypeCombo.GenericPrimary,
                falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                maxDistance = range,
                force = force,
                hitMask = LayerIndex.CommonMasks.bullet,
                minSpread = 0f,
                maxSpread = baseSpread,
                isCrit = RollCrit(),
                owner = gameObject,
                muzzleName = MuzzleName,
                smartCollision = true,
                procChainMask = default,
                procCoefficient = procCoefficient,
                radius = AC6MechStaticValues.mgBulletRadius,
                sniper = false,
                stopperMask = LayerIndex.CommonMasks.bullet,
                weapon = null,
                tracerEffectPrefab = tracerEffectPrefab,
                spreadPitchScale = 1f,
                spreadYawScale = 1f,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab
            }.Fire();
        }

        public override void OnExit()
        {
            PlayCrossfade(ArmLayer, "Empty", 0.15f);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return AC6MechPriority.StateMin(MechAction.MachineGun);
        }
    }

    /// <summary>
    /// Fires one shotgun blast of several pellets partway through a short, attack-speed-scaled
    /// state.
    /// </summary>
    public class FireShotgun : FireWeaponBase
    {
        public static float totalDamageCoefficient = 12f;
        public static int pelletCount = 13;
        public static float procCoefficient = 0.9f;
        public static float force = 250f;
        public static float range = 120f;
        public static float spreadDegrees = 9f;
        public static float baseDuration = 0.55f;
        public static GameObject tracerEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");
        private const string FireClip = "FireMG";
        private float duration;
        private bool fired;
        protected override string WeaponId => "1520";

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1 the state lasts 0.55 s; at 2 it lasts 0.275 s.
            duration = baseDuration / attackSpeedStat;
            characterBody.SetAimTimer(3f);
            PlayCrossfade(ArmLayer, FireClip, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The blast leaves at 12% of the duration, about 0.066 s at attack speed 1.
            if (!fired && fixedAge >= duration * 0.12f)
            {
                fired = true;
                Fire();
            }
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        private void Fire()
        {
            EffectManager.SimpleMuzzleFlash(EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab, gameObject, MuzzleName, false);
            Util.PlaySound("Play_commando_shotgun", gameObject);
            if (!isAuthority) return;
            Ray aimRay = GetAimRay();
            AddRecoil(-2f, -3f, -1.5f, 1.5f);
            characterBody.AddSpreadBloom(1.5f);
            // Total damage is split evenly, 12/13 of damageStat per pellet with the defaults, so
            // all pellets hitting adds up to 12 times damageStat; pelletCount must be positive for
            // the uint cast and the division.
            new BulletAttack
            {
                bulletCount = (uint)pelletCount,
                aimVector = aimRay.direction,
                origin = aimRay.origin,
                damage = totalDamageCoefficient / pelletCount * damageStat,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageTypeCombo.GenericPrimary,
                falloffModel = BulletAttack.FalloffModel.Buckshot,
                maxDistance = range,
                force = force,
                hitMask = LayerIndex.CommonMasks.bullet,
                minSpread = 0f,
                maxSpread = spreadDegrees,
                isCrit = RollCrit(),
                owner = gameObject,
                muzzleName = MuzzleName,
                smartCollision = true,
                procCoefficient = procCoefficient,
                radius = 0.3f,
                spreadPitchScale = 1f,
                spreadYawScale = 1f,
                tracerEffectPrefab = tracerEffectPrefab,
                hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab
            }.Fire();
        }

        public override void OnExit()
        {
            PlayCrossfade(ArmLayer, "Empty", 0.1f);
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return AC6MechPriority.StateMin(MechAction.Shotgun);
        }
    }

    /// <summary>
    /// Wind-up for the TaiYang volley: cancels sprint flight, extends the back weapon, plays the
    /// fire animation and at 2/15 s hands over to TaiYangLaunch with the computed blast points.
    /// </summary>
    public class FireTaiYang : EntityStates.BaseSkillState
    {
        public const string Layer = "TaiYang, Override";
        public const string State = "TaiYangFire";
        private static float LaunchTime => 2f / 15f;
        private bool handedOff;

        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.GetComponent<SprintFlightController>()?.Interrupt();
            AC6BackWeaponController.Get(gameObject).ForceExtend();
            StartAimMode(2f, false);
            PlayCrossfade(Layer, State, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && !handedOff && fixedAge >= LaunchTime)
            {
                handedOff = true;
                // holdSeconds is the remainder of the fire clip, never negative, so the launch
                // state keeps the animation until it ends.
                outer.SetNextState(new TaiYangLaunch
                {
                    points = ResolveVolley(),
                    crit = RollCrit(),
                    holdSeconds = Mathf.Max(0f, ClipLength() - fixedAge)
                });
            }
        }

        public override void OnExit()
        {
            // After hand-off the layer keeps playing and TaiYangLaunch clears it on exit; it is
            // cleared here only when the state ends early.
            if (!handedOff && isAuthority) PlayCrossfade(Layer, "Empty", 0.1f);
            base.OnExit();
        }

        /// <summary>
        /// Builds 11 blast points in a horizontal fan 10 degrees apart, from +50 to -50 degrees
        /// around the line from the left muzzle to the reticle point.
        /// </summary>
        private Vector3[] ResolveVolley()
        {
            const int count = 11;
            const float spacing = 10f;
            float startAngle = (count - 1) * 0.5f * spacing;
            Transform muzzle = FindModelChild("MuzzleWeaponL_0510");
            Vector3 origin = muzzle ? muzzle.position : GetAimRay().origin;
            Vector3 forward = SongbirdAim.ReticlePoint(characterBody) - origin;
            if (forward.sqrMagnitude < 0.0001f) forward = GetAimRay().direction;
            forward.Normalize();
            // The fan turns about the aim's own up axis, so it tilts with the aim pitch.
            Vector3 axis = Quaternion.LookRotation(forward, Vector3.up) * Vector3.up;
            int mask = LayerIndex.world.mask.value | LayerIndex.defaultLayer.mask.value;
            Vector3[] points = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                float angle = startAngle - i * spacing;
                Vector3 dir = Quaternion.AngleAxis(angle, axis) * forward;
                // Dividing by the cosine puts every ray's end on a plane at taiYangRange ahead; at
                // 50 degrees with range 30 the ray is about 46.7 long. The widest angle is 50, so
                // the cosine never reaches zero.
                float distance = AC6MechStaticValues.taiYangRange / Mathf.Cos(angle * Mathf.Deg2Rad);
                // A ray stopped by world or default geometry uses the hit point; otherwise its far
                // end is used.
                points[i] = Physics.Raycast(origin, dir, out RaycastHit hit, distance, mask, QueryTriggerInteraction.Ignore) ? hit.point : origin + dir * distance;
            }
            return points;
        }

        /// <summary>
        /// Finds the TaiYang clip by exact name or a "|" prefixed name and returns its raw length,
        /// with 4/15 s when no clip matches.
        /// </summary>
        private float ClipLength()
        {
            Animator anim = GetModelAnimator();
            if (anim != null && anim.runtimeAnimatorController != null)
            {
                foreach (AnimationClip clip in anim.runtimeAnimatorController.animationClips)
                {
                    if (clip == null)
                    {
                        continue;
                    }
                    if (clip.name == State || clip.name.EndsWith("|" + State))
                    {
                        return clip.length;
                    }
                }
            }
            return 4f / 15f;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return AC6MechPriority.StateMin(MechAction.TaiYang);
        }
    }

    /// <summary>
    /// Carries the resolved points, crit roll and remaining hold time from FireTaiYang, schedules
    /// the blasts and waits out the animation.
    /// </summary>
    public class TaiYangLaunch : EntityStates.BaseState
    {
        public Vector3[] points;
        public bool crit;
        public float holdSeconds;

        public override void OnEnter()
        {
            base.OnEnter();
            // Runs on every copy that has points and a body; the damage is 6 times damageStat.
            if (points != null && characterBody != null)
            {
                AC6Mod.Survivors.AC6Mech.Components.TaiYangBlastRunner.Schedule(gameObject, characterBody.teamComponent.teamIndex, 6f * damageStat, crit, points);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= holdSeconds && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            PlayCrossfade("TaiYang, Override", "Empty", 0.1f);
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(crit);
            writer.Write(holdSeconds);
            int n = points != null ? points.Length : 0;
            // The count is sent as one byte, so at most 255 points fit; a null array is written as
            // zero points.
            writer.Write((byte)n);
            for (int i = 0; i < n; i++) writer.Write(points[i]);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            crit = reader.ReadBoolean();
            holdSeconds = reader.ReadSingle();
            // A zero count yields an empty array rather than null, so the schedule call in OnEnter
            // still runs with no points.
            int n = reader.ReadByte();
            points = new Vector3[n];
            for (int i = 0; i < n; i++) points[i] = reader.ReadVector3();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return AC6MechPriority.StateMin(MechAction.TaiYang);
        }
    }

    /// <summary>
    /// Launches a single stunning projectile toward the reticle point after a fixed delay and ends
    /// after a fixed duration, neither scaled by attack speed.
    /// </summary>
    public class FireTherapist : FireWeaponBase
    {
        private const string FireClip = "FireMG";
        protected override string WeaponId => "2130";
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetAimTimer(3f);
            PlayCrossfade(ArmLayer, FireClip, 0.05f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!fired && fixedAge >= AC6MechStaticValues.therapistFireDelay)
            {
                fired = true;
                Fire();
            }
            if (fixedAge >= AC6MechStaticValues.therapistDuration && isAuthority) outer.SetNextStateToMain();
        }

        private void Fire()
        {
            EffectManager.SimpleMuzzleFlash(EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab, gameObject, MuzzleName, false);
            Util.PlaySound("Play_commando_M2_grenade_throw", gameObject);
            // The remote copy and a missing prefab both stop here, so there is no recoil without a
            // projectile.
            if (!isAuthority || AC6MechAssets.therapistProjectilePrefab == null) return;

            Transform muzzle = FindModelChild(MuzzleName);
            Vector3 origin = muzzle ? muzzle.position : GetAimRay().origin;
            Vector3 dir = SongbirdAim.ReticlePoint(characterBody) - origin;
            if (dir.sqrMagnitude < 0.0001f) dir = GetAimRay().direction;
            AddRecoil(-1f, -2f, -0.5f, 0.5f);

            // The damage type marks the shot as secondary from the left arm and primary from the
            // right, and always adds a one-second stun.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = AC6MechAssets.therapistProjectilePrefab,
                position = origin,
                rotation = Quaternion.LookRotation(dir.normalized),
                owner = gameObject,
                damage = 0.05f * damageStat,
                force = AC6MechStaticValues.therapistForce,
                crit = RollCrit(),
                damageColorIndex = DamageColorIndex.Default,
                damageTypeOverride = (isLeftHand ? DamageTypeCombo.GenericSecondary : DamageTypeCombo.GenericPrimary) | DamageType.Stun1s
            });
        }

        public override void OnExit()
        {
            PlayCrossfade(ArmLayer, "Empty", 0.1f);
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return AC6MechPriority.StateMin(MechAction.Therapist);
        }
    }

    /// <summary>
    /// Common base for the arm weapons: works out which hand fires and derives the muzzle name and
    /// animation layer from it.
    /// </summary>
    public abstract class FireWeaponBase : EntityStates.BaseSkillState
    {
        protected bool isLeftHand;
        protected virtual string WeaponId => null;
        /// <summary>
        /// With a WeaponId of "1620" on the right arm this gives "MuzzleWeaponR_1620"; without an
        /// id it gives "MuzzleWeaponR".
        /// </summary>
        protected string MuzzleName => WeaponId == null ? (isLeftHand ? "MuzzleWeaponL" : "MuzzleWeaponR") : (isLeftHand ? "MuzzleWeaponL_" : "MuzzleWeaponR_") + WeaponId;
        protected string ArmLayer => isLeftHand ? "Left Arm, Override" : "Right Arm, Override";
        public override void OnEnter()
        {
            base.OnEnter();
            // Only a state machine named "Weapon3" counts as the left hand, and this is set in
            // OnEnter, so MuzzleName and ArmLayer are correct only after base.OnEnter has run.
            isLeftHand = this.outer != null && this.outer.customName == "Weapon3";
        }

        /// <summary>
        /// The left hand follows the secondary button and the right the primary; with no input bank
        /// it reports not held.
        /// </summary>
        protected bool FireButtonDown()
        {
            if (inputBank == null) return false;
            return isLeftHand ? inputBank.skill2.down : inputBank.skill1.down;
        }
    }
}
