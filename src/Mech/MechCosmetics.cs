/*
 * Adds one component per model that drives cosmetics from a single animation snapshot. Start
 * builds that snapshot and the flame, sound and forearm helpers, and hands the snapshot to the
 * camera when the body context has one. Each Update refreshes the snapshot first and then feeds
 * flames and sounds. LateUpdate reuses the same snapshot for the forearms, and disabling the
 * component stops the sounds.
 */
using AC6Mod.Core;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    public class MechCosmetics : MonoBehaviour
    {
        private Animator animator;
        private MechAnimFrame frame;
        private ThrusterVFXController flames;
        private AC6SoundController sounds;
        private ForearmAimTracker forearms;

        public static void Attach(GameObject modelObject)
        {
            if (modelObject == null)
            {
                Log.Error("[AC6] MechCosmetics: model object is null");
                return;
            }
            // Repeated Attach calls on the same model add no second component.
            if (modelObject.GetComponent<MechCosmetics>() == null)
            {
                modelObject.AddComponent<MechCosmetics>();
            }
        }

        private void Start()
        {
            animator = GetComponent<Animator>();
            CharacterModel modelComponent = GetComponent<CharacterModel>();
            // Without a CharacterModel, context stays null and every helper is built with a null
            // context.
            MechContext context = modelComponent != null
                ? MechContext.Of(modelComponent.body) : null;

            frame = new MechAnimFrame(animator, context, transform);
            flames = new ThrusterVFXController(gameObject);
            sounds = new AC6SoundController(gameObject);
            forearms = new ForearmAimTracker(gameObject, context);

            if (context != null && context.Camera != null)
            {
                context.Camera.UseAnimFrame(frame);
            }

            Log.Verbose($"[AC6] MechCosmetics: animator={animator != null} body={context != null} (Wwise playback via Util.PlaySound)");
        }

        private void Update()
        {
            // Start leaves animator null when the object has no Animator, so Update and LateUpdate
            // then do nothing.
            if (animator == null)
                return;
            frame.Read();
            flames.Apply(frame);
            sounds.Apply(frame, Time.deltaTime);
        }

        private void LateUpdate()
        {
            if (animator == null)
                return;
            forearms.Apply(frame, Time.deltaTime);
        }

        private void OnDisable()
        {
            // The null check covers a disable that happens before Start has built the sound
            // controller.
            if (sounds != null)
                sounds.Stop();
        }
    }
}
