/*
 * Extension method that finds a transform by exact name anywhere under a root, the root itself
 * included.
 */
using UnityEngine;

namespace AC6Mod.Core
{
    internal static class TransformSearch
    {
        // Depth-first look for an exact object name.
        internal static Transform FindDeep(this Transform root, string name)
        {
            if (root.name == name) return root;
            // Walking a Transform enumerates its direct children, so the search is pre-order and
            // the first match in child order wins.
            foreach (Transform child in root)
            {
                Transform hit = child.FindDeep(name);
                if (hit != null) return hit;
            }
            return null;
        }
    }
}
