/*
 * Holds the mech's tuning data: survivor stats, stamina, weapon damage and timing, camera and HUD
 * layout, sound event names and thruster groupings. It runs no logic. Every member is either a
 * public const or a public static readonly field, set once when the class is first touched. A
 * public const is copied into any assembly that reads it when that assembly is built, so a changed
 * value reaches such an assembly only after it is rebuilt; the static readonly fields are read at
 * run time. Many damage coefficients are repeated as fixed percentages in AC6MechTokens, so the
 * two files must be changed together.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using HG;
using UnityEngine.Video;
using AC6Mod.Mech;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Static, so it holds no per-instance state; the readonly reference fields are built during
    /// the class's static initialisation in declaration order.
    /// </summary>
    public static class AC6MechStaticValues
    {
        public const float baseDamage = 12f;
        public const float baseMaxHealth = 110f;
        public const float baseHealthRegen = 1.5f;
        public const float baseArmor = 10f;
        public const float windupArmor = 60f;
        public const float baseMoveSpeed = 24f;
        public const float baseAcceleration = 80f;
        public const float baseJumpPower = 15f;
        public const int baseJumpCount = 1;
        public const float baseAttackSpeed = 1f;
        public const float baseCrit = 1f;
        public const float modelScale = 2.5f;
        public const float capsuleRadius = 0.5f;
        public const float capsuleHeight = 1.82f;
        /// <summary>
        /// The stamina fractions below are measured against this 100: the 0.05 assault-boost floor
        /// is 5, the 0.1 resume mark is 10 and the 0.25 low-bar threshold is 25.
        /// </summary>
        public const float maxStamina = 100f;
        /// <summary>
        /// At 90 per second, refilling from 0 to 100 takes 100 / 90, about 1.11 seconds of
        /// regeneration.
        /// </summary>
        public const float staminaRegenPerSecond = 90f;
        public const float staminaRegenDelay = 2.5f;
        public const bool staminaRegenOnlyWhenGrounded = false;
        public const float sprintSpeedMultiplier = 1.3f;
        /// <summary>
        /// Drains a full 100 in 100 / 25 = 4 seconds; the last 5 points above the 0.05 floor
        /// correspond to 0.2 seconds.
        /// </summary>
        public const float assaultBoostStaminaPerSecond = 25f;
        public const float assaultBoostMinStaminaFraction = 0.05f;
        /// <summary>
        /// Twice the assault-boost floor: 10 stamina against 5 out of 100.
        /// </summary>
        public const float boostResumeStaminaFraction = 0.1f;
        public const float characterTurnSpeed = 720f;
        public const float sprintTurnRateDegrees = 30f;
        public const float assaultBoostBankGain = 2.5f;
        public const float assaultBoostBankSmoothTime = 0.12f;
        /// <summary>
        /// 100 / 40 gives 2.5 seconds of continuous drain from a full bar.
        /// </summary>
        public const float jetpackStaminaPerSecond = 40f;
        public const float jumpJetpackGraceSeconds = 0.5f;
        public const float jetpackAcceleration = 100f;
        public const float jetpackMaxRiseSpeed = 20f;
        public const string footstepSound = "Play_player_footstep";
        public const string assaultBoostSound = "Play_AC6AssaultBoost";
        public const string assaultBoostLoopSound = "Play_AC6AssaultBoostLoop";
        public const string assaultBoostLoopStopSound = "Stop_AC6AssaultBoostLoop";
        public const string boostSound = "Play_AC6BoostSounds";
        public const float boostSoundBurstSeconds = 1.6f;
        public const float boostSoundFadeSeconds = 0.15f;
        public const string boostLoopSound = "Play_AC6BoostSoundsLoop";
        public const string boostLoopStopSound = "Stop_AC6BoostSoundsLoop";
        public const float boostLoopStopGrace = 0.2f;
        /// <summary>
        /// Vector3, Vector4 and Color values are static readonly because only primitives, strings
        /// and enums can be const in C#.
        /// </summary>
        public static readonly Vector3 modelBasePosition = new Vector3(0f, -0.81f, 0f);
        /// <summary>
        /// Shown to players as a literal 90% in AC6MechTokens; that text is not computed from this
        /// value.
        /// </summary>
        public const float mgDamageCoefficient = 0.9f;
        public const float mgProcCoefficient = 0.8f;
        /// <summary>
        /// At 5 per second, shots are 0.2 seconds apart.
        /// </summary>
        public const float mgFireRate = 5f;
        public const BulletAttack.FalloffModel mgFalloff = BulletAttack.FalloffModel.DefaultBullet;
        public const float mgForce = 120f;
        public const float mgRange = 256f;
        public const float mgSpread = 0.5f;
        public const float mgSpreadBloomPerShot = 0.4f;
        public const float mgBulletRadius = 0.3f;
        public const string mgShotSound = "Play_commando_M1";
        public const float mgAiRange = 60f;
        public static readonly Vector4 mgRecoil = new Vector4(-0.4f, -0.8f, -0.3f, 0.3f);
        public static readonly Vector3 aimOriginPosition = new Vector3(0f, 1.6f, 0f);
        /// <summary>
        /// Twelve split evenly over the 13 pellets would be about 0.923 per pellet; the shotgun's
        /// description states the total as a literal 1200%.
        /// </summary>
        public const float sweetSixteenTotalDamageCoefficient = 12f;
        public const int sweetSixteenPelletCount = 13;
        public const float sweetSixteenProcCoefficient = 0.9f;
        public const int sweetSixteenMaxCharges = 1;
        public const float sweetSixteenRechargeInterval = 2f;
        public const BulletAttack.FalloffModel sweetSixteenFalloff = BulletAttack.FalloffModel.Buckshot;
        public const float sweetSixteenForce = 250f;
        public const float sweetSixteenRange = 120f;
        public const float sweetSixteenSpreadDegrees = 9f;
        public const float sweetSixteenPelletRadius = 0.3f;
        public const float sweetSixteenDuration = 0.55f;
        /// <summary>
        /// 0.12 of the 0.55-second duration is 0.066 seconds.
        /// </summary>
        public const float sweetSixteenFireFraction = 0.12f;
        public const float sweetSixteenSpreadBloom = 1.5f;
        public const string sweetSixteenShotSound = "Play_AC6SweetSixteen";
        public const float sweetSixteenAiRange = 20f;
        public static readonly Vector4 sweetSixteenRecoil = new Vector4(-2f, -3f, -1.5f, 1.5f);
        /// <summary>
        /// Equals curtisChargedStockCost, so from full stock there is room for ten normal shots at
        /// a cost of 1 each, or exactly one charged shot.
        /// </summary>
        public const int curtisMaxCharges = 10;
        public const float curtisRechargeInterval = 1f;
        public const float curtisChargeTime = 1f;
        public const float curtisNormalDamageCoefficient = 2.25f;
        public const float curtisNormalProcCoefficient = 1f;
        public const int curtisNormalStockCost = 1;
        public const float curtisNormalFalloffStart = 40f;
        public const float curtisNormalFalloffEnd = 80f;
        public const float curtisNormalFalloffMinDamage = 0.5f;
        /// <summary>
        /// About 7.1 times the normal coefficient of 2.25; the description hard-codes the pair as
        /// 225% to 1600%.
        /// </summary>
        public const float curtisChargedDamageCoefficient = 16f;
        public const float curtisChargedProcCoefficient = 3f;
        public const int curtisChargedStockCost = 10;
        public const float curtisRange = 600f;
        public const float curtisNormalForce = 400f;
        public const float curtisChargedForce = 1600f;
        public const float curtisNormalBulletRadius = 0.4f;
        public const float curtisChargedBulletRadius = 1.4f;
        public const float curtisNormalFireDelay = 0.05f;
        public const float curtisNormalRecovery = 0.3f;
        public const float curtisChargedFireDelay = 0.333f;
        public const float curtisChargedMomentumStopFrame = 4f;
        public const float curtisFallbackFireAnimDuration = 1.2f;
        public const string curtisNormalShotSound = "Play_commando_M1";
        public const string curtisChargedShotSound = "Play_AC6CurtisChargedShot";
        public const string curtisChargeLoopSound = "Play_AC6CurtisChargeLoop";
        public const float curtisChargeLoopStartTime = 1f;
        public const float curtisAiRange = 80f;
        public static readonly Vector4 curtisNormalRecoil = new Vector4(-1.5f, -2.5f, -1f, 1f);
        public static readonly Vector4 curtisChargedRecoil = new Vector4(-3f, -4f, -1f, 1f);
        /// <summary>
        /// Shown as a literal 5% in the description; the proc coefficient of 5 below is a hundred
        /// times this value.
        /// </summary>
        public const float therapistDamageCoefficient = 0.05f;
        public const float therapistProcCoefficient = 5f;
        public const float therapistBlastRadius = 25f;
        public const int therapistMaxCharges = 1;
        public const float therapistRechargeInterval = 3f;
        public const float therapistForce = 500f;
        /// <summary>
        /// At a constant 120 per second for the 5-second lifetime, a projectile covers at most 600
        /// units.
        /// </summary>
        public const float therapistProjectileSpeed = 120f;
        public const float therapistProjectileLifetime = 5f;
        public const float therapistFireDelay = 0.05f;
        public const float therapistDuration = 0.4f;
        public const float therapistFlashRadius = 15f;
        public const float therapistFlashDuration = 0.3f;
        public const float therapistFlashBrightness = 1f;
        public const string therapistShotSound = "Play_commando_M2_grenade_throw";
        public const string therapistImpactSound = "Play_AC6TherapistFlash";
        public const float therapistAiRange = 60f;
        public static readonly Vector4 therapistRecoil = new Vector4(-1f, -2f, -0.5f, 0.5f);
        /// <summary>
        /// Color.white is read once here, when the class initialises.
        /// </summary>
        public static readonly Color therapistFlashColor = Color.white;
        /// <summary>
        /// Hard-coded as 150% in the handheld launcher's description.
        /// </summary>
        public const float hmlDamageCoefficient = 1.5f;
        public const float hmlProcCoefficient = 0.75f;
        /// <summary>
        /// Equal to hmlMissilesPerTarget, so hmlMissileCount / hmlMissilesPerTarget is 1.
        /// </summary>
        public const int hmlMissileCount = 4;
        public const int hmlMissilesPerTarget = 4;
        public const float hmlRechargeInterval = 3f;
        public const float hmlForce = 100f;
        public const int hmlLauncherDelayFrames = 3;
        public const int hmlReleaseAfterFrames = 5;
        public const float hmlAiRange = 100f;
        /// <summary>
        /// Shown as a literal 4500% in the pile bunker's description.
        /// </summary>
        public const float pileBunkerDamageCoefficient = 45f;
        public const float pileBunkerProcCoefficient = 4f;
        public const float pileBunkerCooldown = 10f;
        public const bool pileBunkerIgnite = true;
        public const bool pileBunkerStun = true;
        public const float pileBunkerHitRadius = 2.276f;
        public const float pileBunkerPushForce = 3000f;
        /// <summary>
        /// The pile bunker's frame values line up as follows: rotation until 35; stop, hit start
        /// and fireball all at 40; hit end at 43, giving a three-frame window; and the spark at 11,
        /// well before the rest.
        /// </summary>
        public const float pileBunkerRotateUntilFrame = 35f;
        public const float pileBunkerRotateMaxDegPerSec = 360f;
        public const float pileBunkerStopFrame = 40f;
        public const float pileBunkerHitStartFrame = 40f;
        public const float pileBunkerHitEndFrame = 43f;
        public const float pileBunkerSparkFrame = 11f;
        public const float pileBunkerFireballFrame = 40f;
        public const string pileBunkerSound = "Play_AC6PileBunker";
        public const float pileBunkerSoundDelay = 0.41f;
        public const float pileBunkerAiRange = 6f;
        public static readonly Vector4 pileBunkerRecoil = new Vector4(-2f, -3f, -1f, 1f);
        /// <summary>
        /// Four keys whose first arguments ascend: 0, 20, 43 and 52. The second and third keys
        /// share all their other values, and the first and last match apart from their first
        /// argument. The 43 equals pileBunkerHitEndFrame. readonly fixes only the array reference,
        /// so its elements stay writable by any reader.
        /// </summary>
        public static readonly CameraTrackKey[] pileBunkerCameraTrack = new[]
        {
            new CameraTrackKey(0f,  0f,  0f,   0f, 1f, CameraEase.Smooth),
            new CameraTrackKey(20f, -2f, 0f,  -1.5f, 1f, CameraEase.Smooth),
            new CameraTrackKey(43f, -2f, 0f,  -1.5f, 1f, CameraEase.Smooth),
            new CameraTrackKey(52f,  0f, 0f,   0f, 1f, CameraEase.Smooth),
        };
        /// <summary>
        /// Hard-coded as 500% in the burst launcher's description.
        /// </summary>
        public const float taiYangDamageCoefficient = 5f;
        public const float taiYangProcCoefficient = 1f;
        public const float taiYangRechargeInterval = 4f;
        public const float taiYangBlastRadius = 10f;
        public const float taiYangRange = 50f;
        public const int taiYangRayCount = 11;
        public const float taiYangRaySpreadDegrees = 10f;
        public const float taiYangForce = 300f;
        public const int taiYangLaunchFrame = 5;
        public const int taiYangClipFrames = 9;
        /// <summary>
        /// Starting at frame 8 with a 2-frame interval gives the sequence 8, 10, 12 and onward;
        /// eleven steps, matching taiYangRayCount, would end on frame 28.
        /// </summary>
        public const int taiYangFirstBlastFrame = 8;
        public const int taiYangBlastIntervalFrames = 2;
        public const float taiYangFireballScale = 4.5f;
        public const string taiYangBlastSound = "Play_commando_M2_grenade_explo";
        public const float taiYangAiRange = 50f;
        /// <summary>
        /// From a full 100, three uses cost 90 and leave 10; a fourth would need 120.
        /// </summary>
        public const float boostDodgeStaminaCost = 30f;
        public const float boostDodgeCooldown = 0.2f;
        public const float boostDodgeSpeedCoefficient = 2.5f;
        public const float boostDodgeDuration = 0.2f;
        public const float boostDodgeStartCrossfade = 0.15f;
        public const float boostDodgePoseHold = 0.1f;
        public const float boostDodgeExitCrossfade = 0.2f;
        public const float boostDodgeDirectionalSmoothTime = 0.035f;
        public const float dodgeCameraCatchUpDelay = 0.2f;
        public const bool dodgeCameraDelayFromDashEnd = true;
        public const float dodgeCameraSmoothTime = 0.04f;
        public const float dodgeCameraCatchUpTime = 0.16f;
        public const float dodgeCameraCatchUpMaxSpeed = 80f;
        public const float dodgeCameraMaxGap = 4f;
        public const float dodgeCameraLeashTime = 0.6f;
        public const bool dodgeCameraHorizontalOnly = true;
        public const float boostDodgeAiMinRange = 30f;
        /// <summary>
        /// Shown as a literal 800% in the assault armor's description.
        /// </summary>
        public const float assaultArmorDamageCoefficient = 8f;
        public const float assaultArmorProcCoefficient = 1f;
        public const float assaultArmorCooldown = 12f;
        public const float assaultArmorRadius = 30f;
        public const float assaultArmorSpeed = 1.5f;
        /// <summary>
        /// assaultArmorStopFrame 45 falls 15 frames before the end of this 60-frame hold.
        /// </summary>
        public const int assaultArmorHoldFrames = 60;
        public const int assaultArmorStopFrame = 45;
        public const float assaultArmorAiRange = 25f;
        public const float autoMissileToggleLockout = 1f;
        public const bool autoMissileStartsAuto = true;
        public const float autoMissileCheckInterval = 0.1f;
        public const float autoMissileDotHideAfterFire = 1f;
        /// <summary>
        /// Full red with green and blue at 0.45 and opaque alpha.
        /// </summary>
        public static readonly Color autoMissileManualIconTint = new Color(1f, 0.45f, 0.45f, 1f);
        public const float weaponBaySwapLockout = 1f;
        public const int weaponBaySingleLauncherMaxStock = 1;
        public const int weaponBaySingleLauncherRechargeStock = 1;
        public const int weaponBaySwapFallbackFrame = 8;
        public const float weaponBaySwapCrossfade = 0.05f;
        /// <summary>
        /// Hard-coded as 125% per missile in the vertical launcher's description.
        /// </summary>
        public const float missileDamageCoefficient = 1.25f;
        public const float missileProcCoefficient = 0.75f;
        public const float missileLifetime = 7f;
        public const int missileLiveCap = 80;
        /// <summary>
        /// missilesPerLauncher 4 times missileMaxCharges 2 is 8, the same as missileLockMaxDots.
        /// </summary>
        public const int missilesPerLauncher = 4;
        public const int missileMaxCharges = 2;
        public const float missileRechargeInterval = 6f;
        public const int missileRechargeStock = 2;
        public const float missileForce = 100f;
        /// <summary>
        /// With 4 missiles per launcher spaced 0.1 apart, the first and last are 0.3 seconds apart.
        /// </summary>
        public const float missileInterval = 0.1f;
        public const int missilesPerTarget = 2;
        public const float missileSearchRange = 150f;
        public const float missileSearchAngle = 40f;
        public const int missileFirstShotFrame = 5;
        public const float missileVolleyDuration = 1f;
        /// <summary>
        /// A constant expression of about 0.0667 seconds, or 15 sends per second.
        /// </summary>
        public const float missileNetSendInterval = 1f / 15f;
        public const string missileLaunchSound = "Play_AC6Missile";
        public const uint missileLaunchSoundNode = 0u;
        public const float missileAiRange = 100f;
        /// <summary>
        /// Hard-coded as 450% each in the grenade cannon's description.
        /// </summary>
        public const float songbirdDamageCoefficient = 4.5f;
        public const float songbirdProcCoefficient = 1f;
        public const float songbirdBlastRadius = 10f;
        public const int songbirdMaxCharges = 2;
        public const float songbirdRechargeInterval = 8f;
        public const int songbirdRechargeStock = 2;
        public const float songbirdProjectileSpeed = 250f;
        public const float songbirdProjectileLifetime = 4f;
        public const float songbirdAimUpLimit = 35f;
        public const float songbirdAimDownLimit = 15f;
        public const float songbirdAimPitchOffset = 15f;
        public const float songbirdAimSmoothing = 14f;
        public const float songbirdFallbackExtendToReady = 0.2f;
        public const float songbirdFallbackFire1 = 0.4f;
        public const float songbirdFallbackFire2 = 0.77f;
        public const float songbirdGhostDiameter = 0.8f;
        public const float songbirdFireballScale = 2.5f;
        public const float songbirdAiRange = 100f;
        /// <summary>
        /// A Color32 converts implicitly to Color by dividing each channel by 255: 82, 84 and 87
        /// become about 0.322, 0.329 and 0.341, and 255 becomes alpha 1.
        /// </summary>
        public static readonly Color songbirdGhostColor = new Color32(82, 84, 87, 255);
        /// <summary>
        /// readonly fixes only the array reference; the two event names in it can still be replaced
        /// by any code that holds the array.
        /// </summary>
        public static readonly string[] songbirdShotSounds = { "Play_AC6SongbirdPing", "Play_AC6SongbirdExplosion" };
        /// <summary>
        /// Hard-coded as 600% each in the needle launcher's description.
        /// </summary>
        public const float truenoDamageCoefficient = 6f;
        public const float truenoProcCoefficient = 1f;
        public const int truenoMaxCharges = 2;
        public const float truenoRechargeInterval = 8f;
        public const int truenoRechargeStock = 2;
        public const float truenoForce = 400f;
        public const float truenoRange = 1000f;
        public const float truenoBulletRadius = 0.5f;
        public const int truenoFire1ShotFrame = 1;
        public const int truenoFire2ShotFrame = 2;
        /// <summary>
        /// Written as thirtieths of a second: 7/30 is about 0.233, 23/30 about 0.767 and 41/30
        /// about 1.367. The rest-to-fire and first-fire values are equal.
        /// </summary>
        public const float truenoFallbackRestToFire = 7f / 30f;
        public const float truenoFallbackFire1 = 7f / 30f;
        public const float truenoFallbackFire2 = 23f / 30f;
        public const float truenoFallbackFireToRest = 41f / 30f;
        public const float truenoAiRange = 150f;
        public static readonly string[] truenoShotSounds = { "Play_AC6Trueno" };
        public const float cameraVerticalOffset = 1.4f;
        public static readonly Vector3 cameraPivotPosition = new Vector3(0f, 0.8f, 0f);
        public const float cameraDepth = -11f;
        public const float cameraFov = 60f;
        /// <summary>
        /// Together with cameraMaxPitch, this gives a symmetric range of 140 degrees, from -70 to
        /// 70.
        /// </summary>
        public const float cameraMinPitch = -70f;
        public const float cameraMaxPitch = 70f;
        public const float cameraWallCushion = 0.1f;
        public const float cameraReturnSeconds = 0.2f;
        public const float cameraBehaviourMaxSeconds = 3f;
        public const float cameraSnapEpsilon = 0.001f;
        public const float spawnZoomDelaySeconds = 2f;
        public const float spawnZoomOutSeconds = 1f;
        public const float spawnCameraAboveHead = 1f;
        public const float spawnHintAnchorX = 0.5f;
        public const float spawnHintAnchorY = 0.8f;
        public const int spawnHintFontSize = 56;
        public static readonly Color spawnHintColor = new Color(1f, 1f, 1f, 0.9f);
        public const string spawnIntroVideoFile = "Video/SpawnIntro.mp4";
        public static readonly Color spawnIntroVideoTint = new Color(1f, 1f, 1f, 1f);
        public const float spawnIntroDimAlpha = 0.7f;
        public const float spawnIntroDimFadeSeconds = 0.3f;
        public const float spawnIntroVideoFallbackSeconds = 4.67f;
        public const string spawnIntroSound = "Play_AC6SpawnIntro";
        public const float forearmAimMaxDegrees = 15f;
        public const float forearmAimSmoothing = 12f;
        public static readonly Vector3 cssModelLocalPosition = new Vector3(0f, 0.05f, 0f);
        public static readonly Vector3 cssModelLocalEulerAngles = new Vector3(0f, 0f, 0f);
        public const float cssModelScale = 1.9f;
        /// <summary>
        /// Against this 3840 by 2160 reference, the 1400-wide bar spans about 36.5% of the width
        /// and the 10-high bar about 0.46% of the height.
        /// </summary>
        public const float staminaBarReferenceWidth = 3840f;
        public const float staminaBarReferenceHeight = 2160f;
        public const float staminaBarWidth = 1400f;
        public const float staminaBarHeight = 10f;
        public const float staminaBarAnchorX = 0.5f;
        public const float staminaBarAnchorY = 0.97f;
        public const bool staminaBarShowLabel = false;
        /// <summary>
        /// Out of maxStamina 100, this fraction is 25.
        /// </summary>
        public const float staminaBarLowThreshold = 0.25f;
        public static readonly Color staminaBarFillColor = new Color(1f, 0.99f, 0.74f, 0.95f);
        public static readonly Color staminaBarLowColor = new Color(1f, 0f, 0f, 0.95f);
        public static readonly Color staminaBarBackgroundColor = new Color(0.01f, 0.01f, 0.01f, 0.2f);
        public static readonly Color staminaBarBorderColor = new Color(0f, 0f, 0f, 0.2f);
        public const float missileLockDotSize = 14f;
        public const int missileLockMaxDots = 8;
        public static readonly Color missileLockDotColor = new Color(1f, 0f, 0f, 0.95f);
        public const string customPaintColorProperty = "_Color";
        /// <summary>
        /// Typed short, so any replacement must stay within -32768 to 32767.
        /// </summary>
        public const short customPaintMsgType = 19142;
        public const float customPaintWheelRadius = 380f;
        public const float customPaintReticleSize = 26f;
        public const float customPaintSliderWidth = 44f;
        public const float customPaintSliderGap = 40f;
        public const float customPaintPanelGap = 60f;
        public const float customPaintStickSpeed = 1.2f;
        public const float customPaintStickDeadzone = 0.15f;
        public const float customPaintBrightnessSpeed = 0.8f;
        public const float customPaintScrollStep = 0.05f;
        public const float customPaintMinBrightness = 0.05f;
        public static readonly Color customPaintBackdropColor = new Color(0.02f, 0.02f, 0.03f, 0.92f);
        public static readonly Color weaponBayLoadoutBlockedColor = new Color(0.08f, 0.08f, 0.08f, 1f);
        public const string abyssalChestScene = "dampcavesimple";
        public static readonly Vector3 abyssalChestPosition = new Vector3(104.42f, -178.765f, -135.259f);
        public const float abyssalChestYaw = 4.77f;
        public const float thrusterLifetimeBase = 2f;
        public const float thrusterLifetimeDodge = 7f;
        public const float thrusterLifetimeJetpack = 5f;
        public const float thrusterLifetimeAssaultBoost = 7f;
        public const float thrusterActiveWeight = 0.1f;
        /// <summary>
        /// The [key] = value initializer assigns through the indexer, so a repeated key would
        /// replace the earlier entry instead of throwing as Add would. All ten entries list both
        /// Thruster_Booster names except FireMG, whose array is empty rather than null and yields
        /// zero items. BoostLeft lists right-shoulder names and BoostRight lists left-shoulder
        /// ones.
        /// </summary>
        public static readonly Dictionary<ThrusterProfile, string[]> thrusterProfiles = new Dictionary<ThrusterProfile, string[]>
        {
            [ThrusterProfile.BoostFwd] = new[]
            {
                "Thruster_BoosterL_01", "Thruster_BoosterR_01", "Thruster_CalfL_01", "Thruster_CalfR_01",
            },
            [ThrusterProfile.BoostBack] = new[]
            {
                "Thruster_ShoulderL_01", "Thruster_ShoulderL_04", "Thruster_ShoulderR_01", "Thruster_ShoulderR_04",
                "Thruster_ThighL_01", "Thruster_ThighR_01", "Thruster_BoosterL_01", "Thruster_BoosterR_01",
            },
            [ThrusterProfile.BoostLeft] = new[] { "Thruster_ShoulderR_02", "Thruster_ShoulderR_03", "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            [ThrusterProfile.BoostRight] = new[] { "Thruster_ShoulderL_02", "Thruster_ShoulderL_03", "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            [ThrusterProfile.AssaultBoost] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            [ThrusterProfile.Jetpack] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            [ThrusterProfile.JumpTakeoff] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            [ThrusterProfile.PileBunker] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            [ThrusterProfile.AssaultBoostShooting] = new[] { "Thruster_BoosterL_01", "Thruster_BoosterR_01" },
            [ThrusterProfile.FireMG] = new string[0]
        };
        /// <summary>
        /// aiAimMaxSpeed 360 is half of characterTurnSpeed 720.
        /// </summary>
        public const float aiDefaultRange = 40f;
        public const float aiAimDampTime = 0.1f;
        public const float aiAimMaxSpeed = 360f;
        public const float aiFollowOwnerDistance = 20f;
    }
}
