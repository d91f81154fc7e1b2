// Stand-in for the game's UI (RoR2.UI, not the real library): buttons, event systems, layers, the crosshair, skill icons and the loadout panel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RoR2.UI
{
    public class MPButton : Button
    {
        // A button under a UI layer other than the top one takes no clicks.
        public override bool IsInteractable() => base.IsInteractable() && UILayerKey.OnTopLayer(transform);
    }

    public class HGButton : MPButton
    {
    }

    public class MPEventSystem : MonoBehaviour
    {
        public enum InputSource
        {
            MouseAndKeyboard,
            Gamepad
        }

        public LocalUser localUser;
        public Rewired.Player player;
        public InputSource currentInputSource = InputSource.MouseAndKeyboard;

        public bool GetCursorPosition(out Vector2 position)
        {
            position = Input.mousePosition;
            return currentInputSource == InputSource.MouseAndKeyboard;
        }

        private Vector3 lastMouse;

        // The input source is the device used last: the mouse when it moved, scrolled or clicked, the gamepad
        // when a stick moved or a UI button went down.
        private void Update()
        {
            if (player == null) return;
            int Id(string action) => Rewired.ReInput.mapping.GetAction(action)?.id ?? -1;
            if (Input.mousePosition != lastMouse || Input.mouseScrollDelta != Vector2.zero || player.GetButtonDown(Id("UILMB")))
                currentInputSource = InputSource.MouseAndKeyboard;
            else if (new[] { "AimHorizontalStick", "AimVerticalStick", "UIVertical" }.Any(a => player.GetAxis(Id(a)) != 0f)
                || player.GetButtonDown(Id("UISubmit")) || player.GetButtonDown(Id("UICancel")))
                currentInputSource = InputSource.Gamepad;
            lastMouse = Input.mousePosition;
        }
    }

    public class MPEventSystemLocator : MonoBehaviour
    {
        private MPEventSystem assigned;

        // The one set, or else the event system of the nearest parent that has one (or a locator that has one).
        public MPEventSystem eventSystem
        {
            get
            {
                for (Transform t = transform.parent; !assigned && t; t = t.parent)
                {
                    MPEventSystemLocator locator = t.GetComponent<MPEventSystemLocator>();
                    MPEventSystem found = t.GetComponent<MPEventSystem>() ?? (locator ? locator.eventSystem : null);
                    if (found) return found;
                }
                return assigned;
            }
            set => assigned = value;
        }
    }

    public class UILayer : ScriptableObject
    {
        public int priority;
    }

    [RequireComponent(typeof(MPEventSystemLocator))]
    public class UILayerKey : MonoBehaviour
    {
        private static readonly List<UILayerKey> held = new List<UILayerKey>();

        public UILayer layer;
        public UnityEvent onBeginRepresentTopLayer;
        public UnityEvent onEndRepresentTopLayer;

        // The held layer of the highest priority (the later one among equals).
        public static UILayerKey topLayerKey => held.OrderBy(k => k.layer ? k.layer.priority : 0).LastOrDefault();

        // With no layer held, or inside the top layer's object.
        public static bool OnTopLayer(Transform t)
        {
            UILayerKey top = topLayerKey;
            while (t && top && t != top.transform) t = t.parent;
            return !top || t;
        }

        private void OnEnable() => Hold(true);
        private void OnDisable() => Hold(false);

        private void Hold(bool on)
        {
            UILayerKey before = topLayerKey;
            if (on) held.Add(this);
            else held.Remove(this);
            UILayerKey after = topLayerKey;
            if (before == after) return;
            if (before) before.onEndRepresentTopLayer?.Invoke();
            if (after) after.onBeginRepresentTopLayer?.Invoke();
        }
    }

    public class HUD : MonoBehaviour
    {
    }

    public class CrosshairManager : MonoBehaviour
    {
        public delegate void ShouldShowCrosshairDelegate(CrosshairManager crosshairManager, ref bool shouldShow);

        public event ShouldShowCrosshairDelegate shouldShowCrosshairGlobal;

        // Every handler may turn the crosshair off.
        public bool ShouldShowCrosshair()
        {
            bool show = true;
            shouldShowCrosshairGlobal?.Invoke(this, ref show);
            return show;
        }
    }

    public class LanguageTextMeshController : MonoBehaviour
    {
        public string token;
    }

    public class CharacterSelectController : MonoBehaviour
    {
        public MPButton readyButton;
    }

    public class SkillIcon : MonoBehaviour
    {
        public Image iconImage;
        public GenericSkill targetSkill;
        // The icon's tooltip title: the skill's current name.
        public string titleToken;

        private void Update()
        {
            MonoMod.RuntimeDetour.Hook.Call(MethodBase.GetCurrentMethod(), (Action<SkillIcon>)(s => s.UpdateBody()), this);
        }

        // Shows the skill's current icon, greyed while it can't be used.
        private void UpdateBody()
        {
            if (!iconImage || targetSkill == null || targetSkill.skillDef == null) return;
            iconImage.sprite = targetSkill.skillDef.GetCurrentIcon(targetSkill);
            titleToken = targetSkill.skillDef.GetCurrentNameToken(targetSkill);
            iconImage.color = targetSkill.IsReady() ? Color.white : Color.gray;
        }
    }

    public class LoadoutPanelController : MonoBehaviour
    {
        private BodyIndex bodyIndex = BodyIndex.None;
        // Each row's loadout slot: the skill's place among the body's skills, or -1 for the skin.
        private readonly List<(Transform row, int slot)> rows = new List<(Transform, int)>();

        // The character select shows a body: the panel is rebuilt for it.
        public void SetDisplayData(BodyIndex bodyIndex)
        {
            this.bodyIndex = bodyIndex;
            Rebuild();
        }

        private void Rebuild()
        {
            MonoMod.RuntimeDetour.Hook.Call(MethodBase.GetCurrentMethod(), (Action<LoadoutPanelController>)(p => p.RebuildBody()), this);
        }

        // One row per skill slot, then the skin row: a "SlotLabel" with the row's title token and a
        // "ButtonContainer" with one button per choice showing its icon, named by its name token's text.
        // A click selects that choice in the local user's profile loadout.
        private void RebuildBody()
        {
            for (int i = transform.childCount - 1; i >= 0; i--) DestroyImmediate(transform.GetChild(i).gameObject);
            rows.Clear();
            CharacterBody body = BodyCatalog.GetBodyPrefabBodyComponent(bodyIndex);
            if (!body) return;
            // The four skill slots are titled by slot; any extra skill by its own loadout title.
            SkillLocator locator = body.GetComponent<SkillLocator>();
            GenericSkill[] slots = locator ? new[] { locator.primary, locator.secondary, locator.utility, locator.special } : new GenericSkill[0];
            string[] slotNames = { "PRIMARY", "SECONDARY", "UTILITY", "SPECIAL" };
            GenericSkill[] skills = body.GetComponents<GenericSkill>();
            for (int s = 0; s < skills.Length; s++)
            {
                GenericSkill skill = skills[s];
                if (skill.skillFamily == null) continue;
                int slot = Array.IndexOf(slots, skill);
                string title = slot >= 0 ? "LOADOUT_SKILL_" + slotNames[slot] : skill.loadoutTitleToken;
                AddRow(title, s, skill.skillFamily.variants.Select(v => (v.skillDef ? v.skillDef.icon : null, v.skillDef ? v.skillDef.skillNameToken : "")));
            }
            ModelLocator modelLocator = body.GetComponent<ModelLocator>();
            ModelSkinController skins = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ModelSkinController>() : null;
            if (skins) AddRow("LOADOUT_SKIN", -1, skins.skins.Select(s => (s ? s.icon : null, s ? s.nameToken : "")));
        }

        private void AddRow(string titleToken, int slot, IEnumerable<(Sprite icon, string nameToken)> choices)
        {
            Transform row = new GameObject(Language.GetString(titleToken), typeof(RectTransform)).transform;
            row.SetParent(transform, false);
            rows.Add((row, slot));
            GameObject label = new GameObject("SlotLabel", typeof(RectTransform));
            label.transform.SetParent(row, false);
            label.AddComponent<LanguageTextMeshController>().token = titleToken;
            Transform container = new GameObject("ButtonContainer", typeof(RectTransform)).transform;
            container.SetParent(row, false);
            uint variant = 0;
            foreach ((Sprite icon, string nameToken) in choices)
            {
                GameObject buttonObject = new GameObject(Language.GetString(nameToken), typeof(RectTransform));
                buttonObject.transform.SetParent(container, false);
                Image image = buttonObject.AddComponent<Image>();
                image.sprite = icon;
                HGButton button = buttonObject.AddComponent<HGButton>();
                button.targetGraphic = image;
                uint choice = variant++;
                button.onClick.AddListener(() => Select(slot, choice));
            }
        }

        private UserProfile Profile()
        {
            MPEventSystemLocator locator = GetComponent<MPEventSystemLocator>();
            LocalUser user = locator && locator.eventSystem ? locator.eventSystem.localUser : null;
            return user != null ? user.userProfile : null;
        }

        private void Select(int slot, uint choice)
        {
            UserProfile profile = Profile();
            if (profile == null) return;
            Loadout loadout = new Loadout();
            profile.CopyLoadout(loadout);
            if (slot < 0) loadout.bodyLoadoutManager.SetSkinIndex(bodyIndex, choice);
            else loadout.bodyLoadoutManager.SetSkillVariant(bodyIndex, slot, choice);
            profile.SetLoadout(loadout);
        }

        // What the panel shows, a line per row: its choices, the profile's pick [bracketed], (greyed) ones.
        public IEnumerable<string> HostLines()
        {
            UserProfile profile = Profile();
            foreach ((Transform row, int slot) in rows)
            {
                if (!row) continue;
                uint picked = profile == null ? 0u : slot < 0 ? profile.loadout.bodyLoadoutManager.GetSkinIndex(bodyIndex) : profile.loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, slot);
                Transform container = row.Find("ButtonContainer");
                IEnumerable<string> names = Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i)).Select((b, i) =>
                    (i == picked ? "[" + b.name + "]" : b.name) + (b.GetComponent<HGButton>().interactable ? "" : " (greyed)"));
                yield return "loadout " + row.name + (row.gameObject.activeSelf ? "" : " (hidden)") + ": " + string.Join(", ", names);
            }
        }
    }
}
