/*
 * Holds the mech's tuning numbers in one place: stats, stamina, movement, each weapon's damage,
 * stock and timing, stamina bar layout, menu model placement, and a chest spot. AC6MechWeapons
 * copies recharge values into WeaponDefs, and AC6MechTokens multiplies damage coefficients by 100
 * for description text. Plain numbers, strings and enums are const, so readers get the value
 * compiled in. Vector3 and Color are static readonly because C# does not allow struct consts.
 */
using RoR2;
using UnityEngine;
using AC6Mod.Modules;

namespace AC6Mod.Survivors.AC6Mech
{
    public static class AC6MechStaticValues
    {   
        // As you add more skill states, weapons, and interactions to AC6MechSurvivor.cs, add more values here to make things easier to change later.
        public const float baseDamage = 12f;
        public const float baseMaxHealth = 110f;
        public const float baseHealthRegen = 1.5f;
        public const float baseArmor = 12f;
        public const float windupArmor = 80f;

        public const float baseMoveSpeed = 20f;
        public const float baseAcceleration = 80f;
        public const float baseJumpPower = 15f;

        /// <summary>
        /// With no drain, stamina regenerating at 90 per second refills an empty 100-point pool in
        /// about 1.1 s.
        /// </summary>
        public const float maxStamina = 100f;
        public const float staminaRegenPerSecond = 90f;
        public const float staminaRegenDelay = 2.5f;
        public const bool staminaRegenOnlyWhenGrounded = false;
        public const float sprintSpeedMultiplier = 1.3f;
        public const float assaultBoostStaminaPerSecond = 30f;
        /// <summary>
        /// Taken against maxStamina 100, this gives 5 points here and 10 points for
        /// boostResumeStaminaFraction.
        /// </summary>
        public const float assaultBoostMinStaminaFraction = 0.05f;
        public const float boostResumeStaminaFraction = 0.1f;
        public const float sprintTurnRateDegrees = 30f;
        public const float assaultBoostBankGain = 2.5f;
        public const float assaultBoostBankSmoothTime = 0.12f;

        // Jetpack.
        public const float jetpackStaminaPerSecond = 40f;
        public const float jumpJetpackGraceSeconds = 0.5f;
        public const float jetpackAcceleration = 100f;
        public const float jetpackMaxRiseSpeed = 20f;

        // Machine gun (rapid burst).
        public const float mgDamageCoefficient = 0.9f;
        public const float mgProcCoefficient = 0.7f;
        /// <summary>
        /// At 6 per second, consecutive shots are about 0.167 s apart.
        /// </summary>
        public const float mgFireRate = 6f;
        /// <summary>
        /// FalloffModel is an enum, which is why it can be a const.
        /// </summary>
        public const BulletAttack.FalloffModel mgFalloff = BulletAttack.FalloffModel.DefaultBullet;
        public const float mgForce = 120f;
        public const float mgRange = 256f;
        public const float mgSpread = 0.5f;
        public const float mgSpreadBloomPerShot = 0.4f;
        public const float mgRecoil = 1f;
        public const float mgBulletRadius = 0.3f;

        // Sweet Sixteen shotgun.
        public const float sweetSixteenTotalDamageCoefficient = 13f;
        public const int sweetSixteenPelletCount = 13;
        public const float sweetSixteenProcCoefficient = 0.6f;
        /// <summary>
        /// AC6MechWeapons sets the shotgun's maxStock to a literal 1 rather than reading this
        /// constant.
        /// </summary>
        public const int sweetSixteenMaxCharges = 1;
        public const float sweetSixteenRechargeInterval = 3f;
        public const BulletAttack.FalloffModel sweetSixteenFalloff = BulletAttack.FalloffModel.Buckshot;
        public const float sweetSixteenForce = 250f;
        public const float sweetSixteenRange = 120f;
        public const float sweetSixteenSpreadDegrees = 9f;
        public const float sweetSixteenDuration = 0.55f;

        // Curtis charged linear rifle.
        public const int curtisMaxCharges = 10;
        public const float curtisRechargeInterval = 1f;
        public const float curtisChargeTime = 1.5f;
        public const float curtisNormalDamageCoefficient = 2.5f;
        public const float curtisNormalProcCoefficient = 1f;
        public const int curtisNormalStockCost = 1;
        /// <summary>
        /// Normal-shot falloff runs between 40 and 80 range units, down to a 0.5 damage multiplier.
        /// </summary>
        public const float curtisNormalFalloffStart = 40f;
        public const float curtisNormalFalloffEnd = 80f;
        public const float curtisNormalFalloffMinDamage = 0.5f;
        public const float curtisChargedDamageCoefficient = 16f;
        public const float curtisChargedProcCoefficient = 1f;
        public const int curtisChargedStockCost = 10;
        public const float curtisRange = 600f;
        public const float curtisNormalForce = 400f;
        public const float curtisChargedForce = 1600f;
        public const float curtisNormalBulletRadius = 0.4f;
        public const float curtisChargedBulletRadius = 1.4f;
        public const float curtisNormalFireDelay = 0.05f;
        public const float curtisNormalRecovery = 0.3f;
        /// <summary>
        /// curtisChargeLoopStartTime (1.5) matches curtisChargeTime (1.5).
        /// </summary>
        public const float curtisChargedFireDelay = 0.333f;
        public const float curtisChargedMomentumStopFrame = 4f;
        public const float curtisFallbackFireAnimDuration = 1.2f;
        /// <summary>
        /// These are sound event names passed as strings, and they must match registered events.
        /// </summary>
        public const string curtisNormalShotSound = "Play_commando_M1";
        public const string curtisChargedShotSound = "Play_AC6CurtisChargedShot";
        public const string curtisChargeLoopSound = "Play_AC6CurtisChargeLoop";
        public const float curtisChargeLoopStartTime = 1.5f;

