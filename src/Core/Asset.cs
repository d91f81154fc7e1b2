/*
 * Loads asset bundles from an "AssetBundles" folder beside the plugin's dll and caches each one by
 * name, so a given name is read from disk at most once, even when the read fails. It also clones
 * prefabs through R2API's PrefabAPI, returning null when there is no source instead of cloning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AC6Mod.Core
{
    internal static class Asset
    {
        // Bundles loaded so far, by name (a missing bundle is cached as null).
        internal static Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

        internal static AssetBundle LoadAssetBundle(string bundleName)
        {
            // A cached null is returned here too, so a bundle that was absent or failed to load is
            // not retried on later calls.
            if (loadedBundles.ContainsKey(bundleName))
            {
                return loadedBundles[bundleName];
            }

            AssetBundle bundle = null;
            string path = BundlePath(bundleName);
            if (File.Exists(path))
            {
                try
                {
                    bundle = AssetBundle.LoadFromFile(path);
                }
                catch (Exception e)
                {
                    // The exception is logged rather than rethrown, and bundle stays null, which
                    // the caller must handle.
                    Log.Error(string.Format("[AC6] error loading asset bundle {0} from {1}:\n{2}", bundleName, path, e));
                }
            }

            // Stored even when LoadFromFile threw.
            loadedBundles[bundleName] = bundle;
            return bundle;
        }

        // The bundles sit in an "AssetBundles" folder next to the plugin's dll.
        internal static string BundlePath(string bundleName)
        {
            return Path.Combine(Path.GetDirectoryName(AC6MechPlugin.instance.Info.Location), "AssetBundles", bundleName);
        }

        internal static GameObject CloneProjectilePrefab(GameObject source, string newPrefabName)
        {
            // Unity's overloaded bool test also treats a destroyed object as missing.
            if (!source)
            {
                return null;
            }
            return R2API.PrefabAPI.InstantiateClone(source, newPrefabName);
        }
    }
}
