// Stand-in for the game's RoR2 content (not the real library): the defs, the catalogs, content packs and the game's own content.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates;
using HG.GeneralSerializer;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1
    }

    public enum EffectIndex
    {
        Invalid = -1
    }

    public enum EntityStateIndex
    {
        Invalid = -1
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public Sprite achievementIcon;
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public Color primaryColor;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }

    public class EffectDef
    {
        private GameObject prefabObject;

        public EffectDef()
        {
        }

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }

        public EffectIndex index = EffectIndex.Invalid;
        public string prefabName;
        public EffectComponent prefabEffectComponent;
        public VFXAttributes prefabVfxAttributes;

        public GameObject prefab
        {
            get { return prefabObject; }
            set
            {
                prefabObject = value;
                prefabName = value != null ? value.name : "";
                prefabEffectComponent = value != null ? value.GetComponent<EffectComponent>() : null;
                prefabVfxAttributes = value != null ? value.GetComponent<VFXAttributes>() : null;
            }
        }
    }

    public class EntityStateConfiguration : ScriptableObject
    {
        public SerializableEntityStateType targetType;
        private SerializedFieldCollection collection;

        // Unless set, a configuration holds the static field values of its stock state (the
        // target type, or the state named like the configuration).
        public SerializedFieldCollection serializedFieldsCollection
        {
            get { return collection ?? (collection = FromState(targetType.stateType ?? typeof(EntityState).Assembly.GetType(name))); }
            set { collection = value; }
        }

        private static SerializedFieldCollection FromState(Type stateType)
        {
            List<SerializedField> fields = new List<SerializedField>();
            if (stateType != null)
            {
                foreach (FieldInfo field in stateType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object value = field.GetValue(null);
                    SerializedValue serialized = value is UnityEngine.Object asset ? new SerializedValue { objectValue = asset }
                        : new SerializedValue { stringValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) };
                    fields.Add(new SerializedField { fieldName = field.Name, fieldValue = serialized });
                }
            }
            return new SerializedFieldCollection { serializedFields = fields.ToArray() };
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
        }

        [Serializable]
        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        [Serializable]
        public struct ProjectileGhostReplacement
        {
            public GameObject projectilePrefab;
        }

        [Serializable]
        public struct MinionSkinReplacement
        {
        }

        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public ProjectileGhostReplacement[] projectileGhostReplacements = Array.Empty<ProjectileGhostReplacement>();
        public MinionSkinReplacement[] minionSkinReplacements = Array.Empty<MinionSkinReplacement>();
    }

    public class SkinDef : ScriptableObject
    {
        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public SkinDefParams skinDefParams;
        public bool runtimeReady { get; private set; }

        private void Awake()
        {
            MonoMod.RuntimeDetour.Hook.Call(MethodBase.GetCurrentMethod(), (Action<SkinDef>)(s => s.AwakeBody()), this);
        }

        // The game prepares the skin's runtime data here.
        private void AwakeBody()
        {
            runtimeReady = true;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
    }

    public class SceneDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
    }

    public static class BodyCatalog
    {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static int bodyCount => bodyPrefabs.Length;

        internal static void Init(IEnumerable<GameObject> prefabs)
        {
            bodyPrefabs = prefabs.Where(p => p != null).Distinct().OrderBy(p => p.name, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++)
            {
                CharacterBody body = bodyPrefabs[i].GetComponent<CharacterBody>();
                if (body != null) body.bodyIndex = (BodyIndex)i;
            }
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int index = Array.FindIndex(bodyPrefabs, p => p.name == bodyName);
            return index >= 0 ? (BodyIndex)index : BodyIndex.None;
        }

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex)
        {
            int i = (int)bodyIndex;
            return i >= 0 && i < bodyPrefabs.Length ? bodyPrefabs[i] : null;
        }

        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex bodyIndex)
        {
            GameObject prefab = GetBodyPrefab(bodyIndex);
            return prefab != null ? prefab.GetComponent<CharacterBody>() : null;
        }

        public static string GetBodyName(BodyIndex bodyIndex)
        {
            GameObject prefab = GetBodyPrefab(bodyIndex);
            return prefab != null ? prefab.name : null;
        }
    }

    public static class SkinCatalog
    {
        public static SkinDef[] GetBodySkinDefs(BodyIndex bodyIndex)
        {
            CharacterBody body = BodyCatalog.GetBodyPrefabBodyComponent(bodyIndex);
            ModelLocator locator = body != null ? body.GetComponent<ModelLocator>() : null;
            ModelSkinController skins = locator != null && locator.modelTransform != null ? locator.modelTransform.GetComponent<ModelSkinController>() : null;
            return skins != null ? skins.skins : Array.Empty<SkinDef>();
        }
    }

    public static class SurvivorCatalog
    {
        public static IEnumerable<SurvivorDef> allSurvivorDefs { get; private set; } = Array.Empty<SurvivorDef>();

        internal static void Init(IEnumerable<SurvivorDef> defs)
        {
            allSurvivorDefs = defs.Where(d => d != null).Distinct().OrderBy(d => d.desiredSortPosition).ToArray();
        }
    }

    public static class MasterCatalog
    {
        public static IEnumerable<CharacterMaster> allMasters { get; private set; } = Array.Empty<CharacterMaster>();

        internal static void Init(IEnumerable<GameObject> prefabs)
        {
            allMasters = prefabs.Where(p => p != null).Distinct().OrderBy(p => p.name, StringComparer.Ordinal)
                .Select(p => p.GetComponent<CharacterMaster>()).Where(m => m != null).ToArray();
        }
    }

    public static class SkillCatalog
    {
        public static IEnumerable<SkillDef> allSkillDefs { get; private set; } = Array.Empty<SkillDef>();
        public static IEnumerable<SkillFamily> allSkillFamilies { get; private set; } = Array.Empty<SkillFamily>();

        internal static void Init(IEnumerable<SkillDef> skills, IEnumerable<SkillFamily> families)
        {
            allSkillDefs = skills.Where(s => s != null).Distinct().ToArray();
            allSkillFamilies = families.Where(f => f != null).Distinct().ToArray();
        }
    }

    public static class EntityStateCatalog
    {
        private static Type[] stateTypes = Array.Empty<Type>();

        internal static void Init(IEnumerable<Type> types)
        {
            stateTypes = types.Where(t => t != null && !t.IsAbstract && typeof(EntityState).IsAssignableFrom(t))
                .Distinct().OrderBy(t => t.FullName, StringComparer.Ordinal).ToArray();
        }

        public static Type GetStateType(EntityStateIndex index)
        {
            int i = (int)index;
            return i >= 0 && i < stateTypes.Length ? stateTypes[i] : null;
        }

        /// <summary>
        /// Only the constructor runs, so no EntityStateConfiguration values are applied to the new
        /// state's fields, unlike the game's catalog, which sets them from the state's
        /// configuration.
        /// </summary>
        public static EntityState InstantiateState(Type stateType)
        {
            if (stateType == null || !typeof(EntityState).IsAssignableFrom(stateType)) return null;
            return (EntityState)Activator.CreateInstance(stateType);
        }
    }

    public static class ProjectileCatalog
    {
        private static GameObject[] projectilePrefabs = Array.Empty<GameObject>();

        public static int projectilePrefabCount => projectilePrefabs.Length;

        internal static void Init(IEnumerable<GameObject> prefabs)
        {
            projectilePrefabs = prefabs.Where(p => p != null).Distinct().OrderBy(p => p.name, StringComparer.Ordinal).ToArray();
        }

        public static GameObject GetProjectilePrefab(int projectileIndex)
        {
            return projectileIndex >= 0 && projectileIndex < projectilePrefabs.Length ? projectilePrefabs[projectileIndex] : null;
        }
    }

    public static class EffectCatalog
    {
        private static EffectDef[] effectDefs = Array.Empty<EffectDef>();

        public static int effectCount => effectDefs.Length;

        internal static void Init(IEnumerable<EffectDef> defs)
        {
            effectDefs = defs.Where(d => d != null && d.prefab != null).GroupBy(d => d.prefab).Select(g => g.First())
                .OrderBy(d => d.prefabName, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < effectDefs.Length; i++) effectDefs[i].index = (EffectIndex)i;
        }

        public static EffectDef GetEffectDef(EffectIndex effectIndex)
        {
            int i = (int)effectIndex;
            return i >= 0 && i < effectDefs.Length ? effectDefs[i] : null;
        }

        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab)
        {
            EffectDef def = effectPrefab != null ? effectDefs.FirstOrDefault(d => d.prefab == effectPrefab) : null;
            return def != null ? def.index : EffectIndex.Invalid;
        }
    }

    public static class BuffCatalog
    {
        private static BuffDef[] buffDefs = Array.Empty<BuffDef>();

        public static int buffCount => buffDefs.Length;

        internal static void Init(IEnumerable<BuffDef> defs)
        {
            buffDefs = defs.Where(d => d != null).Distinct().OrderBy(d => d.name, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            int i = (int)buffIndex;
            return i >= 0 && i < buffDefs.Length ? buffDefs[i] : null;
        }
    }

    public static class UnlockableCatalog
    {
        private static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();

        internal static void Init(IEnumerable<UnlockableDef> defs)
        {
            unlockableDefs = defs.Where(d => d != null).Distinct().OrderBy(d => d.cachedName, StringComparer.Ordinal).ToArray();
        }

        public static UnlockableDef GetUnlockableDef(string name)
        {
            return unlockableDefs.FirstOrDefault(d => d.cachedName == name);
        }
    }

    public static class LegacyResourcesAPI
    {
        /// <summary>
        /// Only paths in HostContent's builder table load here, and any other path gives null,
        /// while the game resolves its whole set of legacy resource paths.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            return HostContent.Load(path) as T;
        }
    }

    // The game's own content, built once per path: plain prefabs (asset roots, which never wake or
    // tick) with the components the plug-in reads or clones.
    internal static class HostContent
    {
        private static readonly Dictionary<string, UnityEngine.Object> loaded = new Dictionary<string, UnityEngine.Object>();
        private static readonly Dictionary<string, GameObject> effects = new Dictionary<string, GameObject>();

        internal static readonly List<GameObject> bodies = new List<GameObject>();
        internal static readonly List<GameObject> masters = new List<GameObject>();
        internal static readonly List<GameObject> projectiles = new List<GameObject>();
        internal static readonly List<BuffDef> buffs = new List<BuffDef>();
        internal static readonly List<SkillDef> skills = new List<SkillDef>();
        internal static readonly List<SkillFamily> families = new List<SkillFamily>();
        internal static readonly List<SurvivorDef> survivors = new List<SurvivorDef>();

        private static readonly Dictionary<string, Func<UnityEngine.Object>> builders = new Dictionary<string, Func<UnityEngine.Object>>
        {
            { "Prefabs/CharacterBodies/CommandoBody", CommandoBody },
            { "Prefabs/CharacterMasters/CommandoMonsterMaster", CommandoMonsterMaster },
            { "Prefabs/Crosshair/StandardCrosshair", () => Prefab("StandardCrosshair") },
            { "Prefabs/GenericFootstepDust", () => Effect("GenericFootstepDust") },
            { "Shaders/Deferred/HGStandard", () => Shader.Find("HGStandard") },
            { "Prefabs/Projectiles/CommandoGrenadeProjectile", CommandoGrenadeProjectile },
            { "Prefabs/Projectiles/MissileProjectile", MissileProjectile },
            { "BuffDefs/HiddenInvincibility", HiddenInvincibility },
            { "Prefabs/Effects/Tracers/TracerGoldGat", () => Effect("TracerGoldGat") },
        };

        internal static IEnumerable<GameObject> effectPrefabs => effects.Values;

        internal static UnityEngine.Object Load(string path)
        {
            if (path == null) return null;
            if (loaded.TryGetValue(path, out UnityEngine.Object asset)) return asset;
            if (!builders.TryGetValue(path, out Func<UnityEngine.Object> build)) return null;
            asset = build();
            loaded[path] = asset;
            return asset;
        }

        // Every known asset, and the stock states' static fields, built before the catalogs.
        internal static void LoadAll()
        {
            foreach (string path in builders.Keys.ToArray()) Load(path);
            foreach (Type type in typeof(HostContent).Assembly.GetTypes())
                if (type.Namespace != null && type.Namespace.StartsWith("EntityStates")) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        private static GameObject Prefab(string name)
        {
            return HostFrame.NewAsset(name);
        }

        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        internal static GameObject Effect(string name)
        {
            if (effects.TryGetValue(name, out GameObject effect)) return effect;
            effect = Prefab(name);
            effect.AddComponent<EffectComponent>();
            effect.AddComponent<VFXAttributes>();
            effect.AddComponent<DestroyOnTimer>().duration = 2f;
            effects[name] = effect;
            return effect;
        }

        internal static GameObject NovaChargeEffect()
        {
            GameObject effect = Effect("VagrantNovaChargeEffect");
            effect.AddComponent<ScaleParticleSystemDuration>();
            return effect;
        }

        internal static GameObject NovaAreaIndicator()
        {
            GameObject indicator = Prefab("VagrantNovaAreaIndicator");
            indicator.AddComponent<ObjectScaleCurve>();
            indicator.AddComponent<AnimateShaderAlpha>();
            indicator.AddComponent<LightIntensityCurve>();
            return indicator;
        }

        private static SkillDef Skill(string skillName, Type state, string machine, float recharge)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = skillName;
            def.skillName = skillName;
            def.skillNameToken = skillName.ToUpperInvariant() + "_NAME";
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = machine;
            def.baseRechargeInterval = recharge;
            skills.Add(def);
            return def;
        }

        private static GenericSkill Slot(GameObject body, string familyName, SkillDef def)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = familyName;
            family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
            families.Add(family);
            GenericSkill slot = body.AddComponent<GenericSkill>();
            slot._skillFamily = family;
            return slot;
        }

        private static EntityStateMachine Machine(GameObject body, string name, Type main, Type initial)
        {
            EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.mainStateType = new SerializableEntityStateType(main);
            machine.initialStateType = new SerializableEntityStateType(initial);
            return machine;
        }

        private static UnityEngine.Object CommandoBody()
        {
            GameObject body = Prefab("CommandoBody");
            body.AddComponent<NetworkIdentity>();
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = "COMMANDO_BODY_NAME";
            characterBody.subtitleNameToken = "COMMANDO_BODY_SUBTITLE";
            characterBody.baseMaxHealth = 110f;
            characterBody.levelMaxHealth = 33f;
            characterBody.baseRegen = 1f;
            characterBody.baseDamage = 12f;
            characterBody.levelDamage = 2.4f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseCrit = 1f;
            characterBody.baseMoveSpeed = 7f;
            characterBody.baseAcceleration = 80f;
            characterBody.baseJumpPower = 15f;
            characterBody.baseJumpCount = 1;
            characterBody._defaultCrosshairPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/StandardCrosshair");
            characterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));

            Transform modelBase = Child(body.transform, "ModelBase", Vector3.zero);
            Transform model = Child(modelBase, "mdlCommandoDualies", Vector3.zero);
            Transform hurtbox = Child(model, "MainHurtbox", new Vector3(0f, 1f, 0f));
            Transform muzzle = Child(model, "MuzzleRight", new Vector3(0.3f, 1.4f, 0.5f));
            Transform pivot = Child(body.transform, "CameraPivot", new Vector3(0f, 1.6f, 0f));
            characterBody.aimOriginTransform = Child(body.transform, "AimOrigin", new Vector3(0f, 1.4f, 0f));

            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.8f;
            body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            body.AddComponent<CharacterMotor>();
            body.AddComponent<InputBankTest>();
            CharacterDirection direction = body.AddComponent<CharacterDirection>();
            direction.targetTransform = modelBase;
            direction.modelAnimator = model.gameObject.AddComponent<Animator>();
            ModelLocator locator = body.AddComponent<ModelLocator>();
            locator.modelTransform = model;
            locator.modelBaseTransform = modelBase;
            CameraTargetParams cameraTarget = body.AddComponent<CameraTargetParams>();
            cameraTarget.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraTarget.cameraParams.name = "ccpStandard";
            cameraTarget.cameraParams.data = new CharacterCameraParamsData
            {
                minPitch = -70f, maxPitch = 70f, wallCushion = 0.1f, pivotVerticalOffset = 1.1f,
                idealLocalCameraPos = new Vector3(0f, 0f, -10f), fov = 60f
            };
            cameraTarget.cameraPivotTransform = pivot;
            body.AddComponent<TeamComponent>();
            HealthComponent health = body.AddComponent<HealthComponent>();
            body.AddComponent<Interactor>().maxInteractionDistance = 3f;
            body.AddComponent<InteractionDriver>();

            CharacterModel characterModel = model.gameObject.AddComponent<CharacterModel>();
            characterModel.body = characterBody;
            ChildLocator children = model.gameObject.AddComponent<ChildLocator>();
            children.transformPairs = new[]
            {
                new ChildLocator.NameTransformPair { name = "MainHurtbox", transform = hurtbox },
                new ChildLocator.NameTransformPair { name = "MuzzleRight", transform = muzzle }
            };
            HurtBoxGroup group = model.gameObject.AddComponent<HurtBoxGroup>();
            HurtBox box = hurtbox.gameObject.AddComponent<HurtBox>();
            hurtbox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            hurtbox.gameObject.AddComponent<SphereCollider>().radius = 1f;
            box.healthComponent = health;
            box.isBullseye = true;
            box.hurtBoxGroup = group;
            group.hurtBoxes = new[] { box };
            group.mainHurtBox = box;
            group.bullseyeCount = 1;

            SkillLocator skillLocator = body.AddComponent<SkillLocator>();
            skillLocator.primary = Slot(body, "CommandoPrimaryFamily", Skill("CommandoFirePistol", typeof(EntityStates.Commando.CommandoWeapon.FirePistol2), "Weapon", 0f));
            skillLocator.secondary = Slot(body, "CommandoSecondaryFamily", Skill("CommandoSecondary", typeof(Idle), "Weapon", 3f));
            skillLocator.utility = Slot(body, "CommandoUtilityFamily", Skill("CommandoUtility", typeof(Idle), "Body", 4f));
            skillLocator.special = Slot(body, "CommandoSpecialFamily", Skill("CommandoSpecial", typeof(Idle), "Weapon", 9f));

            EntityStateMachine bodyMachine = Machine(body, "Body", typeof(GenericCharacterMain), typeof(SpawnTeleporterState));
            EntityStateMachine weaponMachine = Machine(body, "Weapon", typeof(Idle), typeof(Idle));
            body.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };
            CharacterDeathBehavior death = body.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weaponMachine };
            SetStateOnHurt hurt = body.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weaponMachine };

            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.name = "Commando";
            survivor.cachedName = "Commando";
            survivor.bodyPrefab = body;
            survivor.displayNameToken = "COMMANDO_BODY_NAME";
            survivor.desiredSortPosition = 1f;
            survivors.Add(survivor);
            bodies.Add(body);
            return body;
        }

        private static UnityEngine.Object CommandoMonsterMaster()
        {
            GameObject master = Prefab("CommandoMonsterMaster");
            master.AddComponent<NetworkIdentity>();
            CharacterMaster characterMaster = master.AddComponent<CharacterMaster>();
            characterMaster.bodyPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            master.AddComponent<BaseAI>();
            AISkillDriver shoot = master.AddComponent<AISkillDriver>();
            shoot.customName = "Shoot";
            shoot.skillSlot = SkillSlot.Primary;
            shoot.maxDistance = 50f;
            AISkillDriver chase = master.AddComponent<AISkillDriver>();
            chase.customName = "Chase";
            chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            masters.Add(master);
            return master;
        }

        private static GameObject Ghost(string name)
        {
            GameObject ghost = Prefab(name);
            ghost.AddComponent<ProjectileGhostController>();
            return ghost;
        }

        private static GameObject Projectile(string name, bool gravity)
        {
            GameObject projectile = Prefab(name);
            projectile.AddComponent<NetworkIdentity>();
            projectile.AddComponent<TeamFilter>();
            projectile.AddComponent<Rigidbody>().useGravity = gravity;
            projectile.AddComponent<SphereCollider>();
            projectile.layer = 14; // a layer of its own (the engine's projectile layer), which no cast here asks for
            projectile.AddComponent<ProjectileController>().ghostPrefab = Ghost(name + "Ghost");
            projectile.AddComponent<ProjectileDamage>();
            projectile.AddComponent<ProjectileNetworkTransform>();
            projectiles.Add(projectile);
            return projectile;
        }

        private static UnityEngine.Object CommandoGrenadeProjectile()
        {
            GameObject grenade = Projectile("CommandoGrenadeProjectile", true);
            grenade.AddComponent<ProjectileSimple>().desiredForwardSpeed = 40f;
            ProjectileImpactExplosion explosion = grenade.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = 11f;
            explosion.lifetime = 2f;
            explosion.timerAfterImpact = true;
            explosion.explosionEffect = Effect("OmniExplosionVFXCommandoGrenade");
            return grenade;
        }

        private static UnityEngine.Object MissileProjectile()
        {
            GameObject missile = Projectile("MissileProjectile", false);
            missile.AddComponent<MissileController>();
            missile.AddComponent<ProjectileSingleTargetImpact>().impactEffect = Effect("MissileExplosionVFX");
            missile.AddComponent<AkGameObj>();
            missile.AddComponent<AkEvent>();
            return missile;
        }

        private static UnityEngine.Object HiddenInvincibility()
        {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = "HiddenInvincibility";
            buff.isHidden = true;
            Texture2D texture = new Texture2D(1, 1);
            buff.iconSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            buff.iconSprite.name = "texBuffGenericShield";
            buffs.Add(buff);
            return buff;
        }
    }
}

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public int Length => items.Count;
        public T this[int i] => items[i];

        public void Add(T[] newItems)
        {
            items.AddRange(newItems);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ContentPack
    {
        public string identifier { get; set; }
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.Add(src.bodyPrefabs.ToArray());
            dest.masterPrefabs.Add(src.masterPrefabs.ToArray());
            dest.projectilePrefabs.Add(src.projectilePrefabs.ToArray());
            dest.effectDefs.Add(src.effectDefs.ToArray());
            dest.buffDefs.Add(src.buffDefs.ToArray());
            dest.skillDefs.Add(src.skillDefs.ToArray());
            dest.skillFamilies.Add(src.skillFamilies.ToArray());
            dest.entityStateTypes.Add(src.entityStateTypes.ToArray());
            dest.survivorDefs.Add(src.survivorDefs.ToArray());
            dest.unlockableDefs.Add(src.unlockableDefs.ToArray());
            dest.networkSoundEventDefs.Add(src.networkSoundEventDefs.ToArray());
        }
    }

    public class LoadStaticContentAsyncArgs
    {
        public float progress { get; private set; }

        public void ReportProgress(float value)
        {
            progress = value;
        }
    }

    public class GetContentPackAsyncArgs : LoadStaticContentAsyncArgs
    {
        public ContentPack output { get; } = new ContentPack();
    }

    public class FinalizeAsyncArgs : LoadStaticContentAsyncArgs
    {
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        public static ContentPack[] allLoadedContentPacks { get; private set; } = Array.Empty<ContentPack>();

        // Runs an enumerator to its end, stepping into the enumerators it yields.
        private static void RunToEnd(IEnumerator routine)
        {
            while (routine != null && routine.MoveNext())
                if (routine.Current is IEnumerator inner) RunToEnd(inner);
        }

        /// <summary>
        /// Every provider's steps run to completion inside this one call, whereas the game spreads
        /// content loading over frames.
        /// </summary>
        internal static ContentPack[] LoadProviders()
        {
            List<IContentPackProvider> providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(provider => providers.Add(provider));
            List<ContentPack> packs = new List<ContentPack>();
            foreach (IContentPackProvider provider in providers)
            {
                RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                GetContentPackAsyncArgs args = new GetContentPackAsyncArgs();
                RunToEnd(provider.GenerateContentPackAsync(args));
                if (args.output.identifier == null) args.output.identifier = provider.identifier;
                packs.Add(args.output);
            }
            foreach (IContentPackProvider provider in providers) RunToEnd(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            allLoadedContentPacks = packs.ToArray();
            return allLoadedContentPacks;
        }
    }
}
