// Stand-in for the game's EntityStates (not the real one): the state base classes and the stock states the plug-in uses.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string typeName;

        public SerializableEntityStateType(Type stateType)
        {
            typeName = stateType != null ? stateType.AssemblyQualifiedName : "";
        }

        public SerializableEntityStateType(string typeName)
        {
            this.typeName = typeName;
        }

        public Type stateType
        {
            get { return string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName); }
            set { typeName = value != null ? value.AssemblyQualifiedName : ""; }
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;

        protected float age { get; set; }
        protected float fixedAge { get; set; }

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        protected bool isAuthority => Util.HasEffectiveAuthority(outer.gameObject);

        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        protected HealthComponent healthComponent => GetComponent<HealthComponent>();
        protected TeamComponent teamComponent => GetComponent<TeamComponent>();
        protected ModelLocator modelLocator => GetComponent<ModelLocator>();
        protected CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual void ModifyNextState(EntityState nextState)
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        protected T GetComponent<T>() where T : Component
        {
            return outer != null ? outer.GetComponent<T>() : null;
        }

        protected static void Destroy(UnityEngine.Object obj)
        {
            UnityEngine.Object.Destroy(obj);
        }

        protected Transform GetModelTransform()
        {
            ModelLocator locator = modelLocator;
            return locator != null ? locator.modelTransform : null;
        }

        protected Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model != null ? model.GetComponent<Animator>() : null;
        }

        protected Transform FindModelChild(string childName)
        {
            Transform model = GetModelTransform();
            ChildLocator locator = model != null ? model.GetComponent<ChildLocator>() : null;
            return locator != null ? locator.FindChild(childName) : null;
        }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator == null) return;
            int layer = animator.GetLayerIndex(layerName);
            if (layer >= 0) animator.PlayInFixedTime(animationStateName, layer, 0f);
        }

        /// <summary>
        /// The duration argument is ignored and the rate parameter is fixed at 1 here. The game's
        /// version sets that parameter so the animation lasts for duration.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            Animator animator = GetModelAnimator();
            if (animator == null) return;
            animator.SetFloat(playbackRateParam, 1f);
            PlayAnimation(layerName, animationStateName);
        }

        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (animator == null) return;
            int layer = animator.GetLayerIndex(layerName);
            if (layer >= 0) animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration, layer);
        }
    }

    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float critStat;
        protected float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body != null)
            {
                damageStat = body.damage;
                attackSpeedStat = body.attackSpeed;
                critStat = body.crit;
                moveSpeedStat = body.moveSpeed;
            }
        }

        protected Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            return bank != null ? bank.GetAimRay() : new Ray(transform.position, transform.forward);
        }

        protected bool RollCrit()
        {
            CharacterBody body = characterBody;
            return body != null && Util.CheckRoll(critStat, body.master);
        }

        protected TeamIndex GetTeam()
        {
            return TeamComponent.GetObjectTeam(gameObject);
        }

        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
            CameraTargetParams target = cameraTargetParams;
            if (target != null) target.AddRecoil(verticalMin, verticalMax, horizontalMin, horizontalMax);
        }

        /// <summary>
        /// Only the aim timer is set here, and snap is ignored. The game's version also turns the
        /// character toward the aim ray, and does so at once when snap is true.
        /// </summary>
        protected void StartAimMode(float duration, bool snap = false)
        {
            CharacterBody body = characterBody;
            if (body != null) body.SetAimTimer(duration);
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }

    // The main body state: moves by the input and hands the skill keys to the skills.
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            InputBankTest bank = inputBank;
            if (bank == null) return;
            CharacterMotor motor = characterMotor;
            if (motor != null) motor.moveDirection = bank.moveVector;
            CharacterDirection direction = characterDirection;
            if (direction != null) direction.moveVector = bank.moveVector;
            CharacterBody body = characterBody;
            if (body != null && bank.sprint.justPressed) body.isSprinting = !body.isSprinting;
            // Allows only a single jump from the ground, made by setting the vertical velocity.
            // The game's main state also handles air jumps up to the body's jump count.
            if (motor != null && body != null && bank.jump.justPressed && motor.isGrounded) motor.velocity.y = body.jumpPower;
            SkillLocator skills = skillLocator;
            if (skills == null) return;
            HandleSkill(skills.primary, ref bank.skill1);
            HandleSkill(skills.secondary, ref bank.skill2);
            HandleSkill(skills.utility, ref bank.skill3);
            HandleSkill(skills.special, ref bank.skill4);
        }

        private static void HandleSkill(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (skill == null || !button.down) return;
            if (skill.mustKeyPress && button.hasPressBeenClaimed) return;
            if (skill.ExecuteIfReady()) button.hasPressBeenClaimed = true;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }

    public class Idle : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }

    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 0.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    // Stock pistol shot; the plug-in only reads its effect prefabs.
    public class FirePistol2 : BaseSkillState
    {
        public static GameObject muzzleEffectPrefab = HostContent.Effect("MuzzleflashPistol");
        public static GameObject hitEffectPrefab = HostContent.Effect("HitsparkCommando");
        public static float baseDuration = 0.2f;

        /// <summary>
        /// Only waits out baseDuration scaled by attack speed and then returns to the main state.
        /// No bullet or effect is fired, unlike the game's state.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= baseDuration / attackSpeedStat && isAuthority) outer.SetNextStateToMain();
        }
    }
}

namespace EntityStates.Toolbot
{
    // Stock rebar shot; the plug-in only reads its muzzle flash through its configuration.
    public class FireSpear : BaseSkillState
    {
        public static GameObject muzzleFlashPrefab = HostContent.Effect("MuzzleflashToolbotRebar");
    }
}

namespace EntityStates.VagrantMonster
{
    // Stock nova charge; the plug-in only reads its static fields.
    public class ChargeMegaNova : BaseState
    {
        public static float baseDuration = 3f;
        public static float novaRadius = 80f;
        public static string chargingSoundString = "Play_vagrant_R_charge";
        public static GameObject chargingEffectPrefab = HostContent.NovaChargeEffect();
        public static GameObject areaIndicatorPrefab = HostContent.NovaAreaIndicator();
    }

    public class FireMegaNova : BaseState
    {
        public static float novaForce = 4000f;
        public static string novaSoundString = "Play_vagrant_R_explode";
        public static GameObject novaEffectPrefab = HostContent.Effect("VagrantNovaExplosion");
        public static GameObject novaImpactEffectPrefab = HostContent.Effect("VagrantNovaImpact");
    }
}
