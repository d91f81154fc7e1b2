// Stand-in for UnityEngine (not the real library): immediate-mode GUI that records what it draws as text lines.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    // What OnGUI drew this frame, one line per call (cleared by HostFrame.Tick before OnGUI runs).
    public static class HostGui
    {
        public static readonly List<string> Drawn = new List<string>();

        public static void Record(string line) => Drawn.Add(line);

        internal static string R(Rect r) =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#}x{3:0.#})", r.x, r.y, r.width, r.height);
        internal static string N(Object o) => o ? (o.name.Length > 0 ? o.name : o.GetType().Name) : "null";
        internal static string C(Color c) =>
            string.Format(CultureInfo.InvariantCulture, "rgba({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", c.r, c.g, c.b, c.a);
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type { get; set; } = EventType.Repaint;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public int fontSize;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            fontSize = other.fontSize;
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        internal static void HostBeginFrame()
        {
            HostGui.Drawn.Clear();
            color = Color.white;
            Event.current = new Event { type = EventType.Repaint };
        }

        /// <summary>
        /// Draws nothing, unlike Unity: it only appends a line with the rect, object name and
        /// GUI.color to HostGui.Drawn.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) =>
            HostGui.Record($"texture {HostGui.R(position)} {HostGui.N(image)} {HostGui.C(color)}");

        /// <summary>
        /// Also draws no text, unlike Unity; only a line is recorded, with size 0 for a null style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) =>
            HostGui.Record($"label {HostGui.R(position)} \"{text}\" size {style?.fontSize ?? 0} {HostGui.C(color)}");
    }
}
