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
    // A place on the character select that shows the display prefab of the survivor its user has picked.
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public NetworkUser networkUser;
        private SurvivorDef shown;
        private GameObject display;

        private void OnEnable() => Refresh();
        private void Update() => Refresh();

        private void Refresh()
        {
            GameObject body = networkUser ? BodyCatalog.GetBodyPrefab(networkUser.bodyIndexPreference) : null;
            SurvivorDef survivor = body ? System.Linq.Enumerable.FirstOrDefault(SurvivorCatalog.allSurvivorDefs, s => s.bodyPrefab == body) : null;
            if (survivor == shown) return;
            shown = survivor;
            if (display) Destroy(display);
            display = survivor && survivor.displayPrefab ? Instantiate(survivor.displayPrefab, transform) : null;
        }
    }
}

namespace RoR2.Orbs
{
    // The plug-in only imports the namespace; orbs come in a later phase.
    public class OrbManager : MonoBehaviour
    {
    }
}
