using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace AC6Mod.Mech {
    /// <summary>Keeps the two extra weapon bays (Primary 2 and Secondary 2) honest on the loadout
    /// panel. A bay whose saved pick equals its main bay's pick is reset to its first variant in
    /// the profile. The button for the main bay's skill is greyed out and made non-interactable.
    /// The utility pick decides whether the extra bay rows and the Special row are shown. START is
    /// greyed out for arrangements the rules reject. Navigation between the remaining interactable
    /// buttons is rebuilt on every apply.
    /// Rows are found on the live panel BY TITLE TOKEN, not by position. Every apply runs once
    /// right away and once more on the next frame (the settlement pass), after vanilla has
    /// finished building the panel.</summary>
    [RequireComponent(typeof(MPEventSystemLocator))]
    public class WeaponBayLoadoutUI : MonoBehaviour {
        /// <summary>How vanilla titles the Special row on the loadout panel. The rows keep their
        /// title under SlotLabel and their buttons under ButtonContainer.</summary>
        private const string SpecialRowToken = "LOADOUT_SKILL_SPECIAL";
        private const string RowLabelChild = "SlotLabel";
        private const string RowButtonsChild = "ButtonContainer";
        /// <summary>
        /// -1 means no settlement pass is pending; otherwise the frame on which LateUpdate should
        /// run it.
        /// </summary>
        private int settledPassFrame = -1;
        // warn once per distinct failure: an arrangement change would otherwise spam the log
        private static readonly HashSet<string> warned = new HashSet<string>();
        private LoadoutPanelController panel;
        private MPEventSystemLocator eventSystemLocator;
        /// <summary>
        /// Reentrancy guard: the repair's SetLoadout raises onLoadoutChangedGlobal, which would
        /// call Apply again inside Apply.
        /// </summary>
        private bool applying;
        private bool errorLogged;
        private bool settledPass;
        /// <summary>
        /// The button this component greyed out, kept so only that one is handed back when blocking
        /// ends or the component is destroyed.
        /// </summary>
        private MPButton blockedReadyButton;
        private ColorBlock readyButtonColors; // its colours before the grey-out

        private static void WarnOnce(string message) {
            if (warned.Add(message)) Log.Warning("[AC6] weapon bay loadout UI: " + message);
        }

        /// <summary>A missing row/button is only worth reporting once the game's own build has
        /// settled, not on the frame it's constructing the panel. During the settlement pass a
        /// lookup that still fails is worth one warning per distinct shape.</summary>
        private void WarnLookupOnce(string what) {
            if (settledPass) WarnOnce(what + " not found in RoR2's loadout panel; that rule is skipped.");
        }

        /// <summary>Attaches (or reuses) the component on the panel and applies it right away,
        /// then once more on the next frame's LateUpdate (the settlement pass).</summary>
        public static void Attach(LoadoutPanelController panel) {
            // Reused when already present, so repeated Attach calls on one panel never stack
            // components or subscriptions.
            var ui = panel.GetComponent<WeaponBayLoadoutUI>();
            if (ui == null) ui = panel.gameObject.AddComponent<WeaponBayLoadoutUI>();
            ui.panel = panel;
            ui.ApplyNowAndSettled();
        }

        private void Awake() => eventSystemLocator = GetComponent<MPEventSystemLocator>();

        /// <summary>
        /// Subscribed per enable and removed on disable, so a hidden or destroyed panel receives no
        /// loadout events.
        /// </summary>
        private void OnEnable() => UserProfile.onLoadoutChangedGlobal += OnLoadoutChanged;
        private void OnDisable() => UserProfile.onLoadoutChangedGlobal -= OnLoadoutChanged;

        /// <summary>Every loadout change of the local profile re-runs the rules. A reentrancy
        /// guard in Apply keeps the repair's own SetLoadout from looping.</summary>
        private void OnLoadoutChanged(UserProfile profile) {
            // Other local players' profiles also raise the global event; only this panel's own
            // profile re-runs the rules.
            if (profile == null || profile != LocalProfile) return;
            ApplyNowAndSettled();
        }

        /// <summary>Apply on this frame; the settlement pass lands on the next one.</summary>
        private void ApplyNowAndSettled() {
            Apply();
            // Re-arming on every change moves the settlement pass to the next frame; several
            // changes in one frame still give one pass.
            settledPassFrame = Time.frameCount + 1;
        }

        private void LateUpdate() {
            if (settledPassFrame < 0 || Time.frameCount < settledPassFrame) return;
            // Cleared before Apply so an exception in Apply can't make the pass repeat every
            // frame.
            settledPassFrame = -1;
            settledPass = true;
            try {
                Apply();
            } finally {
                settledPass = false;
            }
        }

        /// <summary>Sampled on every apply, never cached.</summary>
        private RoR2.LocalUser LocalUser =>
            eventSystemLocator != null && eventSystemLocator.eventSystem != null ?
                eventSystemLocator.eventSystem.localUser :
                null;

        private UserProfile LocalProfile => LocalUser?.userProfile;

        private void Apply() {
            // Also returns when Attach has not yet set the panel.
            if (applying || panel == null) return;
            applying = true;
            var blocked = false;
            try {
                blocked = ApplyRules();
            } catch (System.Exception e) {
                // cosmetic: never break the screen; but say once that the game's own layout
                // shifted instead of failing silently
                if (!errorLogged) Log.Warning("[AC6] weapon bay loadout UI failed (rows left as the game built them): " + e);
                errorLogged = true;
            } finally {
                applying = false;
            }
            // the grey-out lives on the character select's ready button; kept outside the
            // loadout try so neither failure masks the other
            try { SetStartBlocked(blocked); }
            catch (System.Exception e) { WarnOnce("couldn't update the start button: " + e.Message); }
        }

        /// <summary>Gives the ready button back when this component goes away.</summary>
        private void OnDestroy() {
            if (blockedReadyButton != null) { blockedReadyButton.interactable = true; blockedReadyButton.colors = readyButtonColors; }
        }

        /// <summary>Greys out START with the weapon bay blocked colour as the disabled colour and
        /// makes it non-interactable; when no longer blocked, the button that was greyed gets its
        /// colours back and is made interactable again.</summary>
        private void SetStartBlocked(bool blocked) {
            if (!blocked) {
                if (blockedReadyButton != null) { blockedReadyButton.interactable = true; blockedReadyButton.colors = readyButtonColors; }
                blockedReadyButton = null;
                return;
            }
            // The panel normally sits under the character select; the scene-wide search covers a
            // panel parented elsewhere.
            var controller = GetComponentInParent<CharacterSelectController>();
            if (controller == null) controller = FindObjectOfType<CharacterSelectController>();
            var button = controller != null ? controller.readyButton : null;
            if (button == null) {
                WarnLookupOnce("the character select ready button");
                return;
            }
            if (blockedReadyButton != button) readyButtonColors = button.colors;
            var colors = button.colors;
            colors.disabledColor = AC6MechStaticValues.weaponBayLoadoutBlockedColor;
            button.colors = colors;
            // Left blocked until an apply returns false or this component is destroyed.
            button.interactable = false;
            blockedReadyButton = button;
        }

        /// <returns>Whether START should be greyed out for the resolved weapon bay mode.</returns>
        private bool ApplyRules() {
            var profile = LocalProfile;
            var user = LocalUser?.currentNetworkUser;
            var bodyIndex = user ? user.bodyIndexPreference : BodyIndex.None;
            // Any body other than the mech leaves every row as vanilla built it and START
            // unblocked.
            if (profile == null || bodyIndex == BodyIndex.None || bodyIndex != BodyCatalog.FindBodyIndex(MechSetup.BodyName)) return false;

            var body = BodyCatalog.GetBodyPrefabBodyComponent(bodyIndex);
            var locator = body ? body.GetComponent<SkillLocator>() : null;
            if (locator == null) return false;

            // generic skills of the body prefab, positionally paired with the loadout's skill slots
            var skills = body.GetComponents<GenericSkill>().ToList();
            var primary2 = skills.FirstOrDefault(g => g.skillName == AC6MechWeaponBaySkills.Primary2SkillName);
            var secondary2 = skills.FirstOrDefault(g => g.skillName == AC6MechWeaponBaySkills.Secondary2SkillName);
            // Without both extra bays there is nothing to pair or hide.
            if (primary2 == null || secondary2 == null) return false;

            var loadout = new Loadout(); // filled from the profile below
            // A skill's loadout slot is its position among the body's GenericSkills; a skill not
            // on the body, or a saved variant past the family's end, yields null.
            SkillDef Pick(GenericSkill gs) {
                var index = skills.IndexOf(gs);
                if (index < 0) return null;
                var variant = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, index);
                return variant < gs.skillFamily.variants.Length ? gs.skillFamily.variants[variant].skillDef : null;
            }

            // Filled before the first Pick; Pick reads this same loadout, so it sees the repairs
            // made below.
            profile.CopyLoadout(loadout);
            var primary = Pick(locator.primary);
            var secondary = Pick(locator.secondary);
            // a second bay holding its main bay's own skill is reset to its first variant
            var repaired = false;
            if (primary != null && Pick(primary2) == primary) {
                // Writing the profile raises the loadout-changed event; the applying guard
                // swallows that nested call.
                loadout.bodyLoadoutManager.SetSkillVariant(bodyIndex, skills.IndexOf(primary2), 0u);
                repaired = true;
            }
            if (secondary != null && Pick(secondary2) == secondary) {
                loadout.bodyLoadoutManager.SetSkillVariant(bodyIndex, skills.IndexOf(secondary2), 0u);
                repaired = true;
            }
            if (repaired) profile.SetLoadout(loadout);

            // Resolved after the repair, so the rules see the corrected extra-bay picks.
            var mode = WeaponBayRules.Resolve(Pick(locator.utility), primary, secondary, Pick(primary2), Pick(secondary2));
            // the rows themselves: found by title token on the LIVE panel
            var primary2Row = FindRow(primary2.loadoutTitleToken);
            var secondary2Row = FindRow(secondary2.loadoutTitleToken);
            var specialRow = FindRow(SpecialRowToken);
            if (primary2Row == null) WarnLookupOnce("the Primary 2 row (SlotLabel token " + primary2.loadoutTitleToken + ")");
            if (secondary2Row == null) WarnLookupOnce("the Secondary 2 row (SlotLabel token " + secondary2.loadoutTitleToken + ")");
            if (specialRow == null) WarnLookupOnce("the Special row (SlotLabel token " + SpecialRowToken + ")");

            SetRowActive(primary2Row, mode.utility);
            SetRowActive(secondary2Row, mode.utility);
            // The Special row is hidden only when the mode is Both.
            SetRowActive(specialRow, !mode.Both);

            BlackOut(primary2Row, primary2.skillFamily, primary);
            BlackOut(secondary2Row, secondary2.skillFamily, secondary);
            // Rebuilt after the rows are shown or hidden and the buttons greyed, because it reads
            // activeSelf and interactable.
            RelinkNavigation();
            // START is blocked only while the extra bays are in use and the arrangement is not
            // Active.
            return mode.utility && !mode.Active;
        }

        /// <summary>Finds one of the panel's instantiated rows by its live title, on the LIVE
        /// panel each apply — never a stale reference.</summary>
        private Transform FindRow(string titleToken) {
            if (string.IsNullOrEmpty(titleToken)) return null;
            // Scanned from the last child; when two rows carry the same title token, the later one
            // wins.
            for (var i = panel.transform.childCount - 1; i >= 0; i--) {
                var row = panel.transform.GetChild(i);
                var labelTransform = row.Find(RowLabelChild);
                var label = labelTransform ? labelTransform.GetComponent<LanguageTextMeshController>() : null;
                if (label != null && label.token == titleToken) return row;
            }
            return null;
        }

        /// <summary>Changed-only: the active state is written only when it differs.</summary>
        private static void SetRowActive(Transform row, bool active) {
            // Skipping redundant SetActive avoids re-running OnEnable/OnDisable on the row's
            // children every apply.
            if (row != null && row.gameObject.activeSelf != active) row.gameObject.SetActive(active);
        }

        /// <summary>The row's buttons: every child of its button container that carries an
        /// HGButton.</summary>
        private static List<HGButton> Buttons(Transform row) {
            var container = row != null ? row.Find(RowButtonsChild) : null;
            var result = new List<HGButton>();
            if (container != null) {
                foreach (Transform child in container) {
                    var hg = child.GetComponent<HGButton>();
                    if (hg != null) result.Add(hg);
                }
            }
            return result;
        }

        /// <summary>Buttons follow the family's variant order. The button of the skill already
        /// taken by the main bay is tinted with the blocked colour and made non-interactable;
        /// every other button is interactable.</summary>
        private void BlackOut(Transform row, SkillFamily family, SkillDef taken) {
            if (row != null && row.Find(RowButtonsChild) == null) WarnLookupOnce("'ButtonContainer' in a weapon bay row");
            var buttons = Buttons(row);
            // Buttons beyond the family's variant count, or variants without a button, are left
            // alone.
            for (var i = 0; i < buttons.Count && i < family.variants.Length; i++) {
                var blocked = taken != null && family.variants[i].skillDef == taken;
                var button = buttons[i];
                if (blocked) {
                    var colors = button.colors;
                    colors.disabledColor = AC6MechStaticValues.weaponBayLoadoutBlockedColor;
                    button.colors = colors;
                }
                // Written for every paired button, so a button blocked by an earlier pick becomes
                // selectable again.
                button.interactable = !blocked;
            }
        }

        /// <summary>Rewrites the rows' navigation graph on every arrangement. Within a row the
        /// interactable buttons form a ring, left and right wrapping around; up and down go to
        /// the cell in the same column of the neighbouring row, or its last cell when that row
        /// is shorter.</summary>
        private void RelinkNavigation() {
            // all the panel's active rows, in instantiation order; buttons that aren't
            // interactable are dropped, so keyboard navigation can't land on them, and a row
            // with none left contributes nothing
            var rows = new List<List<HGButton>>();
            foreach (Transform child in panel.transform) {
                // A hidden row is skipped, so up/down jumps straight past it.
                if (!child.gameObject.activeSelf) continue; // a hidden row is not on the screen
                var group = Buttons(child).Where(b => b.interactable).ToList();
                if (group.Count > 0) rows.Add(group);
            }
            for (var r = 0; r < rows.Count; r++) {
                for (var i = 0; i < rows[r].Count; i++) {
                    var n = rows[r].Count;
                    var nav = rows[r][i].navigation;
                    nav.mode = Navigation.Mode.Explicit;
                    // single-button rows get no left/right link instead of wrapping onto themselves
                    nav.selectOnLeft = n > 1 ? rows[r][(i + n - 1) % n] : null;
                    nav.selectOnRight = n > 1 ? rows[r][(i + 1) % n] : null;
                    // Column clamped to the shorter row: from column 3 onto a 2-button row lands
                    // on its index 1.
                    nav.selectOnUp = r > 0 ? rows[r - 1][Mathf.Min(i, rows[r - 1].Count - 1)] : null;
                    nav.selectOnDown = r < rows.Count - 1 ? rows[r + 1][Mathf.Min(i, rows[r + 1].Count - 1)] : null;
                    rows[r][i].navigation = nav;
                }
            }
        }
    }
}
