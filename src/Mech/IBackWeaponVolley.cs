using System.Collections.Generic;
using AC6Mod.Core;
using RoR2;

namespace AC6Mod.Mech
{
    // A back weapon's volley: Begin takes the locked targets, FireShot fires one shot of the volley.
    public interface IBackWeaponVolley
    {
        void Begin(CharacterBody body, bool left, List<HurtBox> lockedTargets);
        /// <summary>
        /// FireShot gets no targets, so anything a shot aims at has to come from what Begin
        /// received.
        /// </summary>
        void FireShot(CharacterBody body, bool left, int shotIndex);
    }
}
