/*
 * Captures one frame of the mech's animator and input state into plain fields that the sound and
 * forearm code read. The constructor resolves layer indices by name once. Read must run each frame
 * before those consumers; it fills each layer's current state hash and weight and derives the
 * jetpack, alive and movement input values. The s* hashes are compared with those state fields,
 * and the properties combine them into flags such as an active dodge or pile bunker.
 */
using AC6Mod.Mech.States;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech {
	public class MechAnimFrame {
		/// <summary>
		/// State fields hold Animator short name hashes; an override layer that is missing or at
		/// zero weight reads as 0.
		/// </summary>
		public int bodyState;
		public int dodgeState;
		public float pileWeight;
		public int pileState;
		public float pileTime;
		public float sprintFireWeight;
		public int sprintFireState;
		public float rightArmWeight;
		public int rightArmState;
		public int leftArmState;
		public int curtisFireState;
		public int taiYangState;
		public int assaultArmorState;
		public int swapRState;
		public int swapLState;
		public bool jetpacking;
		public bool alive;
		public float inputForward;
		public float inputRight;
		public bool movingInput;

		/// <summary>
		/// Hashes of animator state names, computed once.
		/// </summary>
		public static readonly int sGroundMove = Animator.StringToHash("GroundMove");
		public static readonly int sAirborne = Animator.StringToHash("Airborne");
		public static readonly int sSprintStart = Animator.StringToHash("SprintStart");
		public static readonly int sSprint = Animator.StringToHash("Sprint");
		public static readonly int sJumpTakeoff = Animator.StringToHash("JumpTakeoff");
		public static readonly int sFireMG = Animator.StringToHash("FireMG");
		public static readonly int sPileBunker = Animator.StringToHash("PileBunker");
		public static readonly int sAssaultBoostShooting = Animator.StringToHash("AssaultBoost_Shooting");
		public static readonly int sBoostDodgeFwd = Animator.StringToHash("BoostDodgeFwd");
		public static readonly int sBoostDodgeBack = Animator.StringToHash("BoostDodgeBack");
		public static readonly int sBoostDodgeLeft = Animator.StringToHash("BoostDodgeLeft");
		public static readonly int sBoostDodgeRight = Animator.StringToHash("BoostDodgeRight");
		public static readonly int sChargeCurtis = Animator.StringToHash("ChargeCurtis");
		public static readonly int sFireCurtisBody = Animator.StringToHash("FireCurtisBody");
		public static readonly int sFireCurtisBodyL = Animator.StringToHash("FireCurtisBody_L");
		public static readonly int sTaiYangFire = Animator.StringToHash("TaiYangFire");
		public static readonly int sAssaultArmorCharge = Animator.StringToHash("AssaultArmorCharge");
		public static readonly int sSwapR = Animator.StringToHash("SwapR");
		public static readonly int sSwapL = Animator.StringToHash("SwapL");
		private static readonly int pForward = Animator.StringToHash("forwardSpeed");
		private static readonly int pRight = Animator.StringToHash("rightSpeed");

		/// <summary>
		/// True for any of the four directional boost dodges.
		/// </summary>
		public bool DodgeActive => dodgeState == sBoostDodgeFwd || dodgeState == sBoostDodgeBack
			|| dodgeState == sBoostDodgeLeft || dodgeState == sBoostDodgeRight;

		public bool PileBunkerActive => pileWeight > 0f && pileState == sPileBunker;
		public bool AssaultArmorActive => assaultArmorState == sAssaultArmorCharge;
		public bool Swapping(WeaponHand hand) => hand == WeaponHand.Left ? swapLState == sSwapL : swapRState == sSwapR;

		public static bool TracksLayer(string layer) => layer == "FullBody, Override";

		/// <summary>
		/// Reports the pile layer's state and time when the given index is that layer. The layer
		/// &gt;= 0 check stops a missing pile layer's -1 from matching.
		/// </summary>
		public bool TrackLayer(int layer, out int state, out float normalizedTime) {
			if (layer >= 0 && layer == pileLayer) {
				state = pileState;
				normalizedTime = pileTime;
				return true;
			}
			state = 0;
			normalizedTime = 0f;
			return false;
		}

		private readonly Animator animator;
		private readonly Transform model;
		private readonly InputBankTest inputBank;
		private readonly CharacterDirection direction;
		private readonly EntityStateMachine jet;
		private readonly EntityStateMachine bodyMachine;
		private readonly HealthComponent health;
		/// <summary>
		/// True only when a context was given; without one, the frame always reads as alive.
		/// </summary>
		private readonly bool hasBody;
		private readonly int bodyLayer, dodgeLayer, pileLayer, sprintFireLayer;
		private readonly int rightArmLayer, leftArmLayer, curtisFireLayer, taiYangLayer, assaultArmorLayer, swapRLayer, swapLLayer;

		public MechAnimFrame(Animator animator, MechContext ctx, Transform model) {
			this.animator = animator;
			this.model = model;
			if (ctx != null) {
				inputBank = ctx.InputBank;
				direction = ctx.Direction;
				jet = ctx.JetMachine;
				bodyMachine = ctx.BodyMachine;
				health = ctx.GetComponent<HealthComponent>();
				hasBody = true;
			}
			// Falls back to layer 0 when no Body layer exists; the other layers stay -1 and read
			// as 0.
			bodyLayer = Mathf.Max(0, LayerIndex("Body"));
			dodgeLayer = LayerIndex("Dodge, Override");
			pileLayer = LayerIndex("FullBody, Override");
			sprintFireLayer = LayerIndex("Sprint Fire, Override");
			rightArmLayer = LayerIndex("Right Arm, Override");
			leftArmLayer = LayerIndex("Left Arm, Override");
			curtisFireLayer = LayerIndex("Curtis Fire, Override");
			taiYangLayer = LayerIndex("TaiYang, Override");
			assaultArmorLayer = LayerIndex("Assault Armor, Override");
			swapRLayer = LayerIndex("Swap R, Override");
			swapLLayer = LayerIndex("Swap L, Override");
		}

		private int LayerIndex(string name) => animator != null ? animator.GetLayerIndex(name) : -1;

		public void Read() {
			bodyState = StateOf(bodyLayer);
			dodgeState = ReadOverride(dodgeLayer, out _, out _);
			pileState = ReadOverride(pileLayer, out pileWeight, out pileTime);
			sprintFireState = ReadOverride(sprintFireLayer, out sprintFireWeight, out _);
			rightArmState = ReadOverride(rightArmLayer, out rightArmWeight, out _);
			leftArmState = ReadOverride(leftArmLayer, out _, out _);
			curtisFireState = ReadOverride(curtisFireLayer, out _, out _);
			taiYangState = ReadOverride(taiYangLayer, out _, out _);
			assaultArmorState = ReadOverride(assaultArmorLayer, out _, out _);
			swapRState = ReadOverride(swapRLayer, out _, out _);
			swapLState = ReadOverride(swapLLayer, out _, out _);
			jetpacking = JetpackController.IsJetpacking(jet);
			alive = !hasBody || (health != null && health.alive);
			// Input resets every frame and is read only in the ground move or airborne states, so
			// every other state reports no movement.
			inputRight = inputForward = 0f;
			movingInput = false;
			if (bodyState == sGroundMove || bodyState == sAirborne) ReadInput();
		}

		private AnimatorStateInfo Info(int layer) {
			// During a transition the destination state is reported, so consumers react as soon as
			// the transition starts.
			return animator.IsInTransition(layer)
				? animator.GetNextAnimatorStateInfo(layer)
				: animator.GetCurrentAnimatorStateInfo(layer);
		}

		private int StateOf(int layer) => Info(layer).shortNameHash;

		private int ReadOverride(int layer, out float weight, out float normalizedTime) {
			weight = 0f;
			normalizedTime = 0f;
			if (layer < 0) return 0;
			weight = animator.GetLayerWeight(layer);
			// A zero-weight layer contributes nothing, so its leftover state is ignored.
			if (weight <= 0f) return 0;
			AnimatorStateInfo info = Info(layer);
			normalizedTime = info.normalizedTime;
			return info.shortNameHash;
		}

		private void ReadInput() {
			// During the spawn intro, no movement input is reported.
			if (MechSpawnIntro.IsActive(bodyMachine)) {
				inputForward = inputRight = 0f;
				movingInput = false;
				return;
			}
			if (inputBank != null) {
				Vector3 move = inputBank.moveVector;
				Vector3 fwd = direction != null ? direction.forward : model.forward;
				fwd.y = 0f;
				fwd.Normalize();
				// Because fwd is flattened, this right vector is horizontal. Facing +z, a move of
				// (1,0,0) gives forward 0 and right 1.
				Vector3 right = Vector3.Cross(Vector3.up, fwd);
				inputForward = Vector3.Dot(move, fwd);
				inputRight = Vector3.Dot(move, right);
				move.y = 0f;
				// A squared length of 0.02 is a horizontal move magnitude of about 0.14.
				movingInput = move.sqrMagnitude > 0.02f;
			} else {
				// Without an input bank, speeds come from animator parameters, and either axis
				// above 0.1 counts as moving.
				inputForward = animator.GetFloat(pForward);
				inputRight = animator.GetFloat(pRight);
				movingInput = Mathf.Abs(inputForward) > 0.1f || Mathf.Abs(inputRight) > 0.1f;
			}
		}
	}
}
