// Stand-in for R2API (not the real library): prefab cloning, the stats hook, language tokens, sound banks and the network compatibility tag.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class R2API
    {
        public const string PluginGUID = "r2api";
    }

    public static class PrefabAPI
    {
        public const string PluginGUID = global::R2API.Prefab.PrefabAPI.PluginGUID;

        // Clones registered as networked prefabs.
        public static readonly List<GameObject> networkedPrefabs = new List<GameObject>();

        // A copy of the whole tree kept as a prefab (an asset: it never wakes or ticks); Instantiate of it
        // gives live copies.
        public static GameObject InstantiateClone(GameObject original, string name, bool registerNetwork = true)
        {
            GameObject clone = HostFrame.InstantiateAsset(original, name);
            if (registerNetwork)
            {
                // Named by its asset id, so copies spawned on a server can be found again by clients.
                NetworkIdentity identity = clone.GetComponent<NetworkIdentity>();
                if (identity) identity.assetId = NetworkHash128.Parse(name);
                networkedPrefabs.Add(clone);
            }
            return clone;
        }
    }

    public static class RecalculateStatsAPI
    {
        public const string PluginGUID = global::R2API.RecalculateStats.RecalculateStatsAPI.PluginGUID;

        public class StatHookEventArgs : EventArgs
        {
            public float armorAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        // Called by CharacterBody.RecalculateStats: every handler adds its share to one args object.
        public static StatHookEventArgs Apply(CharacterBody body)
        {
            StatHookEventArgs args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    public static class LanguageAPI
    {
        public const string PluginGUID = global::R2API.Language.LanguageAPI.PluginGUID;

        public static void Add(string key, string value)
        {
            RoR2.Language.SetStringByToken(key, value);
        }
    }

    public static class SoundAPI
    {
        public const string PluginGUID = global::R2API.Sound.SoundAPI.PluginGUID;

        public static class SoundBanks
        {
            public static readonly List<byte[]> loaded = new List<byte[]>();

            // Returns the bank's id (1-based).
            public static uint Add(byte[] bank)
            {
                loaded.Add(bank);
                return (uint)loaded.Count;
            }
        }
    }
}

namespace R2API.Prefab
{
    public static class PrefabAPI
    {
        public const string PluginGUID = "r2api.prefab";
    }
}

namespace R2API.RecalculateStats
{
    public static class RecalculateStatsAPI
    {
        public const string PluginGUID = "r2api.recalculatestats";
    }
}

namespace R2API.Language
{
    public static class LanguageAPI
    {
        public const string PluginGUID = "r2api.language";
    }
}

namespace R2API.Sound
{
    public static class SoundAPI
    {
        public const string PluginGUID = "r2api.sound";
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        EveryoneNeedSameModVersion
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }

        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness)
        {
            CompatibilityLevel = compatibility;
            VersionStrictness = versionStrictness;
        }
    }
}
