/*
 * Shows and edits a user profile: the thumbnail, account name, display name and about-me text.
 * Initialize signs in when needed and copies Core.User into the working copy edit. The item list's
 * GUI lambdas read and write edit, and Modified compares edit with Core.User to enable Save. Save
 * sends the profile through Core.Client and then copies edit back with Apply. When avatars are
 * enabled, Capture renders a second camera into a 360-pixel texture that becomes the new thumbnail
 * tag. OnGUI draws nothing while a capture is running.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class ProfileScript : SceneScript
{
	public GUIStyle FrameStyle;

	public GUIStyle	AccoutNameStyle;
	public GUIStyle	TextFieldStyle;
	public GUIStyle	AboutStyle;
	public GUIStyle	AboutTipStyle;

	public GUIStyle	ThumbnailFrameStyle;
	public GUIStyle	ThumbnailStyle;

	public GUIStyle	CameraStyle;

	private readonly ItemList	list = new ItemList();

	private int selectedIndex = 0;
	/// <summary>
	/// Working copy of Core.User made by Revert. Null until sign-in has produced a user, and OnGUI
	/// shows an empty frame while it is null.
	/// </summary>
	private User	edit;

	/// <summary>
	/// Callback given to the friend-request items. Its result is only the outcome of Core.Test on
	/// the response.
	/// </summary>
	private bool GetFriends(Result<bool> react, System.Exception ex, Friend target, FriendStatus willBe)
	{
		return Core.Test(react, ex);
	}

	/// <summary>
	/// Swaps the main camera for CaptureCamera, reads a centred square of at most 360 pixels into
	/// an RGB24 texture, stores it as edit's tag, then restores the cameras, the header and the
	/// visibility flags.
	/// </summary>
	private IEnumerator Capture()
	{
		Core.WorldVisible		= true;
		Core.WallpaperVisible	= false;

		var	header			= GameObject.Find("Header");
		var	mainCamera		= GameObject.Find("/Camera Crane/Main Camera");

		if (header != null)
		{
			header.SetActive(false);
		}

		// Makes OnGUI return early, so no GUI is drawn over the frame being read.
		capturing = true;
		mainCamera.SetActive(false);
		CaptureCamera.SetActive(true);		
		Debug.Log(camera);

		var	oldRect	= CaptureCamera.camera.pixelRect;
		var rect = new Rect(0, 0, Screen.width, Screen.height);

		// On a 1920x1080 screen both sides clamp to 360, and the rect below starts at (780, 360).
		int width	= Mathf.Min((int)rect.width, 360);
		int height	= Mathf.Min((int)rect.height, 360);

		CaptureCamera.camera.pixelRect = new Rect(
			(Screen.width	- 360) / 2,
			(Screen.height	- 360) / 2,
			width,
			height);

		// ReadPixels must run after the frame has finished rendering, or the capture camera's
		// image would not be in the buffer yet.
		yield return new WaitForEndOfFrame();
		
		var	texture	= new Texture2D(width, height, TextureFormat.RGB24, false);
		
		Debug.Log(string.Format("Capture: {0}x{1}", width, height));

		texture.ReadPixels(CaptureCamera.camera.pixelRect, 0, 0);
		texture.Apply();		

		// A new UserTag object differs from Core.User.Tag by reference, so Modified turns true and
		// Save becomes enabled.
		edit.Tag = new UserTag
		{
			UseOriginalSize = true,
			Thumbnail		= texture
		};

		// Keeps the capture view and the hidden GUI for half a second before the scene is
		// restored.
		yield return new WaitForSeconds(0.5f);
		
		capturing = false;

		if (header != null)
		{
			header.SetActive(true);
		}

		CaptureCamera.camera.pixelRect = oldRect;
		mainCamera.SetActive(true);
		CaptureCamera.SetActive(false);

		Core.WorldVisible		= false;
		Core.WallpaperVisible	= true;
	}

	public void Update()
	{
		Core.ProcessUserLoading(this);
	}

	/// <summary>
	/// Builds the list, then makes sure Core.User exists. Each path clears the user's tag, attaches
	/// TagChanged, requests the thumbnail and calls Revert, in that order, so edit starts with no
	/// tag and can receive the loaded one.
	/// </summary>
	public override void Initialize()
	{
		Core.WorldVisible		= false;
		Core.WallpaperVisible	= true;

		var	script	= Core.ResourcesScript;

		list.Items	= new List<ItemFolder>
		{
			new ItemFolder
			{
				// Items 0 to 2 share one layout: this item opens a horizontal group, the next
				// opens a vertical one, and the third closes both. They must stay together and in
				// this order.
				GUI				= (item, selected) =>
				{
					GUILayout.BeginHorizontal();

					var userTag = edit.Tag as UserTag;

					GUI.BeginGroup(Core.AvatarEnabled ? new Rect(456, 206, 360, 360) : new Rect(416, 198, 360, 360),
						userTag != null ? userTag.Thumbnail : null, ThumbnailStyle);

					if (Core.AvatarEnabled)
					{
						GUILayout.Box(string.Empty,
							ThumbnailFrameStyle,
							GUILayout.Width(360),
							GUILayout.Height(360));
					}

					GUI.EndGroup();

					// The camera button appears only on the user's own profile when avatars are
					// enabled. It returns true when pressed.
					if (Core.UserIsMine && Core.AvatarEnabled)
					{
						if (Core.Button(new Rect(1092, 398, 168, 168), CameraStyle, selected, Buttons.O, KeyCode.Return) != InputDeviceType.None)
						{
							if (Core.UserIsMine)
							{
								StartCoroutine(Capture());
							}
							return true;
						}
					}

					return false;
				}
			},
			new ItemFolder
			{
				GUI			= (item, selected) =>
				{
					GUILayout.BeginVertical();

					GUI.Label(Core.AvatarEnabled ? new Rect(888, 206, 576, 60) : new Rect(848, 258, 584, 60), edit.AccountName, AccoutNameStyle);

					return selected;
				}
			},
			new ItemFolder
			{
				GUI				= (item, selected) =>
				{
					// The name field can be edited only on the user's own profile and is capped at
					// Core.FrenbeeNameMaximumLength. A null name is shown as empty.
					edit.Profile.Name		= Core.TextArea(
						Core.AvatarEnabled ? new Rect(888, 266, 576, 96) : new Rect(848, 318, 584, 96),
						edit.Profile.Name ?? string.Empty,
						ref selected,
						editable: Core.UserIsMine,
						maxLength: Core.FrenbeeNameMaximumLength, multiline: false, secure: false,
						style: selected ? script.EditableTextAreaStyle : TextFieldStyle);

					GUILayout.EndVertical();
					GUILayout.EndHorizontal();

					return selected;
				}
			},
			new ItemFolder
			{
				IsCollapsed		= () => !Core.UserIsMine,
				IsEnabled		= () => Modified,
				Rect			= Core.AvatarEnabled ? new Rect(1296, 398, 168, 168) : new Rect(990, 450, 300, 96),
				Name			= TextResource.button_save,
				Click			= () =>
				{
					// The profile is sent only when a thumbnail tag exists. The PNG bytes go along
					// only when avatars are enabled, otherwise null is passed.
					var userTag = edit.Tag as UserTag;

					if (userTag != null && userTag.Thumbnail != null)
					{
						Core.EnterBusy();
						// EnterBusy is matched by the LeaveBusy inside the queued task, which runs
						// whether or not the response tests as successful.
						Core.Client.EditProfile(edit.Profile, edit.Profile.Account.Email, Core.AvatarEnabled ? userTag.Thumbnail.EncodeToPNG() : null, (react, ex) =>
						{
							Core.EnqueueTask(() =>
							{
								if (Core.Test(react, ex))
								{
									// Apply makes Core.User equal to edit, so Modified drops back
									// to false after a successful save.
									Apply();

									Core.Log("Profile saved on server.");
									Core.ShowOkDialog(TextResource.profile_saved);
									Core.User.Profile = Core.Client.User.Profile = react.Content;
								}
								
								Core.LeaveBusy();
							});
						});
					}
				}
			},
			new ItemFolder
			{
				IsCollapsed		= () => Core.Friend == null || Core.Friend.Status != FriendStatus.None,
				Rect			= Core.AvatarEnabled ? new Rect(1296, 398, 168, 168) : new Rect(990, 450, 300, 96),
				Name			= TextResource.button_add_friend,
				Click			= () => Core.EnqueueTask(() =>
				{
					// Shown only for a friend whose status is None. It opens a dialog with the
					// friend-request items, and GetFriends is the result callback.
					Core.ShowDialog(new ItemList{ Items = FriendsScript.CreateFriendRequestItems(
						Core.Friend,
						GetFriends).ToList() });
				})
			},
			new ItemFolder
			{
				GUI		= (item, selected) =>
				{
					GUI.Box(
						Core.AvatarEnabled
							? new Rect(612, 578, 50, 36)
							: new Rect(572, 570, 50, 36),
						string.Empty, AboutTipStyle);

					GUI.BeginGroup(
						Core.AvatarEnabled ? new Rect(456, 614, 1088, 338) : new Rect(436, 606, 1088, 380));

					GUILayout.BeginArea(new Rect(0, 0, 1088, 338), script.BalloonStyle);

					// Height is 338 minus 84, which is 254 units inside the balloon area.
					edit.Profile.AboutMe	= Core.TextArea(
						edit.Profile.AboutMe,
						ref selected,
						Core.UserIsMine, 
						Core.UserAboutMaximumLength, false, false,
						selected && Core.UserIsMine ? script.EditableTextAreaStyle : script.TextAreaStyle,
						GUILayout.Height(338 - 84));

					GUILayout.EndArea();

					GUI.EndGroup();

					return selected;
				}
			}
		};

		if (Core.User == null)
		{
			// When SignIn returns true, setup runs at once. Otherwise it runs in the callback
			// after a successful test, which also shows the header if its text changed.
			if (Core.SignIn((react, ex) =>
			{
				if (Core.Test(react, ex))
				{
					var user = Core.User = Core.Client.User;

					user.Tag = null;
					user.TagChanged = TagChanged;
					
					Core.GetThumbnail(user, true);

					Revert();
					
					if (UpdateHeader())
					{
						Core.ShowHeader(Header);
					}
				}
			}))
			{
				var user = Core.User = Core.Client.User;

				user.Tag = null;
				user.TagChanged = TagChanged;
				
				Core.GetThumbnail(user, true);

				Revert();
				UpdateHeader();
			}
		}
		else
		{
			var user = Core.User;

			user.Tag = null;
			user.TagChanged = TagChanged;
			
			Core.GetThumbnail(user, true);
			
			Revert();
			UpdateHeader();
		}
	}

	/// <summary>
	/// Fills edit's tag from the user only while edit has none, so a thumbnail captured here is not
	/// replaced by a later tag change.
	/// </summary>
	private void TagChanged(User user)
	{
		if (edit.Tag == null)
		{
			edit.Tag = user.Tag;
		}
	}

	private void Revert()
	{
		edit = Copy(Core.User);
	}

	private void Apply()
	{
		Core.User						= Copy(edit);
		Core.Client.User.Profile.Name	= Core.FrenbeeName = edit.Profile.Name;
		Core.Client.User.Profile.AboutMe= edit.Profile.AboutMe;
	}

	/// <summary>
	/// Makes a new Profile and a new Account, copying only Password from the account, and shares
	/// Tag and Thumbnail by reference. Because the tag is shared, Modified sees no tag change until
	/// a new tag object is assigned.
	/// </summary>
	private static User Copy(User source)
	{
		return new User
		{
			Profile		= new Profile
			{
				Name		= source.Profile.Name,
				AboutMe		= source.Profile.AboutMe,
				Title		= source.Profile.Title,
				Thumbnail	= source.Profile.Thumbnail,
				Account		= source.Profile.Account != null
					? new Account
					{
						Password	= source.Profile.Account.Password
					}
					: null
			},
			AccountName	= source.AccountName,
			DisplayName	= source.DisplayName,
			Thumbnail	= source.Thumbnail,
			Tag			= source.Tag
		};
	}

	private bool Modified
	{
		get
		{
			if (Core.User == null || edit == null)
			{
				return false;
			}

			return edit.Profile.Name != Core.User.Profile.Name
				|| edit.Profile.AboutMe != Core.User.Profile.AboutMe
				|| edit.Tag != Core.User.Tag;
		}
	}

	/// <summary>
	/// Returns true only when the header text actually changed.
	/// </summary>
	private bool UpdateHeader()
	{
		var	oldText	= Header.text;

		if (Core.UserIsMine)
		{
			Header.text	= "My Profile";
		}
		else
		{
			Header.text	= "Friend's Profile";
		}
		return oldText != Header.text;
	}
	
	private bool	capturing;
	public GameObject	CaptureCamera;

	private void OnGUI()
	{
		if (capturing)
		{
			return;
		}

		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI();

		if (edit == null)
		{
			GUILayout.BeginArea(new Rect(456, 206, 1008, 746), string.Empty, FrameStyle);

			Core.OnEmptyContentGUI();

			GUILayout.EndArea();
		}
		else
		{
			list.OnGUI();
		}
	}
}
