// Stand-in for the game's RoR2 character parts (not the real library): body, master, motor, direction, model, health, input, teams.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public enum HullClassification
    {
        Human,
        Golem,
        BeetleQueen
    }

    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Lunar,
        Void,
        Count
    }

    public struct TeamMask
    {
        public byte a;

        public bool HasTeam(TeamIndex team)
        {
            return team >= 0 && (a & (1 << (int)team)) != 0;
        }

        public static TeamMask GetEnemyTeams(TeamIndex team)
        {
            TeamMask mask = new TeamMask();
            for (TeamIndex t = TeamIndex.Neutral; t < TeamIndex.Count; t++)
                if (t != team && t != TeamIndex.Neutral) mask.a |= (byte)(1 << (int)t);
            return mask;
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0,
            IgnoreFallDamage = 1,
            Mechanical = 2,
            Masterless = 4,
            ImmuneToExecutes = 16,
            SprintAnyDirection = 32
        }

        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instancesList.AsReadOnly();

        public BodyIndex bodyIndex = BodyIndex.None;
        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.clear;
        public GameObject _defaultCrosshairPrefab;
        public bool hideCrosshair;
        public GameObject preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public BodyFlags bodyFlags;
        public bool rootMotionInMainState;
        public HullClassification hullClassification;
        public bool isChampion;
        public Transform aimOriginTransform;
        public EntityStateMachine[] vehicleIdleStateMachine = Array.Empty<EntityStateMachine>();
        public uint skinIndex;
        public GameObject currentVehicle;
        private int suspendEquipmentInputCount;

        public float baseMaxHealth, baseRegen, baseMaxShield, baseMoveSpeed, baseAcceleration, baseJumpPower;
        public float baseDamage, baseAttackSpeed, baseCrit, baseArmor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public bool autoCalculateLevelStats;
        public float levelMaxHealth, levelRegen, levelMaxShield, levelMoveSpeed, levelJumpPower;
        public float levelDamage, levelAttackSpeed, levelCrit, levelArmor;

        public float level { get; private set; } = 1f;
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float maxShield { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; } = 1f;
        public float crit { get; private set; }
        public float armor { get; private set; }
        public float aimTimer { get; private set; }
        public float spreadBloomAngle { get; private set; }

        private bool sprinting;
        public bool isSprinting
        {
            get { return sprinting; }
            set
            {
                if (sprinting == value) return;
                sprinting = value;
                RecalculateStats();
            }
        }

        public CharacterMaster master { get; set; }
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Vector3 corePosition => transform.position;
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);

        public event Action<CharacterBody> onRecalculateStats;

        private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        private void Start()
        {
            RecalculateStats();
        }

        private void FixedUpdate()
        {
            aimTimer = Mathf.Max(0f, aimTimer - Time.fixedDeltaTime);
            spreadBloomAngle = Mathf.Max(0f, spreadBloomAngle - 3f * Time.fixedDeltaTime);
        }

        public int GetBuffCount(BuffDef buffDef)
        {
            return buffDef != null && buffs.TryGetValue(buffDef, out int count) ? count : 0;
        }

        public bool HasBuff(BuffDef buffDef)
        {
            return GetBuffCount(buffDef) > 0;
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef == null) return;
            int count = GetBuffCount(buffDef);
            buffs[buffDef] = buffDef.canStack || count == 0 ? count + 1 : count;
            RecalculateStats();
            HostLog.Game("buff " + buffDef.name + " added to " + name + " (" + buffs[buffDef] + "), armor " + armor.ToString("0.##"));
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            int count = GetBuffCount(buffDef);
            if (count == 0) return;
            buffs[buffDef] = count - 1;
            RecalculateStats();
            HostLog.Game("buff " + buffDef.name + " removed from " + name + " (" + (count - 1) + "), armor " + armor.ToString("0.##"));
        }

        // Stats from the base and per-level values, sprint, and the stats hook.
        public void RecalculateStats()
        {
            // level never changes in this stub, so lv is always 0 and the per-level values add
            // nothing. The game sets level from experience, derives the per-level values itself
            // when autoCalculateLevelStats is on, and lets items and buffs change the stats; this
            // stub ignores all three.
            float lv = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * lv;
            regen = baseRegen + levelRegen * lv;
            maxShield = baseMaxShield + levelMaxShield * lv;
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * lv) * (sprinting ? sprintingSpeedMultiplier : 1f);
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * lv;
            maxJumpCount = baseJumpCount;
            damage = baseDamage + levelDamage * lv;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * lv;
            crit = baseCrit + levelCrit * lv;
            R2API.RecalculateStatsAPI.StatHookEventArgs args = R2API.RecalculateStatsAPI.Apply(this);
            armor = baseArmor + levelArmor * lv + args.armorAdd;
            onRecalculateStats?.Invoke(this);
        }

        // The body's own first state (an intro, a pod...) replaces the Body machine's initial state.
        public void SetBodyStateToPreferredInitialState()
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            EntityState state = EntityStateCatalog.InstantiateState(preferredInitialStateType.stateType);
            if (machine != null && state != null) machine.SetNextState(state);
        }

        public void SetAimTimer(float duration)
        {
            aimTimer = duration;
        }

        public void AddSpreadBloom(float value)
        {
            spreadBloomAngle = Mathf.Min(spreadBloomAngle + value, 10f);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public readonly Loadout loadout = new Loadout();
        private CharacterBody body;

        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        public CharacterBody GetBody()
        {
            return body;
        }

        // Spawns the body prefab at the position, links it to this master and gives each skill slot (by its
        // place among the body's skills) the loadout's variant; the body starts at full health.
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            GameObject bodyObject = Instantiate(bodyPrefab, position, rotation);
            body = bodyObject.GetComponent<CharacterBody>();
            body.master = this;
            TeamComponent team = bodyObject.GetComponent<TeamComponent>();
            if (team != null) team.teamIndex = teamIndex;
            GenericSkill[] skills = bodyObject.GetComponents<GenericSkill>();
            for (int i = 0; i < skills.Length; i++)
            {
                SkillFamily.Variant[] variants = skills[i].skillFamily != null ? skills[i].skillFamily.variants : Array.Empty<SkillFamily.Variant>();
                uint variant = loadout.bodyLoadoutManager.GetSkillVariant(body.bodyIndex, i);
                if (variant < variants.Length) skills[i].SetBaseSkill(variants[variant].skillDef);
            }
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            // The preferred initial state is a player's entry; a monster starts in its machine's initial state.
            if (playerCharacterMasterController) body.SetBodyStateToPreferredInitialState();
            return body;
        }
    }

    // Hands the local user's input to the body each fixed step: the buttons of its input player, the move
    // input and the aim at the crosshair's point.
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
        public Vector3? aimPoint;
        public Vector3 moveInput;

        private void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterMaster>().GetBody();
            Rewired.Player input = networkUser != null && networkUser.localUser != null ? networkUser.localUser.inputPlayer : null;
            InputBankTest bank = body ? body.inputBank : null;
            if (!bank || input == null) return;
            bool Down(string action) => input.GetButton(HostPlay.ActionId(action));
            bank.skill1.PushState(Down("skill1"));
            bank.skill2.PushState(Down("skill2"));
            bank.skill3.PushState(Down("skill3"));
            bank.skill4.PushState(Down("skill4"));
            bank.jump.PushState(Down("jump"));
            bank.sprint.PushState(Down("sprint"));
            bank.interact.PushState(Down("interact"));
            if (aimPoint.HasValue) bank.aimDirection = aimPoint.Value - bank.aimOrigin;
            bank.moveVector = moveInput;
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public struct GravityParameters
        {
            public int environmentalAntiGravityGranterCount;
            public int antiGravityNeutralizerCount;
            public int channeledAntiGravityGranterCount;

            public bool CheckShouldUseGravity()
            {
                return environmentalAntiGravityGranterCount <= 0 && channeledAntiGravityGranterCount <= 0 || antiGravityNeutralizerCount > 0;
            }
        }

        public Vector3 velocity;
        public Vector3 moveDirection;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public GravityParameters gravityParameters { get; set; }

        private bool wasMoving, wasAirborne;
        private float highest;

        // Without world geometry the ground is the plane y = 0; a forced unground keeps the body off it.
        public bool isGrounded
        {
            get
            {
                KinematicCharacterController.KinematicCharacterMotor kcc = GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
                return transform.position.y <= 0f && velocity.y <= 0f && !(kcc && kcc.MustUnground);
            }
        }

        // The flat velocity turns toward the wanted one at the body's acceleration (air control's share of
        // it in the air), gravity pulls in the air, and the moves a person would see are printed.
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            CharacterBody body = GetComponent<CharacterBody>();
            float speed = body != null ? body.moveSpeed : 0f;
            bool grounded = isGrounded;
            if (grounded || !disableAirControlUntilCollision)
            {
                Vector3 target = moveDirection * speed;
                float step = (body != null ? body.acceleration : 0f) * dt * (grounded ? 1f : airControl);
                Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), new Vector3(target.x, 0f, target.z), step);
                velocity.x = flat.x;
                velocity.z = flat.z;
            }
            if (!grounded && gravityParameters.CheckShouldUseGravity()) velocity.y += Physics.gravity.y * dt;
            Vector3 from = transform.position;
            Vector3 position = from + velocity * dt;
            if (position.y < 0f && velocity.y <= 0f)
            {
                position.y = 0f;
                velocity.y = 0f;
                disableAirControlUntilCollision = false;
            }
            transform.position = position;
            float flatSpeed = new Vector3(velocity.x, 0f, velocity.z).magnitude;
            if (flatSpeed > 0.1f != wasMoving) HostLog.Game(name + (wasMoving ? " stopped at " + position : " moving at " + flatSpeed.ToString("0.##") + " m/s from " + from));
            wasMoving = flatSpeed > 0.1f;
            if (position.y > 0f && !wasAirborne) HostLog.Game(name + " left the ground at " + from);
            highest = wasAirborne ? Mathf.Max(highest, position.y) : position.y;
            if (position.y <= 0f && wasAirborne) HostLog.Game(name + " landed at " + position + " from " + highest.ToString("0.#") + " m up");
            wasAirborne = position.y > 0f;
        }
    }

    public class RootMotionAccumulator : MonoBehaviour
    {
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Transform overrideAnimatorForwardTransform;
        public RootMotionAccumulator rootMotionAccumulator;
        public Animator modelAnimator;
        public bool driveFromRootRotation;
        public float turnSpeed = 360f;
        public Vector3 moveVector;
        private float yaw;

        public Vector3 forward
        {
            get { return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward; }
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 0.0001f) yaw = Quaternion.LookRotation(value).eulerAngles.y;
                Apply();
            }
        }

        private void Update()
        {
            Vector3 flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat.sqrMagnitude > 0.0001f)
            {
                float target = Quaternion.LookRotation(flat).eulerAngles.y;
                float delta = Mathf.DeltaAngle(yaw, target);
                yaw += Mathf.Clamp(delta, -turnSpeed * Time.deltaTime, turnSpeed * Time.deltaTime);
            }
            Apply();
        }

        private void Apply()
        {
            if (targetTransform != null) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public class TemporaryOverlayInstance
    {
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        public ItemDisplayRuleSet itemDisplayRuleSet;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public bool alive => health > 0f;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body != null ? body.maxHealth : 0f;

        private void Start()
        {
            if (health <= 0f) health = Mathf.Max(1f, fullHealth);
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || damageInfo == null) return;
            CharacterBody self = body;
            float armor = self != null ? self.armor : 0f;
            // This stub's damage path is much simpler than the game's: only armor and crit scale
            // the hit, with no shield or barrier and no damage or death events. For example, 100
            // damage against 50 armor gives 100 × 100 / 150 ≈ 66.67, and a crit doubles that to
            // 133.33.
            float amount = damageInfo.damage * (armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor));
            if (damageInfo.crit) amount *= 2f;
            health = Mathf.Max(0f, health - amount);
            string by = damageInfo.attacker != null ? damageInfo.attacker.name : "nobody";
            HostLog.Game(name + " took " + amount.ToString("0.##") + " damage from " + by + " (" + health.ToString("0.##") + " left)");
            if (!alive) HostLog.Game(name + " died");
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = Array.Empty<HurtBox>();
        public HurtBox mainHurtBox;
        public int bullseyeCount;
        public int hurtBoxesDeactivatorCounter;
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier
        {
            Normal,
            SniperTarget,
            Weak,
            Barrier
        }

        private static readonly List<HurtBox> instancesList = new List<HurtBox>();
        public static readonly ReadOnlyCollection<HurtBox> readOnlyInstancesList = instancesList.AsReadOnly();

        public HealthComponent healthComponent;
        public bool isBullseye;
        public bool isSniperTarget;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public short indexInGroup;

        public bool hurtBoxActive => hurtBoxGroup == null || hurtBoxGroup.hurtBoxesDeactivatorCounter <= 0;
        public TeamIndex teamIndex => healthComponent != null ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex { get; set; } = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject != null ? gameObject.GetComponent<TeamComponent>() : null;
            return team != null ? team.teamIndex : TeamIndex.None;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool hasPressBeenClaimed;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                hasPressBeenClaimed &= newState;
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        private Vector3 aim = Vector3.forward;
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint, interact, activateEquipment;

        public Vector3 aimDirection
        {
            get { return aim; }
            set { aim = value.sqrMagnitude > 0f ? value.normalized : Vector3.forward; }
        }

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body != null && body.aimOriginTransform != null ? body.aimOriginTransform.position : transform.position;
            }
        }

        public Ray GetAimRay()
        {
            return new Ray(aimOrigin, aimDirection);
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();
    }

    public class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance = 1f;
    }

    public class InteractionDriver : MonoBehaviour
    {
    }

    public class AimAnimator : MonoBehaviour
    {
        public CharacterDirection directionComponent;
        public InputBankTest inputBank;
        public float pitchRangeMin, pitchRangeMax, yawRangeMin, yawRangeMax;
        public float pitchGiveupRange, yawGiveupRange, giveupDuration;
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString;
        public string sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public string displayNameToken;
    }

    // A layer of the game's physics setup: its index and its mask.
    public struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => (LayerMask)(1 << intVal);

        public static readonly LayerIndex defaultLayer = new LayerIndex { intVal = 0 };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };

        public static class CommonMasks
        {
            public static readonly LayerMask bullet = (LayerMask)((1 << world.intVal) | (1 << entityPrecise.intVal));
        }
    }

    public static class Util
    {
        private static uint soundId;

        // One process is server and local client, so every object is under local authority.
        public static bool HasEffectiveAuthority(GameObject gameObject)
        {
            return gameObject != null;
        }

        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            // No sound plays in this stub. The name is logged, and the return value is a rising
            // counter, not a playing ID from a sound engine.
            if (string.IsNullOrEmpty(soundString)) return 0u;
            HostLog.Game("sound " + soundString + " on " + (gameObject != null ? gameObject.name : "nothing"));
            return ++soundId;
        }

        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat)
        {
            // This stub ignores attackSpeedStat; the game also passes it to the sound so that the
            // sound follows attack speed.
            return PlaySound(soundString, gameObject);
        }

        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null)
        {
            // This stub ignores effectOriginMaster, so luck never adds extra rolls here as it does
            // in the game.
            return percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;
        }
    }
}

// The model's named children (global namespace in the game).
public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

    public Transform FindChild(string childName)
    {
        foreach (NameTransformPair pair in transformPairs)
            if (pair.name == childName) return pair.transform;
        return null;
    }

    public GameObject FindChildGameObject(string childName)
    {
        Transform child = FindChild(childName);
        return child != null ? child.gameObject : null;
    }
}
