// Stand-in for the game's RoR2 camera parts (not the real library): camera params, the camera rig and its override provider.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using HG;
using RoR2.CameraModes;
using RoR2.UI;
using UnityEngine;

namespace RoR2
{
    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
        bool IsUserLookAllowed(CameraRigController cameraRigController);
        bool IsUserControlAllowed(CameraRigController cameraRigController);
        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    public struct CharacterCameraParamsData
    {
        public BlendableFloat minPitch;
        public BlendableFloat maxPitch;
        public BlendableFloat wallCushion;
        public BlendableFloat pivotVerticalOffset;
        public BlendableVector3 idealLocalCameraPos;
        public BlendableFloat fov;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public CharacterCameraParamsData currentCameraParamsData;
        public Vector2 recoil;

        // The current data is the params' data (no override requests in the stand-in).
        public void CalcParams(ref CharacterCameraParamsData dest)
        {
            if (cameraParams != null) dest = cameraParams.data;
        }

        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
            recoil.x += Random.Range(horizontalMin, horizontalMax);
            recoil.y += Random.Range(verticalMin, verticalMax);
        }

        private void Update()
        {
            recoil = Vector2.Lerp(recoil, Vector2.zero, Mathf.Clamp01(10f * Time.deltaTime));
        }
    }

    public partial class CameraRigController : MonoBehaviour
    {
        private static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = instancesList.AsReadOnly();

        public GameObject target;
        public Camera sceneCam;
        public HUD hud;
        public CameraModeBase cameraMode;
        public CameraState currentCameraState;
        private ICameraStateProvider overrideCam;

        public bool hasOverride => overrideCam != null;
        public bool isHudAllowed => overrideCam == null || overrideCam.IsHudAllowed(this);

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        public bool IsOverrideCam(ICameraStateProvider provider)
        {
            return overrideCam == provider;
        }

        public void SetOverrideCam(ICameraStateProvider provider, float lerpDuration = 1f)
        {
            // lerpDuration is ignored in this stub, so the override takes effect at once; the game
            // blends the camera into it over that time.
            overrideCam = provider;
        }
    }
}
