/*
 * Collects the fixed strings the mod uses to find animator layers, states, parameters, clips,
 * child-locator entries, model bones and asset-bundle entries. Side-specific names come from
 * helpers that pick a Left or Right spelling. WeaponModel builds mesh, muzzle and armature names
 * from a weapon id, and the Weapons table lists every hand and back weapon. TimedClips and
 * ChildLocatorNames lazily walk these tables to produce complete name lists, so they stay in step
 * when entries are added there. AnimatorLayers pairs each layer with the states it is expected to
 * hold.
 */
using System.Collections.Generic;

namespace AC6Mod {
    public static class AC6Names {
        /// <summary>
        /// If a frame count here is divided by ClipFps, 52 frames comes to about 1.73 seconds and
        /// 30 frames to exactly 1 second.
        /// </summary>
        public const float ClipFps = 30f;
        public const int PileBunkerClipFrames = 52;
        public const float CurtisFireClipSpeed = 0.5f;
        public const int SongbirdReadyHoldFrames = 30;
        public const int SwapBlendOutFrames = 7;

        /// <summary>
        /// Every per-side loop walks this array, so right-side names are always produced before
        /// left-side ones.
        /// </summary>
        public static readonly WeaponHand[] Sides = { WeaponHand.Right, WeaponHand.Left };

        /// <summary>
        /// Yields the six fixed clip names, then seven prefix-plus-state names for each side, 20
        /// names in total. For example, the right side gives "SongbirdR_ExtendToReady" and
        /// "TruenoR_FireToRest". The iterator is lazy, so each enumeration rebuilds the strings.
        /// </summary>
        public static IEnumerable<string> TimedClips() {
            yield return Clip.PileBunker;
            yield return Clip.CurtisFire;
            yield return Clip.CurtisFireL;
            yield return Clip.TaiYangFire;
            yield return Clip.SwapR;
            yield return Clip.SwapL;
            foreach (WeaponHand side in Sides) {
                yield return Clip.SongbirdPrefix(side) + State.ExtendToReady;
                yield return Clip.SongbirdPrefix(side) + State.Fire1;
                yield return Clip.SongbirdPrefix(side) + State.Fire2;
                yield return Clip.TruenoPrefix(side) + State.RestToFire;
                yield return Clip.TruenoPrefix(side) + State.Fire1;
                yield return Clip.TruenoPrefix(side) + State.Fire2;
                yield return Clip.TruenoPrefix(side) + State.FireToRest;
            }
        }

        /// <summary>
        /// Yields the seven fixed children first, then the 14 thrusters, then a block for each
        /// side. Each side block holds the two rails, four missile ports, two Songbird barrels and
        /// two Trueno muzzles. After those come names for every hand weapon the side allows, and a
        /// launcher mesh for every back weapon.
        /// </summary>
        public static IEnumerable<string> ChildLocatorNames() {
            yield return Child.MainHurtbox;
            yield return Child.PileBunkerAnchor;
            yield return Child.ForearmR;
            yield return Child.ForearmL;
            yield return Child.MuzzleGun;
            yield return Child.MuzzleWeaponR;
            yield return Child.MuzzleWeaponL;
            foreach (string thruster in Child.Thrusters) yield return thruster;
            foreach (WeaponHand side in Sides) {
                yield return Child.BayRail(side);
                yield return Child.BackRail(side);
                for (int port = 1; port <= 4; port++) yield return Child.MissileMuzzle(side, port);
                yield return Child.SongbirdBarrel(side, 1);
                yield return Child.SongbirdBarrel(side, 2);
                yield return Child.TruenoMuzzle(side, true);
                yield return Child.TruenoMuzzle(side, false);
                foreach (WeaponModel w in Weapons.Hand) {
                    // Back weapons never pass Allows, so they contribute no hand or stow mesh
                    // here.
                    if (!w.Allows(side)) continue;
                    yield return w.HandMesh(side);
                    yield return w.StowMesh(side);
                    // A single muzzle gets the unsuffixed name. Several muzzles are numbered from
                    // 1, so the right-side Hml yields "MuzzleWeaponR_2210_1" through
                    // "MuzzleWeaponR_2210_4". A weapon with zero muzzles yields none.
                    if (w.muzzles == 1) yield return w.Muzzle(side, 0);
                    for (int n = 1; w.muzzles > 1 && n <= w.muzzles; n++) yield return w.Muzzle(side, n);
                }
                // Launcher meshes are emitted for both sides for every back weapon, with no Allows
                // check.
                foreach (WeaponModel w in Weapons.Back) yield return w.LauncherMesh(side);
            }
        }

