// Stand-in for the mod loader's and the game's part of the start (not the real ones).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;

namespace Game
{
    public static class GameHost
    {
        // The loader: finds the [BepInPlugin] class, checks its hard dependencies against the GUIDs the
        // loaded libraries declare, and creates it on a GameObject (AddComponent runs Awake). Then the game's
        // load finishes.
        public static void Start(string pluginPath)
        {
            Assembly assembly = Assembly.LoadFrom(Path(pluginPath));
            foreach (Type type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            {
                BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
                string missing = string.Join(", ", type.GetCustomAttributes<BepInDependency>()
                    .Where(d => d.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency) && !LoadedGuids().Contains(d.DependencyGUID))
                    .Select(d => d.DependencyGUID));
                if (missing.Length > 0)
                {
                    System.Console.Out.WriteLine($"[Error  :   BepInEx] Could not load [{meta.Name} {meta.Version}]: missing dependencies {missing}");
                    continue;
                }
                System.Console.Out.WriteLine($"[Info   :   BepInEx] Loading [{meta.Name} {meta.Version}]");
                GameObject holder = new GameObject(meta.GUID);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                holder.AddComponent(type);
            }
            RoR2Application.HostLoad();
            HostFrame.RunDestroys();
        }

        private static string Path(string p) => System.IO.Path.GetFullPath(p);

        // The GUIDs of the libraries in the host (the PluginGUID constants of the R2API stand-in).
        private static string[] LoadedGuids()
        {
            return typeof(BepInPlugin).Assembly.GetTypes()
                .Select(t => t.GetField("PluginGUID", BindingFlags.Public | BindingFlags.Static))
                .Where(f => f != null && f.IsLiteral)
                .Select(f => (string)f.GetValue(null)).ToArray();
        }

        // One typed line: a host command, or a line for the game's console.
        public static void Command(string line)
        {
            string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            switch (parts[0])
            {
                case "tick":
                    HostFrame.Tick(parts.Length > 1 ? int.Parse(parts[1]) : 1);
                    break;
                case "lobby":
                    HostPlay.Lobby();
                    break;
                // click alone is a mouse click where the mouse is (the UI's left-button action for a frame).
                case "click" when parts.Length == 1:
                    HostPlay.Press("UILMB", true);
                    HostFrame.Tick();
                    HostPlay.Press("UILMB", false);
                    break;
                case "click":
                    HostPlay.Click(string.Join(" ", parts.Skip(1)));
                    break;
                // mouse <x> <y> [scroll]: the pointer to that screen pixel (from the bottom left), the wheel turned
                // that much over the next frame.
                case "mouse":
                    float[] m = parts.Skip(1).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    Input.mousePosition = new Vector3(m[0], m[1], 0f);
                    Input.mouseScrollDelta = new Vector2(0f, m.Length > 2 ? m[2] : 0f);
                    break;
                // What is on the screen: the lobby's layer and display, the camera, the UI, and what OnGUI drew last frame.
                case "screen":
                    foreach (string l in HostSelect.ScreenLines().Concat(HostCamera.ScreenLines()).Concat(UnityEngine.UI.HostUi.Lines()).Concat(HostGui.Drawn)) HostLog.Game("screen: " + l);
                    break;
                case "run":
                    HostPlay.StartRun();
                    break;
                case "enemy":
                    HostPlay.Enemy(float.Parse(parts[1], CultureInfo.InvariantCulture));
                    break;
                // press <input> holds it; with a frame count it is released after that many frames.
                case "press":
                    HostPlay.Press(parts[1], true);
                    if (parts.Length < 3) break;
                    HostFrame.Tick(int.Parse(parts[2]));
                    HostPlay.Press(parts[1], false);
                    break;
                case "ai":
                    HostPlay.Ai(parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 40f);
                    break;
                case "stage":
                    HostPlay.Stage(parts[1]);
                    break;
                case "win":
                    HostRunEnd.Win();
                    break;
                case "release":
                    HostPlay.Press(parts[1], false);
                    break;
                case "move":
                    HostPlay.Move(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
                    break;
                case "aim":
                    float[] p = parts.Skip(1).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    HostPlay.Aim(new Vector3(p[0], p[1], p[2]));
                    break;
                default:
                    RoR2.Console.instance.SubmitCmd(null, line.Trim());
                    break;
            }
            HostFrame.RunDestroys();
        }
    }
}
