using AC6Mod.Survivors.AC6Mech;
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.SkillStates {
    // Mouse1, Curtis: held while charging; on release it hands over to the shot state,
    // which fires the charged shot only after the full charge duration and with enough
    // stock, otherwise a normal shot. Starting a sprint cancels the charge.
    public class FireCurtis : FireWeaponBase {
        public static float normalDamage = 3f;
        public static float chargedDamage = 16f;
        public static float chargeDuration = 1f;
        public static float fireDelay = 0.333f;
        public static float normalFireDelay = 0.05f;
        public static float recovery = 0.3f;
        public static float normalForce = 400f;
        public static float chargedForce = 1600f;
        public static float range = 600f;
        public static int normalStockCost = 1;
        public static int chargedStockCost = 6;
        public static GameObject tracerEffectPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");
        public static float chargedBulletRadius = 1.4f;
        public static float momentumStopFrame = 4f;
        public static float fallbackFireAnimDuration = 1.2f;
        // Rebar FX, loaded from the base-game addressable assets; static so the load (a few
        // synchronous WaitForCompletion calls) happens once per session.
        static GameObject _chargedTracer;
        static GameObject _chargedHit;
        static GameObject _chargedMuzzle;
        static bool rebarLoaded;

        internal const float ClipFps = 30f;
        internal const float ClipSpeed = 0.5f;
        internal const string NormalClip = "FireMG";
        const string ChargeClip = "ChargeCurtis";
        bool chargePlayed;
        uint chargeLoopId;
        bool wasSprinting;
        // ModifyNextState fires before OnExit when handing over to the shot state, so this
        // reliably tells whether we are firing (leave the clip) or bailing (reset to empty).
        bool handedToShot;

        // Charged-shot FX: the Toolbot rebar tracer and spear impact, plus the muzzle flash
        // configured on the Toolbot FireSpear state; loaded once and cached.
        static void LoadRebarFx() {
            if (rebarLoaded) {
                return;
            }
            // Set before loading, so a failed load is not retried later in the session.
            rebarLoaded = true;
            _chargedTracer = LoadAddressable<GameObject>("RoR2/Base/Toolbot/TracerToolbotRebar.prefab");
            _chargedHit = LoadAddressable<GameObject>("RoR2/Base/Toolbot/ImpactSpear.prefab");
            var cfg = LoadAddressable<RoR2.EntityStateConfiguration>("RoR2/Base/Toolbot/EntityStates.Toolbot.FireSpear.asset");
            if (cfg != null) {
                foreach (var f in cfg.serializedFieldsCollection.serializedFields) {
                    if (f.fieldName == "muzzleFlashPrefab") {
                        _chargedMuzzle = f.fieldValue.objectValue as GameObject;
                    }
                }
            }
            if (_chargedTracer == null) {
                Log.Warning("[Curtis] rebar tracer not found; charged shot uses the normal tracer");
            }
        }

        static T LoadAddressable<T>(string key) where T : UnityEngine.Object {
            try {
                var handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(key);
                // Blocks the calling thread until the asset is loaded.
                return handle.WaitForCompletion();
            } catch (System.Exception e) {
                Log.Warning("[Curtis] failed to load " + key + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Each accessor falls back to a base-game effect when the addressable load failed.
        /// </summary>
        internal static GameObject ChargedTracer { get { LoadRebarFx(); return _chargedTracer ?? tracerEffectPrefab; } }
        internal static GameObject ChargedHit {
            get { LoadRebarFx(); return _chargedHit ?? EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab; }
        }
        internal static GameObject ChargedMuzzle {
            get { LoadRebarFx(); return _chargedMuzzle ?? EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab; }
        }

        protected override string WeaponId => "1620";

        public override void OnEnter() {
            base.OnEnter();
            base.characterBody.SetAimTimer(4f); // hold full-body aim for the charge + shot
            // Records the starting sprint state, so a sprint already running at entry does not
            // cancel.
            wasSprinting = base.characterBody != null && base.characterBody.isSprinting;
            base.PlayCrossfade(ArmLayer, NormalClip, 0.1f);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            base.characterBody.SetAimTimer(2f); // keep aiming through the charge / shot
            if (!chargePlayed && base.fixedAge >= chargeDuration) {
                chargePlayed = true;
                base.PlayCrossfade(ArmLayer, ChargeClip, 0.05f);
            }
            // The loop starts at 1 s and only once; chargeLoopId stays nonzero until OnExit stops
            // it.
            if (chargeLoopId == 0 && base.fixedAge >= 1f) {
                chargeLoopId = Util.PlaySound("Play_AC6CurtisChargeLoop", base.gameObject);
            }
            // Sprint cancel and release are decided only on the authority.
            if (!base.isAuthority) {
                return;
            }
            // Starting a sprint cancels the charge.
            bool sprinting = base.characterBody != null && base.characterBody.isSprinting;
            if (sprinting && !wasSprinting) {
                outer.SetNextStateToMain();
                return;
            }
            wasSprinting = sprinting;
            if (FireButtonDown()) {
                return;
            }
            // Released: charged shot only once the charge is ready and with the full stock cost.
            bool charged = base.fixedAge >= chargeDuration
                && base.activatorSkillSlot != null
                && base.activatorSkillSlot.stock >= chargedStockCost;
            outer.SetNextState(new FireCurtisShot { activatorSkillSlot = base.activatorSkillSlot, charged = charged });
        }

        public override void ModifyNextState(EntityStates.EntityState nextState) {
            base.ModifyNextState(nextState);
            handedToShot = nextState is FireCurtisShot;
        }

        public override void OnExit() {
            // Keeps the arm clip when the shot state takes over, so the shot continues from it.
            if (!handedToShot) {
                base.PlayCrossfade(ArmLayer, "Empty", 0.1f);
            }
            if (chargeLoopId != 0) {
                AkSoundEngine.StopPlayingID(chargeLoopId);
                chargeLoopId = 0;
            }
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() {
            return AC6MechPriority.StateMin(MechAction.CurtisUncharged);
        }
    }
}
