/*
 * Builds the settings menu: links to the gender selector, the account and about scenes, plus
 * debug-only server and timeout tools. Initialize signs out, loads the saved account and
 * framerate, and assembles the list. In debug builds it inserts server selectors before the
 * closing vertical and area markers. FixedUpdate slides translation.x from the screen width down
 * to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class SettingsScript : SceneScript
{
	public GUISkin	Skin;
	
	public GUIStyle CaptionStyle;
	public GUIStyle	LabelStyle;
	
	public Vector2	scrollPosition;
	public Vector3	translation	= Vector3.zero;
	
	private ItemList	list;

	private readonly Account	account	= new Account();
	private string email	= string.Empty;
	
	private static string[] framerates		= new string[]{ "5", "10", "20", "30", "60" };
	private static string[] resolutions		= new string[]{ "1920 x 1080", "1280 x 720" };

	/// <summary>
	/// Defaults to the last entry, "60", when no entry matches Core.TargetFramerate.
	/// </summary>
	private int	index	= framerates.Length - 1;
	private int	resolutionIndex;

	public override void Initialize()
	{
		Core.WorldVisible		= false;
		Core.WallpaperVisible	= true;
		
		Core.SignOut();
		
		// Starts the slide at one screen width. FixedUpdate removes Screen.width/25 per step, for
		// example 76.8 at 1920 pixels, so it reaches zero in 25 steps.
		translation.x		= Screen.width;
		
		Core.LoadAccount(account);
		
		LoadTargetFramerate();

		list = new ItemList
		{
			Items = new List<ItemFolder>
			{
				ItemFolder.BeginArea(new Rect(180, 272, 736, 660)),

				ItemFolder.BeginVertical(736, 660),
				
				new ItemFolder
				{
					Name = TextResource.button_set_frenbee_to_default,
					IsCollapsed = () => !Core.AvatarEnabled,
					Click = () =>
					{
						Core.Gender = Gender.None;
						Core.PushLevel("GenderSelector");
					}
				},
				
				new ItemFolder
				{
					Name = TextResource.scene_my_account,
					Click = () => Core.PushLevel("Account")
				},
				new ItemFolder
				{
					Name = TextResource.scene_about_app,
					Click = () => Core.PushLevel("AboutApp")
				},
				new ItemFolder
				{
					IsCollapsed	= () => !Debug.isDebugBuild,
					Name	= "[Dev] Open URL Scene",
					Click	= () => Core.PushLevel("WebScript"),
				},
				
				new ItemFolder
				{
					Name	= "[dev/admin] Test Timeout",
					IsCollapsed	= () => !Debug.isDebugBuild || PlayerPrefs.GetString("Server") != "https://imdev.example/",
					Click	= () =>
					{
						// Signs out first when the client points at a different server, so SignIn
						// connects again.
						if (ItemManagerClient.ServerUri != "https://imdev.example/")
						{
							Core.SignOut();
						}

						Core.SignIn((ok, ex) =>
						{
							if (Core.Test(ok, ex))
							{
								Core.EnterBusy();
								// Requests a ping with sleep set to 30 and stays busy until the
								// reply arrives. The reply is then tested and shown in a dialog.
								Core.Client.Ping(null, null, null, sleep: 30, react: (ok2, ex2) =>
								{
									Core.LeaveBusy();
									
									Core.TestResult(ok2, ex2);
									Core.ShowOkDialog(ok2, ex2);
								});
							}
						});
					}
				}
			}
		};

		// These items must come before EndVertical and EndArea, which are added last so they close
		// the layout opened at the top of the list.
		if (Debug.isDebugBuild)
		{
			list.Items.AddRange(new[]
			{
				new ItemFolder
				{
					GUI = (item, selected) =>
					{
						GUILayout.Space(10);
						GUILayout.Box("[dev] Server", CaptionStyle);
						return false;
					}
				},
				
				CreateSelectorItem("https://improd.example/", () => PlayerPrefs.GetString("Server"), () =>
				{
					// Each selector saves the server preference, signs out and reinitialises
					// server settings, so the next sign-in uses the chosen server.
					PlayerPrefs.SetString("Server", "https://improd.example/");
					Core.SignOut();
					Core.InitializeServerSettings();
				}),

				CreateSelectorItem("https://imdev.example/", () => PlayerPrefs.GetString("Server"), () =>
				{
					PlayerPrefs.SetString("Server", "https://imdev.example/");
					Core.SignOut();
					Core.InitializeServerSettings();
				}),
			});
		}

		list.Items.Add(ItemFolder.EndVertical);
		list.Items.Add(ItemFolder.EndArea);
	}

	public delegate string	GetCurrentSelection();

	/// <summary>
	/// Makes a tab item that is selected while name equals the current selection.
	/// </summary>
	private static ItemFolder CreateSelectorItem(string name, GetCurrentSelection getCurrentSelection, System.Action click)
	{
		return Core.CreateTabItem(name, () => name == getCurrentSelection(), click);
	}

	private void LoadTargetFramerate()
	{
		int	targetFramerate	= Core.TargetFramerate;
		int	i	= 0;

		foreach (string framerate in framerates)
		{
			int	converted	= int.Parse(framerate);
			
			if (converted == targetFramerate)
			{
				index	= i;
			}
			
			i++;
		}
	}
	
	private void FixedUpdate()
	{
		translation.x	= Mathf.Clamp(translation.x - Screen.width / 25f, 0, Screen.width);
	}

	private void OnGUI()
	{
		if (Skin == null)
		{
			return;
		}

		RenderSettings.ambientLight	= new Color(0, 0, 0.2f);
		
		// Outside play mode FixedUpdate does not run, so the offset is set straight to zero.
		if (!Application.isPlaying)
		{
			translation.x	= 0;
		}

		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI();
		
		list.OnGUI();
	}
}
