// Stand-in for the game's executable and the mod loader (not the real ones): loads the plug-in, finishes the
// game's load, then reads typed commands.
using System;
using System.IO;

namespace Game
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string plugin = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "AC6Mod.dll");
            GameHost.Start(plugin);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                // A command typed out of order (say `enemy` before `run`) is reported, and the game goes on.
                try { GameHost.Command(line); }
                catch (Exception e) { Console.Out.WriteLine("[Error] " + line.Trim() + ": " + e.Message); }
            }
            return 0;
        }
    }
}
