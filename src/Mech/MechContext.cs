using RoR2;
using UnityEngine;
using AC6Mod;

namespace AC6Mod.Mech
{
    /// <summary>
    /// One cached view of a mech body's components, models and state machines,
    /// resolved once per body (on first use) instead of every tick.
    /// </summary>
    [RequireComponent(typeof(CharacterBody))]
    public class MechContext : MonoBehaviour
    {
        bool resolved;

        public CharacterBody Body { get; private set; }
        public CharacterMotor Motor { get; private set; }
        public InputBankTest InputBank { get; private set; }
        public SkillLocator Skills { get; private set; }
        public CharacterDirection Direction { get; private set; }
        public Transform Model { get; private set; }
        public Animator Animator { get; private set; }
        public ChildLocator ChildLocator { get; private set; }

        public EntityStateMachine BodyMachine { get; private set; }
        public EntityStateMachine RightMachine { get; private set; }  // "Weapon": right hand
        public EntityStateMachine BackMachine { get; private set; }   // "Weapon2": back launcher
        public EntityStateMachine LeftMachine { get; private set; }   // "Weapon3": left hand
        public EntityStateMachine JetMachine { get; private set; }
        public StaminaController Stamina { get; private set; }
        public MechMovementLock MoveLock { get; private set; }

        /// <summary>The missile-launcher backweapon controller, or null off the
        /// AC6 bodies.</summary>
        public AC6BackWeaponController BackWeapons { get; private set; }

        /// <summary>The weapon-bay controller, or null off the AC6 bodies.</summary>
        public AC6WeaponBayController Bay { get; private set; }

        /// <summary>The Sprint Flight utility component, or null off the AC6 bodies.</summary>
        public SprintFlightController SprintFlight { get; private set; }

        /// <summary>The Auto Missile utility's component, or null off the AC6
        /// bodies.</summary>
        public AutoMissileController AutoMissile { get; private set; }

        /// <summary>The back-launcher fire queue, or null off the AC6 bodies.</summary>
        public CurtisFireQueue CurtisQueue { get; private set; }
        public MechHud Hud { get; private set; }
        public MechCamera Camera { get; private set; }

        // Sliding-window missile limiter: each launcher shot records into it.
        public MissileBudget Missiles { get; } = new MissileBudget();

        /// <summary>
        /// The context for a mech body GameObject.
        /// </summary>
        public static MechContext Of(GameObject bodyObject) {
            // Safe for null and for non-mech objects; callers must handle a null result.
            if (bodyObject == null) return null;
            var ctx = bodyObject.GetComponent<MechContext>();
            // Resolves lazily, so an Of call that runs before this Awake still sees filled fields.
            if (ctx != null) ctx.Resolve();
            return ctx;                                  // null off the mech bodies
        }

        /// <summary>The context for a CharacterBody component.</summary>
        public static MechContext Of(CharacterBody body) =>
            body != null ? Of(body.gameObject) : null;

        /// <summary>The EntityStateMachine driving `hand` (see <see cref="WeaponHand"/>).</summary>
        public EntityStateMachine HandMachine(WeaponHand hand) =>
            hand == WeaponHand.Left ? LeftMachine : RightMachine;

        void Awake() {
            Resolve();
        }

        void Resolve() {
            if (resolved) return;
            // Set first: components added after the first resolve are never picked up.
            resolved = true;
            Body = GetComponent<CharacterBody>();
            Motor = GetComponent<CharacterMotor>();
            InputBank = GetComponent<InputBankTest>();
            Skills = GetComponent<SkillLocator>();
            Direction = GetComponent<CharacterDirection>();
            var modelLocator = GetComponent<ModelLocator>();
            Model = modelLocator != null ? modelLocator.modelTransform : null;
            if (Model != null) {
                Animator = Model.GetComponent<Animator>();
                ChildLocator = Model.GetComponent<ChildLocator>();
            }
            // Looked up by custom name; any machine missing on the body stays null.
            BodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            RightMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            BackMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon2");
            LeftMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon3");
            JetMachine = EntityStateMachine.FindByCustomName(gameObject, "Jet");
            Stamina = GetComponent<StaminaController>();
            MoveLock = GetComponent<MechMovementLock>();
            BackWeapons = GetComponent<AC6BackWeaponController>();
            Bay = GetComponent<AC6WeaponBayController>();
            SprintFlight = GetComponent<SprintFlightController>();
            AutoMissile = GetComponent<AutoMissileController>();
            CurtisQueue = GetComponent<CurtisFireQueue>();
            Hud = GetComponent<MechHud>();
            Camera = GetComponent<MechCamera>();
        }

        /// <summary>
        /// Re-probed every frame, since the local user may resolve only after the body has spawned.
        /// </summary>
        void Update() {
            // Re-probed every frame: the local user may resolve after the
            // body has spawned.
            if (Hud != null) Hud.SetOwner(MechHud.LocalUserFor(Body));
        }
    }
}
