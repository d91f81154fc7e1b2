using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    // Client-side forearm pitch tilt that follows the aim direction.
    // Runs in LateUpdate so the Animator has already written the bones'
    // localRotation this frame; the tilt is multiplied on top of that pose.
    // The pitch is clamped to the configured maximum and smoothed over time.
    public class ForearmAimTracker : MonoBehaviour
    {
        CharacterBody body;
        InputBankTest input;
        Transform[] bones;

        // ChildLocator keys of the forearm bones to tilt.
        public string[] forearmChildKeys = { "ForearmR", "ForearmL" };
        float currentPitch;

        void Start()
        {
            var locator = GetComponent<ChildLocator>();
            if (locator != null)
            {
                var bs = new List<Transform>();
                foreach (var key in forearmChildKeys)
                {
                    var t = locator.FindChild(key);
                    if (t != null) bs.Add(t);
                }
                // Keys with no matching child are skipped; an empty result disables the tilt.
                bones = bs.ToArray();
            }
            body = GetComponentInParent<CharacterBody>();
            if (body != null) input = body.inputBank;
        }

        void LateUpdate()
        {
            if (bones == null || bones.Length == 0) return;
            if (AC6MechConfig.forearmAimEnabled != null && !AC6MechConfig.forearmAimEnabled.Value) return;
            // Re-resolve once the body's InputBankTest exists (it may be set later than Start).
            if (input == null && body != null) input = body.inputBank;
            if (input == null) return;

            float maxDeg = AC6MechConfig.forearmMaxDegrees != null ? AC6MechConfig.forearmMaxDegrees.Value : 15f;
            float smooth = AC6MechConfig.forearmSmooth != null ? AC6MechConfig.forearmSmooth.Value : 12f;
            Vector3 axis = new Vector3(
                AC6MechConfig.forearmAxisX != null ? AC6MechConfig.forearmAxisX.Value : 0f,
                AC6MechConfig.forearmAxisY != null ? AC6MechConfig.forearmAxisY.Value : 0f,
                AC6MechConfig.forearmAxisZ != null ? AC6MechConfig.forearmAxisZ.Value : 0f);
            // A zero axis from config would make AngleAxis meaningless, so it falls back to local
            // X.
            if (axis.sqrMagnitude < 0.0001f) axis = Vector3.right;

            Vector3 aim = input.aimDirection;
            if (aim.sqrMagnitude < 0.0001f) return;
            aim.Normalize();
            // Pitch from the vertical component of the unit aim: aim.y 0.5 gives 30°, clamped to
            // ±15° by default.
            float pitchDeg = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * Mathf.Rad2Deg, -maxDeg, maxDeg);

            // Frame-rate-independent smoothing: at smooth 12 and 60 fps each frame closes about
            // 18% of the gap.
            currentPitch = Mathf.Lerp(currentPitch, pitchDeg, 1f - Mathf.Exp(-smooth * Time.deltaTime));

            Quaternion tilt = Quaternion.AngleAxis(currentPitch, axis);
            foreach (var b in bones)
                if (b != null) b.localRotation = b.localRotation * tilt;
        }
    }
}
