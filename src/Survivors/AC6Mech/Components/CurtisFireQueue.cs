using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using AC6Mod.Survivors.AC6Mech.SkillStates;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    // Shared shot timeline: each shot reserves the next free slot
    // (``max(now, busyUntil)``) and extends ``busyUntil`` by its duration.
    public class CurtisFireQueue : MonoBehaviour
    {
        float busyUntil;

        // Reserve the next free slot and return its start time.
        public float Reserve(float animDuration)
        {
            // A shot reserved while the timeline is idle starts now; otherwise it starts when the
            // last one ends.
            float start = Mathf.Max(Time.fixedTime, busyUntil);
            // E.g. busyUntil 10.0, now 9.8, duration 0.3: start 10.0, busyUntil becomes 10.3.
            busyUntil = start + animDuration;
            return start;
        }

        // Extend the timeline to cover a shot starting at a given time.
        public void ReserveAt(float start, float animDuration)
        {
            // Never shortens the timeline; a shot that ends earlier than busyUntil changes
            // nothing.
            busyUntil = Mathf.Max(busyUntil, start + animDuration);
        }

        // True when reserved shots run past the given time.
        public bool HasShotAfter(float time)
        {
            // The 0.05 s margin keeps a shot ending right at the given time from counting as
            // later.
            return busyUntil > time + 0.05f;
        }
    }
}