        /// <summary>
        /// Exact animator layer names, including the ", Override" suffixes.
        /// </summary>
        public static class Layer {
            public const string Body = "Body";
            public const string Dodge = "Dodge, Override";
            public const string RightArm = "Right Arm, Override";
            public const string LeftArm = "Left Arm, Override";
            public const string CurtisFire = "Curtis Fire, Override";
            public const string FullBody = "FullBody, Override";
            public const string SprintFire = "Sprint Fire, Override";
            public const string BmlDoorsL = "BML Doors L, Override";
            public const string BmlDoorsR = "BML Doors R, Override";
            public const string SongbirdBraceL = "Songbird L, Override";
            public const string SongbirdBraceR = "Songbird R, Override";
            public const string TaiYang = "TaiYang, Override";
            public const string AssaultArmor = "Assault Armor, Override";
            public const string SwapR = "Swap R, Override";
            public const string SwapL = "Swap L, Override";
            public const string SongbirdLauncherL = "Songbird Launcher L";
            public const string SongbirdLauncherR = "Songbird Launcher R";
            public const string HmlLauncherL = "HML Launcher L";
            public const string HmlLauncherR = "HML Launcher R";
            public const string TruenoLauncherL = "Trueno Launcher L";
            public const string TruenoLauncherR = "Trueno Launcher R";
            public const string LoaderRailL = "Loader Rail L";
            public const string LoaderRailR = "Loader Rail R";

            /// <summary>
            /// Each side helper returns the Left name only for WeaponHand.Left. Any other value,
            /// Both included, falls to the Right name.
            /// </summary>
            public static string Arm(WeaponHand h) => h == WeaponHand.Left ? LeftArm : RightArm;
            public static string Swap(WeaponHand h) => h == WeaponHand.Left ? SwapL : SwapR;

            // no un-suffixed layer for these, but thats ok since the callers pass a side
            public static string HmlLauncher(WeaponHand h) => h == WeaponHand.Left ? HmlLauncherL : HmlLauncherR;
            public static string LoaderRail(WeaponHand h) => h == WeaponHand.Left ? LoaderRailL : LoaderRailR;
        }

        /// <summary>
        /// Exact animator state names. The later group is shared by the launcher and loader rail
        /// layers.
        /// </summary>
        public static class State {
            public const string Empty = "Empty";
            public const string GroundMove = "GroundMove";
            public const string Airborne = "Airborne";
            public const string SprintStart = "SprintStart";
            public const string Sprint = "Sprint";
            public const string JumpTakeoff = "JumpTakeoff";
            public const string Land = "Land";
            public const string Idle = "Idle";
            public const string AscendDescend = "AscendDescend";
            public const string FireMG = "FireMG";
            public const string ChargeCurtis = "ChargeCurtis";
            public const string FireCurtisBody = "FireCurtisBody";
            public const string FireCurtisBodyL = "FireCurtisBody_L";
            public const string PileBunker = "PileBunker";
            public const string AssaultBoostShooting = "AssaultBoost_Shooting";
            public const string BmlFireDoorsL = "BMLFireDoorsL";
            public const string BmlFireDoorsR = "BMLFireDoorsR";
            public const string SongbirdFire = "SongbirdFire";
            public const string TaiYangFire = "TaiYangFire";
            public const string AssaultArmorCharge = "AssaultArmorCharge";
            public const string SwapR = "SwapR";
            public const string SwapL = "SwapL";
            public const string BoostDodgeFwd = "BoostDodgeFwd";
            public const string BoostDodgeBack = "BoostDodgeBack";
            public const string BoostDodgeLeft = "BoostDodgeLeft";
            public const string BoostDodgeRight = "BoostDodgeRight";

            // the launcher and loader rail chains
            public const string Rest = "Rest";
            public const string Fire = "Fire";
            public const string Fire1 = "Fire1";
            public const string Fire2 = "Fire2";
            public const string Retract = "Retract";
            public const string Extend = "Extend";
            public const string ExtendToReady = "ExtendToReady";
            public const string Ready = "Ready";
            public const string ReadyToExtend = "ReadyToExtend";
            public const string RestToFire = "RestToFire";
            public const string FireToRest = "FireToRest";

