/*
 * Builds the mech survivor: its identity strings, its select-screen body stats, and the setup of
 * its body, display and master prefabs. InitializeCharacter drives the build in a fixed order.
 * Unlockables come before the base build, and config, states, tokens, assets, buffs and stage
 * tweaks come after it. Then come the state machines, the skill slots, the skins and the AI
 * master. Last, controllers are added to the body and a stat hook is attached. Weapon catalogs
 * feed the skill slots: each weapon or back-weapon def becomes a SkillDef, is registered back with
 * its catalog, and joins the primary, secondary or special family. The display prefab is scaled
 * and offset, its thruster flames are turned off, and it shares the body's skin list.
 */
using UnityEngine;
using R2API;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using AC6Mod.Modules;
using AC6Mod.Modules.Characters;
using UnityEngine.AddressableAssets;
using AC6Mod.Survivors.AC6Mech.Components;
using AC6Mod.Survivors.AC6Mech.SkillStates;
using AC6Mod.Modules.Unlockables;
using AC6Mod.Modules.Achievements;
using BepInEx.Configuration;
using RoR2.Skills;
using EntityStates;
using HG.Coroutines;

namespace AC6Mod.Survivors.AC6Mech
{
    // The SurvivorBase class inherits the CharacterBase class, giving it the properties needed to be the representation of a playable survivor.
    //It would technically be more organized if these classes were separated each into their own files but this will work for now.
    public class AC6MechSurvivor : SurvivorBase<AC6MechSurvivor>
    {
        // ===== STATIC MEMBERS =====

        // Prefab identification strings
        public const string AC6MECH_PREFIX = "AC6_AC6MECH_";

        // ===== CORE IDENTIFICATION =====

        // Asset bundle containing character assets (must match actual bundle filename)
        public override string assetBundleName => "ac6mechassets";

        // Body and model prefab names
        public override string bodyName => "AC6MechBody";
        /// <summary>
        /// InitializeCharacterMaster passes this name to AC6MechAI.Init, so the AI master is built
        /// under it.
        /// </summary>
        public override string masterName => "AC6MechMonsterMaster";
        public override string modelPrefabName => "mdlAC6Mech";
        public override string displayPrefabName => "AC6MechDisplay";

        // Token prefix for localization keys
        public override string survivorTokenPrefix => AC6MECH_PREFIX;

        // Character visual identity (CHARACTER SELECT SCREEN PORTRAIT)
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = AC6MECH_PREFIX + "NAME",
            subtitleNameToken = AC6MECH_PREFIX + "SUBTITLE",
            characterPortrait = assetBundle.LoadAsset<Texture>("texAC6MechIcon"),
            bodyColor = Color.white,
            sortPosition = 100,
            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            //stats
            //https://risk-of-thunder.github.io/R2Wiki/Mod-Creation/Assets/Stats/
            maxHealth = AC6MechStaticValues.baseMaxHealth,
            healthRegen = AC6MechStaticValues.baseHealthRegen,
            armor = AC6MechStaticValues.baseArmor,
            damage = AC6MechStaticValues.baseDamage,
            moveSpeed = AC6MechStaticValues.baseMoveSpeed,
            acceleration = AC6MechStaticValues.baseAcceleration,
            jumpPower = AC6MechStaticValues.baseJumpPower,
            modelScale = 2.5f,
            modelBasePosition = new Vector3(0f, -0.81f, 0f),
            cameraParamsVerticalOffset = 1.4f,
            cameraParamsDepth = -11f,
            jumpCount = 1,
        };

