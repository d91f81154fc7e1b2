/*
 * Draws the mech's immediate-mode overlays inside the owning local player's camera viewport: a
 * stamina boost gauge, missile lock dots, and the spawn intro overlay and hint. SetOwner enables
 * the component only while a local user is attached, and that user's camera rig supplies the
 * viewport and the HUD-allowed flag. Targeting code registers dot lists per source through SetDots
 * and ClearDots. When drawn, all lists are merged, each HealthComponent gets at most one dot, and
 * the total is capped. Update advances the intro overlay, and OnGUI paints everything on Repaint
 * events only.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace AC6Mod.Mech
{
    [RequireComponent(typeof(CharacterBody))]
    public class MechHud : MonoBehaviour
    {
        StaminaController stamina;
        MechCamera mechCamera;
        static GUIStyle hintStyle;
        /// <summary>
        /// The last intro press count seen, so each new press plays the overlay exactly once.
        /// </summary>
        int introPressesSeen;

        LocalUser owner;

        /// <summary>
        /// Returns null for a missing or dead body, or when no local user's cached body matches.
        /// </summary>
        public static LocalUser LocalUserFor(CharacterBody body)
        {
            if (body == null || body.healthComponent == null || !body.healthComponent.alive)
            {
                return null;
            }

            System.Collections.ObjectModel.ReadOnlyCollection<LocalUser> users = LocalUserManager.readOnlyLocalUsersList;
            for (int i = 0; i < users.Count; i++)
            {
                if (users[i].cachedBody == body)
                {
                    return users[i];
                }
            }

            return null;
        }

        public void SetOwner(LocalUser user)
        {
            owner = user;
            bool relevant = user != null;
            // Written only on a change, so the component stays enabled exactly while it has an
            // owner.
            if (enabled != relevant)
            {
                enabled = relevant;
            }
        }

        /// <summary>
        /// Lists are stored by reference, keyed by a caller-chosen source, so later changes to a
        /// list show up in the next draw.
        /// </summary>
        readonly Dictionary<object, List<HurtBox>> dotSources = new Dictionary<object, List<HurtBox>>();
        /// <summary>
        /// A scratch set reused on every draw to remove duplicate targets.
        /// </summary>
        readonly HashSet<HealthComponent> drawn = new HashSet<HealthComponent>();

        public void SetDots(object source, List<HurtBox> targets)
        {
            // A null or empty list unregisters the source instead of storing it.
            if (targets == null || targets.Count == 0)
            {
                dotSources.Remove(source);
            }
            else
            {
                dotSources[source] = targets;
            }
        }

        public void ClearDots(object source)
        {
            dotSources.Remove(source);
        }

        static Texture2D whiteTex;
        static Texture2D dotTex;
        readonly SpawnIntroOverlay introOverlay = new SpawnIntroOverlay();

        void Awake()
        {
            stamina = GetComponent<StaminaController>();
            mechCamera = GetComponent<MechCamera>();
            // Only GUI calls are used, so the GUILayout pass is turned off.
            useGUILayout = false;
        }

        void Update()
        {
            introOverlay.Tick();
            SpawnIntroCamera intro = mechCamera != null ? mechCamera.SpawnIntro : null;
            if (intro == null)
            {
                return;
            }

            // While the hint is visible the overlay is prepared, and each new press count triggers
            // one Play.
            if (intro.HintVisible)
            {
                introOverlay.Prepare();
            }

            if (intro.Presses != introPressesSeen)
            {
                introPressesSeen = intro.Presses;
                introOverlay.Play();
            }
        }

        void OnDisable()
        {
            introOverlay.Stop();
        }

        void OnDestroy()
        {
            introOverlay.Dispose();
        }

        void OnGUI()
        {
            // Drawing only on Repaint avoids issuing draw calls for input and other events.
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }

            Rect area = ScreenArea(out Camera cam);
            introOverlay.Draw(area);

            CameraRigController rig = owner != null ? owner.cameraRigController : null;
            // With no rig the HUD still draws; the spawn hint below ignores isHudAllowed entirely.
            if (rig == null || rig.isHudAllowed)
            {
                DrawBoostGauge(area);
                if (dotSources.Count > 0 && cam != null)
                {
                    DrawLockDots(area, cam);
                }
            }

            if (mechCamera != null && mechCamera.SpawnIntro != null && mechCamera.SpawnIntro.HintVisible)
            {
                DrawSpawnHint(area);
            }
        }

        void DrawSpawnHint(Rect area)
        {
            if (hintStyle == null)
            {
                hintStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Bold
                };
            }

            // Sizes are scaled against a 2160-pixel-tall reference. Example: a 1080-pixel viewport
            // gives a scale of 0.5 and a hint box 56 pixels tall.
            float scale = area.height / 2160f;
            hintStyle.fontSize = Mathf.Max(1, Mathf.RoundToInt(AC6MechStaticValues.spawnHintFontSize * scale));
            float h = 112f * scale;
            float cx = area.x + area.width * AC6MechStaticValues.spawnHintAnchorX;
            float cy = area.y + area.height * AC6MechStaticValues.spawnHintAnchorY;
            Color prev = GUI.color;
            GUI.color = AC6MechStaticValues.spawnHintColor;
            GUI.Label(new Rect(cx - area.width * 0.5f, cy - h * 0.5f, area.width, h), Language.GetString(AC6MechTokens.SpawnPressHint), hintStyle);
            GUI.color = prev;
        }

        /// <summary>
        /// Converts the camera's bottom-origin pixelRect into GUI top-origin coordinates. Example:
        /// on a 1080-pixel screen, a top split-screen half has y 540 and yMax 1080, which becomes
        /// GUI y 0.
        /// </summary>
        Rect ScreenArea(out Camera cam)
        {
            CameraRigController rig = owner != null ? owner.cameraRigController : null;
            cam = rig != null ? rig.sceneCam : null;
            if (cam == null)
            {
                return new Rect(0f, 0f, Screen.width, Screen.height);
            }

            Rect pixel = cam.pixelRect;
            return new Rect(pixel.x, Screen.height - pixel.yMax, pixel.width, pixel.height);
        }

        void DrawBoostGauge(Rect area)
        {
            if (stamina == null)
            {
                return;
            }

            float s = area.height / AC6MechStaticValues.staminaBarReferenceHeight;
            float w = AC6MechStaticValues.staminaBarWidth * s;
            float h = AC6MechStaticValues.staminaBarHeight * s;
            // A 2-pixel border at reference height, drawn as a larger rectangle behind the
            // background.
            float b = 2f * s;
            float x = area.x + area.width * AC6MechStaticValues.staminaBarAnchorX - w * 0.5f;
            float y = area.y + area.height * AC6MechStaticValues.staminaBarAnchorY - h * 0.5f;
            float fraction = stamina.Fraction;

            Texture2D white = White();
            Color prev = GUI.color;
            GUI.color = AC6MechStaticValues.staminaBarBorderColor;
            GUI.DrawTexture(new Rect(x - b, y - b, w + b * 2f, h + b * 2f), white);
            GUI.color = AC6MechStaticValues.staminaBarBackgroundColor;
            GUI.DrawTexture(new Rect(x, y, w, h), white);
            GUI.color = fraction < AC6MechStaticValues.staminaBarLowThreshold ? AC6MechStaticValues.staminaBarLowColor : AC6MechStaticValues.staminaBarFillColor;
            // The fill width is proportional to Fraction; the low color applies below the
            // threshold.
            GUI.DrawTexture(new Rect(x, y, w * fraction, h), white);
            GUI.color = prev;
        }

        void DrawLockDots(Rect area, Camera cam)
        {
            float size = AC6MechStaticValues.missileLockDotSize * area.height / 2160f;
            Color prev = GUI.color;
            GUI.color = AC6MechStaticValues.missileLockDotColor;
            drawn.Clear();
            int count = 0;
            foreach (List<HurtBox> targets in dotSources.Values)
            {
                foreach (HurtBox target in targets)
                {
                    // Once the cap is reached, every remaining list stops at its first entry.
                    if (count >= AC6MechStaticValues.missileLockMaxDots)
                    {
                        break;
                    }

                    // Dead targets are skipped before Add, so they use up neither the dedupe entry
                    // nor the cap; a target shared by several sources draws once.
                    if (!MissileTargeting.IsAlive(target) || !drawn.Add(target.healthComponent))
                    {
                        continue;
                    }

                    Vector3 s = cam.WorldToScreenPoint(target.transform.position);
                    // Points behind the camera have a non-positive z and are skipped.
                    if (s.z <= 0f)
                    {
                        continue;
                    }

                    // Flips y into GUI space and drops dots that fall outside this player's
                    // viewport.
                    Vector2 screen = new Vector2(s.x, Screen.height - s.y);
                    if (!area.Contains(screen))
                    {
                        continue;
                    }

                    GUI.DrawTexture(new Rect(screen.x - size * 0.5f, screen.y - size * 0.5f, size, size), Dot());
                    count++;
                }
            }

            GUI.color = prev;
        }

        static Texture2D White()
        {
            if (whiteTex == null)
            {
                whiteTex = new Texture2D(1, 1);
                whiteTex.SetPixel(0, 0, Color.white);
                whiteTex.Apply();
            }

            return whiteTex;
        }

        static Texture2D Dot()
        {
            if (dotTex != null)
            {
                return dotTex;
            }

            const int n = 32;
            dotTex = new Texture2D(n, n, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            // Alpha falls from 1 to 0 across the last pixel of radius 16. Example: the pixel
            // centre at (0.5,15.5) lies about 15.51 from the centre, giving an alpha of about
            // 0.49.
            float r = n * 0.5f;
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(r, r));
                    dotTex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(r - d)));
                }
            }

            dotTex.Apply();
            return dotTex;
        }
    }
}