            /// <summary>
            /// As with the layer helpers, only WeaponHand.Left picks the left state, and every
            /// other value picks the right one.
            /// </summary>
            public static string Swap(WeaponHand h) => h == WeaponHand.Left ? SwapL : SwapR;
            public static string FireCurtis(WeaponHand h) => h == WeaponHand.Left ? FireCurtisBodyL : FireCurtisBody;

            /// <summary>
            /// Each of these arrays is passed to LayerStates and stored as-is, so the left and
            /// right launcher layers share one instance. Writing to an element would change both
            /// sides.
            /// </summary>
            public static readonly string[] SongbirdChain  = { Extend, ExtendToReady, Fire1, Fire2, Ready, ReadyToExtend };
            public static readonly string[] TruenoChain    = { Rest, RestToFire, Fire1, Fire2, FireToRest };
            public static readonly string[] HmlChain       = { Rest, Fire };
            public static readonly string[] LoaderChain    = { Rest, Extend, Retract };
        }

        /// <summary>
        /// Clip names. The prefix helpers are joined with State names to form side clips, for
        /// example TruenoPrefix(Left) + Fire1 gives "TruenoL_Fire1".
        /// </summary>
        public static class Clip {
            public const string PileBunker = "PileBunker";
            public const string CurtisFire = "Curtis Fire";
            public const string CurtisFireL = "Curtis Fire L";
            public const string TaiYangFire = "TaiYangFire";
            public const string SwapR = "SwapR";
            public const string SwapL = "SwapL";

            public static string Swap(WeaponHand h) => h == WeaponHand.Left ? SwapL : SwapR;
            public static string CurtisFireFor(WeaponHand h) => h == WeaponHand.Left ? CurtisFireL : CurtisFire;

            /// <summary>
            /// Each prefix ends in an underscore, so the state name is appended directly with no
            /// separator.
            /// </summary>
            public static string SongbirdPrefix(WeaponHand side) => side == WeaponHand.Left ? "SongbirdL_" : "SongbirdR_";
            public static string TruenoPrefix(WeaponHand side) => side == WeaponHand.Left ? "TruenoL_" : "TruenoR_";
            public static string HmlPrefix(WeaponHand side) => side == WeaponHand.Left ? "HMLL_" : "HMLR_";
            public static string LoaderPrefix(WeaponHand side) => side == WeaponHand.Left ? "LoaderL_" : "LoaderR_";
        }

        /// <summary>
        /// Child-locator entry names, listed in full by ChildLocatorNames.
        /// </summary>
        public static class Child {
            public const string MainHurtbox = "MainHurtbox";
            public const string PileBunkerAnchor = "PileBunkerAnchor";
            public const string ForearmR = "ForearmR";
            public const string ForearmL = "ForearmL";
            public const string MuzzleGun = "MuzzleGun";
            public const string MuzzleWeaponR = "MuzzleWeaponR";
            public const string MuzzleWeaponL = "MuzzleWeaponL";
            public const string BoosterL = "Thruster_BoosterL_01";
            public const string BoosterR = "Thruster_BoosterR_01";
            public const string ShoulderL1 = "Thruster_ShoulderL_01";
            public const string ShoulderL2 = "Thruster_ShoulderL_02";
            public const string ShoulderL3 = "Thruster_ShoulderL_03";
            public const string ShoulderL4 = "Thruster_ShoulderL_04";
            public const string ShoulderR1 = "Thruster_ShoulderR_01";
            public const string ShoulderR2 = "Thruster_ShoulderR_02";
            public const string ShoulderR3 = "Thruster_ShoulderR_03";
            public const string ShoulderR4 = "Thruster_ShoulderR_04";
            public const string ThighL = "Thruster_ThighL_01";
            public const string ThighR = "Thruster_ThighR_01";
            public const string CalfL = "Thruster_CalfL_01";
            public const string CalfR = "Thruster_CalfR_01";

            public static string Forearm(WeaponHand h) => h == WeaponHand.Left ? ForearmL : ForearmR;
            public static string MuzzleWeapon(WeaponHand h) => h == WeaponHand.Left ? MuzzleWeaponL : MuzzleWeaponR;

