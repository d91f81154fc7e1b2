using System.Collections.Generic;
using RoR2;

namespace AC6Mod.Mech
{
    /// <summary>
    /// The property is set-only, so nothing can read the lock set back through this interface.
    /// </summary>
    public interface IMissileTargetReceiver
    {
        // Receives the current lock set.
        List<HurtBox> LockedTargets { set; }
    }
}
