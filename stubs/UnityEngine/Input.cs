// A stand-in for the Unity engine: Input with keys and buttons the host presses (StandIn.PressKey,
// PressButton), no mouse position or touches, and the on-screen TouchScreenKeyboard with text the
// host supplies (StandIn.SetKeyboardText).
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's numbers: code compares key codes (keyCode < KeyCode.JoystickButton0).
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Y = 121,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        PageUp = 280,
        PageDown = 281,
        JoystickButton0 = 330,
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
    }

    public struct Touch
    {
        public Vector2 deltaPosition
        {
            get { return Vector2.zero; }
        }

        public TouchPhase phase
        {
            get { return TouchPhase.Began; }
        }
    }

    public static class Input
    {
        internal static readonly List<KeyCode> pendingKeys = new List<KeyCode>();
        internal static readonly List<KeyCode> keysDown = new List<KeyCode>();

        internal static readonly List<string> pendingButtons = new List<string>();
        internal static readonly List<string> buttonsDown = new List<string>();

        // Keys and buttons the host pressed since the last frame go down now, and up in the next frame.
        internal static void BeginFrame()
        {
            keysDown.Clear();
            keysDown.AddRange(pendingKeys);
            pendingKeys.Clear();
            buttonsDown.Clear();
            buttonsDown.AddRange(pendingButtons);
            pendingButtons.Clear();
        }

        public static bool GetKey(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return buttonsDown.Contains(buttonName);
        }

        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            return new Touch();
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0,
    }

    public class TouchScreenKeyboard
    {
        internal static TouchScreenKeyboard latest;

        public string text { get; set; }

        public bool active { get; set; }

        public bool done { get; internal set; }

        public static TouchScreenKeyboard Open(string text)
        {
            return Open(text, TouchScreenKeyboardType.Default, true, false, false);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
        {
            latest = new TouchScreenKeyboard { text = text ?? string.Empty, active = true };
            return latest;
        }
    }
}