            /// <summary>
            /// The port number is appended with no separator, so MissileMuzzle(Right, 3) gives
            /// "MuzzleMissileR3". SongbirdBarrel(Left, 2) gives "SongbirdL_Front2", and
            /// TruenoMuzzle(Right, false) gives "MuzzleTruenoR_Inner".
            /// </summary>
            public static string MissileMuzzle(WeaponHand side, int port) => (side == WeaponHand.Left ? "MuzzleMissileL" : "MuzzleMissileR") + port;
            public static string SongbirdBarrel(WeaponHand side, int barrel) => (side == WeaponHand.Left ? "SongbirdL_Front" : "SongbirdR_Front") + barrel;
            public static string TruenoMuzzle(WeaponHand side, bool outer) => (side == WeaponHand.Left ? "MuzzleTruenoL_" : "MuzzleTruenoR_") + (outer ? "Outer" : "Inner");
            public static string BayRail(WeaponHand side) => side == WeaponHand.Left ? "WP_L_8950_baked" : "WP_R_8950_baked";
            public static string BackRail(WeaponHand side) => side == WeaponHand.Left ? "WP_L_8955_baked" : "WP_R_8955_baked";

            /// <summary>
            /// Holds all 14 thruster constants above. ChildLocatorNames yields them in this order.
            /// </summary>
            public static readonly string[] Thrusters = {
                BoosterL, BoosterR,
                ShoulderL1, ShoulderL2, ShoulderL3, ShoulderL4,
                ShoulderR1, ShoulderR2, ShoulderR3, ShoulderR4,
                ThighL, ThighR, CalfL, CalfR
            };
        }

        /// <summary>
        /// Names of objects and bones inside the loaded model hierarchy.
        /// </summary>
        public static class Model {
            public const string SceneMech = "ac6_mech";
            public const string JetFlame = "Jet_Flame";
            // This is a prefix for a left/right pair of boost particles.
            // You have to append -L or -R to the end to get the correct one
            public const string BoostParticlePrefix = "Boost_particle";
            /// <summary>
            /// These literals equal BoostParticlePrefix plus "-L" or "-R". Changing the prefix
            /// alone leaves them as they are.
            /// </summary>
            public const string BoostParticleL = "Boost_particle-L";
            public const string BoostParticleR = "Boost_particle-R";
            public const string PileBunkerSparks = "PileBunker_Sparks";
            public const string PileBunkerFireball = "PileBunker_Fireball";
            public const string ThrusterPrefix = "Thruster_";

            public const string ElbowR = "elbow.R";
            public const string ElbowL = "elbow.L";
            public const string HandR = "hand.R";
            public const string HandL = "hand.L";
            public const string HeadBone = "head";
            public const string PileBunkerHitBone = "WP_L_0010_23";
            public const string PileBunkerTipBone = "WP_L_0010_24";

            /// <summary>
            /// Uses the same side rule as elsewhere: only WeaponHand.Left picks the left bone name.
            /// </summary>
            public static string SongbirdAimBone(WeaponHand side) => side == WeaponHand.Left ? "WP_L_4410_03" : "WP_R_4410_03";
            public static string SongbirdBarrelBone(WeaponHand side) => side == WeaponHand.Left ? "WP_L_4410_05" : "WP_R_4410_05";
            public const string PaintZone = "FLAT_TAN";
            public const string PaintMaterial = "matFLAT_TAN";
            public static readonly string[] PaintExcludedRenderers = { "WP_L_0010_Material #0", "StowL_0010" };
        }

        /// <summary>
        /// Constructor arguments are id, hands, back, muzzles and bindPoseBounds. Ludlow and
        /// Ashmead have zero muzzles, so no muzzle child is listed for them. The three back weapons
        /// set back to true, which keeps them out of every hand-side name list.
        /// </summary>
        public static class Weapons {
            public static readonly WeaponModel Ludlow       = new WeaponModel("1820", WeaponHand.Right, false, 0, false);
            public static readonly WeaponModel Ashmead      = new WeaponModel("0010", WeaponHand.Left, false, 0, false);
            public static readonly WeaponModel SweetSixteen = new WeaponModel("1520", WeaponHand.Both, false, 1, false);
            public static readonly WeaponModel Curtis       = new WeaponModel("1620", WeaponHand.Both, false, 1, false);
            public static readonly WeaponModel Therapist    = new WeaponModel("2130", WeaponHand.Both, false, 1, true);
            public static readonly WeaponModel Hml          = new WeaponModel("2210", WeaponHand.Both, false, 4, true);
            public static readonly WeaponModel TaiYang      = new WeaponModel("0510", WeaponHand.Left, false, 1, true);
            // the back weapons have no hand mesh at all
            public static readonly WeaponModel Bml          = new WeaponModel("4251", WeaponHand.Both, true, 0, false);
            public static readonly WeaponModel Songbird     = new WeaponModel("4410", WeaponHand.Both, true, 0, true);
            public static readonly WeaponModel Trueno       = new WeaponModel("4330", WeaponHand.Both, true, 0, true);

