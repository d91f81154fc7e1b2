/*
 * Holds a freshly spawned mech in an intro until the player presses interact. OnEnter raises the
 * hurtbox-deactivation counter and starts the camera intro, the server adds hidden invincibility,
 * and the authority disables the interaction driver and raises the equipment-suspend counter.
 * FixedUpdate waits for the press, starts the camera zoom and exits three seconds later. OnExit
 * undoes each step using flags recorded on entry, so it reverts only what was actually applied.
 */
using System.Reflection;
using AC6Mod.Core;
using AC6Mod.Mech;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AC6Mod.Mech.States
{
    // Spawn intro: hurtboxes off, hidden invincibility on the server, and on the
    // authority interaction and equipment blocked until interact is pressed; the
    // camera then zooms and the state ends 3 s later.
    public class MechSpawnIntro : BaseState
    {
        /// <summary>
        /// Lets other code ask whether a body's state machine is in this intro; a null machine
        /// counts as not active.
        /// </summary>
        public static bool IsActive(EntityStateMachine bodyMachine)
        {
            return bodyMachine != null && bodyMachine.state is MechSpawnIntro;
        }

        private HurtBoxGroup hurtBoxGroup;
        private InteractionDriver interaction;
        private bool interactionWasEnabled;
        private bool equipmentSuspended;
        private bool invincible;
        private bool pressed;
        private float pressAge;
        private MechCamera mechCamera;

        public override void OnEnter()
        {
            base.OnEnter();
            Transform model = GetModelTransform();
            hurtBoxGroup = model ? model.GetComponent<HurtBoxGroup>() : null;
            // This is a counter rather than a bool, so the decrement in OnExit removes only this
            // state's share and leaves other deactivators in effect.
            if (hurtBoxGroup) hurtBoxGroup.hurtBoxesDeactivatorCounter++;
            PlayAnimation("Body", "Idle");
            var mechCtx = MechContext.Of(gameObject);
            mechCamera = mechCtx != null ? mechCtx.Camera : null;
            if (mechCamera != null) mechCamera.SpawnIntro.Begin(this);

            if (NetworkServer.active && characterBody && VanillaRefs.HiddenInvincibility)
            {
                characterBody.AddBuff(VanillaRefs.HiddenInvincibility);
                invincible = true;
            }
            if (isAuthority)
            {
                interaction = GetComponent<InteractionDriver>();
                if (interaction)
                {
                    interactionWasEnabled = interaction.enabled;
                    interaction.enabled = false;
                }
                equipmentSuspended = AddEquipmentSuspend(characterBody, +1);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Non-authority peers stay in the state until the synced exit arrives.
            if (!isAuthority) return;
            if (!pressed)
            {
                if (inputBank && inputBank.interact.justPressed)
                {
                    pressed = true;
                    // Records the fixedAge of the press. With a press at 5.2, the state exits once
                    // fixedAge reaches 8.2.
                    pressAge = fixedAge;
                    if (mechCamera != null) mechCamera.SpawnIntro.BeginZoom(this, Time.time);
                }
            }
            else if (fixedAge - pressAge >= 3f)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (hurtBoxGroup) hurtBoxGroup.hurtBoxesDeactivatorCounter--;
            if (mechCamera != null) mechCamera.SpawnIntro.End(this);
            if (invincible && characterBody) characterBody.RemoveBuff(VanillaRefs.HiddenInvincibility);
            if (isAuthority)
            {
                bool alive = healthComponent && healthComponent.alive;
                // Interaction comes back only if it was enabled before the intro and the body is
                // still alive.
                if (interaction && interactionWasEnabled && alive) interaction.enabled = true;
                if (equipmentSuspended) AddEquipmentSuspend(characterBody, -1);
            }
            base.OnExit();
        }

        /// <summary>
        /// Death priority means only a death-level interrupt can cut the intro short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        // The field is looked up by reflection; when it's missing, the intro runs
        // without blocking equipment.
        private static FieldInfo suspendField;
        private static bool suspendLooked;

        private static bool AddEquipmentSuspend(CharacterBody body, int delta)
        {
            if (!body) return false;
            // The reflection lookup runs once. A missing field, or one that isn't an int, is
            // cached as null, and every later call returns false.
            if (!suspendLooked)
            {
                suspendLooked = true;
                suspendField = typeof(CharacterBody).GetField("suspendEquipmentInputCount",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (suspendField == null || suspendField.FieldType != typeof(int))
                {
                    suspendField = null;
                    Log.Warning("[AC6] CharacterBody.suspendEquipmentInputCount not found: equipment isn't blocked during the stage 1 intro");
                }
            }
            if (suspendField == null) return false;
            // Adds delta to the current counter value: +1 on entry, -1 on exit. The true result
            // tells OnExit that a decrement is owed.
            suspendField.SetValue(body, (int)suspendField.GetValue(body) + delta);
            return true;
        }
    }
}
