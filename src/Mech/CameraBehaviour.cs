using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    /// <summary>One camera feature: a behaviour owns one feature's state and is ticked by
    /// its <see cref="MechCamera"/>.</summary>
    public abstract class CameraBehaviour
    {
        protected readonly MechCamera Camera;
        /// <summary>
        /// The owning camera is fixed at construction for the behaviour's whole life.
        /// </summary>
        protected CameraBehaviour(MechCamera camera) { Camera = camera; }

        /// <summary>
        /// This is called once per camera tick with that tick's delta.
        /// </summary>
        public virtual void Tick(float deltaTime) { }

        /// <summary>Camera was disabled: drop state and any submitted offset.</summary>
        public virtual void Stop() { }
    }
}
