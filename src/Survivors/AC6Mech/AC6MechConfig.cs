using AC6Mod.Modules;
using BepInEx.Configuration;

namespace AC6Mod.Survivors.AC6Mech
{
    /// <summary>
    /// BepInEx config entries for the mech, each with a Risk of Options control.
    /// </summary>
    public static class AC6MechConfig
    {
        public static ConfigEntry<bool> someConfigBool;
        public static ConfigEntry<float> someConfigFloat;
        public static ConfigEntry<float> someConfigFloatWithCustomRange;

        // debug: translucent red sphere showing the pile bunker melee hit volume.
        public static ConfigEntry<bool> pileBunkerHitboxDebug;
        // debug: translucent red spheres for the TAI-YANG-SHOU blast volumes as they
        // detonate.
        public static ConfigEntry<bool> taiYangHitboxDebug;
        // seconds from the start of the pile bunker animation until its sound plays.
        public static ConfigEntry<float> pileBunkerSoundDelay;

        // volume (0-1) for the custom boost / assault boost / pile bunker sounds.
        public static ConfigEntry<float> soundsVolume;

        // forearm aim-tracking: pitches the forearm up and down toward the reticle, clamped.
        public static ConfigEntry<bool> forearmAimEnabled;
        public static ConfigEntry<float> forearmMaxDegrees;   // +/- clamp, degrees
        public static ConfigEntry<float> forearmSmooth;       // higher = snappier
        // pitch axis in the forearm bone's own local space -
        // if the forearm bends the wrong direction / sideways, change these
        public static ConfigEntry<float> forearmAxisX;
        public static ConfigEntry<float> forearmAxisY;
        public static ConfigEntry<float> forearmAxisZ;

        public static void Init()
        {
            // All entries share one section, so each key must be unique within it.
            string section = "AC6Mech";

            forearmAimEnabled = Config.BindAndOptions(section, "Forearm Aim Tracking", true,
                "Pitch the forearm up/down to follow the reticle");

            // Clamped to 0-45 degrees, default 15 either way.
            forearmMaxDegrees = Config.BindAndOptions(section, "Forearm Aim Max Degrees", 15f, 0f, 45f,
                "Max up/down pitch (degrees) of the forearm aim tracking");

            forearmSmooth = Config.BindAndOptions(section, "Forearm Aim Smoothing", 12f, 0f, 30f,
                "How snappy the forearm follows the reticle (higher = snappier)");

            // The three components form one bone-local axis, each in -1 to 1; the default (1, 0,
            // 0) pitches about the bone's X.
            forearmAxisX = Config.BindAndOptions(section, "Forearm Pitch Axis X", 1.0f, -1f, 1f,
                "Bone-local pitch axis X - tune if the forearm bends the wrong way / sideways");
            forearmAxisY = Config.BindAndOptions(section, "Forearm Pitch Axis Y", 0.0f, -1f, 1f,
                "Bone-local pitch axis Y");
            forearmAxisZ = Config.BindAndOptions(section, "Forearm Pitch Axis Z", 0.0f, -1f, 1f,
                "Bone-local pitch axis Z");

            pileBunkerSoundDelay = Config.BindAndOptions(section, "Pile Bunker Sound Delay", 0.41f, 0f, 2f,
                "Seconds from the start of the pile bunker animation until its sound plays");

            // 0 mutes these sounds and 1, the default, plays them at full volume.
            soundsVolume = Config.BindAndOptions(section, "AC6 Custom Sound Volume", 1f, 0f, 1f,
                "Volume of the mech's custom boost / assault-boost / pile-bunker sounds");

            pileBunkerHitboxDebug = Config.BindAndOptions(section, "Show Pile Bunker Hitbox", false,
                "Debug: spawn a translucent red sphere showing the pile bunker melee hit volume when the thrust fires");

            // Defaults to on, unlike the pile bunker hitbox.
            taiYangHitboxDebug = Config.BindAndOptions(section, "Show Tai-Yang Hitboxes", true,
                "Debug: spawn a translucent red sphere showing each TAI-YANG-SHOU blast's hit volume as it detonates");

            someConfigBool = Config.BindAndOptions(section, "someConfigBool", true, "this creates a bool config, and a checkbox option in risk of options");
            someConfigFloat = Config.BindAndOptions(section, "someConfigfloat", 5f);
            someConfigFloatWithCustomRange = Config.BindAndOptions(section, "someConfigfloat2", 5f, 0f, 50f,
                "if a custom range is not passed in, a float will default to a slider with range 0-20. risk of options only has sliders");
        }
    }
}
