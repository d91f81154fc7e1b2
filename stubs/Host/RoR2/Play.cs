// Stand-in for the game's RoR2 play (not the real library): the run, and the host's side of the start's play commands (lobby, click, run, enemy, input, aim).
using System;
using System.Linq;
using RoR2.Networking;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RoR2
{
    /// <summary>
    /// In the game Run is a NetworkBehaviour; in this stub it is a plain MonoBehaviour with no
    /// networked state.
    /// </summary>
    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        public string difficulty;

        /// <summary>
        /// In this stub the selected difficulty is looked up from the difficulty name that StartRun
        /// copies in; the game keeps it as a synced index on the run.
        /// </summary>
        public DifficultyIndex selectedDifficulty => DifficultyCatalog.FindDifficulty(difficulty);

        internal void HostGameOver(RunReport report)
        {
            onClientGameOverGlobal?.Invoke(this, report);
        }

        private void Awake()
        {
            // This stub sets the instance on Awake and never clears it; the game sets Run.instance
            // when the run is enabled and clears it when the run is disabled.
            instance = this;
        }
    }

    public static partial class HostPlay
    {
        private static LocalUser user;
        private static GameObject characterSelect;
        private static string difficulty = "Rainstorm";

        // The local user's network user: the server is started through the network manager with its player
        // prefab, and the user joins it. A new profile has picked the last survivor listed (a mod's come after
        // the game's own).
        private static NetworkUser User()
        {
            if (user != null) return user.currentNetworkUser;
            GameObject playerPrefab = HostFrame.NewAsset("NetworkUser");
            playerPrefab.AddComponent<NetworkUser>();
            playerPrefab.AddComponent<NetworkLoadout>();
            NetworkManagerSystem manager = new GameObject("NetworkManager").AddComponent<NetworkManagerSystem>();
            manager.Init(new NetworkManagerConfiguration { playerPrefab = playerPrefab });
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.StartHost();
            user = LocalUserManager.AddUser(null);
            GameObject player = UnityEngine.Object.Instantiate(manager.playerPrefab);
            UnityEngine.Object.DontDestroyOnLoad(player);
            NetworkUser networkUser = player.GetComponent<NetworkUser>();
            networkUser.localUser = user;
            user.currentNetworkUser = networkUser;
            networkUser.bodyIndexPreference = BodyCatalog.FindBodyIndex(SurvivorCatalog.allSurvivorDefs.Last().bodyPrefab.name);
            NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, player, 0);
            return networkUser;
        }

        // The character select: the chosen survivor's loadout panel, the difficulty buttons and the ready button.
        public static void Lobby()
        {
            NetworkUser networkUser = User();
            if (!characterSelect)
            {
                characterSelect = new GameObject("CharacterSelect", typeof(RectTransform));
                MPEventSystem events = characterSelect.AddComponent<MPEventSystem>();
                events.localUser = user;
                CharacterSelectController controller = characterSelect.AddComponent<CharacterSelectController>();
                controller.readyButton = AddButton(characterSelect.transform, "Ready", StartRun);
                Transform difficulties = new GameObject("Difficulty", typeof(RectTransform)).transform;
                difficulties.SetParent(characterSelect.transform, false);
                foreach (string name in new[] { "Drizzle", "Rainstorm", "Monsoon" }) AddButton(difficulties, name, () => difficulty = name);
                Transform survivors = new GameObject("Survivor", typeof(RectTransform)).transform;
                survivors.SetParent(characterSelect.transform, false);
                foreach (SurvivorDef survivor in SurvivorCatalog.allSurvivorDefs)
                    AddButton(survivors, survivor.cachedName, () => networkUser.bodyIndexPreference = BodyCatalog.FindBodyIndex(survivor.bodyPrefab.name));
                GameObject panelObject = new GameObject("LoadoutPanel", typeof(RectTransform));
                panelObject.transform.SetParent(characterSelect.transform, false);
                panelObject.AddComponent<MPEventSystemLocator>().eventSystem = events;
                panelObject.AddComponent<LoadoutPanelController>().SetDisplayData(networkUser.bodyIndexPreference);
                HostSelect.Build(characterSelect, events, networkUser);
            }
            CharacterBody body = BodyCatalog.GetBodyPrefabBodyComponent(networkUser.bodyIndexPreference);
            HostLog.Game("character select: " + Language.GetString(body.baseNameToken) + ", " + difficulty);
            PrintPanel();
        }

        private static MPButton AddButton(Transform parent, string name, Action onClick)
        {
            GameObject buttonObject = new GameObject(name, typeof(RectTransform));
            buttonObject.transform.SetParent(parent, false);
            HGButton button = buttonObject.AddComponent<HGButton>();
            button.onClick.AddListener(() => onClick());
            return button;
        }

        private static void PrintPanel()
        {
            foreach (string line in characterSelect.GetComponentInChildren<LoadoutPanelController>().HostLines()) HostLog.Game(line);
        }

        // Clicks the first button named like the text, or the one named like its end in the row named like its
        // start ("Secondary 2 none"), case aside.
        public static void Click(string text)
        {
            string t = text.Trim().ToLowerInvariant();
            Button button = characterSelect ? characterSelect.GetComponentsInChildren<Button>().FirstOrDefault(b =>
            {
                if (!b.IsActive()) return false;
                string row = b.transform.parent && b.transform.parent.parent ? b.transform.parent.parent.name.ToLowerInvariant() + " " : "";
                string name = b.name.ToLowerInvariant();
                return name.Contains(t) || t.StartsWith(row) && row.Length > 0 && name.Contains(t.Substring(row.Length));
            }) : null;
            if (button == null || !button.IsInteractable())
            {
                HostLog.Game(button == null ? "no button to click: " + text : button.name + " is greyed out");
                return;
            }
            HostLog.Game("clicked " + button.name);
            button.OnPointerClick(new PointerEventData());
            if (characterSelect && !Run.instance) PrintPanel();
        }

        // A run on the first stage, a scene load (the lobby's and any earlier run's objects go): the player's
        // master takes the profile's loadout and spawns the body.
        public static void StartRun()
        {
            NetworkUser networkUser = User();
            HostFrame.LoadScene();
            Run run = new GameObject("Run").AddComponent<Run>();
            run.difficulty = difficulty;
            SceneDef scene = ScriptableObject.CreateInstance<SceneDef>();
            scene.name = scene.cachedName = "golemplains";
            new GameObject("Stage").AddComponent<Stage>().sceneDef = scene;
            HostSelect.End();
            networkUser.PullLoadoutFromProfile();
            GameObject masterObject = new GameObject("PlayerMaster");
            CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = BodyCatalog.GetBodyPrefab(networkUser.bodyIndexPreference);
            networkUser.networkLoadout.CopyLoadout(master.loadout);
            masterObject.AddComponent<PlayerCharacterMasterController>().networkUser = networkUser;
            networkUser.master = master;
            CharacterBody body = master.SpawnBody(Vector3.zero, Quaternion.identity);
            HostSelect.Hud(body);
            HostCamera.Rig(user, body);
            HostLog.Game("run started (" + run.difficulty + ") on " + scene.cachedName + ": " + body.name + " as the player, level " + body.level
                + ", health " + body.maxHealth + ", damage " + body.damage + ", armor " + body.armor + ", with "
                + string.Join(", ", body.GetComponents<GenericSkill>().Select(s => s.skillName + " " + Language.GetString(s.skillDef ? s.skillDef.skillNameToken : "-"))));
        }

        private static CharacterBody PlayerBody()
        {
            return user != null ? user.cachedBody : null;
        }

        // A monster of the game's own, standing the distance away along the player's aim.
        public static void Enemy(float distance)
        {
            CharacterBody player = PlayerBody();
            Vector3 forward = player.inputBank.aimDirection;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0f ? forward.normalized : Vector3.forward;
            CharacterMaster prefab = MasterCatalog.allMasters.First(m => m.name == "CommandoMonsterMaster");
            CharacterMaster master = UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<CharacterMaster>();
            CharacterBody body = master.SpawnBody(player.transform.position + forward * distance, Quaternion.LookRotation(-forward));
            HostLog.Game("enemy " + body.name + " at " + body.transform.position + " (" + body.healthComponent.health.ToString("0.##") + " health)");
        }

        // A key on the keyboard, or an input action of the local user's input player (its axis full on, or full
        // back with a leading "-": "-AimHorizontalStick").
        public static void Press(string input, bool down)
        {
            if (Enum.TryParse(input, true, out KeyCode key))
            {
                Input.HostSetKey(key, down);
                return;
            }
            User();
            int id = ActionId(input.TrimStart('-'));
            user.inputPlayer.SetButton(id, down);
            user.inputPlayer.SetAxis(id, down ? (input.StartsWith("-") ? -1f : 1f) : 0f);
        }

        internal static int ActionId(string name)
        {
            Rewired.InputAction action = Rewired.ReInput.mapping.GetAction(name);
            if (action != null) return action.id;
            action = new Rewired.InputAction { id = 100 + Rewired.ReInput.mapping.actions.Count, name = name };
            Rewired.ReInput.mapping.actions.Add(action);
            return action.id;
        }

        // The crosshair put on a point of the world.
        public static void Aim(Vector3 point)
        {
            PlayerBody().master.playerCharacterMasterController.aimPoint = point;
        }

        // The move keys held toward a direction of the world (0 0 lets go).
        public static void Move(float x, float z)
        {
            Vector3 move = new Vector3(x, 0f, z);
            PlayerBody().master.playerCharacterMasterController.moveInput = move.sqrMagnitude > 1f ? move.normalized : move;
        }
    }
}
