// Stand-in for Rewired (not the real library): named input actions and a player's button/axis state per action id.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class InputAction
    {
        public int id;
        public string name;
    }

    public class ReInputMapping
    {
        // The game's configured actions: the UI ones from the start (the ids the plug-in falls back to), others
        // as the host first names them.
        public readonly List<InputAction> actions = new List<InputAction>
        {
            new InputAction { id = 13, name = "UIVertical" }, new InputAction { id = 14, name = "UISubmit" },
            new InputAction { id = 15, name = "UICancel" }, new InputAction { id = 16, name = "AimHorizontalStick" },
            new InputAction { id = 17, name = "AimVerticalStick" }, new InputAction { id = 20, name = "UILMB" },
        };

        public InputAction GetAction(string name)
        {
            return actions.Find(a => a.name == name);
        }
    }

    public static class ReInput
    {
        public static readonly ReInputMapping mapping = new ReInputMapping();
    }

    // Buttons and axes by action id; the host sets them (SetButton/SetAxis) from typed input.
    public class Player
    {
        private readonly Dictionary<int, bool> buttons = new Dictionary<int, bool>();
        private readonly Dictionary<int, int> downFrame = new Dictionary<int, int>();
        private readonly Dictionary<int, float> axes = new Dictionary<int, float>();

        public void SetButton(int actionId, bool down)
        {
            if (down && !GetButton(actionId)) downFrame[actionId] = Time.frameCount;
            buttons[actionId] = down;
        }

        public void SetAxis(int actionId, float value)
        {
            axes[actionId] = value;
        }

        public bool GetButton(int actionId)
        {
            return buttons.TryGetValue(actionId, out bool down) && down;
        }

        // True on the frame the button went down.
        public bool GetButtonDown(int actionId)
        {
            return GetButton(actionId) && downFrame.TryGetValue(actionId, out int frame) && frame == Time.frameCount;
        }

        public float GetAxis(int actionId)
        {
            return axes.TryGetValue(actionId, out float value) ? value : 0f;
        }
    }
}
