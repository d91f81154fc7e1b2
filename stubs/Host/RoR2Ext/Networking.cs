// Stand-in for the game's networking (RoR2.Networking, not the real library): the network manager and the mod list peers compare.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Networking
{
    public class NetworkManagerConfiguration
    {
        public GameObject playerPrefab;
    }

    public class NetworkManagerSystem : NetworkManager
    {
        public void Init(NetworkManagerConfiguration configuration)
        {
            MonoMod.RuntimeDetour.Hook.Call(MethodBase.GetCurrentMethod(),
                (Action<NetworkManagerSystem, NetworkManagerConfiguration>)((s, c) => s.InitBody(c)), this, configuration);
        }

        private void InitBody(NetworkManagerConfiguration configuration)
        {
            if (configuration != null && configuration.playerPrefab) playerPrefab = configuration.playerPrefab;
        }

        public override void OnStartServer()
        {
            MonoMod.RuntimeDetour.Hook.Call(MethodBase.GetCurrentMethod(), (Action<NetworkManagerSystem>)(s => s.OnStartServerBody()), this);
        }

        private void OnStartServerBody()
        {
            base.OnStartServer();
        }
    }

    public static class NetworkModCompatibilityHelper
    {
        public static IEnumerable<string> networkModList = Array.Empty<string>();
    }
}
