// Stand-in for the game's RoR2 stages (not the real library): a stage of a scene with the interactables the launcher's Stages.txt lists for it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public static partial class HostPlay
    {
        // The current stage and its objects are gone at once; the new one holds its scene def and the scene's
        // interactables (Stages.txt lines "scene object nameToken x y z"). Its start event comes with the next frame.
        public static void Stage(string sceneName)
        {
            foreach (RoR2.Stage old in UnityEngine.Object.FindObjectsOfType<RoR2.Stage>()) UnityEngine.Object.DestroyImmediate(old.gameObject);
            SceneDef scene = ScriptableObject.CreateInstance<SceneDef>();
            scene.name = scene.cachedName = sceneName;
            GameObject stage = new GameObject("Stage");
            string file = Path.Combine(AppContext.BaseDirectory, "Stages.txt");
            string[][] lines = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray() : Array.Empty<string[]>();
            foreach (string[] words in lines.Where(w => w.Length == 6 && w[0] == sceneName))
            {
                float[] p = words.Skip(3).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                GameObject interactable = new GameObject(words[1]);
                interactable.transform.SetParent(stage.transform, false);
                interactable.transform.position = new Vector3(p[0], p[1], p[2]);
                interactable.AddComponent<PurchaseInteraction>().displayNameToken = words[2];
            }
            stage.AddComponent<RoR2.Stage>().sceneDef = scene;
            HostLog.Game("stage " + sceneName + ": " + Interactables(stage));
        }

        internal static string Interactables(GameObject stage)
        {
            return string.Join(", ", stage.GetComponentsInChildren<PurchaseInteraction>().Select(p => p.name + " (" + p.displayNameToken + ") at " + p.transform.position));
        }
    }
}
