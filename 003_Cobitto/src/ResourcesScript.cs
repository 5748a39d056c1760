/*
 * Reads the first OUYA controller each frame and republishes its state through static queries, and
 * also holds the inspector-assigned GUI styles and textures. Awake keeps the component across
 * scene loads and registers it for the SDK's menu, pause and resume callbacks and for button
 * events; OnDestroy removes the same registrations. Update copies last frame's button bits into
 * previousButtons, sets one bit per button from player1, stores the four stick axes and then runs
 * Core.ProcessTasks. GetButton, GetButtonDown, GetButtonUp and GetAxis read those static fields,
 * and OnGUI can show them in a debug box.
 */
using System;
using System.Reflection;
using UnityEngine;

using IMenuAppearingListener = OuyaSDK.IMenuAppearingListener;
using IPauseListener = OuyaSDK.IPauseListener;
using IResumeListener = OuyaSDK.IResumeListener;
using KeyEnum = OuyaSDK.KeyEnum;
using OuyaPlayer = OuyaSDK.OuyaPlayer;
using InputAction = OuyaSDK.InputAction;

public class ResourcesScript : MonoBehaviour
    , IMenuAppearingListener
    , IPauseListener
    , IResumeListener
{
    /// <summary>
    /// Bit sets of the buttons held this frame and last frame. They are static, so callers query
    /// them without a reference to this component, and every instance writes the same fields.
    /// </summary>
    private static Buttons currentButtons;
    private static Buttons previousButtons;

    // Buttons
    public GUIStyle O;
    public GUIStyle U;
    public GUIStyle Y;
    public GUIStyle A;
    public GUIStyle L1;
    public GUIStyle L2;
    public GUIStyle L3;
    public GUIStyle LS;
    public GUIStyle R1;
    public GUIStyle R2;
    public GUIStyle R3;
    public GUIStyle RS;
    public GUIStyle DPU;
    public GUIStyle DPD;
    public GUIStyle DPL;
    public GUIStyle DPR;

    // Dialog
    public GUIStyle DialogStyle;
    public GUIStyle DialogTitleStyle;
    public GUIStyle DialogBackgroundStyle;

    public GUIStyle CloseStyle;
    public GUIStyle CloseFocusedStyle;
    public GUIStyle OkStyle;
    public GUIStyle CancelStyle;
    public GUIStyle PreviousStyle;
    public GUIStyle NextStyle;

    public GUIStyle CreateStyle;
    public GUIStyle AcceptStyle;

    public GUIStyle DiscoverStyle;
    public GUIStyle FriendsStyle;
    public GUIStyle MembersStyle;
    public GUIStyle SettingsStyle;

    public GUIStyle UserFrameStyle;
    public GUIStyle UserButtonSelectedStyle;
    public GUIStyle UserButtonUnselectedStyle;
    public GUIStyle UserSmallThumbnailStyle;
    public GUIStyle UserButtonSelectedAccentStyle;
    public GUIStyle FriendStatusStyle;

    public Texture2D DefaultUserImage;
    public Texture2D FriendStatusNone;
    public Texture2D FriendStatusMe;
    public Texture2D FriendStatusConnected;
    public Texture2D FriendStatusReceived;
    public Texture2D FriendStatusSent;
    public Texture2D FriendStatusBlocking;
    public Texture2D FriendStatusBlocked;

    public Texture2D Private;
    public Texture2D Public;
    public Texture2D Pair;
    public Texture2D Forum;
    public Texture2D NotJoined;
    public Texture2D Joined;
    public Texture2D Waiting;
    public Texture2D Blocked;
    public Texture2D Owner;
    public Texture2D NotOwner;

    public GUIStyle GroupNameStyle;
    public GUIStyle GroupNumberStyle;

    public GUIStyle TagFrameStyle;
    public GUIStyle TagStyle;

    public GUIStyle GroupButtonStyle;
    public GUIStyle GroupButtonSelectedStyle;
    public GUIStyle GroupButtonUnselectedStyle;
    public GUIStyle GroupButtonNameStyle;
    public GUIStyle GroupButtonNameSelectedStyle;

    public GUIStyle LastGroupMessageText;
    public GUIStyle MessageHeaderStyle;
    public GUIStyle MessageBodyStyle;
    public GUIStyle GroupStatusStyle;

    public GUIStyle OwnerStyle;

    public GUIStyle MemberStatusStyle;
    public GUIStyle MemberCountStyle;

    public GUIStyle EditableTextAreaStyle;
    public GUIStyle TextAreaStyle;
    public GUIStyle ArrowAreaStyle;

    public GUIStyle SearchStyle;
    public GUIStyle SearchFocusedStyle;

    public GUIStyle LabelStyle;
    public GUIStyle BalloonStyle;

    // Axes
    private static float currentLSX;
    private static float currentLSY;
    private static float currentRSX;
    private static float currentRSY;

    // Flags
    public bool alive;
    public bool DebugVisible;

    // Miscellaneous
    public GUIStyle BackStyle;
    public GUISkin Skin;
    public GUIStyle HeaderStyle;

    // Empty content
    public GUIStyle EmptyContentStyle;
    public Texture2D EmptyContentIcon;

    public GUIStyle TabStyle;
    public GUIStyle TabSelectedStyle;
    public GUIStyle PaneStyle;

    public GUIStyle ButtonStyle;
    public GUIStyle ButtonSelectedStyle;
    public GUIStyle ButtonFocusedStyle;

    private const string DEVELOPER_ID = "00000000-0000-0000-0000-000000000000";

    /// <summary>
    /// Must run before the SetButtons calls in Update. If it ran after them, previousButtons would
    /// equal currentButtons and no press or release would ever be reported.
    /// </summary>
    void UpdateStates()
    {
        // Update button state
        previousButtons = currentButtons;
    }

    /// <summary>
    /// Returns the value stored by the last Update; any other Axes value gives 0.
    /// </summary>
    public static float GetAxis(Axes axes)
    {
        switch (axes)
        {
            case Axes.LSX: return currentLSX;
            case Axes.LSY: return currentLSY;
            case Axes.RSX: return currentRSX;
            case Axes.RSY: return currentRSY;
            default: return 0f;
        }
    }

    /// <summary>
    /// Only the four face buttons and the four d-pad directions map to SDK keys. Shoulders,
    /// triggers, stick clicks, DPC and combined masks all give KeyEnum.NONE.
    /// </summary>
    private static KeyEnum ToOuyaKeyEnum(Buttons buttons)
    {
        switch (buttons)
        {
            case Buttons.O: return KeyEnum.BUTTON_O;
            case Buttons.U: return KeyEnum.BUTTON_U;
            case Buttons.Y: return KeyEnum.BUTTON_Y;
            case Buttons.A: return KeyEnum.BUTTON_A;

            case Buttons.DPU: return KeyEnum.BUTTON_DPAD_UP;
            case Buttons.DPD: return KeyEnum.BUTTON_DPAD_DOWN;
            case Buttons.DPL: return KeyEnum.BUTTON_DPAD_LEFT;
            case Buttons.DPR: return KeyEnum.BUTTON_DPAD_RIGHT;
        }
        return KeyEnum.NONE;
    }

    /// <summary>
    /// True when any bit of the given mask is held, so passing O | U asks whether either button is
    /// down.
    /// </summary>
    public static bool GetButton(Buttons buttons)
    {
        return (currentButtons & buttons) != 0;
    }

    /// <summary>
    /// True for a bit held now but not last frame. When O is pressed this frame, O &amp; ~0 = O,
    /// which is nonzero; on the next frame, still held, O &amp; ~O = 0.
    /// </summary>
    public static bool GetButtonDown(Buttons buttons)
    {
        return ((currentButtons & buttons) & ~(previousButtons & buttons)) != 0;
    }

    /// <summary>
    /// Mirrors GetButtonDown: true for a bit held last frame and released now, so it fires only on
    /// the first frame after release.
    /// </summary>
    public static bool GetButtonUp(Buttons buttons)
    {
        return (~(currentButtons & buttons) & (previousButtons & buttons)) != 0;
    }

    /// <summary>
    /// Sets or clears only the given bits and leaves the other buttons as they were.
    /// </summary>
    private static void SetButtons(Buttons buttons, bool state)
    {
        if (state)
        {
            currentButtons |= buttons;
        }
        else
        {
            currentButtons &= ~buttons;
        }
    }

    void Start()
    {
        Core.AvoidDuplication(this);
    }

    public void OuyaMenuAppearing()
    {
        Debug.Log(MethodBase.GetCurrentMethod().ToString());
    }

    public void OuyaOnPause()
    {
        Debug.Log(MethodBase.GetCurrentMethod().ToString());
    }

    public void OuyaOnResume()
    {
        Debug.Log(MethodBase.GetCurrentMethod().ToString());
    }

	// handle button events
	void HandleButtonEvent( OuyaPlayer p, KeyEnum b, InputAction bs )
	{
	}

	// Called when this instance is destroyed
	void OnDestroy()
	{
		// receive a notification just before entering menu mode
		OuyaSDK.unregisterMenuAppearingListener(this);
		// receive pause notification
		OuyaSDK.unregisterPauseListener(this);
		// receive resume notification
		OuyaSDK.unregisterResumeListener(this);
		
		// clean up button event handler
		OuyaInputManager.OuyaButtonEvent.removeButtonEventListener(HandleButtonEvent);
		// build up the initial key states
		OuyaInputManager.initKeyStates();
	}

    /// <summary>
    /// DontDestroyOnLoad on a component keeps its whole GameObject across scene loads. Awake runs
    /// before Start, so the listeners are registered before Core.AvoidDuplication is called.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this);

        // receive a notification just before entering menu mode
        OuyaSDK.registerMenuAppearingListener(this);
        // receive pause notification
        OuyaSDK.registerPauseListener(this);
        // receive resume notification
        OuyaSDK.registerResumeListener(this);

        // begin listening for button events
        OuyaInputManager.OuyaButtonEvent.addButtonEventListener(HandleButtonEvent);
    }

    void Update()
    {
        // Controller state is refreshed before any of the reads below.
        OuyaExampleCommon.UpdateJoysticks();
        UpdateStates();

        // Fifteen buttons are read, all from player1; DPC and the shoulder, trigger and
        // stick-click buttons are tracked here even though ToOuyaKeyEnum does not map them.
        SetButtons(Buttons.O  , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_O));
        SetButtons(Buttons.U  , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_U));
        SetButtons(Buttons.Y  , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_Y));
        SetButtons(Buttons.A  , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_A));
        SetButtons(Buttons.DPU, OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_DPAD_UP));
        SetButtons(Buttons.DPD, OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_DPAD_DOWN));
        SetButtons(Buttons.DPL, OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_DPAD_LEFT));
        SetButtons(Buttons.DPR, OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_DPAD_RIGHT));
        SetButtons(Buttons.DPC, OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_DPAD_CENTER));
        SetButtons(Buttons.L1 , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_LB));
        SetButtons(Buttons.L2 , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_LT));
        SetButtons(Buttons.L3 , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_L3));
        SetButtons(Buttons.R1 , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_RB));
        SetButtons(Buttons.R2 , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_RT));
        SetButtons(Buttons.R3 , OuyaExampleCommon.GetButton(OuyaPlayer.player1, KeyEnum.BUTTON_R3));

        // Stored as returned, with no dead zone applied here.
        currentLSX = OuyaExampleCommon.GetAxis("LX", OuyaPlayer.player1);
        currentLSY = OuyaExampleCommon.GetAxis("LY", OuyaPlayer.player1);
        currentRSX = OuyaExampleCommon.GetAxis("RX", OuyaPlayer.player1);
        currentRSY = OuyaExampleCommon.GetAxis("RY", OuyaPlayer.player1);

        // Runs last, after this frame's input is stored, so queued tasks that read ResourcesScript
        // see current values.
        Core.ProcessTasks();
    }

    void OnGUI()
    {
        // Any exception while building the debug text is discarded, so the box is skipped for that
        // frame and the error does not escape OnGUI.
        try
        {
            if (DebugVisible)
            {
                GUILayout.Space(0f);
                // {0:x} prints the button bits in hex and {0} prints their enum name; the axes use
                // #0.###, so 0.12345 shows as 0.123 and 0 shows as 0.
                GUILayout.Box(string.Format("Buttons = {0:x} : {0}, LSX={1:#0.###}, LSY={2:#0.###}, RSX={3:#0.###}, RSY={4:#0.###}, Alive = {5}, Type = {6}",
                    currentButtons,
                    currentLSX,
                    currentLSY,
                    currentRSX,
                    currentRSY,
                    alive,
                    OuyaInputManager.GetControllerType(OuyaPlayer.player1)));
            }
        }
        catch (Exception)
        {
        }
    }
}
