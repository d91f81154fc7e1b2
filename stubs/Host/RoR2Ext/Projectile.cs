// Stand-in for the game's projectiles (RoR2.Projectile, not the real library): projectile parts and the manager that spawns them.
using System.Linq;
using UnityEngine;

namespace RoR2.Projectile
{
    // Flies the projectile by its rigidbody's velocity (falling when it uses gravity) and tells its impact
    // parts when it touches an enemy hurtbox (within its sphere's radius plus a metre) or goes into the ground (y < 0).
    public class ProjectileController : MonoBehaviour
    {
        /// <summary>
        /// No ghost is ever made from ghostPrefab in this stub. The game's controller spawns one
        /// from it to show the projectile.
        /// </summary>
        public GameObject ghostPrefab;
        public float procCoefficient = 1f;
        public string startSound;
        public bool allowPrediction = true;
        public GameObject owner;
        public GameObject target;
        private float flying;

        private void FixedUpdate()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (!body) return;
            float dt = Time.fixedDeltaTime;
            if (body.useGravity) body.velocity += Physics.gravity * dt;
            transform.position += body.velocity * dt;
            if ((flying += dt) >= 0.25f)
            {
                flying = 0f;
                HostLog.Game("projectile " + name + " flying at " + transform.position);
            }
            SphereCollider sphere = GetComponent<SphereCollider>();
            float reach = (sphere ? sphere.radius : 0f) + 1f;
            TeamFilter filter = GetComponent<TeamFilter>();
            HurtBox hit = Targets.Hittable(owner, filter ? filter.teamIndex : TeamIndex.None, false)
                .FirstOrDefault(b => (b.transform.position - transform.position).sqrMagnitude <= reach * reach);
            if (!hit && transform.position.y >= 0f) return;
            foreach (IProjectileImpactBehavior impact in GetComponents<IProjectileImpactBehavior>())
                impact.OnProjectileImpact(new ProjectileImpactInfo { hurtBox = hit, estimatedPointOfImpact = transform.position });
        }
    }

    public struct ProjectileImpactInfo
    {
        public HurtBox hurtBox;
        public Vector3 estimatedPointOfImpact;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    // Sets off straight ahead at its speed, and is gone at the end of its life.
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        private float age;

        private void Start()
        {
            GetComponent<Rigidbody>().velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            if ((age += Time.fixedDeltaTime) >= lifetime) Destroy(gameObject);
        }
    }

    // Goes off in a blast on impact (or, with timerAfterImpact, that long after it) or at the end of its life.
    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel;
        public bool destroyOnEnemy;
        public bool destroyOnWorld;
        public bool timerAfterImpact;
        public float lifetime;
        public GameObject explosionEffect;
        private float age;
        private bool impacted;
        private bool exploded;

        /// <summary>
        /// destroyOnEnemy and destroyOnWorld are never read here, so the first impact of any kind,
        /// enemy or ground, starts the blast or its timer. In the game these flags choose which
        /// impacts end the projectile.
        /// </summary>
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (impacted) return;
            impacted = true;
            age = 0f;
            if (!timerAfterImpact) Explode();
        }

        private void FixedUpdate()
        {
            if ((!timerAfterImpact || impacted) && (age += Time.fixedDeltaTime) >= lifetime) Explode();
        }

        private void Explode()
        {
            if (exploded) return;
            exploded = true;
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            TeamFilter filter = GetComponent<TeamFilter>();
            HostLog.Game("projectile " + name + " exploded at " + transform.position);
            EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            new BlastAttack
            {
                attacker = controller ? controller.owner : null, inflictor = gameObject, teamIndex = filter ? filter.teamIndex : TeamIndex.None,
                position = transform.position, radius = blastRadius, falloffModel = falloffModel, baseDamage = damage.damage * blastDamageCoefficient,
                crit = damage.crit, baseForce = damage.force, procCoefficient = blastProcCoefficient, damageType = damage.damageType
            }.Fire();
            Destroy(gameObject);
        }
    }

    // Hits the one body it touches with its own damage.
    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject impactEffect;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!gameObject.activeSelf) return;
            gameObject.SetActive(false);
            Destroy(gameObject);
            HostLog.Game("projectile " + name + " hit " + (impactInfo.hurtBox ? impactInfo.hurtBox.healthComponent.name : "the ground") + " at " + transform.position);
            EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position }, true);
            if (!impactInfo.hurtBox) return;
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            impactInfo.hurtBox.healthComponent.TakeDamage(new DamageInfo
            {
                damage = damage.damage, crit = damage.crit, attacker = controller ? controller.owner : null, inflictor = gameObject,
                position = transform.position, force = transform.forward * damage.force, procCoefficient = controller ? controller.procCoefficient : 1f,
                damageType = damage.damageType, damageColorIndex = damage.damageColorIndex
            });
        }
    }

    public class ProjectileGhostController : MonoBehaviour
    {
    }

    public class ProjectileNetworkTransform : MonoBehaviour
    {
        public float positionTransmitInterval = 0.033f;
    }

    // Flies at its speed, turning toward its controller's target until it gives up, and is gone at its death timer.
    public class MissileController : MonoBehaviour
    {
        public float maxVelocity = 25f;
        public float deathTimer = 10f;
        public float giveupTimer = 8f;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= deathTimer) Destroy(gameObject);
            ProjectileController controller = GetComponent<ProjectileController>();
            Vector3 heading = transform.forward;
            if (controller.target && age < giveupTimer) heading = (controller.target.transform.position - transform.position).normalized;
            transform.forward = Vector3.RotateTowards(transform.forward, heading, 8f * Time.fixedDeltaTime, 0f);
            GetComponent<Rigidbody>().velocity = transform.forward * maxVelocity;
        }
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public float damage;
        public float force;
        public bool crit;
        public ProcChainMask procChainMask;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        // Spawns a live copy of the prefab with the shot's owner, target and damage.
        public void FireProjectile(FireProjectileInfo info)
        {
            // info.procChainMask is dropped and the copy is never spawned on the network. The
            // game's manager passes the mask on to the projectile's controller and spawns the
            // projectile for clients.
            if (!info.projectilePrefab) return;
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            projectile.name = info.projectilePrefab.name;
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.target = info.target;
            }
            TeamFilter filter = projectile.GetComponent<TeamFilter>();
            if (filter) filter.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.crit = info.crit;
                damage.force = info.force;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            HostLog.Game("projectile " + projectile.name + " fired");
            if (controller && !string.IsNullOrEmpty(controller.startSound)) AkSoundEngine.PostEvent(controller.startSound, projectile);
        }
    }
}
