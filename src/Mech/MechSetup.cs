/*
 * Builds the mech survivor at load time. It clones the Commando body prefab, removes its children
 * and the components it replaces, and rebuilds them around a model and a display loaded from an
 * asset bundle. Run is the only entry point and fixes the order: the bundle must load and
 * BuildBody must succeed before the display, survivor registration, the Init calls, state
 * machines, skills, skins, AI master and extra body components are built. The static properties,
 * the private modelTransform and the right/left variant lists are shared state that earlier steps
 * fill and later steps read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates;
using KinematicCharacterController;
using AC6Mod.Core;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// AC6 mech character creation: a body cloned from Commando carrying the mech model, its
    /// selection-screen display, state machines, hand / back weapon skills, utilities, skins
    /// and the AI master.
    /// </summary>
    internal static class MechSetup
    {
        /// <summary>
        /// Set in BuildBody to the instantiated copy of the bundle model. AttachModel, SetDirection
        /// and BuildCharacterModel all read it, so they must run after that assignment.
        /// </summary>
        private static Transform modelTransform;

        public const string BodyName = "AC6MechBody";
        public const string MasterName = "AC6MechMonsterMaster";
        public const string TokenPrefix = "AC6_AC6MECH_";

        /// <summary>
        /// Both are assigned at the end of BuildUtilities and stay null until BuildSkills has run.
        /// </summary>
        internal static RoR2.Skills.SkillDef BoostDodgeSkill { get; private set; }
        internal static RoR2.Skills.SkillDef AssaultArmorSkill { get; private set; }

        /// <summary>
        /// Filled by BuildHand and read again by BuildWeaponBayRows for the Primary2 and Secondary2
        /// rows. Both hands must therefore be built before those rows. BuildHand clears its list
        /// first, so rebuilding never duplicates entries.
        /// </summary>
        private static readonly List<RoR2.Skills.SkillDef> rightVariants = new List<RoR2.Skills.SkillDef>();
        private static readonly List<RoR2.Skills.SkillDef> leftVariants = new List<RoR2.Skills.SkillDef>();

        /// <summary>
        /// Stays false after any early return in Run, such as a missing bundle or a failed
        /// BuildBody. It becomes true only after every step, including BuildMaster, has executed.
        /// </summary>
        public static bool Loaded { get; private set; }
        public static AssetBundle Bundle { get; private set; }          // ac6mechassets
        public static GameObject BodyPrefab { get; private set; }       // clone of CommandoBody
        public static CharacterBody PrefabBody { get; private set; }    // its CharacterBody component
        public static CharacterModel PrefabModel { get; private set; }
        public static GameObject DisplayPrefab { get; private set; }    // selection screen display

        public static void Run()
        {
            // Every later step reads Bundle, so a falsy result stops Run before any prefab is
            // cloned or any content is registered.
            Bundle = Asset.LoadAssetBundle("ac6mechassets");
            if (!Bundle)
            {
                Log.Error("[AC6] asset bundle missing or unreadable: " + Asset.BundlePath("ac6mechassets") +
                          ". The mech is NOT loaded; reinstall the mod.");
                return;
            }
            // BuildBody checks both the model asset and CommandoBody before cloning. A false
            // return therefore leaves BodyPrefab unset and registers nothing.
            if (!BuildBody()) return;           // model prefab missing, or the base body wasn't found
            // A failed display load only logs an error. Run continues with DisplayPrefab still
            // null, and BuildSkins then skips the display skin setup.
            BuildDisplay();
            Content.CreateSurvivor(BodyPrefab, DisplayPrefab, Color.white, TokenPrefix, null, 100f);
            AC6MechConfig.Init();
            // Registers every EntityState subclass in the assembly. This includes MechSpawnIntro,
            // AimMissiles and the utility states that the body and skill defs reference by type.
            RegisterStates();
            AC6MechTokens.Init();
            Survivors.AC6Mech.AC6MechUnlockables.Init();
            AC6MechAssets.Init(Bundle);
            AC6MechBuffs.Init();
            AC6StageTweaks.Init();
            AC6MechPaint.Init();
            // BuildStateMachines creates the machines named Body, Weapon, Weapon2, Weapon3 and
            // Jet. The skill defs built next refer to these by activationStateMachineName, so the
            // strings must match.
            BuildStateMachines();
            BuildSkills();
            // BuildSkins and AddBodyComponents both work on PrefabModel, the CharacterModel
            // created during BuildBody.
            BuildSkins();
            BuildMaster();
            AddBodyComponents();
            // The handler runs on every stat recalculation for any body. It adds armor to
            // whichever body holds the buff, not only to the mech.
            RecalculateStatsAPI.GetStatCoefficients += AddWindupArmor;
            Loaded = true;
        }

        // every non-abstract EntityState in this assembly
        private static void RegisterStates()
        {
            // GetTypes throws ReflectionTypeLoadException when some types fail to load. Its Types
            // array keeps the loadable types and holds null for the failed ones, which is why the
            // loop checks for null.
            Type[] types;
            try { types = typeof(MechSetup).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }
            int count = 0;
            foreach (Type t in types)
            {
                // Abstract bases are skipped because they cannot be instantiated as states. Only
                // concrete EntityState subclasses are counted and added.
                if (t == null || t.IsAbstract || !typeof(EntityStates.EntityState).IsAssignableFrom(t)) continue;
                Content.AddEntityState(t);
                count++;
            }
            Log.Verbose($"[AC6] registered {count} entity states");
        }

        private static void AddWindupArmor(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // This is a flat addition to armor, applied only while the buff is present. For
            // example, a windupArmor of 50 on a body with 20 armor gives 70 during that
            // recalculation.
            if (sender.HasBuff(AC6MechBuffs.armorBuff)) args.armorAdd += AC6MechStaticValues.windupArmor;
        }

        // ---------------------------------------------------------------- body ----------------------------------------------------------------

        // the body is a clone of Commando, stripped of its children, with the mech model parented
        // under a ModelBase transform. Returns false if the model prefab or CommandoBody is missing.
        private static bool BuildBody()
        {
            // The model is loaded before anything is cloned, so a missing asset returns false with
            // no partial prefab left behind.
            GameObject model = Bundle.LoadAsset<GameObject>("mdlAC6Mech");
            if (model == null) { Log.Error("[AC6] could not load the model prefab mdlAC6Mech from asset bundle " + Bundle.name); return false; }
            GameObject commandoBody = AC6Mod.Core.VanillaRefs.CommandoBody;
            if (!commandoBody) { Log.Error("[AC6] CommandoBody (the body the mech is cloned from) not found, character creation failed"); return false; }
            BodyPrefab = PrefabAPI.InstantiateClone(commandoBody, BodyName);
            // The loop runs backwards because DestroyImmediate removes each child at once and
            // shifts later indices down. A forward loop would skip every second child. This also
            // removes Commando's own model, camera pivot and aim origin.
            for (int i = BodyPrefab.transform.childCount - 1; i >= 0; i--) UnityEngine.Object.DestroyImmediate(BodyPrefab.transform.GetChild(i).gameObject);
            // PrefabBody must be set here because SetStats and AttachModel write to it.
            PrefabBody = BodyPrefab.GetComponent<CharacterBody>();
            modelTransform = UnityEngine.Object.Instantiate(model).transform;  // a copy: an asset can't be reparented

            SetStats();
            // AttachModel creates ModelBase, CameraPivot and AimOrigin as direct children of the
            // body. SetCamera looks up CameraPivot by name, so it must run after this call.
            Transform modelBase = AttachModel();
            ModelLocator locator = BodyPrefab.GetComponent<ModelLocator>();
            // The locator is pointed at the bundle model's copy, which is now parented under
            // ModelBase.
            locator.modelTransform = modelTransform;
            locator.modelBaseTransform = modelBase;
            // SetDirection reads the Animator from modelTransform and makes ModelBase the
            // transform that turns toward the aim direction.
            SetDirection(modelBase);
            SetCamera();
            SetHull();

            // The body is registered before its CharacterModel, item display rules, state machines
            // and skills exist. Later steps keep mutating this same BodyPrefab object.
            Content.AddCharacterBodyPrefab(BodyPrefab);
            PrefabModel = BuildCharacterModel();
            // A fresh rule set with no rules is created and named after the body.
            ItemDisplayRuleSet idrs = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            idrs.name = "idrsAC6MechBody";
            PrefabModel.itemDisplayRuleSet = idrs;
            return true;
        }

        private static void SetStats()
        {
            CharacterBody body = PrefabBody;
            body.baseNameToken = TokenPrefix + "NAME";
            body.subtitleNameToken = TokenPrefix + "SUBTITLE";
            body.portraitIcon = Bundle.LoadAsset<Texture>("texAC6MechIcon");
            body.bodyColor = Color.white;
            body._defaultCrosshairPrefab = VanillaRefs.StandardCrosshair;
            body.hideCrosshair = false;
            // A null pod prefab means the body has no drop pod. The initial state becomes
            // MechSpawnIntro instead.
            body.preferredPodPrefab = null;
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(States.MechSpawnIntro));
            body.baseMaxHealth = AC6MechStaticValues.baseMaxHealth;      // Commando's 110
            body.baseRegen = AC6MechStaticValues.baseHealthRegen;
            body.baseArmor = AC6MechStaticValues.baseArmor;           // mechs are tanky
            body.baseMaxShield = 0f;
            body.baseDamage = AC6MechStaticValues.baseDamage;
            body.baseAttackSpeed = AC6MechStaticValues.baseAttackSpeed;
            body.baseCrit = AC6MechStaticValues.baseCrit;
            body.baseMoveSpeed = AC6MechStaticValues.baseMoveSpeed;
            body.baseJumpPower = AC6MechStaticValues.baseJumpPower;
            body.baseAcceleration = AC6MechStaticValues.baseAcceleration;
            body.baseJumpCount = AC6MechStaticValues.baseJumpCount;
            body.sprintingSpeedMultiplier = AC6MechStaticValues.sprintSpeedMultiplier;
            body.autoCalculateLevelStats = true;
            // Per-level health growth is 30% of base health, rounded. For example, a base of 160
            // gives 48 extra health per level.
            body.levelMaxHealth = Mathf.Round(body.baseMaxHealth * 0.3f);
            // baseMaxShield was set to 0 two sections up, so this always rounds to 0.
            body.levelMaxShield = Mathf.Round(body.baseMaxShield * 0.3f);
            // Regen and damage grow by 20% of their base values per level, without rounding. For
            // example, a base damage of 12 gives 2.4 per level.
            body.levelRegen = body.baseRegen * 0.2f;
            // Move speed, jump power, attack speed, crit and armor do not scale with level.
            body.levelMoveSpeed = 0f;
            body.levelJumpPower = 0f;
            body.levelDamage = body.baseDamage * 0.2f;
            body.levelAttackSpeed = 0f;
            body.levelCrit = 0f;
            body.levelArmor = 0f;
            // This plain assignment replaces whatever flags were copied from Commando, leaving
            // ImmuneToExecutes as the only flag.
            body.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            body.rootMotionInMainState = false;
            body.hullClassification = HullClassification.Human;
            body.isChampion = false;
            Interactor interactor = BodyPrefab.GetComponent<Interactor>();
            // Interaction reach grows with the model scale. For example, a reach of 3 at a scale
            // of 2.5 becomes 7.5. Bodies without an Interactor are left unchanged.
            if (interactor != null) interactor.maxInteractionDistance *= AC6MechStaticValues.modelScale;
        }

        // transform layout: the mech sits under a ModelBase scaled 2.5x, next to the camera pivot
        // and aim origin placed at the same scale
        private static Transform AttachModel()
        {
            Transform modelBase = new GameObject("ModelBase").transform;
            modelBase.parent = BodyPrefab.transform;
            // Offsets are stored in unscaled model units and multiplied by modelScale here, so
            // they stay in proportion with the scaled ModelBase.
            modelBase.localPosition = AC6MechStaticValues.modelBasePosition * AC6MechStaticValues.modelScale;
            modelBase.localRotation = Quaternion.identity;
            modelBase.localScale = Vector3.one * AC6MechStaticValues.modelScale;
            // Setting Transform.parent preserves world scale, which would rewrite localScale under
            // a scaled parent. The prefab's own local scale is saved here and restored after
            // reparenting.
            Vector3 scale = modelTransform.localScale;   // the prefab's own scale
            modelTransform.parent = modelBase;
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localRotation = Quaternion.identity;
            modelTransform.localScale = scale;

            Transform pivot = new GameObject("CameraPivot").transform;
            pivot.parent = BodyPrefab.transform;
            // CameraPivot and AimOrigin hang off the body root, not ModelBase. They get no scale
            // from it, so their positions are multiplied by modelScale explicitly.
            pivot.localPosition = AC6MechStaticValues.cameraPivotPosition * AC6MechStaticValues.modelScale;
            pivot.localRotation = Quaternion.identity;
            Transform aim = new GameObject("AimOrigin").transform;
            aim.parent = BodyPrefab.transform;
            aim.localPosition = AC6MechStaticValues.aimOriginPosition * AC6MechStaticValues.modelScale;
            aim.localRotation = Quaternion.identity;
            // Projectiles and aim rays that use aimOriginTransform now start from this scaled
            // point instead of Commando's removed one.
            PrefabBody.aimOriginTransform = aim;

            return modelBase;
        }

        private static void SetDirection(Transform modelBase)
        {
            CharacterDirection direction = BodyPrefab.GetComponent<CharacterDirection>();
            // If the clone has no CharacterDirection, none of the turning or animator settings are
            // applied.
            if (direction == null) return;
            // Only ModelBase, and the model under it, is rotated. CameraPivot and AimOrigin stay
            // on the unrotated body root.
            direction.targetTransform = modelBase;
            direction.overrideAnimatorForwardTransform = null;
            // With root motion cleared and driveFromRootRotation off, turning comes only from
            // turnSpeed and the aim direction, not from animation.
            direction.rootMotionAccumulator = null;
            direction.modelAnimator = modelTransform.GetComponent<Animator>();
            direction.driveFromRootRotation = false;
            direction.turnSpeed = AC6MechStaticValues.characterTurnSpeed;
        }

        // a fresh CharacterCameraParams instance on Commando's CameraTargetParams
        private static void SetCamera()
        {
            CharacterCameraParams data = ScriptableObject.CreateInstance<CharacterCameraParams>();
            // Camera data comes from MechCamera.StandardData and is wrapped in a new
            // ScriptableObject, so Commando's camera params asset is never edited.
            data.data = MechCamera.StandardData();
            CameraTargetParams cameraTargetParams = BodyPrefab.GetComponent<CameraTargetParams>();
            cameraTargetParams.cameraParams = data;
            // Find only searches direct children. This returns the CameraPivot made in
            // AttachModel, because Commando's original pivot was destroyed with the other
            // children.
            cameraTargetParams.cameraPivotTransform = BodyPrefab.transform.Find("CameraPivot");
        }

        // Commando's CapsuleCollider resized to the mech, and the motor's capsule with it
        private static void SetHull()
        {
            CapsuleCollider collider = BodyPrefab.GetComponent<CapsuleCollider>();
            collider.center = Vector3.zero;
            collider.radius = 1.25f;
            collider.height = 4.55f;
            // Direction 1 is Unity's Y axis, so the capsule stands upright: 4.55 tall with radius
            // 1.25, centred on the body root.
            collider.direction = 1;

            KinematicCharacterMotor motor = BodyPrefab.GetComponent<KinematicCharacterMotor>();
            // The kinematic motor keeps its own capsule. It is resized from the collider values so
            // movement collision matches the collider, and skipped if there is no motor or
            // capsule.
            if (motor != null && motor.Capsule != null) motor.SetCapsuleDimensions(collider.radius, collider.height, collider.center.y);
        }

        // ---------------------------------------------------------------- display ----------------------------------------------------------------

        private static void BuildDisplay()
        {
            // Components are added directly to the loaded bundle asset, not to an instantiated
            // copy.
            GameObject display = Bundle.LoadAsset<GameObject>("AC6MechDisplay");
            if (display == null) { Log.Error("[AC6] could not load the display prefab AC6MechDisplay from asset bundle " + Bundle.name); return; }
            DisplayPrefab = display;
            // The display gets a CharacterModel with no renderer infos. BuildSkins looks this
            // component up to attach the skin controller and paint controller.
            display.AddComponent<CharacterModel>().baseRendererInfos = Array.Empty<CharacterModel.RendererInfo>();
            display.transform.localScale = Vector3.one * AC6MechStaticValues.cssModelScale;
            CssDisplayOffset offset = display.AddComponent<CssDisplayOffset>();
            offset.offset = AC6MechStaticValues.cssModelLocalPosition;
            offset.eulerOffset = AC6MechStaticValues.cssModelLocalEulerAngles;
            // Thruster flames are turned off on the display, while the in-game body keeps its
            // thruster controller setup elsewhere.
            ThrusterVFXController.DisableFlames(display);
            display.AddComponent<CssWeaponDisplay>();
        }

        // ---------------------------------------------------------------- character model ----------------------------------------------------------------

        private static CharacterModel BuildCharacterModel()
        {
            GameObject mdl = modelTransform.gameObject;
            // The CharacterModel is added to the instantiated model under ModelBase, so
            // PrefabModel.transform is that copy rather than the bundle asset.
            CharacterModel model = mdl.AddComponent<CharacterModel>();
            // no base renderer infos
            model.baseRendererInfos = Array.Empty<CharacterModel.RendererInfo>();
            model.body = PrefabBody;
            model.autoPopulateLightInfos = true;
            model.invisibilityCount = 0;
            // Overlays start as an empty list, so later code that adds temporary overlays has a
            // list to append to.
            model.temporaryOverlays = new List<TemporaryOverlayInstance>();

            // If the model has no MainHurtbox child, this only logs. The rest of the model setup
            // still runs, but the body has no hurtbox.
            BuildHurtbox(mdl);

            AimAnimator aim = mdl.AddComponent<AimAnimator>();
            aim.directionComponent = BodyPrefab.GetComponent<CharacterDirection>();
            // Aim tracking covers ±60° pitch and ±80° yaw. Past that, the give-up ranges and the
            // 3-second give-up duration decide when the animator stops following the aim.
            aim.pitchRangeMax = 60f;
            aim.pitchRangeMin = -60f;
            aim.yawRangeMin = -80f;
            aim.yawRangeMax = 80f;
            aim.pitchGiveupRange = 30f;
            aim.yawGiveupRange = 10f;
            aim.giveupDuration = 3f;
            aim.inputBank = BodyPrefab.GetComponent<InputBankTest>();

            FootstepHandler footstep = mdl.AddComponent<FootstepHandler>();
            footstep.baseFootstepString = "Play_player_footstep";
            // An empty sprint override leaves sprint footsteps using the base footstep sound
            // event.
            footstep.sprintFootstepOverrideString = "";
            footstep.enableFootstepDust = true;
            footstep.footstepDustPrefab = VanillaRefs.FootstepDust;
            return model;
        }

        // single MainHurtbox on the model's ChildLocator child of that name
        private static void BuildHurtbox(GameObject model)
        {
            ChildLocator locator = model.GetComponent<ChildLocator>();
            // A model with no ChildLocator gives a null transform, which takes the same error path
            // as a missing child.
            Transform mainBoxTransform = locator != null ? locator.FindChild("MainHurtbox") : null;
            if (mainBoxTransform == null) { Log.Error("[AC6] could not set up the hurtbox: no 'MainHurtbox' in the model's ChildLocator"); return; }
            HealthComponent healthComponent = BodyPrefab.GetComponent<HealthComponent>();
            HurtBoxGroup group = model.AddComponent<HurtBoxGroup>();
            HurtBox mainBox = mainBoxTransform.gameObject.AddComponent<HurtBox>();
            // The precise entity layer is where hit detection looks for hurtboxes.
            mainBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            mainBox.healthComponent = healthComponent;
            // As the only hurtbox, it is also the bullseye used for targeting and counts as a
            // sniper target.
            mainBox.isBullseye = true;
            mainBox.isSniperTarget = true;
            mainBox.damageModifier = HurtBox.DamageModifier.Normal;
            mainBox.hurtBoxGroup = group;
            // The group holds exactly one box. indexInGroup 0 matches its array position, and
            // bullseyeCount 1 matches the single bullseye flag.
            mainBox.indexInGroup = 0;
            group.hurtBoxes = new[] { mainBox };
            group.mainHurtBox = mainBox;
            group.bullseyeCount = 1;
        }

        // ---------------------------------------------------------------- state machines ----------------------------------------------------------------

        // Commando's machines are replaced by Body, Weapon, Weapon2, Weapon3 and Jet; Jet is the
        // only one not idled on hurt
        private static void BuildStateMachines()
        {
            // All of Commando's machines are destroyed at once. The next lines empty every array
            // that referenced them, so no destroyed machine stays listed on the network, death,
            // hurt or vehicle components.
            foreach (EntityStateMachine machine in BodyPrefab.GetComponents<EntityStateMachine>()) UnityEngine.Object.DestroyImmediate(machine);
            BodyPrefab.GetComponent<NetworkStateMachine>().stateMachines = Array.Empty<EntityStateMachine>();
            CharacterDeathBehavior deathBehavior = BodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.idleStateMachine = Array.Empty<EntityStateMachine>();
            SetStateOnHurt setStateOnHurt = BodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.idleStateMachine = Array.Empty<EntityStateMachine>();
            PrefabBody.vehicleIdleStateMachine = Array.Empty<EntityStateMachine>();

            // Body's main state is GenericCharacterMain and it starts in SpawnTeleporterState. It
            // then becomes the target machine for death and for hurt stun.
            EntityStateMachine body = NewMachine("Body", typeof(GenericCharacterMain), typeof(SpawnTeleporterState));
            if (deathBehavior) deathBehavior.deathStateMachine = body;
            if (setStateOnHurt) setStateOnHurt.targetStateMachine = body;

            // Each weapon machine and Jet starts and idles in Idle. Only the weapon machines are
            // forced to Idle when the hurt stun fires.
            AddIdledMachine("Weapon", idleOnHurt: true);
            AddIdledMachine("Weapon2", idleOnHurt: true);
            AddIdledMachine("Weapon3", idleOnHurt: true);
            AddIdledMachine("Jet", idleOnHurt: false);
        }

        private static EntityStateMachine NewMachine(string name, Type mainState, Type initialState)
        {
            EntityStateMachine machine = BodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.mainStateType = new SerializableEntityStateType(mainState);
            machine.initialStateType = new SerializableEntityStateType(initialState);
            // Each new machine is appended to the networked list by building a fresh array, so
            // machines keep the order they were created in.
            NetworkStateMachine networkStateMachine = BodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine)
                networkStateMachine.stateMachines = networkStateMachine.stateMachines.Append(machine).ToArray();
            return machine;
        }

        // an Idle machine, added to the death, hurt (optionally) and vehicle idle lists
        private static void AddIdledMachine(string name, bool idleOnHurt)
        {
            EntityStateMachine machine = NewMachine(name, typeof(Idle), typeof(Idle));
            CharacterDeathBehavior deathBehavior = BodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Every idled machine joins the death idle list and the vehicle idle list. The hurt
            // idle list is filled only when idleOnHurt is true, which excludes Jet.
            if (deathBehavior) deathBehavior.idleStateMachine = deathBehavior.idleStateMachine.Append(machine).ToArray();
            SetStateOnHurt setStateOnHurt = BodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt && idleOnHurt) setStateOnHurt.idleStateMachine = setStateOnHurt.idleStateMachine.Append(machine).ToArray();
            PrefabBody.vehicleIdleStateMachine = PrefabBody.vehicleIdleStateMachine.Append(machine).ToArray();
        }

        private static void AddBodyComponents()
        {
            // These components are added in this order, after the state machines and skills exist.
            // The HUD component starts disabled.
            BodyPrefab.AddComponent<MechContext>();
            BodyPrefab.AddComponent<WeaponVisualSync>();
            BodyPrefab.AddComponent<StaminaController>();
            BodyPrefab.AddComponent<MechMovementLock>();
            BodyPrefab.AddComponent<SprintFlightController>();
            BodyPrefab.AddComponent<JetpackController>();
            BodyPrefab.AddComponent<AC6BackWeaponController>();
            BodyPrefab.AddComponent<CurtisFireQueue>();
            BodyPrefab.AddComponent<AutoMissileController>();
            BodyPrefab.AddComponent<AC6WeaponBayController>();
            BodyPrefab.AddComponent<WeaponBaySync>();
            BodyPrefab.AddComponent<MechCamera>();
            BodyPrefab.AddComponent<MechHud>().enabled = false;
            // The weapon validator, the cosmetics and the Songbird aim controller run on the model
            // copy under ModelBase, not on the body root.
            AC6MechWeaponValidator.Validate(PrefabModel.transform, true);
            MechCosmetics.Attach(PrefabModel.gameObject);
            SongbirdAimController.Attach(PrefabModel.gameObject);
        }

        // ---------------------------------------------------------------- skills ----------------------------------------------------------------

        // primary / secondary: the hand weapons, utility: dodge, assault armor, auto missile and
        // weapon bay, special: the back weapons
        private static void BuildSkills()
        {
            // Commando's GenericSkills are removed first, so the four slots below are the only
            // standard slots on the body.
            Skills.ClearGenericSkills(BodyPrefab);
            // The weapon catalogs are initialised before their All collections are enumerated by
            // BuildHand and the back weapon loop.
            AC6MechWeapons.Init();
            AC6MechBackWeapons.Init();
            SkillLocator skills = BodyPrefab.GetComponent<SkillLocator>();
            Skills.CreateGenericSkillWithSkillFamily(BodyPrefab, SkillSlot.Primary);
            BuildHand(WeaponHand.Right, rightVariants);
            // skills.primary is read right after the slot is created, relying on that call to have
            // filled the locator's primary field. The same holds for the other three slots.
            Skills.AddSkillsToFamily(skills.primary.skillFamily, rightVariants.ToArray());
            Skills.CreateGenericSkillWithSkillFamily(BodyPrefab, SkillSlot.Secondary);
            BuildHand(WeaponHand.Left, leftVariants);
            Skills.AddSkillsToFamily(skills.secondary.skillFamily, leftVariants.ToArray());
            Skills.CreateGenericSkillWithSkillFamily(BodyPrefab, SkillSlot.Utility);
            Skills.AddSkillsToFamily(skills.utility.skillFamily, BuildUtilities());
            Skills.CreateGenericSkillWithSkillFamily(BodyPrefab, SkillSlot.Special);
            List<RoR2.Skills.SkillDef> backWeaponDefs = new List<RoR2.Skills.SkillDef>();
            // Each back weapon produces two defs under the same weapon key. The normal def goes
            // into the special family, and the single-launcher def is stored in
            // singleLauncherSkillDef instead.
            foreach (BackWeaponDef weapon in AC6MechBackWeapons.All)
            {
                RoR2.Skills.SkillDef def = CreateBackWeaponSkillDef(weapon, singleLauncher: false);
                AC6MechBackWeapons.RegisterSkillDef(def, weapon);
                backWeaponDefs.Add(def);
                // single-launcher variant, registered but not in the family
                RoR2.Skills.SkillDef single = CreateBackWeaponSkillDef(weapon, singleLauncher: true);
                AC6MechBackWeapons.RegisterSkillDef(single, weapon);
                AC6MechBackWeapons.singleLauncherSkillDef[weapon] = single;
            }
            Skills.AddSkillsToFamily(skills.special.skillFamily, backWeaponDefs.ToArray());
            // Weapon bay rows are built last because they reuse the finished rightVariants and
            // leftVariants lists.
            BuildWeaponBayRows();
        }

        private static void BuildHand(WeaponHand hand, List<RoR2.Skills.SkillDef> variants)
        {
            variants.Clear();
            foreach (WeaponDef weapon in AC6MechWeapons.All)
            {
                // A weapon that allows both hands is built twice, giving two separate defs, one in
                // each hand's list.
                if ((hand == WeaponHand.Right) ? !weapon.AllowsRight : !weapon.AllowsLeft) continue;
                RoR2.Skills.SkillDef def = CreateWeaponSkillDef(weapon, hand);
                // Each def is registered with its weapon and hand, so the two hand copies of one
                // weapon are stored separately.
                AC6MechWeapons.RegisterSkillDef(def, weapon, hand);
                variants.Add(def);
            }
        }

        private static RoR2.Skills.SkillDef CreateWeaponSkillDef(WeaponDef w, WeaponHand hand)
        {
            SkillDefInfo info = new SkillDefInfo
            {
                skillName = w.skillBaseName + (hand == WeaponHand.Right ? "_R" : "_L"),
                skillNameToken = w.nameToken,
                skillDescriptionToken = w.descriptionToken,
                skillIcon = Bundle.LoadAsset<UnityEngine.Sprite>(w.iconName),
                activationState = new SerializableEntityStateType(w.isMissileLauncher
                    ? typeof(States.AimMissiles)
                    : w.fireStateType),
                activationStateMachineName = w.ActivationStateMachine(hand),
                interruptPriority = w.interruptPriority,
                baseRechargeInterval = w.rechargeInterval,
                baseMaxStock = w.maxStock,
                rechargeStock = w.rechargeStock,
                requiredStock = w.requiredStock,
                stockToConsume = w.stockToConsume,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = w.mustKeyPress,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = w.isCombatSkill,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            };
            // The def type follows the same launcher check: MissileLauncherSkillDef for launchers,
            // otherwise AC6MechSkillDef.
            if (w.isMissileLauncher) return Skills.CreateSkillDef<MissileLauncherSkillDef>(info);
            return Skills.CreateSkillDef<AC6MechSkillDef>(info);
        }

        private static RoR2.Skills.SkillDef CreateBackWeaponSkillDef(BackWeaponDef w, bool singleLauncher)
        {
            SkillDefInfo info = new SkillDefInfo
            {
                skillName = w.skillName + (singleLauncher ? "_Single" : ""),
                skillNameToken = w.nameToken,
                skillDescriptionToken = w.descriptionToken,
                skillIcon = Bundle.LoadAsset<UnityEngine.Sprite>(w.iconName),
                activationState = new SerializableEntityStateType(w.isMissileLauncher
                    ? typeof(States.AimMissiles)
                    : w.fireStateType),
                activationStateMachineName = w.activationStateMachine,
                interruptPriority = w.interruptPriority,
                baseRechargeInterval = w.rechargeInterval,
                baseMaxStock = singleLauncher ? w.singleLauncherMaxStock : w.maxStock,
                rechargeStock = singleLauncher ? w.singleLauncherRechargeStock : w.rechargeStock,
                requiredStock = w.requiredStock,
                stockToConsume = w.stockToConsume,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = singleLauncher,
                mustKeyPress = w.mustKeyPress,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            };
            if (w.isMissileLauncher) return Skills.CreateSkillDef<MissileLauncherSkillDef>(info);
            // Back weapons that are not missile launchers get the plain SkillDef type, not
            // AC6MechSkillDef.
            return Skills.CreateSkillDef(info);
        }

        private static RoR2.Skills.SkillDef[] BuildUtilities()
        {
            StaminaSkillDef dodge = Skills.CreateSkillDef<StaminaSkillDef>(new SkillDefInfo
            {
                skillName = "AC6MechBoostDodge",
                skillNameToken = TokenPrefix + "UTILITY_DODGE_NAME",
                skillDescriptionToken = TokenPrefix + "UTILITY_DODGE_DESCRIPTION",
                skillIcon = Bundle.LoadAsset<UnityEngine.Sprite>("texBoostDodgeIcon"),
                activationState = new SerializableEntityStateType(typeof(States.BoostDodge)),
                activationStateMachineName = "Body",
                interruptPriority = AC6MechPriority.Activation(MechAction.BoostDodge),
                baseRechargeInterval = AC6MechStaticValues.boostDodgeCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });
            // The stamina cost is set on the def after creation because SkillDefInfo has no field
            // for it.
            dodge.staminaCost = AC6MechStaticValues.boostDodgeStaminaCost;
            // Assault armor runs on Body with one charge and counts as a combat skill, unlike the
            // dodge.
            RoR2.Skills.SkillDef assaultArmor = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "AC6MechAssaultArmor",
                skillNameToken = TokenPrefix + "UTILITY_ASSAULTARMOR_NAME",
                skillDescriptionToken = TokenPrefix + "UTILITY_ASSAULTARMOR_DESCRIPTION",
                skillIcon = Bundle.LoadAsset<UnityEngine.Sprite>("texAssaultArmorIcon"),
                activationState = new SerializableEntityStateType(typeof(States.AssaultArmor)),
                activationStateMachineName = "Body",
                interruptPriority = AC6MechPriority.Activation(MechAction.AssaultArmor),
                baseRechargeInterval = AC6MechStaticValues.assaultArmorCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });
            // With zero cost, zero required stock and no recharge interval, pressing the key never
            // spends stock. The state stays Idle, and the def's separate auto and manual name
            // tokens are set just below.
            AutoMissileSkillDef autoMissile = Skills.CreateSkillDef<AutoMissileSkillDef>(new SkillDefInfo
            {
                skillName = "AC6MechAutoMissile",
                skillNameToken = TokenPrefix + "UTILITY_AUTOMISSILE_NAME",
                skillDescriptionToken = TokenPrefix + "UTILITY_AUTOMISSILE_DESCRIPTION",
                skillIcon = Bundle.LoadAsset<UnityEngine.Sprite>("texAutoMissileIcon"),
                activationState = new SerializableEntityStateType(typeof(EntityStates.Idle)),
                activationStateMachineName = "Body",
                interruptPriority = AC6MechPriority.Activation(MechAction.AutoMissileToggle),
                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 0,
                stockToConsume = 0,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });
            autoMissile.autoNameToken = TokenPrefix + "UTILITY_AUTOMISSILE_AUTO_NAME";
            autoMissile.manualNameToken = TokenPrefix + "UTILITY_AUTOMISSILE_MANUAL_NAME";
            // the weapon bay swap
            AC6MechWeaponBaySkills.utility = CreateWeaponBaySwapSkillDef("AC6MechWeaponBay", "UTILITY_WEAPONBAY", alwaysLeft: false);
            BoostDodgeSkill = dodge;
            AssaultArmorSkill = assaultArmor;
            // The array order sets the order of the utility family: dodge, assault armor, auto
            // missile, weapon bay swap.
            return new RoR2.Skills.SkillDef[] { dodge, assaultArmor, autoMissile, AC6MechWeaponBaySkills.utility };
        }

        // weapon bay loadout rows Primary2 / Secondary2: an empty choice plus every right / left
        // hand weapon, and the left swap def
        private static void BuildWeaponBayRows()
        {
            // Fields that are not set here, such as resetCooldownTimerOnUse, keep their
            // SkillDefInfo defaults.
            AC6MechWeaponBaySkills.none = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "AC6MechWeaponBayNone",
                skillNameToken = TokenPrefix + "WEAPONBAY_NONE_NAME",
                skillDescriptionToken = TokenPrefix + "WEAPONBAY_NONE_DESCRIPTION",
                skillIcon = Bundle.LoadAsset<UnityEngine.Sprite>("texWeaponBayNoneIcon"),
                activationState = new SerializableEntityStateType(typeof(EntityStates.Idle)),
                activationStateMachineName = "Weapon",
                interruptPriority = EntityStates.InterruptPriority.Any,
                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 0,
                stockToConsume = 0,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                isCombatSkill = false,
                cancelSprintingOnActivation = false,
            });
            // The extra rows use names from AC6MechWeaponBaySkills rather than a standard
            // SkillSlot.
            GenericSkill primary2 = Skills.CreateGenericSkillWithSkillFamily(BodyPrefab, AC6MechWeaponBaySkills.Primary2SkillName);
            primary2.loadoutTitleToken = TokenPrefix + "LOADOUT_PRIMARY2";
            Skills.AddSkillToFamily(primary2.skillFamily, AC6MechWeaponBaySkills.none);
            // The "none" choice is added first and followed by the same def objects used in the
            // primary family, so each right-hand def belongs to two families.
            Skills.AddSkillsToFamily(primary2.skillFamily, rightVariants.ToArray());
            GenericSkill secondary2 = Skills.CreateGenericSkillWithSkillFamily(BodyPrefab, AC6MechWeaponBaySkills.Secondary2SkillName);
            secondary2.loadoutTitleToken = TokenPrefix + "LOADOUT_SECONDARY2";
            Skills.AddSkillToFamily(secondary2.skillFamily, AC6MechWeaponBaySkills.none);
            Skills.AddSkillsToFamily(secondary2.skillFamily, leftVariants.ToArray());
            // The left swap def is only stored on AC6MechWeaponBaySkills and is not added to any
            // family here.
            AC6MechWeaponBaySkills.leftSwap = CreateWeaponBaySwapSkillDef("AC6MechWeaponBaySwapLeft", "UTILITY_WEAPONBAY_LEFT", alwaysLeft: true);
        }

        private static WeaponBaySwapSkillDef CreateWeaponBaySwapSkillDef(string skillName, string tokenBase, bool alwaysLeft)
        {
            // Both swap defs share the weapon bay icon and activate Idle on Body at no stock cost.
            // Only the name, the token base and alwaysLeft differ.
            WeaponBaySwapSkillDef def = Skills.CreateSkillDef<WeaponBaySwapSkillDef>(new SkillDefInfo
            {
                skillName = skillName,
                skillNameToken = TokenPrefix + tokenBase + "_NAME",
                skillDescriptionToken = TokenPrefix + tokenBase + "_DESCRIPTION",
                skillIcon = Bundle.LoadAsset<UnityEngine.Sprite>("texWeaponBayIcon"),
                activationState = new SerializableEntityStateType(typeof(EntityStates.Idle)),
                activationStateMachineName = "Body",
                interruptPriority = AC6MechPriority.Activation(MechAction.WeaponSwap),
                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 0,
                stockToConsume = 0,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });
            def.alwaysLeft = alwaysLeft;
            return def;
        }

        private static void BuildSkins()
        {
            // a default skin and the custom paint skin, both on the model's renderer list
            ModelSkinController skinController = PrefabModel.gameObject.AddComponent<ModelSkinController>();
            // This is the empty array set in BuildCharacterModel, so neither skin lists any
            // renderers.
            CharacterModel.RendererInfo[] rendererInfos = PrefabModel.baseRendererInfos;
            SkinDef defaultSkin = Skins.CreateSkinDef("skinAC6MechBodyDefault", "DEFAULT_SKIN", Bundle.LoadAsset<UnityEngine.Sprite>("texMainSkin"), rendererInfos, PrefabModel.gameObject);
            // The custom skin uses the prefixed token for both its name and its name token.
            // AC6MechPaint keeps a reference to it.
            SkinDef customSkin = Skins.CreateSkinDef(TokenPrefix + "CUSTOM_PAINT_SKIN_NAME", TokenPrefix + "CUSTOM_PAINT_SKIN_NAME", AC6MechPaint.icon, rendererInfos, PrefabModel.gameObject);
            AC6MechPaint.customSkin = customSkin;
            skinController.skins = new[] { defaultSkin, customSkin };

            // the display prefab gets the same skins
            CharacterModel displayModel = DisplayPrefab ? DisplayPrefab.GetComponentInChildren<CharacterModel>() : null;
            if (displayModel != null)
            {
                ModelSkinController displaySkinController = displayModel.GetComponent<ModelSkinController>();
                if (displaySkinController == null) displaySkinController = displayModel.gameObject.AddComponent<ModelSkinController>();
                // The display shares the same skins array as the body, so skin indices match
                // between the selection screen and the game.
                displaySkinController.skins = skinController.skins;
                displayModel.gameObject.AddComponent<MechPaintController>();
            }
            PrefabModel.gameObject.AddComponent<MechPaintController>();
        }

        // ---------------------------------------------------------------- master ----------------------------------------------------------------

        private static void BuildMaster()
        {
            // Without this master, Run still finishes and sets Loaded, and the survivor stays
            // playable.
            if (!VanillaRefs.CommandoMonsterMaster) { Log.Error("[AC6] CommandoMonsterMaster not found: no AI master (Vengeance / Goobo copies of the mech won't spawn)"); return; }
            GameObject master = PrefabAPI.InstantiateClone(VanillaRefs.CommandoMonsterMaster, MasterName, true);
            Content.AddMasterPrefab(master);
            master.GetComponent<CharacterMaster>().bodyPrefab = BodyPrefab;
            // Destroy takes effect at the end of the frame, unlike the DestroyImmediate calls
            // elsewhere in this file. Commando's drivers are still attached when AddDrivers runs.
            foreach (RoR2.CharacterAI.AISkillDriver driver in master.GetComponents<RoR2.CharacterAI.AISkillDriver>()) UnityEngine.Object.Destroy(driver);
            try
            {
                // A thrown exception is caught and logged. The master stays registered with the
                // mech body.
                AC6MechAI.AddDrivers(master);
            }
            catch (Exception e)
            {
                Log.Error($"[AC6] AI skill drivers failed, AI copies of the mech won't use skills: {e}");
            }
        }

    }
}
