/*
 * Runs a modal HSV colour picker over a loadout panel. Open builds an inactive child object that
 * holds a UILayerKey for a shared high-priority layer and this component, then activates it; Awake
 * then reads the saved colour and publishes a preview. Each frame, Update recomputes the GUI-space
 * layout from the panel's screen rect, reads gamepad or mouse input through the panel's
 * event-system player, adjusts h, s and v, and republishes AC6MechPaint.localPreview. OnGUI draws
 * the backdrop, the value-tinted wheel, the reticle and the slider from that same layout.
 * Confirming calls SaveAndSend, and every way out clears the preview and destroys the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AC6Mod.Mech
{
    /// <summary>
    /// Color picker for the paint: hue/sat wheel and a value slider, built at runtime (no bundle
    /// asset requirement). Holds its own UILayer while open and is driven by mouse or by the
    /// player's gamepad. The preview is local-only; the color is saved and sent on confirm
    /// (AC6MechPaint.SaveAndSend).
    /// </summary>
    public class MechPaintPicker : MonoBehaviour
    {
        // Rewired action ids, resolved by name; the old fixed ids are the fallback.
        private static int ActionAimStickX;
        private static int ActionAimStickY;
        private static int ActionUIVertical;
        private static int ActionUISubmit;
        private static int ActionUICancel;
        private static int ActionUILMB;
        /// <summary>
        /// This flag is static, so the name lookup runs once per process. It is set before the
        /// lookups, so a lookup that fell back is never retried.
        /// </summary>
        private static bool actionsResolved;

        /// <summary>
        /// These textures are shared by all pickers and created lazily in Awake. Only the
        /// per-instance sliderTex is destroyed in OnDestroy.
        /// </summary>
        private static Texture2D wheelTex;
        private static Texture2D whiteTex;
        private static Texture2D ringTex;
        /// <summary>
        /// Created on the first Open and reused by every later picker.
        /// </summary>
        private static UILayer modalLayer;

        private LoadoutPanelController panel;
        private MPEventSystemLocator locator;
        private Texture2D sliderTex;
        /// <summary>
        /// Hue, saturation and value, each in 0..1. Every input path keeps v at or above
        /// customPaintMinBrightness.
        /// </summary>
        private float h, s, v;
        /// <summary>
        /// The hue and saturation the slider texture was last built for. -1 lies outside 0..1, so
        /// the first repaint always builds it.
        /// </summary>
        private float sliderTexHue = -1f, sliderTexSat = -1f;
        /// <summary>
        /// Set when a left press starts inside the slider, and cleared on any frame the button is
        /// not held. While it is set, cursor motion drives value instead of the wheel.
        /// </summary>
        private bool draggingSlider;
        private int openedFrame; // the A that confirmed the button must not close the picker

        // Screen-space (GUI) layout, recomputed each frame from the panel's area so the overlay keeps
        // covering it.
        private Vector2 wheelCenter;
        private float wheelRadius;
        private Rect sliderRect;
        private Rect coverRect;
        /// <summary>
        /// Reused by ScreenRect so no corner array is allocated per call.
        /// </summary>
        private static readonly Vector3[] cornerBuffer = new Vector3[4];

        /// <summary>
        /// Looks up every action id by name, collects the names that fell back, and logs one
        /// warning listing them.
        /// </summary>
        private static void ResolveActions()
        {
            if (actionsResolved) return;
            actionsResolved = true;
            var missing = new List<string>();
            ActionAimStickX = ActionId("AimHorizontalStick", 16, missing);
            ActionAimStickY = ActionId("AimVerticalStick", 17, missing);
            ActionUIVertical = ActionId("UIVertical", 13, missing);
            ActionUISubmit = ActionId("UISubmit", 14, missing);
            ActionUICancel = ActionId("UICancel", 15, missing);
            ActionUILMB = ActionId("UILMB", 20, missing);
            if (missing.Count > 0)
                Log.Warning("[AC6] paint picker: Rewired action(s) not found by name, using the old ids: " + string.Join(", ", missing));
        }

        /// <summary>
        /// Returns the id of the named Rewired action. When the lookup returns null or throws, it
        /// returns fallbackId instead and adds the name to missing.
        /// </summary>
        private static int ActionId(string name, int fallbackId, List<string> missing)
        {
            try
            {
                var action = ReInput.mapping.GetAction(name);
                if (action != null) return action.id;
            }
            catch (Exception)
            {
                // mapping not available: the fallback id below
            }
            missing.Add(name);
            return fallbackId;
        }

        public static void Open(LoadoutPanelController panel)
        {
            // Does nothing for a destroyed panel, or for a panel that already has a picker
            // (inactive ones included), so opening twice never stacks a second picker.
            if (!panel || panel.GetComponentInChildren<MechPaintPicker>(true)) return;
            if (!modalLayer)
            {
                // A layer of our own, only ever held while the picker exists.
                modalLayer = ScriptableObject.CreateInstance<UILayer>();
                modalLayer.name = "AC6PaintPickerLayer";
                modalLayer.priority = 10000;
            }
            var go = new GameObject("AC6PaintPicker", typeof(RectTransform));
            // Built inactive so the layer key and the panel are set before OnEnable/Awake run.
            go.SetActive(false);
            go.transform.SetParent(panel.transform, false);
            // Transparent to its siblings' layout.
            go.AddComponent<LayoutElement>().ignoreLayout = true;
            // The layer stays referenced until CloseFor/Close destroys this GameObject.
            var key = go.AddComponent<UILayerKey>();
            key.layer = modalLayer;
            key.onBeginRepresentTopLayer = new UnityEngine.Events.UnityEvent();
            key.onEndRepresentTopLayer = new UnityEngine.Events.UnityEvent();
            go.AddComponent<MechPaintPicker>().panel = panel;
            go.SetActive(true);
        }

        /// <summary>
        /// Closes a panel's picker without saving. A null or destroyed panel, or a panel with no
        /// picker, does nothing.
        /// </summary>
        public static void CloseFor(LoadoutPanelController panel)
        {
            var picker = panel ? panel.GetComponentInChildren<MechPaintPicker>(true) : null;
            if (picker) picker.Close(confirm: false);
        }

        private void Awake()
        {
            ResolveActions();
            // If this object has no MPEventSystemLocator, locator stays null and Update returns
            // before reading input on every frame.
            locator = GetComponent<MPEventSystemLocator>();
            // The static textures are built only the first time any picker wakes, and they outlive
            // the picker.
            if (wheelTex == null) wheelTex = AC6MechPaint.CreateWheelTexture(512);
            if (whiteTex == null)
            {
                whiteTex = new Texture2D(1, 1);
                whiteTex.SetPixel(0, 0, Color.white);
                whiteTex.Apply();
            }
            if (ringTex == null) ringTex = CreateRingTexture(64);
            // A 1x128 column stretched over sliderRect when drawn. RebuildSliderTexture fills it
            // on the first repaint.
            sliderTex = new Texture2D(1, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            // White (or near-black) reopens at full value instead of as a black preview.
            Color.RGBToHSV(AC6MechPaint.SavedColor, out h, out s, out v);
            v = Mathf.Max(v, AC6MechStaticValues.customPaintMinBrightness);
            openedFrame = Time.frameCount;
            // Publishing here shows the starting colour before the first Update runs.
            Publish();
        }

        private void OnDestroy()
        {
            // The player stops wearing the unsaved preview when the picker goes (Esc / dismantle).
            AC6MechPaint.localPreview = null;
            // Only sliderTex belongs to this instance; the static textures stay for the next
            // picker.
            if (sliderTex != null) Destroy(sliderTex);
        }

        /// <summary>
        /// Saves and sends only when confirm is true. The preview is cleared either way, and
        /// OnDestroy clears it again once the object is gone.
        /// </summary>
        private void Close(bool confirm)
        {
            if (confirm) AC6MechPaint.SaveAndSend(CurrentColor());
            AC6MechPaint.localPreview = null;
            // The layer registration goes with the GameObject.
            Destroy(gameObject);
        }

        /// <summary>
        /// HSVToRGB with all three components in 0..1 yields an opaque colour.
        /// </summary>
        private Color CurrentColor() => Color.HSVToRGB(h, s, v);

        private void Publish() => AC6MechPaint.localPreview = CurrentColor();

        private void Update()
        {
            if (!panel) { Close(confirm: false); return; } // loadout panel gone under us

            // The layout is refreshed before any early return, so OnGUI has current rects even on
            // frames without input.
            UpdateLayout();
            var evs = locator ? locator.eventSystem : null;
            var player = evs != null ? evs.player : null;
            if (player == null) return;                    // gamepad not assigned yet, try the next frame

            // The frame the button was pressed must not be consumed by the picker.
            if (Time.frameCount == openedFrame) return;

            // Cancel closes without saving only when the gamepad is the input source. Submit
            // confirms from either source.
            bool mouse = evs.currentInputSource == MPEventSystem.InputSource.MouseAndKeyboard;
            if (!mouse && player.GetButtonDown(ActionUICancel)) { Close(confirm: false); return; }
            if (player.GetButtonDown(ActionUISubmit)) { Close(confirm: true); return; }

            // The stick moves the selection point in wheel space. The current hue and saturation
            // become a point through Polar, the stick offset (scaled by speed and unscaled frame
            // time) is added, and SetFromWheel pulls the result back into the disc. Unscaled time
            // keeps the point moving while the game is paused.
            var stick = new Vector2(player.GetAxis(ActionAimStickX), player.GetAxis(ActionAimStickY));
            if (stick.magnitude > AC6MechStaticValues.customPaintStickDeadzone)
                SetFromWheel(Polar(h, s) + stick * AC6MechStaticValues.customPaintStickSpeed * Time.unscaledDeltaTime);
            // UIVertical changes value by customPaintBrightnessSpeed per second, clamped to
            // customPaintMinBrightness..1.
            float dy = player.GetAxis(ActionUIVertical);
            if (Mathf.Abs(dy) > AC6MechStaticValues.customPaintStickDeadzone)
                v = Mathf.Clamp(v + dy * AC6MechStaticValues.customPaintBrightnessSpeed * Time.unscaledDeltaTime, AC6MechStaticValues.customPaintMinBrightness, 1f);

            if (mouse && evs.GetCursorPosition(out var cursor))
            {
                // The cursor's y grows upward from the screen bottom. Flipping it gives GUI space,
                // the same space as sliderRect and wheelCenter.
                var gui = new Vector2(cursor.x, Screen.height - cursor.y);
                float wheel = Input.mouseScrollDelta.y;
                // Each scroll notch steps value by customPaintScrollStep. For example, with a step
                // of 0.05 and v at 0.9, one notch up gives 0.95 and two give 1.
                if (wheel != 0f) v = Mathf.Clamp(v + wheel * AC6MechStaticValues.customPaintScrollStep, AC6MechStaticValues.customPaintMinBrightness, 1f);

                bool pressed = player.GetButtonDown(ActionUILMB);
                // A press inside the slider starts a drag and leaves the picker open.
                if (pressed && sliderRect.Contains(gui)) draggingSlider = true;
                else if (pressed) { Close(confirm: true); return; } // any other click confirms the pick
                if (!player.GetButton(ActionUILMB)) draggingSlider = false;

                if (draggingSlider)
                    v = Mathf.Clamp(1f - (gui.y - sliderRect.y) / sliderRect.height, AC6MechStaticValues.customPaintMinBrightness, 1f);
                else
                {
                    // The cursor's offset from the wheel centre, measured in radii, with y flipped
                    // so +y points up as on the disc. Hovering alone picks hue and saturation. At
                    // length 1.1 the point snaps to the rim; at 1.2, h and s stay unchanged.
                    var d = (gui - wheelCenter) / wheelRadius;
                    d.y = -d.y;
                    // Past the disc's rim (1.0) but still near it: clamp to the rim.
                    if (d.magnitude <= 1.15f) SetFromWheel(d);
                }
            }
            // Runs on every frame that reaches this point, so the worn preview tracks each change.
            Publish();
        }

        /// <summary>
        /// Maps hue to an angle (0..1 to 0..2π) and saturation to distance from the centre. Hue
        /// 0.25 with saturation 1 gives (0, 1), the top of the disc.
        /// </summary>
        private static Vector2 Polar(float hue, float sat)
        {
            float a = hue * Mathf.PI * 2f;
            return new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * sat;
        }

        /// <summary>
        /// The inverse of Polar. A point outside the unit disc is pulled onto the rim, its length
        /// becomes saturation, and hue comes from AC6MechPaint.Hue. At the centre the angle is
        /// undefined, so hue is kept and only saturation drops to zero.
        /// </summary>
        private void SetFromWheel(Vector2 p)
        {
            if (p.magnitude > 1f) p = p.normalized;
            s = p.magnitude;
            if (s > 0.0001f) h = AC6MechPaint.Hue(p.x, p.y);
        }

        private void UpdateLayout()
        {
            // At a screen height of 1080 this gives 0.5.
            float uiScale = Screen.height / 2160f; // layout authored in 4K units
            // Overlay canvases map with a null camera; the others through their world camera.
            var canvas = panel.GetComponentInParent<Canvas>();
            var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera : null;

            // The walk starts from the panel's own rect.
            coverRect = ScreenRect(panel.transform as RectTransform, cam);
            // Take the widest ancestor above the panel that is still at most half the screen wide.
            for (var t = panel.transform.parent; t != null; t = t.parent)
            {
                // The walk stops at the first ancestor that is not a RectTransform or is wider
                // than half the screen, keeping the last rect that fitted.
                if (!(t is RectTransform rt)) break;
                var r = ScreenRect(rt, cam);
                if (r.width > Screen.width * 0.5f) break;
                coverRect = r;
            }

            float cap = AC6MechStaticValues.customPaintSliderWidth * uiScale;
            float gap = AC6MechStaticValues.customPaintSliderGap * uiScale;
            float pad = AC6MechStaticValues.customPaintPanelGap * uiScale;
            // The radius is the smallest of three limits: the configured size, what fits the
            // cover's height with padding, and what fits its width beside the gap and slider.
            // Example: a cover 800 wide and 600 high, with cap 40, gap 20, pad 30 and a configured
            // 400, gives min(400, 270, 340) = 270.
            wheelRadius = Mathf.Min(new[]
            {
                AC6MechStaticValues.customPaintWheelRadius * uiScale,
                coverRect.height * 0.5f - pad,
                (coverRect.width - cap - gap - 2f * pad) * 0.5f,
            });
            // A floor of 40 at 4K scale keeps the wheel usable in a tiny cover, even though the
            // block may then extend past coverRect.
            wheelRadius = Mathf.Max(wheelRadius, 40f * uiScale);

            // The wheel, gap and slider form one block centred on the cover, with the wheel at its
            // left and the slider at its right, both the wheel's diameter tall. In the example
            // above, blockW is 540 + 20 + 40 = 600.
            float blockW = wheelRadius * 2f + gap + cap;
            var cc = coverRect.center;
            wheelCenter = new Vector2(cc.x - blockW * 0.5f + wheelRadius, cc.y);
            sliderRect = new Rect(cc.x + blockW * 0.5f - cap, cc.y - wheelRadius, cap, wheelRadius * 2f);
        }

        // Screen-space rect of a UI rectangle (y flipped to GUI space).
        private static Rect ScreenRect(RectTransform rt, Camera cam)
        {
            rt.GetWorldCorners(cornerBuffer); // bottom-left, top-left, top-right, bottom-right
            var a = RectTransformUtility.WorldToScreenPoint(cam, cornerBuffer[0]);
            var b = RectTransformUtility.WorldToScreenPoint(cam, cornerBuffer[2]);
            // Taking the min and max of the two projected corners keeps the rect valid if the
            // projection mirrors an axis. Subtracting from Screen.height makes the top edge come
            // from the higher screen y.
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Screen.height - Mathf.Max(a.y, b.y),
                                   Mathf.Max(a.x, b.x), Screen.height - Mathf.Min(a.y, b.y));
        }

        private void OnGUI()
        {
            // OnGUI also receives layout and input events; drawing only on Repaint issues each
            // draw once per frame.
            if (Event.current.type != EventType.Repaint || !panel) return;
            var old = GUI.color;

            // A translucent cover over the loadout area behind the picker.
            GUI.color = AC6MechStaticValues.customPaintBackdropColor;
            GUI.DrawTexture(coverRect, whiteTex);

            // The wheel is displayed through the value component.
            GUI.color = new Color(v, v, v, 1f);
            // GUI.color multiplies the texture, so a v of 0.5 halves every channel of the wheel.
            GUI.DrawTexture(new Rect(wheelCenter.x - wheelRadius, wheelCenter.y - wheelRadius, wheelRadius * 2f, wheelRadius * 2f), wheelTex);
            // Cursor ring: GUI y grows downward, the disc's +y up.
            float ringSize = AC6MechStaticValues.customPaintReticleSize * Screen.height / 2160f;
            var p = Polar(h, s);
            var ringPos = wheelCenter + new Vector2(p.x, -p.y) * wheelRadius;
            // The reticle is black over a bright wheel and white over a dark one.
            GUI.color = v > 0.5f ? Color.black : Color.white;
            GUI.DrawTexture(new Rect(ringPos.x - ringSize * 0.5f, ringPos.y - ringSize * 0.5f, ringSize, ringSize), ringTex);

            // The gradient depends only on hue and saturation, so it is rebuilt only when either
            // has changed since the last build.
            if (h != sliderTexHue || s != sliderTexSat) RebuildSliderTexture();
            GUI.color = Color.white;
            GUI.DrawTexture(sliderRect, sliderTex);
            // The marker sits at v measured up from the bottom: v = 1 is the top edge and v = 0
            // the bottom. It overhangs the slider by 4 pixels on each side.
            float py = sliderRect.y + (1f - v) * sliderRect.height;
            GUI.DrawTexture(new Rect(sliderRect.x - 4f, py - 2f, sliderRect.width + 8f, 4f), whiteTex);

            // Restoring GUI.color keeps later OnGUI drawing untinted.
            GUI.color = old;
        }

        /// <summary>
        /// Fills value 0 at row 0 up to value 1 at the last row. Row 0 is the bottom when drawn, so
        /// bright sits at the top, matching the drag mapping.
        /// </summary>
        private void RebuildSliderTexture()
        {
            sliderTexHue = h;
            sliderTexSat = s;
            int n = sliderTex.height;
            for (int y = 0; y < n; y++)
                sliderTex.SetPixel(0, y, Color.HSVToRGB(h, s, y / (float)(n - 1)));
            sliderTex.Apply();
        }

        /// <summary>
        /// Draws an anti-aliased ring. Alpha is 1 within rr/2 - 1 of radius r - rr and falls to 0
        /// at rr/2. With size 64, r = 32 and rr = 7.68, so alpha is clamp01(3.84 - |d - 24.32|):
        /// fully opaque from about 21.5 to 27.2 pixels out, fading by about 26.2 and 28.2.
        /// </summary>
        private static Texture2D CreateRingTexture(int size)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, false);
            float r = size * 0.5f, rr = size * 0.12f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(r, r));
                    float a = Mathf.Clamp01(rr * 0.5f - Mathf.Abs(d - (r - rr)));
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            t.Apply();
            return t;
        }
    }
}
