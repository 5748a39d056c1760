// A stand-in for the OUYA SDK: the members ResourcesScript calls. Listener registration is kept but
// nothing is ever sent to the listeners; button and stick states are the ones the host sets through
// OuyaStandIn.
using System.Collections.Generic;

public static class OuyaSDK
{
    public enum OuyaPlayer
    {
        player1 = 1,
    }

    public enum KeyEnum
    {
        NONE,
        BUTTON_O,
        BUTTON_U,
        BUTTON_Y,
        BUTTON_A,
        BUTTON_LB,
        BUTTON_LT,
        BUTTON_RB,
        BUTTON_RT,
        BUTTON_L3,
        BUTTON_R3,
        BUTTON_DPAD_UP,
        BUTTON_DPAD_DOWN,
        BUTTON_DPAD_LEFT,
        BUTTON_DPAD_RIGHT,
        BUTTON_DPAD_CENTER,
    }

    public enum InputAction
    {
    }

    public interface IMenuAppearingListener
    {
        void OuyaMenuAppearing();
    }

    public interface IPauseListener
    {
        void OuyaOnPause();
    }

    public interface IResumeListener
    {
        void OuyaOnResume();
    }

    static readonly List<object> listeners = new List<object>();

    public static void registerMenuAppearingListener(IMenuAppearingListener listener) { listeners.Add(listener); }
    public static void unregisterMenuAppearingListener(IMenuAppearingListener listener) { listeners.Remove(listener); }
    public static void registerPauseListener(IPauseListener listener) { listeners.Add(listener); }
    public static void unregisterPauseListener(IPauseListener listener) { listeners.Remove(listener); }
    public static void registerResumeListener(IResumeListener listener) { listeners.Add(listener); }
    public static void unregisterResumeListener(IResumeListener listener) { listeners.Remove(listener); }
}

public static class OuyaInputManager
{
    public static class OuyaButtonEvent
    {
        public delegate void ButtonEventHandler(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button, OuyaSDK.InputAction buttonState);

        static ButtonEventHandler handlers;

        public static void addButtonEventListener(ButtonEventHandler handler) { handlers += handler; }
        public static void removeButtonEventListener(ButtonEventHandler handler) { handlers -= handler; }
    }

    // The states are the host's: nothing to reset.
    public static void initKeyStates()
    {
    }

    /// <summary>Only shown in a debug overlay.</summary>
    public static string GetControllerType(OuyaSDK.OuyaPlayer player)
    {
        return "ouya";
    }
}

public static class OuyaExampleCommon
{
    public static void UpdateJoysticks()
    {
    }

    public static bool GetButton(OuyaSDK.OuyaPlayer player, OuyaSDK.KeyEnum button)
    {
        return OuyaStandIn.buttons.Contains(button);
    }

    /// <summary>"LX", "LY", "RX" or "RY", from -1 to 1.</summary>
    public static float GetAxis(string mapping, OuyaSDK.OuyaPlayer player)
    {
        float value;
        return OuyaStandIn.axes.TryGetValue(mapping, out value) ? value : 0f;
    }
}

/// <summary>
/// The host's way into the OUYA stand-in: player 1's buttons and sticks. A button stays held until
/// the host releases it (ResourcesScript sees the press in the first Update after it is set).
/// </summary>
public static class OuyaStandIn
{
    internal static readonly HashSet<OuyaSDK.KeyEnum> buttons = new HashSet<OuyaSDK.KeyEnum>();
    internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

    public static void SetButton(OuyaSDK.KeyEnum button, bool pressed)
    {
        if (pressed)
        {
            buttons.Add(button);
        }
        else
        {
            buttons.Remove(button);
        }
    }

    public static void SetAxis(string mapping, float value)
    {
        axes[mapping] = value;
    }
}
