/*
 * Top menu scene that builds three buttons (Friends, Groups, Settings) in one of two fixed layouts
 * and, depending on the stored gender, shows either the world or the wallpaper. It also routes
 * Unity log messages into Core.Log and loads the account. OnGUI draws the dialog, the back button
 * with exit confirmation and the logo, and draws the button list only while no dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class TopScript : SceneScript
{
	public GUIStyle BackStyle;
    public GUIStyle LogoStyle;
    public GUIStyle Style;
	public GUIStyle MyRoom;
    public GUIStyle Groups, GroupsFocused;
    public GUIStyle Forums;
    public GUIStyle Games;
    public GUIStyle Alerts;
    public GUIStyle Settings, SettingsFocused;
	public GUIStyle Account;
    public GUIStyle Friends, FriendsFocused;
    public GUIStyle DialogStyle;
    public GUIStyle BackgroundStyle;

    GameObject frenbeeWorld;
    FrenbeeScript frenbee;

    readonly Account account = new Account();
    bool FirstEditionLayout = true;

    ItemList list;

    public override void Initialize()
	{
		// Both branches create the same three items and differ only in their coordinates; OnGUI
		// picks the logo rectangle with the same flag.
		if (FirstEditionLayout)
		{
			// first edition
			float Left1 = 388f, Left2 = 778f, Left3 = 1170f, Top = 752f;
			float W = 360f, H = 160f;
			this.list = new ItemList(3)
			{
				Items = new List<ItemFolder>()
				{
					CreateItem("FRIENDS", Left1, Top, W, H, Friends, FriendsFocused, () =>
					{
						// Friends and Groups need an account and otherwise ask the player to
						// create one; Settings is always reachable.
						if (Core.HasAccount)
							Core.PushLevel("Friends");
						else
							Core.ShowDialogToCreateAccount();
					}),
					CreateItem("GROUPS", Left2, Top, W, H, Groups, GroupsFocused, () =>
					{
						if (Core.HasAccount)
							Core.PushLevel("Groups");
						else
							Core.ShowDialogToCreateAccount();
					}),
					CreateItem("SETTINGS", Left3, Top, W, H, Settings, SettingsFocused, () =>
					{
						Core.PushLevel("Settings");
					}),
				},
			};
		}
		else
		{
			float Left1 = 686f, Left2 = 1074f, Left3 = 1464f, Top1 = 562f, Top2 = 770f;
			float W = 360f, H = 160f;
			this.list = new ItemList(3)
			{
				Items = new List<ItemFolder>()
				{
					CreateItem("FRIENDS", Left1, Top1, W, H, Friends, FriendsFocused, () =>
					{
						if (Core.HasAccount)
							Core.PushLevel("Friends");
						else
							Core.ShowDialogToCreateAccount();
					}),
					CreateItem("GROUPS", Left2, Top1, W, H, Groups, GroupsFocused, () =>
					{
						if (Core.HasAccount)
							Core.PushLevel("Groups");
						else
							Core.ShowDialogToCreateAccount();
					}),
					CreateItem("SETTINGS", Left2, Top2, W, H, Settings, SettingsFocused, () =>
					{
						Core.PushLevel("Settings");
					}),
				},
			};
		}

        // Only Female or Male show the world; any other value shows the wallpaper instead.
        if (Core.Gender == Gender.Female || Core.Gender == Gender.Male)
        {
            // show world
            Core.WorldVisible = true;
            Core.WallpaperVisible = false;
        }
        else
        {
            // show wallpaper
            Core.WorldVisible = false;
            Core.WallpaperVisible = true;
        }

		// Every Unity log message is forwarded to Core.Log together with its stack trace.
		Application.RegisterLogCallback((text, stacktrace, type) =>
		{
            Core.Log(string.Format("{0}\r\n{1}", text, stacktrace));
        });

        // Failures in finding the world or loading the account are logged, not rethrown, so the
        // scene still comes up.
        try
        {
            // find frenbee
            frenbee = FrenbeeScript.GetFrenbeeWorldGameObject(ref frenbeeWorld);
            // load account
            Core.LoadAccount(account);
        }
        catch (System.Exception ex)
        {
            Core.Log(ex);
        }
    }

    ItemFolder CreateItem(string name, float x, float y, float w, float h, GUIStyle style, GUIStyle focusedStyle, System.Action click, bool enabled = true)
    {
        return new ItemFolder(2)
        {
            Name = name,
			GUI = (item, selected) =>
			{
                // Drawing is bracketed by EnterGUI and LeaveGUI, which receive the enabled and
                // selected state.
                Core.EnterGUI(enabled, selected);
                float dy = 0f;
                if(selected)
                {
                    // The phase goes from 0 to 2π over each second, so a selected button bobs up
                    // to 4 units up and down once per second; at 250 ms, for example, dy is 4.
                    float ta = (System.DateTime.Now.Millisecond / 1000f) * Mathf.PI * 2f;
                    dy = Mathf.Sin(ta) * 4f;
                }
				// The focused style is used when selected, with Style as the fallback if that
				// style is null; any result other than None counts as a press and runs the item's
				// click.
				if (Core.Button(new Rect(x, y + dy, w, h), (selected ? focusedStyle : style) ?? Style, selected, Buttons.O, KeyCode.Return) != InputDeviceType.None)
				{
                    selected = true;
					item.PerformClick();
				}
                Core.LeaveGUI();
                return false;
			},
			Click = click
        };
    }

	private void OnGUI()
	{
		Core.SetGUIMatrix();

        bool dialogShown = Core.OnDialogGUI(DialogStyle, BackgroundStyle);
        Core.OnBackGUIWithConfirmation(BackStyle, "Escape", TextResource.top_to_exit, Core.DialogGUI);
        GUI.Box(FirstEditionLayout ? new Rect(604f, 212f, 680f, 460f) : new Rect(900f, 180f, 680f, 340f), string.Empty, LogoStyle);
        // While a dialog is shown the list is not drawn, so its buttons cannot be pressed behind
        // the dialog.
        if (!dialogShown)
        {
            list.OnGUI();
        }
	}

    void ShowKeyboard()
    {
	}

    void StartMic()
    {
        // Records in a loop into a 10-second clip at 44100 Hz from the named device and plays it
        // through this object's AudioSource.
        audio.clip = Microphone.Start("Built-in Microphone", true, 10, 44100);
        audio.Play();
    }

    void CallAndroidTest()
    {
        // Each using block releases its Java reference; only the raw handles of the current
        // activity and its intent are logged.
        using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = up.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaObject intent = activity.Call<AndroidJavaObject>("getIntent"))
                {
                    string StartScene = string.Empty;
                    Core.Log(string.Format("activity = ${0}, bundle = ${1}, StartScene (from Activity/Intent) = {2}", activity.GetRawObject(), intent.GetRawObject(), StartScene));
                }
            }
        }
    }
}