            /// <summary>
            /// ChildLocatorNames reads only these two arrays. A new weapon gets its names listed
            /// only once it is placed in one of them.
            /// </summary>
            public static readonly WeaponModel[] Hand = { Ludlow, Ashmead, SweetSixteen, Curtis, Therapist, Hml, TaiYang };
            public static readonly WeaponModel[] Back = { Bml, Songbird, Trueno };
            /// <summary>
            /// WeaponModel is a struct, so this holds a copy of Bml's values rather than a link to
            /// the field.
            /// </summary>
            public static readonly WeaponModel DefaultBack = Bml;
        }

        /// <summary>
        /// Because states is a params array, passing an existing string[] stores that same array
        /// without copying it.
        /// </summary>
        public struct LayerStates {
            public readonly string layer;
            public readonly string[] states;
            public LayerStates(string layer, params string[] states) { this.layer = layer; this.states = states; }
        }

        /// <summary>
        /// Most override layers list Empty first beside their action states. The launcher and
        /// loader layers use the shared chain arrays instead, and their left and right entries
        /// refer to identical state arrays.
        /// </summary>
        public static readonly LayerStates[] AnimatorLayers = {
            new LayerStates(Layer.Body,
                State.GroundMove, State.Airborne, State.SprintStart, State.Sprint, State.JumpTakeoff),
            new LayerStates(Layer.Dodge,
                State.Empty, State.BoostDodgeFwd, State.BoostDodgeBack, State.BoostDodgeLeft, State.BoostDodgeRight),
            new LayerStates(Layer.RightArm,
                State.Empty, State.FireMG, State.ChargeCurtis),
            new LayerStates(Layer.LeftArm,  State.Empty, State.FireMG, State.ChargeCurtis),

            new LayerStates(Layer.CurtisFire,
                State.Empty, State.FireCurtisBody, State.FireCurtisBodyL),

            new LayerStates(Layer.FullBody,
                State.Empty, State.PileBunker),

            new LayerStates(Layer.SprintFire,
                State.Empty, State.AssaultBoostShooting),
            new LayerStates(Layer.BmlDoorsL,
                State.Empty, State.BmlFireDoorsL),
            new LayerStates(Layer.BmlDoorsR,
                State.Empty, State.BmlFireDoorsR),

            new LayerStates(Layer.SongbirdBraceL,
                State.Empty, State.SongbirdFire),
            new LayerStates(Layer.SongbirdBraceR,
                State.Empty, State.SongbirdFire),

            new LayerStates(Layer.TaiYang,
                State.Empty, State.TaiYangFire),

            new LayerStates(Layer.AssaultArmor,
                State.Empty, State.AssaultArmorCharge),

            new LayerStates(Layer.SwapR,
                State.Empty, State.SwapR),
            new LayerStates(Layer.SwapL,
                State.Empty, State.SwapL),

            new LayerStates(Layer.SongbirdLauncherL, State.SongbirdChain),
            new LayerStates(Layer.SongbirdLauncherR, State.SongbirdChain),
            new LayerStates(Layer.HmlLauncherL,      State.HmlChain),
            new LayerStates(Layer.HmlLauncherR,      State.HmlChain),
            new LayerStates(Layer.TruenoLauncherL,   State.TruenoChain),
            new LayerStates(Layer.TruenoLauncherR,   State.TruenoChain),
            new LayerStates(Layer.LoaderRailL,       State.LoaderChain),
            new LayerStates(Layer.LoaderRailR,       State.LoaderChain)
        };

        /// <summary>
        /// Lists all nine Param constants, in declaration order.
        /// </summary>
        public static readonly string[] AnimatorParams = {
            Param.ForwardSpeed, Param.RightSpeed, Param.UpSpeed, Param.WalkSpeed,
            Param.IsMoving, Param.IsSprinting, Param.IsGrounded,
            Param.FireMGRate, Param.PileBunkerRate
        };

        /// <summary>
        /// Exact animator parameter names. The dots in the two rate names are part of the name
        /// itself.
        /// </summary>
        public static class Param {
            public const string ForwardSpeed = "forwardSpeed";
            public const string RightSpeed = "rightSpeed";
            public const string UpSpeed = "upSpeed";
            public const string WalkSpeed = "walkSpeed";
            public const string IsMoving = "isMoving";
            public const string IsSprinting = "isSprinting";
            public const string IsGrounded = "isGrounded";
            public const string FireMGRate = "FireMG.playbackRate";
            public const string PileBunkerRate = "PileBunker.playbackRate";
        }

