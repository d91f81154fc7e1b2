using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech
{
	/// <summary>
	/// Central tuning table; several texts in AC6MechTokens print these values, so changing one
	/// changes the matching description.
	/// </summary>
	public static class AC6MechStaticValues
	{
		public const float baseDamage = 12f;
		public const float baseMaxHealth = 110f;
		public const float baseHealthRegen = 1.5f;
		public const float baseArmor = 12f;
		public const float windupArmor = 80f;
		public const float baseMoveSpeed = 20f;
		public const float baseAcceleration = 80f;
		public const float baseJumpPower = 15f;
		/// <summary>
		/// Stamina runs from 0 to 100; with 90 per second of regen, an empty bar refills in about
		/// 1.1 s after the 2.5 s delay.
		/// </summary>
		public const float maxStamina = 100f;
		public const float staminaRegenPerSecond = 90f;
		public const float staminaRegenDelay = 2.5f;
		public const bool staminaRegenOnlyWhenGrounded = false;
		public const float sprintSpeedMultiplier = 1.3f;

		public const float assaultBoostStaminaPerSecond = 25f;

		/// <summary>
		/// As fractions of maxStamina: 0.05 is 5 stamina, and 0.1 is 10 stamina before boosting can
		/// resume.
		/// </summary>
		public const float assaultBoostMinStaminaFraction = 0.05f;

		public const float boostResumeStaminaFraction = 0.1f;

		public const float sprintTurnRateDegrees = 30f;

		// Banking-style turn lean. Pitches the Model's forward by a slight
		// rightward bank that grows with turn rate while sprinting, so steering an arc opens a
		// leading line and chains cleanly.
		public const float assaultBoostBankGain = 2.5f;

		public const float assaultBoostBankSmoothTime = 0.12f;

		/// <summary>
		/// At 40 per second, a full 100 stamina bar gives 2.5 s of jetpack flight.
		/// </summary>
		public const float jetpackStaminaPerSecond = 40f;

		public const float jumpJetpackGraceSeconds = 0.5f;

		public const float jetpackAcceleration = 100f;

		// ceiling the jetpack climbs toward, in m/s.
		public const float jetpackMaxRiseSpeed = 20f;

		// Gun constants
		public const float mgDamageCoefficient = 0.9f;
		public const float mgProcCoefficient = 0.9f;
		/// <summary>
		/// At 5 shots per second and 0.9 per shot, the machine gun deals 450% damage per second.
		/// </summary>
		public const float mgFireRate = 5f;
		public const BulletAttack.FalloffModel mgFalloff = BulletAttack.FalloffModel.DefaultBullet;
		public const float mgForce = 120f;
		public const float mgRange = 256f;
		public const float mgSpread = 0.5f;
		public const float mgSpreadBloomPerShot = 0.4f;
		public const float mgRecoil = 1f;
		public const float mgBulletRadius = 0.3f;

		// Sweet Sixteen
		public const float sweetSixteenTotalDamageCoefficient = 12f;
		/// <summary>
		/// The total of 12 split across 13 pellets is about 0.92 damage coefficient per pellet.
		/// </summary>
		public const int sweetSixteenPelletCount = 13;
		public const float sweetSixteenProcCoefficient = 0.9f;
		public const int sweetSixteenMaxCharges = 1;
		public const float sweetSixteenRechargeInterval = 2f;
		public const BulletAttack.FalloffModel sweetSixteenFalloff = BulletAttack.FalloffModel.Buckshot;
		public const float sweetSixteenForce = 250f;
		public const float sweetSixteenRange = 120f;
		public const float sweetSixteenSpreadDegrees = 9f;

		// How long the scatter holds before the cone drops away.
		// clip is 27 frames at 30fps = 0.9s. We keep the burst ~half that and let
		// the cone end on its own, well before the clip finishes.
		public const float sweetSixteenDuration = 0.55f;

		/// <summary>
		/// Ten charges at 0.75 s each take 7.5 s to refill from empty; a charged shot costs 6 of
		/// them.
		/// </summary>
		public const int curtisMaxCharges = 10;
		public const float curtisRechargeInterval = 0.75f;

		public const float curtisChargeTime = 1f;

		public const float curtisNormalDamageCoefficient = 3f;
		public const float curtisNormalProcCoefficient = 3f;
		public const int curtisNormalStockCost = 1;
		public const float curtisNormalFalloffStart = 40f;
		public const float curtisNormalFalloffEnd = 80f;
		/// <summary>
		/// Between 40 m and 80 m the normal shot's damage drops to half of its full value.
		/// </summary>
		public const float curtisNormalFalloffMinDamage = 0.5f;

		public const float curtisChargedDamageCoefficient = 16f;
		public const float curtisChargedProcCoefficient = 3f;
		public const int curtisChargedStockCost = 6;
		public const float curtisRange = 600f;

		public const float curtisNormalForce = 400f;
		public const float curtisChargedForce = 1600f;
		public const float curtisNormalBulletRadius = 0.4f;
		public const float curtisChargedBulletRadius = 1.4f;

		public const float curtisNormalFireDelay = 0.05f;
		public const float curtisNormalRecovery = 0.3f;
		public const float curtisChargedFireDelay = 0.333f;
		// FireWeapon01 moves ~1.2m well with the shot, then sits still. Stop the
		// momentum launch at the animation frame where that movement ends, otherwise
		// we launch for the whole clip while the animation is planted.
		public const float curtisChargedMomentumStopFrame = 4f;

		public const float curtisFallbackFireAnimDuration = 1.2f;

		// Sounds.
		public const string curtisNormalShotSound = "Play_commando_M1";
		public const string curtisChargedShotSound = "Play_AC6CurtisChargedShot";
		public const string curtisChargeLoopSound = "Play_AC6CurtisChargeLoop";

		public const float curtisChargeLoopStartTime = 1f;

		// Therapist pulse
		public const float therapistDamageCoefficient = 0.05f;
		public const float therapistProcCoefficient = 5f;
		public const float therapistBlastRadius = 25f;
		public const int therapistMaxCharges = 2;
		public const float therapistRechargeInterval = 2f;
		public const float therapistForce = 500f;
		public const float therapistProjectileSpeed = 120f;
		public const float therapistFireDelay = 0.05f;
		public const float therapistDuration = 0.4f;

		// HML missiles
		public const float hmlDamageCoefficient = 2.5f;
		public const float hmlProcCoefficient = 1.5f;
		public const int hmlMissileCount = 4;
		public const int hmlMissilesPerTarget = 4;
		public const float hmlRechargeInterval = 3f;
		public const float hmlForce = 100f;
		public const int hmlLauncherDelayFrames = 3;
		public const int hmlReleaseAfterFrames = 5;

		// Pile Bunker
		public const float pileBunkerDamageCoefficient = 45f;
		public const float pileBunkerProcCoefficient = 4f;
		public const float pileBunkerCooldown = 10f;
		public const bool pileBunkerIgnite = true;
		public const bool pileBunkerStun = true;
		public const float pileBunkerHitRadius = 3f;
		public const float pileBunkerPushForce = 3000f;
		public const float pileBunkerRotateUntilFrame = 35f;
		public const float pileBunkerRotateMaxDegPerSec = 360f;
		/// <summary>
		/// Frame 40 of the 52-frame clip at 60 fps is about 0.67 s in; the hit lands over frames 40
		/// to 43, about 0.05 s.
		/// </summary>
		public const float pileBunkerStopFrame = 40f;
		public const float pileBunkerHitHeightOffset = 0.8f;
		public const float pileBunkerHitForwardOffset = 2.3f;

		// Pulls the box back off the camera's right edge, so the swing's centered between the arm
		// and where it's pointing instead of leaning out over the cursor.
		public const float pileBunkerHitRightOffset = 0.2f;

		// clip is 52 frames at 60fps; hit active 40 to 43; the charge ends at 40 too.
		public const float pileBunkerClipFrames = 52f;

		public const float pileBunkerHitStartFrame = 40f;
		public const float pileBunkerHitEndFrame = 43f;
		public const float pileBunkerSparkFrame = 11f;
		public const float pileBunkerFireballFrame = 40f;

		// Tai-Yang Shou
		public const float taiYangDamageCoefficient = 6f;
		public const float taiYangProcCoefficient = 1f;
		public const float taiYangRechargeInterval = 4f;
		public const float taiYangBlastRadius = 10f;
		public const float taiYangRange = 50f;
		public const int taiYangRayCount = 11;
		public const float taiYangRaySpreadDegrees = 10f;
		/// <summary>
		/// Frames inside the 9-frame clip: launch on frame 5, first blast on frame 8, then a blast
		/// every 2 frames.
		/// </summary>
		public const int taiYangLaunchFrame = 5;
		public const int taiYangClipFrames = 9;
		public const int taiYangFirstBlastFrame = 8;
		public const int taiYangBlastIntervalFrames = 2;
		public const float taiYangFireballScale = 4.5f;
		public const string taiYangBlastSound = "Play_commando_M2_grenade_explo";

		// Boost dodge
		public const float boostDodgeStaminaCost = 30f;
		public const float boostDodgeCooldown = 0.2f;
		public const float boostDodgeSpeedCoefficient = 2.5f;
		/// <summary>
		/// At 2.5 times move speed for 0.2 s, a dodge costs 30 stamina, so a full bar pays for
		/// three dodges.
		/// </summary>
		public const float boostDodgeDuration = 0.2f;
		public const float boostDodgeStartCrossfade = 0.15f;
		public const float boostDodgePoseHold = 0.1f;
		public const float boostDodgeExitCrossfade = 0.2f;
		public const float boostDodgeDirectionalSmoothTime = 0.035f;

		// Assault Armor / core expansion
		public const float assaultArmorDamageCoefficient = 20f;
		public const float assaultArmorProcCoefficient = 4f;
		public const float assaultArmorCooldown = 10f;
		public const float assaultArmorScale = 1.5f;
		public const float assaultArmorSpeed = 1.5f;
		/// <summary>
		/// Frame counts for the core expansion's hold and stop points.
		/// </summary>
		public const int assaultArmorHoldFrames = 60;
		public const int assaultArmorStopFrame = 15;
		public const float assaultArmorCameraZoomOut = 2f;

		// How long that shift to, then out of, the pull takes.
		public const float assaultArmorCameraBlend = 0.25f;

		public const float assaultArmorFallbackNovaRadius = 30f;

		// Missile launchers
		public const float missileDamageCoefficient = 2.5f;
		public const float missileProcCoefficient = 1.5f;
		public const int missilesPerLauncher = 4;
		public const int missileMaxCharges = 2;
		public const float missileRechargeInterval = 6f;
		public const int missileRechargeStock = 2;
		public const float missileForce = 100f;
		public const float missileInterval = 0.1f;
		public const int missilesPerTarget = 2;
		public const float missileSearchRange = 150f;
		public const float missileSearchAngle = 40f;

		// Songbird
		public const float songbirdDamageCoefficient = 6f;
		public const float songbirdProcCoefficient = 2f;
		public const float songbirdBlastRadius = 10f;
		public const int songbirdMaxCharges = 2;
		public const float songbirdRechargeInterval = 8f;
		public const int songbirdRechargeStock = 2;
		public const float songbirdProjectileSpeed = 250f;
		public const float songbirdAimUpLimit = 35f;
		public const float songbirdAimDownLimit = 15f;
		public const float songbirdAimPitchOffset = 15f;
		public const float songbirdAimSmoothing = 14f;
		public const float songbirdFallbackExtendToReady = 0.2f;
		public const float songbirdFallbackFire1 = 0.4f;
		public const float songbirdFallbackFire2 = 0.77f;

		public const float songbirdReadyHoldSeconds = 1f;

		// Sized to the egg clip in open-floor and wall test recordings.
		public const float songbirdGhostDiameter = 0.8f;
		public const float songbirdFireballScale = 2.5f;

		// Trueno
		public const float truenoDamageCoefficient = 8f;
		public const float truenoProcCoefficient = 2f;
		public const int truenoMaxCharges = 2;
		public const float truenoRechargeInterval = 8f;
		public const int truenoRechargeStock = 2;
		public const float truenoForce = 400f;
		public const float truenoRange = 1000f;
		public const int truenoFire1ShotFrame = 1;
		public const int truenoFire2ShotFrame = 2;
		/// <summary>
		/// These fallback timings are in seconds; 0.2333 s is 7 frames at 30 fps.
		/// </summary>
		public const float truenoFallbackRestToFire = 0.23333333f;
		public const float truenoFallbackFire1 = 0.23333333f;
		public const float truenoFallbackFire2 = 0.76666665f;
		public const float truenoFallbackFireToRest = 1.3666667f;

		public static readonly Vector3 cssModelLocalPosition = new Vector3(0f, 0.05f, 0f);
		public static readonly Vector3 cssModelLocalEulerAngles = new Vector3(0f, 0f, 0f);
		public const float baseFov = 60f;
		public const float sprintFovMultiplier = 0.7f;
		public const float cssModelScale = 1.9f;

		/// <summary>
		/// The bar is laid out on a 3840x2160 reference canvas: 1400 px is about 36% of the width,
		/// centred at 97% of the height.
		/// </summary>
		public const float staminaBarReferenceWidth = 3840f;
		public const float staminaBarReferenceHeight = 2160f;
		public const float staminaBarWidth = 1400f;
		public const float staminaBarHeight = 10f;
		public const float staminaBarAnchorX = 0.5f;
		public const float staminaBarAnchorY = 0.97f;
		public static readonly Color staminaBarFillColor = new Color(1f, 0.99f, 0.74f, 0.95f);
		public static readonly Color staminaBarLowColor = new Color(1f, 0f, 0f, 0.95f);
		public static readonly Color staminaBarBackgroundColor = new Color(0.01f, 0.01f, 0.01f, 0.2f);
		public static readonly Color staminaBarBorderColor = new Color(0.00f, 0.00f, 0.00f, 0.2f);
		public const bool staminaBarShowLabel = false;
		/// <summary>
		/// Below a quarter of maxStamina, which is 25 stamina, the bar switches to
		/// staminaBarLowColor.
		/// </summary>
		public const float staminaBarLowThreshold = 0.25f;

		public const float gunDamageCoefficient = 4.2f;
		public const float swordDamageCoefficient = 2.8f;
		public const float bombDamageCoefficient = 16f;

		public const string abyssalChestScene = "dampcavesimple";
		/// <summary>
		/// Position and yaw in the named scene where the chest is placed.
		/// </summary>
		public static readonly Vector3 abyssalChestPosition = new Vector3(104.42f, -178.765f, -135.259f);
		public const float abyssalChestYaw = 4.77f;
	}
}
