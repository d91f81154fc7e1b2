using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>
    /// The Curtis gun's fire queue: each new shot's animation starts when
    /// the current animation finishes, so a rapid tap volley fires whole
    /// animations back to back.
    /// </summary>
    public class CurtisFireQueue : MonoBehaviour
    {
        /// <summary>
        /// Fixed time when the last reserved animation ends; at or before now, the launcher is
        /// idle.
        /// </summary>
        float busyUntil;

        /// <summary>Claim the next gun-free window of animDuration. Returns the
        /// window's start time; the window runs to start + animDuration.</summary>
        public float Reserve(float animDuration) {
            // Starts at once when idle; otherwise queues after the last window. Three 0.5s
            // reserves at t=0 start at 0, 0.5 and 1.0.
            float start = Mathf.Max(Time.fixedTime, busyUntil);
            busyUntil = start + animDuration;
            return start;
        }

        /// <summary>Extend the busy window to cover a shot of animDuration
        /// starting at `start`.</summary>
        public void ReserveAt(float start, float animDuration) =>
            busyUntil = Mathf.Max(busyUntil, start + animDuration);

        /// <summary>Is another shot still queued or firing past `time` (plus a
        /// small overlap grace)?</summary>
        public bool HasShotAfter(float time) => busyUntil > time + 0.05f;
    }
}