        /// <summary>
        /// Entry names inside the asset bundle, which is itself named by Name.
        /// </summary>
        public static class Bundle {
            public const string Name = "ac6mechassets";
            public const string ModelPrefab = "mdlAC6Mech"; // The 3D-Model of our character (incl. skeleton, meshes, anims, physics)
            public const string DisplayPrefab = "AC6MechDisplay"; // This is a display model we use in the character selection screen
            public const string Portrait = "texAC6MechIcon";
            public const string IconPrimary = "texPrimaryIcon";
            public const string IconSecondary = "texSecondaryIcon";
            public const string IconUtility = "texUtilityIcon";
            public const string IconSpecial = "texSpecialIcon";
            public const string IconDefaultSkin = "texMainSkin";

            public const string IconBoostDodge = "texBoostDodgeIcon";
            public const string IconAssaultArmor = "texAssaultArmorIcon";
            public const string IconAutoMissile = "texAutoMissileIcon";
            public const string IconWeaponBay = "texWeaponBayIcon";
            public const string IconWeaponBayNone = "texWeaponBayNoneIcon";
            public const string UIAdditiveShader = "AC6UIAdditive";
            public const string FlashSphereShader = "AC6FlashSphere";

            // These are the icon names from the bundle for each weapon. The key is WeaponModel.id
            public const string IconLudlow = "texWeapon1820Icon";
            /// <summary>
            /// These are literals, so changing a WeaponModel id does not rename its icon constant
            /// to match.
            /// </summary>
            public const string IconAshmead = "texWeapon0010Icon";
            public const string IconSweetSixteen = "texWeapon1520Icon";
            public const string IconCurtis = "texWeapon1620Icon";
            public const string IconTherapist = "texWeapon2130Icon";
            public const string IconHml = "texWeapon2210Icon";
            public const string IconTaiYang = "texWeapon0510Icon";
            public const string IconBml = "texWeapon4251Icon";
            public const string IconSongbird = "texWeapon4410Icon";
            public const string IconTrueno = "texWeapon4330Icon";
        }
    }

    /// <summary>
    /// An immutable description of one weapon. It holds no mesh or object itself and only derives
    /// the name strings that refer to them.
    /// </summary>
    public readonly struct WeaponModel {
        public readonly string id;
        public readonly WeaponHand hands;
        public readonly bool back;
        public readonly int muzzles;
        public readonly bool bindPoseBounds;

        public WeaponModel(string id, WeaponHand hands, bool back,
            int muzzles, bool bindPoseBounds) {
            this.id = id; this.hands = hands; this.back = back; this.muzzles = muzzles;
            this.bindPoseBounds = bindPoseBounds;
        }

        /// <summary>
        /// Any back weapon is refused. Otherwise the result is true when hands and the asked side
        /// share a set bit, which treats WeaponHand as flags.
        /// </summary>
        public bool Allows(WeaponHand hand) => !back && (hands & hand) != 0;
        /// <summary>
        /// Curtis on the right gives "WeaponR_1620", and its stow mesh is "StowR_1620". Any
        /// non-Left side yields the right-side spelling.
        /// </summary>
        public string HandMesh(WeaponHand hand) => (hand == WeaponHand.Left ? "WeaponL_" : "WeaponR_") + id;
        public string StowMesh(WeaponHand hand) => (hand == WeaponHand.Left ? "StowL_" : "StowR_") + id;
        /// <summary>
        /// With the default n of 0, and with any negative n, no suffix is added. A positive n
        /// appends "_n", so the left-side Hml with n of 2 gives "MuzzleWeaponL_2210_2".
        /// </summary>
        public string Muzzle(WeaponHand hand, int n = 0) =>
            (hand == WeaponHand.Left ? "MuzzleWeaponL_" : "MuzzleWeaponR_") + id + (n > 0 ? "_" + n : "");
        /// <summary>
        /// LauncherMesh and Armature share one base and differ only in the "_baked" suffix.
        /// Songbird on the right gives "WP_R_4410_baked" and "WP_R_4410".
        /// </summary>
        public string LauncherMesh(WeaponHand side) => (side == WeaponHand.Left ? "WP_L_" : "WP_R_") + id + "_baked";
        public string Armature(WeaponHand side) => (side == WeaponHand.Left ? "WP_L_" : "WP_R_") + id;
    }
}
