using UnityEngine;

namespace AC6Mod.Mech {
    /// <summary>Drives the '_Intensity' property on an effect's renderer: starts at
    /// startIntensity and fades to 0 over duration. A per-instance material property block
    /// keeps the shared prefab materials untouched, and restarting the timer on each OnEnable
    /// lets the fade run again every time the object is activated.</summary>
    public class FlashFade : MonoBehaviour
    {
        private static readonly int IntensityId = Shader.PropertyToID("_Intensity");
        public float startIntensity;
        public float duration;
        private Renderer rend;
        private MaterialPropertyBlock block;
        private float age;
        private bool shownOnce;

        private void Awake() {
            rend = GetComponent<Renderer>();
            block = new MaterialPropertyBlock();
        }

        private void OnEnable() {
            age = 0f;
            shownOnce = false;
            // shown at the full startIntensity right away; the first Update keeps it there
            // before the fade starts counting
            Apply();
        }

        private void Update() {
            // Age starts counting only from the second Update, so the first rendered frame stays
            // at full startIntensity.
            if (shownOnce) age += Time.deltaTime;
            shownOnce = true;
            Apply();
        }

        private void Apply() {
            if (rend == null) return;
            // A duration of zero or less shows the effect at 0 straight away; age past duration
            // clamps to 0 rather than going negative.
            var k = duration > 0f ? Mathf.Clamp01(1f - age / duration) : 0f;
            // Example: startIntensity 4, duration 0.5, age 0.25 gives intensity 2.
            block.SetFloat(IntensityId, startIntensity * k);
            rend.SetPropertyBlock(block);
        }
    }
}