        // Therapist stun launcher.
        public const float therapistDamageCoefficient = 0.1f;
        public const float therapistProcCoefficient = 4f;
        public const float therapistBlastRadius = 25f;
        public const int therapistMaxCharges = 2;
        public const float therapistRechargeInterval = 5f;
        public const float therapistForce = 500f;
        public const float therapistProjectileSpeed = 120f;
        public const float therapistFireDelay = 0.05f;
        public const float therapistDuration = 0.4f;

        // HML handheld missile.
        public const float hmlDamageCoefficient = 2f;
        public const float hmlProcCoefficient = 1f;
        public const int hmlMissileCount = 4;
        public const int hmlMissilesPerTarget = 4;
        public const float hmlRechargeInterval = 6f;
        public const float hmlForce = 100f;
        public const int hmlLauncherDelayFrames = 3;
        public const int hmlReleaseAfterFrames = 5;

        // Pile Bunker.
        public const float pileBunkerDamageCoefficient = 40f;
        public const float pileBunkerProcCoefficient = 4f;
        public const float pileBunkerCooldown = 10f;
        /// <summary>
        /// These are bools, not numbers.
        /// </summary>
        public const bool pileBunkerIgnite = true;
        public const bool pileBunkerStun = true;
        public const float pileBunkerHitRadius = 3f;
        public const float pileBunkerPushForce = 3000f;
        public const float pileBunkerRotateUntilFrame = 35f;
        public const float pileBunkerRotateMaxDegPerSec = 360f;
        public const float pileBunkerStopFrame = 40f;
        public const float pileBunkerHitHeightOffset = 0.8f;
        public const float pileBunkerHitForwardOffset = 2.3f;
        public const float pileBunkerHitRightOffset = 0.2f;
        public const float pileBunkerClipFrames = 52f;
        public const float pileBunkerHitStartFrame = 40f;
        public const float pileBunkerHitEndFrame = 43f;
        public const float pileBunkerSparkFrame = 11f;
        public const float pileBunkerFireballFrame = 40f;

        // TaiYang-shou burst launcher.
        public const float taiYangDamageCoefficient = 5f;
        public const float taiYangProcCoefficient = 1f;
        public const float taiYangRechargeInterval = 8f;
        public const float taiYangBlastRadius = 10f;
        public const float taiYangRange = 50f;
        public const int taiYangRayCount = 11;
        public const float taiYangRaySpreadDegrees = 10f;
        public const int taiYangLaunchFrame = 5;
        public const int taiYangClipFrames = 9;
        public const int taiYangFirstBlastFrame = 8;
        public const int taiYangBlastIntervalFrames = 2;
        public const float taiYangFireballScale = 4.5f;
        public const string taiYangBlastSound = "Play_commando_M2_grenade_explo";

        /// <summary>
        /// At 30 per dodge, a full 100-point pool covers three dodges with 10 left over, before any
        /// regeneration.
        /// </summary>
        public const float boostDodgeStaminaCost = 30f;
        public const float boostDodgeCooldown = 0.2f;
        public const float boostDodgeSpeedCoefficient = 2.5f;
        public const float boostDodgeDuration = 0.2f;
        public const float boostDodgeStartCrossfade = 0.15f;
        public const float boostDodgePoseHold = 0.1f;
        public const float boostDodgeExitCrossfade = 0.2f;
        public const float boostDodgeDirectionalSmoothTime = 0.035f;

        // Assault Armor utility.
        public const float assaultArmorDamageCoefficient = 20f;
        public const float assaultArmorProcCoefficient = 1f;
        public const float assaultArmorCooldown = 20f;
        public const float assaultArmorScale = 1.5f;
        public const float assaultArmorSpeed = 1.5f;
        public const int assaultArmorHoldFrames = 60;
        public const int assaultArmorStopFrame = 15;
        public const float assaultArmorCameraZoomOut = 2f;
        public const float assaultArmorCameraBlend = 0.25f;
        public const float assaultArmorFallbackNovaRadius = 30f;

