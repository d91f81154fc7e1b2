/*
 * Runs the game launcher as a child process in a throwaway copy of its build folder, so each test
 * starts from fresh files. The constructor copies the launcher's output and then lets a test
 * change the copy. The launcher's output is found by walking up from the test's own bin folder.
 * Play may be called more than once, and each call starts a new process in the same folder, so
 * files written by one call, such as the config, are seen by the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// Starts the game launcher (stubs/Game) as the README does, in a fresh folder of its own, types the given
    /// lines and returns everything it printed.
    /// </summary>
    public sealed class GameRun
    {
        public string Folder { get; }

        public GameRun(Action<string> prepare = null)
        {
            // "N" formats the GUID as 32 hex digits with no hyphens, so every run gets a folder
            // name of its own.
            Folder = Path.Combine(Path.GetTempPath(), "ac6game-" + Guid.NewGuid().ToString("N"));
            Copy(LauncherFolder(), Folder);
            // Runs after the copy, so a test can delete or edit launcher files before the first
            // Play.
            prepare?.Invoke(Folder);
        }

        public string ConfigPath => Path.Combine(Folder, "BepInEx", "config", "com.norlevan.ac6mech.cfg");

        public string Play(params string[] lines)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "Game.dll")
            {
                WorkingDirectory = Folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            using Process process = Process.Start(info);
            // Standard error is read asynchronously before any input is written, so the child
            // can't block on a full error pipe while this side waits on standard output.
            var stderr = process.StandardError.ReadToEndAsync();
            foreach (string line in lines) process.StandardInput.WriteLine(line);
            // The closing "quit" is what makes the game exit, so ReadToEnd below can return;
            // without it the call would wait forever.
            process.StandardInput.WriteLine("quit");
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Error text is appended after all of standard output, so the relative order of the
            // two streams is lost.
            return output + stderr.Result;
        }

        // stubs/Game/bin/<configuration>/net10.0, found from this test's own bin folder.
        private static string LauncherFolder()
        {
            // Trimming the trailing separator makes Name the last folder (the framework) and
            // Parent the configuration, e.g. "Debug" for bin/Debug/net10.0.
            DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = bin.Parent.Name;
            DirectoryInfo root = bin;
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs"))) root = root.Parent;
            return Path.Combine(root.FullName, "stubs", "Game", "bin", configuration, bin.Name);
        }

        private static void Copy(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            // Needed for files at the top level when the source has no subfolders; creating an
            // existing folder does nothing.
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to));
        }
    }
}
