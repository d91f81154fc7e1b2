// Stand-in for the game's RoR2 combat and effects (not the real library): damage, bullets, blasts, target search, effects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        AOE = 1,
        IgniteOnHit = 2,
        Stun1s = 4,
        BypassArmor = 8,
        NonLethal = 16
    }

    [Flags]
    public enum DamageTypeExtended : ulong
    {
        Generic = 0
    }

    [Flags]
    public enum DamageSource : byte
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
        Equipment = 16
    }

    [Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }

        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType damageType)
        {
            return new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        }

        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b)
        {
            return new DamageTypeCombo(a.damageType | b.damageType, a.damageTypeExtended | b.damageTypeExtended, a.damageSource | b.damageSource);
        }

        public override string ToString()
        {
            return damageType + "/" + damageSource;
        }
    }

    public enum DamageColorIndex : byte
    {
        Default,
        Poison,
        CritHeal,
        Item,
        Heal,
        WeakPoint,
        Bleed
    }

    public struct ProcChainMask
    {
        public uint mask;
    }

    public enum AttackerFiltering
    {
        Default,
        AlwaysHit,
        NeverHitSelf,
        AlwaysHitSelf
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    // Which hurtboxes an attack from this team (and attacker) may hit: live, active, another team's.
    internal static class Targets
    {
        public static IEnumerable<HurtBox> Hittable(GameObject attacker, TeamIndex team, bool hitSelf)
        {
            foreach (HurtBox box in HurtBox.readOnlyInstancesList.ToArray())
            {
                HealthComponent health = box.healthComponent;
                if (health == null || !health.alive || !box.hurtBoxActive) continue;
                bool self = attacker != null && health.gameObject == attacker;
                if (self ? !hitSelf : team != TeamIndex.None && box.teamIndex == team) continue;
                yield return box;
            }
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel
        {
            None,
            DefaultBullet,
            Buckshot
        }

        public struct BulletHit
        {
            public Vector3 direction;
            public Vector3 point;
            public float distance;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
        }

        public delegate void ModifyOutgoingDamageCallback(BulletAttack bulletAttack, ref BulletHit hitInfo, DamageInfo damageInfo);

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public string muzzleName = "";
        public float damage = 1f;
        public float procCoefficient = 1f;
        public bool isCrit;
        public float force;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public float maxDistance = 200f;
        public LayerMask stopperMask = LayerIndex.CommonMasks.bullet;
        public LayerMask hitMask;
        public float radius;
        public bool smartCollision;
        public bool sniper;
        public float minSpread;
        public float maxSpread;
        public float spreadPitchScale = 1f;
        public float spreadYawScale = 1f;
        public uint bulletCount = 1u;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;
        public GameObject tracerEffectPrefab;
        public GameObject hitEffectPrefab;
        public ModifyOutgoingDamageCallback modifyOutgoingDamageCallback;

        // Each bullet hits the nearest hurtbox its ray passes within reach of (its radius plus one metre); one
        // whose stopper mask leaves out the hurtboxes' layer pierces and hits every one on its way.
        public void Fire()
        {
            TeamIndex team = TeamComponent.GetObjectTeam(owner);
            bool pierces = (stopperMask & LayerIndex.entityPrecise.mask) == 0;
            for (uint i = 0; i < bulletCount; i++)
            {
                // Every bullet takes this same direction, because minSpread, maxSpread and the
                // spread scales are never read. Several bullets therefore hit the same targets,
                // while the game scatters each bullet within the spread cone.
                Vector3 direction = aimVector.normalized;
                List<(HurtBox box, float along)> inReach = new List<(HurtBox, float)>();
                foreach (HurtBox box in Targets.Hittable(owner, team, false))
                {
                    Vector3 to = box.transform.position - origin;
                    float along = Vector3.Dot(to, direction);
                    if (along < 0f || along > maxDistance) continue;
                    if ((to - direction * along).magnitude > radius + 1f) continue;
                    inReach.Add((box, along));
                }
                inReach.Sort((a, b) => a.along.CompareTo(b.along));
                string shot = "bullet from " + (owner != null ? owner.name : "nothing") + " " + muzzleName + " (" + damage.ToString("0.##") + " " + damageType.damageSource + ")";
                if (inReach.Count == 0) HostLog.Game(shot + " hit nothing");
                foreach ((HurtBox best, float bestDistance) in inReach.Take(pierces ? inReach.Count : 1))
                {
                    HostLog.Game(shot + " hit " + best.healthComponent.name);
                    BulletHit hit = new BulletHit { direction = direction, point = origin + direction * bestDistance, distance = bestDistance, hitHurtBox = best, entityObject = best.healthComponent.gameObject };
                    // Damage is the full value at any range, since falloffModel is never read; in
                    // the game, the default bullet model lowers damage on distant hits.
                    DamageInfo info = new DamageInfo { damage = damage, crit = isCrit, attacker = owner, inflictor = weapon, position = hit.point, force = direction * force, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask };
                    modifyOutgoingDamageCallback?.Invoke(this, ref hit, info);
                    // Only the impact effect is spawned here. tracerEffectPrefab is never used,
                    // unlike the game, which draws a tracer for each bullet.
                    EffectManager.SimpleImpactEffect(hitEffectPrefab, hit.point, -direction, true);
                    best.healthComponent.TakeDamage(info);
                }
            }
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel
        {
            None,
            Linear,
            SweetSpot
        }

        public enum LoSType
        {
            None,
            NearestHit
        }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public Vector3 hitNormal;
            public float distanceSqr;
        }

        public struct BlastAttackDamageInfo
        {
            public GameObject attacker;
            public GameObject inflictor;
            public HealthComponent hitHealthComponent;
            public float damage;
            public bool crit;
            public Vector3 force;
            public Vector3 position;
            public float procCoefficient;
            public DamageTypeCombo damageType;
            public DamageColorIndex damageColorIndex;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public delegate void ModifyOutgoingBlastInfoCallback(ref BlastAttackDamageInfo blastAttackDamageInfo, HitPoint hitPoint);

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public LoSType losType;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
        public EffectIndex impactEffect = EffectIndex.Invalid;
        public ModifyOutgoingBlastInfoCallback modifyOutgoingBlastInfoCallback;

        // Hits each live body of another team once, through its hurtbox nearest to the centre.
        public Result Fire()
        {
            bool hitSelf = attackerFiltering == AttackerFiltering.AlwaysHitSelf;
            Dictionary<HealthComponent, HitPoint> nearest = new Dictionary<HealthComponent, HitPoint>();
            // losType is never read, so bodies behind walls are hit too; in the game, NearestHit
            // mode checks line of sight first.
            foreach (HurtBox box in Targets.Hittable(attacker, teamIndex, hitSelf))
            {
                float distanceSqr = (box.transform.position - position).sqrMagnitude;
                if (distanceSqr > radius * radius) continue;
                if (nearest.TryGetValue(box.healthComponent, out HitPoint known) && known.distanceSqr <= distanceSqr) continue;
                nearest[box.healthComponent] = new HitPoint { hurtBox = box, hitPosition = box.transform.position, hitNormal = (box.transform.position - position).normalized, distanceSqr = distanceSqr };
            }
            HitPoint[] hits = nearest.Values.ToArray();
            HostLog.Game("blast from " + (attacker != null ? attacker.name : "nothing") + " radius " + radius.ToString("0.##") + " at " + position + " hit " + hits.Length);
            foreach (HitPoint hit in hits)
            {
                // SweetSpot gives full damage here, as None does, whereas the game's SweetSpot
                // model cuts damage for targets away from the centre.
                float falloff = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(Mathf.Sqrt(hit.distanceSqr) / radius) * 0.75f : 1f;
                BlastAttackDamageInfo info = new BlastAttackDamageInfo
                {
                    attacker = attacker, inflictor = inflictor, hitHealthComponent = hit.hurtBox.healthComponent,
                    damage = baseDamage * falloff, crit = crit, force = hit.hitNormal * baseForce * falloff + bonusForce,
                    position = hit.hitPosition, procCoefficient = procCoefficient, damageType = damageType | DamageType.AOE, damageColorIndex = damageColorIndex
                };
                modifyOutgoingBlastInfoCallback?.Invoke(ref info, hit);
                if (info.hitHealthComponent == null) continue;
                if (impactEffect != EffectIndex.Invalid) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = hit.hitPosition }, true);
                // procChainMask never reaches the hit's DamageInfo in this stub, while the game
                // passes the blast's mask on to each hit.
                info.hitHealthComponent.TakeDamage(new DamageInfo
                {
                    attacker = info.attacker, inflictor = info.inflictor, damage = info.damage, crit = info.crit, force = info.force,
                    position = info.position, procCoefficient = info.procCoefficient, damageType = info.damageType, damageColorIndex = info.damageColorIndex
                });
            }
            return new Result { hitCount = hits.Length, hitPoints = hits };
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode
        {
            None,
            Distance,
            Angle,
            DistanceAndAngle
        }

        public TeamMask teamMaskFilter;
        public bool filterByLoS = true;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public SortMode sortMode = SortMode.Distance;
        public float minDistanceFilter;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        private List<HurtBox> candidates = new List<HurtBox>();

        // Bullseye hurtboxes of the masked teams, within the distance and angle, sorted.
        public void RefreshCandidates()
        {
            candidates = new List<HurtBox>();
            foreach (HurtBox box in HurtBox.readOnlyInstancesList)
            {
                // filterByLoS is never read, so hurtboxes behind walls stay in the results, unlike
                // the game's search, which drops them when the flag is set.
                if (!box.isBullseye || !box.hurtBoxActive || box.healthComponent == null || !box.healthComponent.alive) continue;
                if (!teamMaskFilter.HasTeam(box.teamIndex)) continue;
                Vector3 to = box.transform.position - searchOrigin;
                float distance = to.magnitude;
                if (distance < minDistanceFilter || distance > maxDistanceFilter) continue;
                if (searchDirection != Vector3.zero && Vector3.Angle(searchDirection, to) > maxAngleFilter) continue;
                candidates.Add(box);
            }
            Func<HurtBox, float> key = null;
            if (sortMode == SortMode.Distance) key = b => (b.transform.position - searchOrigin).sqrMagnitude;
            if (sortMode == SortMode.Angle) key = b => Vector3.Angle(searchDirection, b.transform.position - searchOrigin);
            if (sortMode == SortMode.DistanceAndAngle) key = b => (b.transform.position - searchOrigin).magnitude * (1f + Vector3.Angle(searchDirection, b.transform.position - searchOrigin) / 180f);
            if (key != null) candidates = candidates.OrderBy(key).ToList();
        }

        public IEnumerable<HurtBox> GetResults()
        {
            return candidates;
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public GameObject rootObject;
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // transmit is ignored, and any prefab spawns locally whether catalogued or not. The
            // game only spawns effects registered in EffectCatalog and sends them to clients when
            // transmit is set.
            if (effectPrefab == null || effectData == null) return;
            HostLog.Game("effect " + effectPrefab.name + " at " + effectData.origin);
            Spawn(effectPrefab, effectData);
        }

        private static void Spawn(GameObject effectPrefab, EffectData effectData)
        {
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component != null && component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
        }

        public static void SpawnEffect(EffectIndex effectIndex, EffectData effectData, bool transmit)
        {
            EffectDef def = EffectCatalog.GetEffectDef(effectIndex);
            if (def != null) SpawnEffect(def.prefab, effectData, transmit);
        }

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (effectPrefab == null || obj == null) return;
            ModelLocator locator = obj.GetComponent<ModelLocator>();
            ChildLocator children = locator != null && locator.modelTransform != null ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = children != null ? children.FindChild(muzzleName) : null;
            HostLog.Game("muzzle flash " + effectPrefab.name + " at " + muzzleName + " of " + obj.name);
            Spawn(effectPrefab, new EffectData { origin = muzzle != null ? muzzle.position : obj.transform.position, rootObject = obj });
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
        {
            if (effectPrefab == null) return;
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = normal == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(normal) }, transmit);
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public bool positionAtReferencedTransform;
        public bool parentToReferencedTransform;
        public string soundName;

        /// <summary>
        /// Only the sound is played: positionAtReferencedTransform and parentToReferencedTransform
        /// are never read, unlike the game's component, which places or parents the effect by them.
        /// </summary>
        private void Start()
        {
            Util.PlaySound(soundName, gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority
        {
            Low,
            Medium,
            Always
        }

        public VFXPriority vfxPriority;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        /// <summary>
        /// This is a plain field here; in the game, setting newDuration rescales the object's
        /// particle systems.
        /// </summary>
        public float newDuration = 1f;
    }

    /// <summary>
    /// Nothing animates the scale here, since the fields only store values, whereas the game's
    /// component scales the object over timeMax.
    /// </summary>
    public class ObjectScaleCurve : MonoBehaviour
    {
        public float timeMax = 1f;
        private float time;

        public void SetTimeMax(float newTimeMax)
        {
            timeMax = newTimeMax;
        }

        public void ForceExecution()
        {
            time = 0f;
        }
    }

    /// <summary>
    /// Nothing fades here, unlike the game's component, which animates the shader's alpha over
    /// timeMax.
    /// </summary>
    public class AnimateShaderAlpha : MonoBehaviour
    {
        public float timeMax = 1f;
    }

    /// <summary>
    /// Nothing changes the light here, unlike the game's component, which drives the light's
    /// intensity over timeMax.
    /// </summary>
    public class LightIntensityCurve : MonoBehaviour
    {
        public float timeMax = 1f;
    }
}
