/*
 * Declares volley hooks that take the firing body, a left-side flag and, for FireShot, a shot
 * index.
 */
using RoR2;

namespace AC6Mod.Survivors.AC6Mech.Components
{
    public interface IBackWeaponVolley
    {
        void Begin(CharacterBody body, bool left);
        void FireShot(CharacterBody body, bool left, int shotIndex);
    }
}
