// Stand-in for the game's RoR2 character select and HUD (not the real library): the lobby's canvas, input and mannequin, what its screen shows, and the run's skill icons.
using System.Collections.Generic;
using System.Linq;
using RoR2.SurvivorMannequins;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2
{
    public static class HostSelect
    {
        private static GameObject mannequin;

        // The character select is a full-screen overlay canvas with the loadout panel on its left; the user's
        // input player drives its event system; the user's mannequin stands in the scene.
        public static void Build(GameObject characterSelect, MPEventSystem events, NetworkUser networkUser)
        {
            events.player = networkUser.localUser.inputPlayer;
            characterSelect.AddComponent<Canvas>();
            RectTransform root = (RectTransform)characterSelect.transform;
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.sizeDelta = Vector2.zero;
            root.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            RectTransform panel = (RectTransform)characterSelect.GetComponentInChildren<LoadoutPanelController>().transform;
            panel.anchorMin = Vector2.zero;
            panel.anchorMax = new Vector2(0.4f, 1f);
            panel.sizeDelta = Vector2.zero;
            panel.localPosition = new Vector3(-Screen.width * 0.3f, 0f, 0f);
            mannequin = new GameObject("SurvivorMannequinSlot");
            mannequin.SetActive(false);
            mannequin.AddComponent<SurvivorMannequinSlotController>().networkUser = networkUser;
            mannequin.SetActive(true);
        }

        public static void End()
        {
            if (mannequin) Object.Destroy(mannequin);
        }

        // What the lobby shows beyond the UI: the top UI layer, and each mannequin's display with its shown meshes.
        public static IEnumerable<string> ScreenLines()
        {
            UILayerKey top = UILayerKey.topLayerKey;
            if (top) yield return "top UI layer " + (top.layer ? top.layer.name : top.name);
            foreach (SurvivorMannequinSlotController slot in Object.FindObjectsOfType<SurvivorMannequinSlotController>())
            {
                foreach (Transform display in slot.transform)
                {
                    string meshes = string.Join(", ", display.GetComponentsInChildren<Renderer>().Where(r => r.enabled).Select(r => r.name));
                    yield return "display " + display.name + " at " + display.localPosition + ", scale " + display.localScale + ", meshes: " + (meshes.Length > 0 ? meshes : "none");
                }
            }
            foreach (SkillIcon icon in Object.FindObjectsOfType<SkillIcon>()) yield return "skill " + icon.name + ": " + Language.GetString(icon.titleToken);
        }

        // The run's HUD: a skill icon for each skill slot of the player's body.
        public static void Hud(CharacterBody body)
        {
            HUD hud = Object.FindObjectOfType<HUD>();
            if (!hud) hud = new GameObject("HUD", typeof(RectTransform)).AddComponent<HUD>();
            SkillLocator locator = body.GetComponent<SkillLocator>();
            GenericSkill[] skills = { locator.primary, locator.secondary, locator.utility, locator.special };
            for (int i = 0; i < skills.Length; i++)
            {
                GameObject slot = new GameObject("Skill" + (i + 1), typeof(RectTransform));
                slot.transform.SetParent(hud.transform, false);
                GameObject icon = new GameObject("IconImage", typeof(RectTransform));
                icon.transform.SetParent(slot.transform, false);
                SkillIcon skillIcon = slot.AddComponent<SkillIcon>();
                skillIcon.iconImage = icon.AddComponent<Image>();
                skillIcon.targetSkill = skills[i];
            }
        }
    }
}