        public const float missileForce = 100f;

        // BML missiles.
        public const float missileDamageCoefficient = 2f;
        public const float missileProcCoefficient = 1f;
        public const int missilesPerLauncher = 4;
        public const int missileMaxCharges = 2;
        public const float missileRechargeInterval = 8f;
        public const int missileRechargeStock = 2;
        public const float missileInterval = 0.1f;
        public const int missilesPerTarget = 2;
        public const float missileSearchRange = 150f;
        public const float missileSearchAngle = 40f;

        // Songbird.
        public const float songbirdDamageCoefficient = 4.5f;
        public const float songbirdProcCoefficient = 1f;
        public const float songbirdBlastRadius = 10f;
        public const int songbirdMaxCharges = 2;
        public const float songbirdRechargeInterval = 8f;
        public const int songbirdRechargeStock = 2;
        public const float songbirdAimUpLimit = 35f;
        public const float songbirdAimDownLimit = 15f;
        public const float songbirdAimPitchOffset = 15f;
        public const float songbirdAimSmoothing = 14f;
        public const float songbirdFallbackExtendToReady = 0.2f;
        public const float songbirdFallbackFire1 = 0.4f;
        public const float songbirdFallbackFire2 = 0.77f;
        public const float songbirdReadyHoldSeconds = 1f;
        public const float songbirdProjectileSpeed = 250f;
        public const float songbirdGhostDiameter = 0.8f;
        public const float songbirdFireballScale = 2.5f;

        // Trueno needle launchers.
        public const float truenoDamageCoefficient = 5f;
        public const float truenoProcCoefficient = 1f;
        public const int truenoMaxCharges = 2;
        public const float truenoRechargeInterval = 8f;
        public const int truenoRechargeStock = 2;
        public const float truenoForce = 400f;
        public const float truenoRange = 1000f;
        public const int truenoFire1ShotFrame = 1;
        public const int truenoFire2ShotFrame = 2;
        public const float truenoFallbackRestToFire = 0.23333333f;
        public const float truenoFallbackFire1 = 0.23333333f;
        public const float truenoFallbackFire2 = 0.76666665f;
        public const float truenoFallbackFireToRest = 1.3666667f;

        /// <summary>
        /// Character-select model placement: raised 0.05 on Y, no rotation, scale 1.9.
        /// </summary>
        public static readonly UnityEngine.Vector3 cssModelLocalPosition = new UnityEngine.Vector3(0f, 0.05f, 0f);
        public static readonly UnityEngine.Vector3 cssModelLocalEulerAngles = new UnityEngine.Vector3(0f, 0f, 0f);
        public const float cssModelScale = 1.9f;

        public const float sprintFovMultiplier = 0.7f;
        /// <summary>
        /// Bar sizes are in a 3840×2160 reference space. A 1400-wide bar covers about 36% of that
        /// width.
        /// </summary>
        public const float staminaBarReferenceWidth = 3840f;
        public const float staminaBarReferenceHeight = 2160f;
        public const float staminaBarWidth = 1400f;
        public const float staminaBarHeight = 10f;
        public const float staminaBarAnchorX = 0.5f;
        public const float staminaBarAnchorY = 0.97f;
        /// <summary>
        /// Colors are RGBA. Fill and low colors are nearly opaque (0.95), while the background and
        /// border are at 0.2.
        /// </summary>
        public static readonly UnityEngine.Color staminaBarFillColor = new UnityEngine.Color(1f, 0.99f, 0.74f, 0.95f);
        public static readonly UnityEngine.Color staminaBarLowColor = new UnityEngine.Color(1f, 0f, 0f, 0.95f);
        public static readonly UnityEngine.Color staminaBarBackgroundColor = new UnityEngine.Color(0.01f, 0.01f, 0.01f, 0.2f);
        public static readonly UnityEngine.Color staminaBarBorderColor = new UnityEngine.Color(0f, 0f, 0f, 0.2f);
        /// <summary>
        /// At maxStamina 100, the 0.25 threshold corresponds to 25 points.
        /// </summary>
        public const float staminaBarLowThreshold = 0.25f;
        public const bool staminaBarShowLabel = false;

        /// <summary>
        /// AC6MechTokens uses these three coefficients for the Sword, Handgun and Bomb
        /// descriptions.
        /// </summary>
        public const float swordDamageCoefficient = 2.8f;
        public const float gunDamageCoefficient = 4.2f;
        public const float bombDamageCoefficient = 16f;

        public const float baseFov = 60f;

        /// <summary>
        /// Scene name and world position with yaw for placing a chest. The numbers are world
        /// coordinates in that scene.
        /// </summary>
        public const string abyssalChestScene = "dampcavesimple";
        public static readonly Vector3 abyssalChestPosition = new Vector3(104.42f, -178.765f, -135.259f);
        public const float abyssalChestYaw = 4.77f;
    }
}
