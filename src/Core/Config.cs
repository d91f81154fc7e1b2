using BepInEx.Configuration;

namespace AC6Mod.Core
{
    public static class Config
    {
        /// <summary>
        /// A static initializer reads AC6MechPlugin.instance on the first use of Config, so the
        /// plugin instance must exist by then.
        /// </summary>
        public static ConfigFile MyConfig = AC6MechPlugin.instance.Config;

        // restartRequired: the description gets a "(restart required)" note.
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description = "", bool restartRequired = false)
        {
            // Default bounds are 0 to 20.
            return BindAndOptions<T>(section, name, defaultValue, 0f, 20f, description, restartRequired);
        }

        // The explicit-bounds overload; min and max are accepted but not used
        // by the binding itself.
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, float min, float max, string description = "", bool restartRequired = false)
        {
            if (string.IsNullOrEmpty(description))
            {
                // An empty description falls back to the name, so the restart note never stands
                // alone.
                description = name;
            }
            if (restartRequired)
            {
                description += " (restart required)";
            }
            return MyConfig.Bind<T>(section, name, defaultValue, description);
        }
    }
}
