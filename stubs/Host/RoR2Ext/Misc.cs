// Stand-in for the game's camera modes, selection mannequins and orbs (RoR2.CameraModes, RoR2.SurvivorMannequins, RoR2.Orbs; not the real library).
using UnityEngine;

namespace RoR2.CameraModes
{
    public abstract class CameraModeBase
    {
        public struct CameraInfo
        {
            public CameraRigController cameraRigController;
        }

        public struct CameraModeContext
        {
            public CameraInfo cameraInfo;
        }

        // Lines the mode's own view up with the given state (the base mode keeps none).
        public virtual void MatchState(ref CameraModeContext context, ref CameraState cameraStateToMatch)
        {
        }
    }
}

namespace RoR2.SurvivorMannequins
{
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }
}

namespace RoR2.Orbs
{
    // The plug-in only imports the namespace; orbs come in a later phase.
    public class OrbManager : MonoBehaviour
    {
    }
}
