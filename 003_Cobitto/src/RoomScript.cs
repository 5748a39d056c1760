/*
 * Shows the room scene with the world visible. The main menu holds Closet and Friends buttons, and
 * HideMenu swaps in a single unlock button that brings the menu back. Each swap replaces list,
 * which OnGUI draws every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class RoomScript : SceneScript
{
	public GUIStyle	ShopStyle;
	public GUIStyle	ClosetStyle;
	public GUIStyle	FacialFeaturesStyle;
	public GUIStyle	ProfileStyle;
	public GUIStyle	FriendsStyle;
	public GUIStyle	BaloonStyle;

	public GUIStyle LockStyle;
	public GUIStyle UnlockStyle;
	public Rect UnlockRect = new Rect(1164, 282, 180, 180);
	public Rect	LockRect = new Rect(1164, 282, 180, 180);

	private ItemList	list;

	public override void Initialize ()
	{
		Core.WorldVisible		= true;
		Core.WallpaperVisible	= false;

		ShowMenu();
	}

	private void HideMenu()
	{
		// Replaces the whole list with one 180x180 button inside UnlockRect. Pressing it rebuilds
		// the full menu.
		list = new ItemList
		{
			Items = new List<ItemFolder>
			{
				ItemFolder.BeginArea(UnlockRect),
				CreateMenuItem(UnlockStyle, () => ShowMenu(), 180, 180),
				ItemFolder.EndArea,
			}
		};

	}
	
	private void ShowMenu()
	{
		list = new ItemList
		{
			Items = new List<ItemFolder>
			{
				ItemFolder.BeginArea(new Rect(686, 754-192, 1164, 416)),
				ItemFolder.BeginVertical(),
				ItemFolder.BeginHorizontal,
				CreateMenuItem(ClosetStyle, () => Core.PushLevel("Closet"), 360),
				CreateMenuItem(FriendsStyle, () =>
				{
					// Friends opens only for users with an account. Others get the dialog offering
					// to create one.
					if (Core.HasAccount)
					{
						Core.PushLevel("Friends");
					}
					else
					{
						Core.ShowDialogToCreateAccount();
					}
				}, 360),
				ItemFolder.EndHorizontal,
				ItemFolder.EndVertical,
				ItemFolder.EndArea,
			}
		};
	}

	/// <summary>
	/// Builds a layout button of width by height, 360x160 by default. On press it calls
	/// PerformClick and returns true for that frame.
	/// </summary>
	private ItemFolder CreateMenuItem(GUIStyle style, System.Action click, int width = 360, int height = 160)
	{
		return new ItemFolder
		{
			Style = style,
			Click = click,
			GUI = (ItemFolder item, bool selected) =>
			{
				bool clicked = InputDeviceType.None != Core.Button(style, selected, Buttons.O, KeyCode.Return, GUILayout.Width(width), GUILayout.Height(height));

				if (clicked)
				{
					item.PerformClick();
				}

				return clicked;
			}
		};
	}

	private void OnGUI()
	{
		Core.SetGUIMatrix();
		Core.OnDialogGUI();

		// "Top" is passed to the back button.
		Core.OnBackGUI("Top");
		list.OnGUI();
	}
}
