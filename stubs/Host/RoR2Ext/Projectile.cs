// Stand-in for the game's projectiles (RoR2.Projectile, not the real library): projectile parts and the manager that spawns them.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public float procCoefficient = 1f;
        public string startSound;
        public bool allowPrediction = true;
        public GameObject owner;
        public GameObject target;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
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
    }

    public class ProjectileGhostController : MonoBehaviour
    {
    }

    public class ProjectileNetworkTransform : MonoBehaviour
    {
        public float positionTransmitInterval = 0.033f;
    }

    public class MissileController : MonoBehaviour
    {
        public float deathTimer = 10f;
        public float giveupTimer = 8f;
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
            if (!info.projectilePrefab) return;
            GameObject projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            projectile.name = info.projectilePrefab.name;
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = info.owner;
                controller.target = info.target;
            }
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