        /// <summary>
        /// The array is empty, so no extra renderer setup is listed here; InitializeSkins takes its
        /// renderers from prefabCharacterModel.baseRendererInfos instead.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
        };

        // Unlockable system
        public override UnlockableDef characterUnlockableDef => AC6MechUnlockables.characterUnlockableDef;

        // Item display system
        public override ItemDisplaysBase itemDisplays => new AC6MechItemDisplays();

        // Asset handles (populated during initialization)
        public override AssetBundle assetBundle { get; protected set; }
        /// <summary>
        /// These handles are read only by steps that InitializeCharacter calls after
        /// base.InitializeCharacter: state machines, skills, skins, master and AdditionalBodySetup.
        /// </summary>
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }

        // Character select display
        public override GameObject displayPrefab { get; protected set; }

        // ===== INITIALIZATION =====

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Initialize the display prefab (CSS display model prefab)
        /// </summary>
        protected override void InitializeDisplayPrefab()
        {
            // The base call is expected to create displayPrefab; everything below works on its
            // result.
            base.InitializeDisplayPrefab();

            // If no display prefab was produced, the scale, offset and weapon-display setup are
            // all skipped rather than failing.
            if (displayPrefab == null)
                return;

            // Setup display character body
            displayPrefab.transform.localScale = Vector3.one * AC6MechStaticValues.cssModelScale;

            // Get-or-add keeps a single CssDisplayOffset even if the prefab already carries one,
            // and the values below overwrite whatever it held.
            var displayOffset = displayPrefab.GetComponent<CssDisplayOffset>();
            if (displayOffset == null)
            {
                displayOffset = displayPrefab.AddComponent<CssDisplayOffset>();
            }

            // The position and rotation offsets come from the static values, so the select-screen
            // pose is tuned there, not on the prefab.
            displayOffset.offset = AC6MechStaticValues.cssModelLocalPosition;
            displayOffset.eulerOffset = AC6MechStaticValues.cssModelLocalEulerAngles;

            // Flames are turned off on the select-screen copy; the body model gets its thruster
            // controller separately in AdditionalBodySetup.
            ThrusterVFXController.DisableFlames(displayPrefab);

            // The same get-or-add guard as above, so a second run does not stack two weapon
            // display components.
            if (displayPrefab.GetComponent<CssWeaponDisplay>() == null)
                displayPrefab.AddComponent<CssWeaponDisplay>();
        }

        // ===== CHARACTER INITIALIZATION =====

        public override void InitializeCharacter()
        {
            // characterUnlockableDef reads AC6MechUnlockables.characterUnlockableDef, so this Init
            // has to fill it before the base build reads the property.
            AC6MechUnlockables.Init();

            //need the character unlockable before you initialize the survivordef
            base.InitializeCharacter();

            // Initialize configuration
            AC6MechConfig.Init();

            // Initialize AC6-specific states
            AC6MechStates.Init();

            // Initialize AC6-specific tokens (must be after AC6MechStates)
            AC6MechTokens.Init();

            // Initialize AC6-specific assets
            AC6MechAssets.Init(assetBundle);

            // Initialize AC6-specific buffs
            AC6MechBuffs.Init(assetBundle);

            AC6StageTweaks.Init();

            // Skill defs point at state machines by name ("Body" for both utility skills, a
            // per-def name for weapons). This call creates those machines before InitializeSkills
            // builds the defs that name them.
            InitializeEntityStateMachines();

            InitializeSkills();

            // InitializeSkins reads displayPrefab as well as the body model, so it runs after the
            // display prefab exists.
            InitializeSkins();

            InitializeCharacterMaster();

            // ===== ADDITIONAL BUILD-UP ===== 

            AdditionalBodySetup();

            // The stat hook is subscribed here, at the very end, after the buffs it checks were
            // set up by AC6MechBuffs.Init above.
            AddHooks();
        }

        /// <summary>
        /// Attaches the mech's runtime behaviour to the prefab, so every spawned body carries these
        /// components and controllers.
        /// </summary>
        private void AdditionalBodySetup()
        {
            // Unity's object truth test skips the sprint change when no body component was found.
            // bodyPrefab below is used without such a check.
            if (prefabCharacterBody)
            {
                prefabCharacterBody.sprintingSpeedMultiplier = AC6MechStaticValues.sprintSpeedMultiplier;
            }

            // This must run after the model exists, since the hitbox group is built on
            // characterModelObject.
            AddHitboxes();

            // The weapon, stamina, sprint-flight and jetpack components all go on the body root,
            // not on the model.
            bodyPrefab.AddComponent<AC6MechWeaponComponent>();
            bodyPrefab.AddComponent<StaminaController>();
            bodyPrefab.AddComponent<SprintFlightController>();
            bodyPrefab.AddComponent<JetpackController>();

            // Create weapon config Transforms
            if (prefabCharacterModel != null)
                AC6MechWeaponValidator.Validate(prefabCharacterModel.transform);

            // The thruster, sound and aim controllers attach to the model object. Each call is
            // skipped when the prefab has no CharacterModel.
            if (prefabCharacterModel != null)
                ThrusterVFXController.Attach(prefabCharacterModel.gameObject);

            if (prefabCharacterModel != null)
                AC6SoundController.Attach(prefabCharacterModel.gameObject);

            if (prefabCharacterModel != null)
                SongbirdAimController.Attach(prefabCharacterModel.gameObject);

        }

        /// <summary>
        /// Groups the model child named "SwordHitbox" into a hitbox group called "PileBunker", so
        /// melee code can look it up by that group name.
        /// </summary>
        public void AddHitboxes()
        {
            // hitbox for sword
            Prefabs.SetupHitBoxGroup(characterModelObject, "PileBunker", new string[]
            {
               "SwordHitbox",
            });
        }

        /// <summary>
        /// All existing machines are removed, and then Body and three weapon machines are added
        /// back. This makes the set of machine names the skill defs can use exactly the four
        /// created here.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            //clear existing state machines from your body prefab (not the best way to do it but we still do this)
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            //the main state machine controls what the character is doing at any given time and has some key properties, such as cancelling
            //most other state machines should usually be "Weapon", but some shorter ones, like emotes, should be "Body" so you can cancel them by doing anything else
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(EntityStates.GenericCharacterMain), typeof(EntityStates.SpawnTeleporterState));

            // Three separate weapon machines let up to three weapon states run side by side. A
            // weapon def chooses one per hand through ActivationStateMachine(hand).
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon3");
        }

        #region skills
        public override void InitializeSkills()
        {
            // Existing generic skills are cleared before the four slots are created one by one
            // below.
            Skills.ClearGenericSkills(bodyPrefab);

            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
        }

        // if this is your first look at skilldef creation, take some time to study the patterns used here,
        // as it shows up ALL over the unity and risk of rain codebase
        private void AddPassiveSkill()
        {
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = AC6MECH_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = AC6MECH_PREFIX + "PASSIVE_DESCRIPTION",
                keywordToken = null,
                icon = assetBundle.LoadAsset<Sprite>("texMainSkin"),
            };
        }

        private void AddPrimarySkills()
        {
            // AC6MechWeapons.All is read right after, so the catalog is initialized first.
            // AddSecondarySkills repeats this call before its own loop.
            AC6MechWeapons.Init(AC6MECH_PREFIX);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);

            var skillDefs = new List<SkillDef>();
            // Right-hand weapons fill the primary slot. A weapon that allows both hands gets a
            // separate def here and another in the secondary slot.
            foreach (var weapon in AC6MechWeapons.All)
            {
                if (!weapon.AllowsRight) continue;
                // For example, a weapon whose skillBaseName is "Rifle" becomes "Rifle_R" here and
                // "Rifle_L" in the secondary slot. The two defs differ only in name and activation
                // machine.
                var skillDef = CreateWeaponSkillDef(weapon, WeaponHand.Right);
                // Each new def is paired with its weapon and hand in the catalog, so the weapon
                // and hand behind a def can be found again later.
                AC6MechWeapons.RegisterSkillDef(skillDef, weapon, WeaponHand.Right);
                skillDefs.Add(skillDef);
            }
            // If no weapon allows the right hand, an empty array is passed.
            Skills.AddPrimarySkills(bodyPrefab, skillDefs.ToArray());
        }

        private void AddSecondarySkills()
        {
            AC6MechWeapons.Init(AC6MECH_PREFIX);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);

            var skillDefs = new List<SkillDef>();
            foreach (var weapon in AC6MechWeapons.All)
            {
                // The filter uses AllowsLeft, so the secondary family holds exactly the weapons
                // usable in the left hand.
                if (!weapon.AllowsLeft) continue;
                var skillDef = CreateWeaponSkillDef(weapon, WeaponHand.Left);
                AC6MechWeapons.RegisterSkillDef(skillDef, weapon, WeaponHand.Left);
                skillDefs.Add(skillDef);
            }
            Skills.AddSecondarySkills(bodyPrefab, skillDefs.ToArray());
        }

        private void AddSpecialSkills()
        {
            AC6MechBackWeapons.Init(AC6MECH_PREFIX);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);

            var skillDefs = new List<SkillDef>();
            // Back weapons have no hand filter, so every entry in AC6MechBackWeapons.All becomes
            // one special skill.
            foreach (var backWeapon in AC6MechBackWeapons.All)
            {
                var skillDef = CreateBackWeaponSkillDef(backWeapon);
                AC6MechBackWeapons.RegisterSkillDef(skillDef, backWeapon);
                skillDefs.Add(skillDef);
            }
            Skills.AddSpecialSkills(bodyPrefab, skillDefs.ToArray());
        }

        /// <summary>
        /// Unlike CreateWeaponSkillDef, the name has no hand suffix, the state machine is taken
        /// directly from the def, and isCombatSkill is always true.
        /// </summary>
        private SkillDef CreateBackWeaponSkillDef(BackWeaponDef w)
        {
            // rechargeInterval and the other fields copy straight from the def.
            return Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = w.skillName,
                skillNameToken = w.nameToken,
                skillDescriptionToken = w.descriptionToken,
                skillIcon = assetBundle.LoadAsset<Sprite>(w.iconName),
                activationState = new SerializableEntityStateType(w.fireStateType),
                activationStateMachineName = w.activationStateMachine,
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
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });
        }

        /// <summary>
        /// Both utility skills run on the "Body" machine, so using one replaces the character's
        /// main body state. Their interrupt priorities come from AC6MechPriority per action.
        /// </summary>
        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);

            // The dodge cooldown comes from the static values. isCombatSkill is false, unlike the
            // assault armor below.
            var dodgeSkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "AC6MechBoostDodge",
                skillNameToken = AC6MECH_PREFIX + "UTILITY_DODGE_NAME",
                skillDescriptionToken = AC6MECH_PREFIX + "UTILITY_DODGE_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(BoostDodge)),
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
                forceSprintDuringState = false,
            });

            // Assault armor uses a fixed 10-second recharge and the same icon as the dodge.
            var assaultArmorSkillDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "AC6MechAssaultArmor",
                skillNameToken = AC6MECH_PREFIX + "UTILITY_ASSAULTARMOR_NAME",
                skillDescriptionToken = AC6MECH_PREFIX + "UTILITY_ASSAULTARMOR_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(AssaultArmor)),
                activationStateMachineName = "Body",
                interruptPriority = AC6MechPriority.Activation(MechAction.AssaultArmor),
                baseRechargeInterval = 10f,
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
                forceSprintDuringState = false,
            });

            // Both defs go into a single utility family, with the dodge listed first.
            Skills.AddUtilitySkills(bodyPrefab, new SkillDef[] { dodgeSkillDef, assaultArmorSkillDef });
        }

        /// <summary>
        /// Most fields are copied from the WeaponDef. The hand only changes the name suffix ("_R"
        /// or "_L") and the state machine returned by ActivationStateMachine(hand).
        /// </summary>
        private SkillDef CreateWeaponSkillDef(WeaponDef w, WeaponHand hand)
        {
            return Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = w.skillBaseName + (hand == WeaponHand.Right ? "_R" : "_L"),
                skillNameToken = w.nameToken,
                skillDescriptionToken = w.descriptionToken,
                skillIcon = assetBundle.LoadAsset<Sprite>(w.iconName),
                activationState = new SerializableEntityStateType(w.fireStateType),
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
                forceSprintDuringState = false,
            });
        }
        #endregion skills

        public override void InitializeSkins()
        {
            // The skin controller is added, not reused, on the body model. Only the display model
            // below uses a get-or-add check.
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            ChildLocator childLocator = prefabCharacterModel.GetComponent<ChildLocator>();

            // ===== RENDERER CONFIGURATION =====
            CharacterModel.RendererInfo[] rendererInfos = prefabCharacterModel.baseRendererInfos;

            // ===== SKIN DEFINITION =====
            List<SkinDef> skinDefs = new List<SkinDef>();

            // ===== DEFAULT SKIN =====
            SkinDef defaultSkin = AC6Mod.Modules.Skins.CreateSkinDef("DEFAULT_SKIN",
                assetBundle.LoadAsset<Sprite>("texMainSkin"),
                rendererInfos,
                prefabCharacterModel.gameObject);

            // The default skin is the only entry, so the skins array has length one.
            skinDefs.Add(defaultSkin);

            // This array is set on the body model and then reused by the display model.
            skinController.skins = skinDefs.ToArray();

            // Display prefab skin controller (for character select screens)
            CharacterModel displayCharacterModel = displayPrefab
                ? displayPrefab.GetComponentInChildren<CharacterModel>()
                : null;

            // When displayPrefab is missing, or it has no CharacterModel in its children, the
            // display skin setup is skipped.
            if (displayCharacterModel != null)
            {
                ModelSkinController displaySkinController = displayCharacterModel.GetComponent<ModelSkinController>();
                if (displaySkinController == null)
                {
                    displaySkinController = displayCharacterModel.gameObject.AddComponent<ModelSkinController>();
                }

                // The display controller gets the same array object, so the body and display
                // models list the same skins.
                displaySkinController.skins = skinController.skins;
            }
        }

        public override void InitializeCharacterMaster()
        {
            // The master is built from the finished bodyPrefab, so this step comes after state
            // machines, skills and skins.
            AC6MechAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            // RecalculateStatsAPI raises this event for every CharacterBody whose stats are
            // recomputed, not only for this survivor.
            R2API.RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        /// <summary>
        /// HasBuff only checks whether armorBuff is present, so the bonus is flat whatever the
        /// stack count. For example, with base armor 20 and windupArmor 50, a buffed body gets 70.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(AC6MechBuffs.armorBuff))
            {
                args.armorAdd += AC6MechStaticValues.windupArmor;
            }
        }
    }
}
