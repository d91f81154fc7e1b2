// Stand-in for the game's RoR2 camera rig at play (not the real library): the player's rig, its camera mode, and what `screen` shows of it.
using System.Collections.Generic;
using System.Globalization;
using RoR2.CameraModes;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
    public partial class CameraRigController
    {
        public bool isLookAllowed => overrideCam == null || overrideCam.IsUserLookAllowed(this);
        public bool isCrosshairShown
        {
            get
            {
                CrosshairManager crosshair = hud ? hud.GetComponent<CrosshairManager>() : null;
                return isHudAllowed && crosshair && crosshair.ShouldShowCrosshair();
            }
        }

        // Each frame: the mode places the camera from the target's params, then an override provider may change it;
        // the scene camera takes the result.
        private void LateUpdate()
        {
            if (!target) return;
            CameraState state = currentCameraState;
            (cameraMode as CameraModePlayer)?.Update(this, ref state);
            if (overrideCam != null) overrideCam.GetCameraState(this, ref state);
            currentCameraState = state;
            sceneCam.transform.position = state.position;
            sceneCam.transform.rotation = state.rotation;
            sceneCam.fieldOfView = state.fov;
        }
    }

    public static class HostCamera
    {
        // The local user's rig in a run: a scene camera following the body, with the run's HUD and its crosshair.
        public static CameraRigController Rig(LocalUser user, CharacterBody body)
        {
            GameObject rigObject = new GameObject("Main Camera");
            CameraRigController rig = rigObject.AddComponent<CameraRigController>();
            rig.sceneCam = rigObject.AddComponent<Camera>();
            rig.hud = Object.FindObjectOfType<HUD>();
            if (rig.hud && !rig.hud.GetComponent<CrosshairManager>()) rig.hud.gameObject.AddComponent<CrosshairManager>();
            rig.cameraMode = new CameraModePlayer();
            rig.target = body.gameObject;
            user.cameraRigController = rig;
            return rig;
        }

        public static IEnumerable<string> ScreenLines()
        {
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
            {
                CameraState s = rig.currentCameraState;
                CameraTargetParams p = rig.target ? rig.target.GetComponent<CameraTargetParams>() : null;
                Transform pivot = p ? p.cameraPivotTransform : null;
                string at = pivot ? ", pivot " + pivot.name + " " + pivot.position + ", distance " + F(Vector3.Distance(s.position, CameraModePlayer.PivotPoint(p))) : "";
                yield return "camera on " + rig.target.name + " " + rig.target.transform.position + ": at " + s.position + " looking " + (s.rotation * Vector3.forward) + ", fov " + F(s.fov) + at
                    + (rig.hasOverride ? ", override camera" : "") + ", look " + (rig.isLookAllowed ? "on" : "off")
                    + ", hud " + (rig.isHudAllowed ? "on" : "off") + ", crosshair " + (rig.isCrosshairShown ? "on" : "off");
            }
        }

        private static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
    }
}

namespace RoR2.CameraModes
{
    // The player's third-person mode: behind the target's pivot by its params, turned to the body's aim while looking is allowed.
    public class CameraModePlayer : CameraModeBase
    {
        private Quaternion rotation = Quaternion.identity;

        public override void MatchState(ref CameraModeContext context, ref CameraState cameraStateToMatch)
        {
            rotation = cameraStateToMatch.rotation;
        }

        public static Vector3 PivotPoint(CameraTargetParams p)
        {
            return p.cameraPivotTransform.position + Vector3.up * p.currentCameraParamsData.pivotVerticalOffset.value;
        }

        public void Update(CameraRigController rig, ref CameraState state)
        {
            CameraTargetParams p = rig.target.GetComponent<CameraTargetParams>();
            if (!p || !p.cameraPivotTransform) return;
            p.CalcParams(ref p.currentCameraParamsData);
            CharacterBody body = rig.target.GetComponent<CharacterBody>();
            if (rig.isLookAllowed && body && body.inputBank) rotation = Quaternion.LookRotation(body.inputBank.aimDirection);
            state.rotation = rotation;
            state.position = PivotPoint(p) + rotation * p.currentCameraParamsData.idealLocalCameraPos.value;
            state.fov = p.currentCameraParamsData.fov.value;
        }
    }
}
