using System.Collections.Generic;
using UnityEngine;
using RoR2;
using AC6Mod;

namespace AC6Mod.Mech
{
    /// <summary>
    /// A sliding window over recent missile launches: every firing weapon
    /// records its missile count when it runs, and at most 80 missiles fit
    /// in the last seven seconds.
    /// </summary>
    public class MissileBudget
    {
        readonly Queue<float> fireTimes = new Queue<float>();

        /// <summary>Could another missile still launch inside the window?
        /// Callers about to commit to firing check this first and simply fire
        /// nothing when it's false.</summary>
        public bool HasRoom {
            // Prunes first, so the 80-missile count holds only launches from the last 7s.
            get { Prune(); return fireTimes.Count < AC6MechStaticValues.missileLiveCap; }
        }

        /// <summary>Record launcher shots that actually launched.</summary>
        public void Record(int missiles) {
            float now = Time.fixedTime;
            for (int i = 0; i < missiles; i++)
                fireTimes.Enqueue(now);
        }

        void Prune() {
            float cutoff = Time.fixedTime - AC6MechStaticValues.missileLifetime;
            // Times are enqueued in order, so pruning stops at the first one still inside the
            // window.
            while (fireTimes.Count > 0 && fireTimes.Peek() <= cutoff)
                fireTimes.Dequeue();
        }
    }
}
