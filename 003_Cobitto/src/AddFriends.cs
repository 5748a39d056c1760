/*
 * Lets the user type an account name and page through that account's friends, filtered by a
 * FriendStatus. Search controls draw on the left and one item per friend on the right. Initialize
 * restores the last search name, signs in, then queries. GetFriends(Direction) sends a paged
 * FindFriends request, and its callback queues a task that merges the reply with NetHelper.Page
 * and rebuilds the items. The list captures friends.Items when built, so each change to friends
 * needs UpdateItemsInternal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class AddFriends : SceneScript {

	[Obsolete]
	public static string message = "Shall we be friends?";

	public GUIStyle UserFinderStyle;

	public GUIStyle UserFrameStyle;

	public GUISkin Skin;

	private string accountName;

	private Vector2 scrollPosition;

	private Friends friends = Friends.CreateEmpty();

	private ItemList list = new ItemList {
		Items = new List<ItemFolder>(0),
	};

	private Direction direction;

	private FriendStatus status = FriendStatus.Default; // 4 | 2 | 1 | 8 | 16;

	public int ItemsPerPage = 5;

	public override void Initialize() {
		accountName = Core.SearchUserName;
		Debug.Log("SearchUserName: " + Core.SearchUserName);
		Core.WorldVisible = false;

		Core.WallpaperVisible = true;
		// Builds the list once before sign-in so the search controls draw while waiting; the
		// friend pane is empty at this point.
		UpdateItemsInternal();
		Core.SignIn(delegate(Result<bool> react, Exception ex) {
			if (Core.Test(react, ex)) {
				GetFriends(FriendStatus.Default);
			}
		});
	}

	/// <summary>
	/// Writing the name back is what lets Initialize restore it on the next visit and lets the
	/// comparison in GetFriends detect a new search.
	/// </summary>
	void OnDestroy() {
		Core.SearchUserName = accountName;
	}

	void Update () {
		Core.HandleScroll(ref scrollPosition);
		Core.ProcessUserLoading(this);
	}

	private void GetFriends(FriendStatus status) {
		this.status = status;
		friends.Items = new List<Friend>(0);
		GetFriends(Direction.Current);
	}

	/// <summary>
	/// Callback for actions on a friend item: hands the outcome, the target and its coming status
	/// to Core.RemoveTargetIfLeft, then reloads the current page from an empty list and returns
	/// whether the action succeeded.
	/// </summary>
	private bool GetFriends<T>(Result<T> react, Exception ex, Friend target, FriendStatus willBe) {
		var done = Core.Test(react, ex);
		Core.RemoveTargetIfLeft(friends.Items, status, done, target, willBe);
		friends.Items = new List<Friend>(0);
		GetFriends(Direction.Current);
		return done;
	}

	private void GetFriends(Direction direction) {
		// A None direction requests nothing; direction is stored only for real requests so the
		// reply is paged the same way it was asked for.
		if (direction == Direction.None) {
			return;
		}
		this.direction = direction;
		if (string.IsNullOrEmpty(accountName)) {
			Debug.Log("Skipped to GetFriends due to search name is empty or null.");
			return;
		}
		// A name that differs from the last search starts paging over from an empty set.
		if (Core.SearchUserName != accountName) {
			friends = Friends.CreateEmpty();
		}
		Core.SearchUserName = accountName;
		Core.Client.FindFriends(
			accountName,
			status,
			Range.Create(friends.Items, ItemsPerPage, direction),
			UpdateItems);
		Core.EnterBusy();
	}

	private void UpdateItems() {
		UpdateItemsInternal();
	}
	private void UpdateItemsInternal() {
		var resources = Core.ResourcesScript;
		list.Items = new[] {
			ItemFolder.BeginArea(new Rect(180f, 272f, 736f, 660f)),
			ItemFolder.BeginVertical(736f, 400f),
			new ItemFolder(ItemType.NamePage) {
				Name = TextResource.search_user,
				GUI = delegate(ItemFolder item, bool selected) {
					GUILayout.Label(TextResource.search_user, resources.LabelStyle);
					accountName = Core.AccountNameField(accountName, ref selected, true, selected ? resources.EditableTextAreaStyle : resources.TextAreaStyle, GUILayout.Width(700f));
					return selected;
				}
			},
			new ItemFolder(ItemType.NamePage) {
				Name = "Search",
				Width = 96f,
				Height = 96f,
				Style = resources.SearchStyle,
				FocusedStyle = resources.SearchFocusedStyle,
				IsEnabled = () => { return !string.IsNullOrEmpty(accountName); },
				Click = () => {
					GetFriends(FriendStatus.Default);
				}
			},
		}.Concat(CreateDevItems())
		 .Concat(new ItemFolder[] {
			ItemFolder.EndVertical,
			ItemFolder.EndArea,
		}).Concat(new [] {
			ItemFolder.BeginArea(new Rect(916f, 268f, 824f, 642f), resources.PaneStyle),
		}).Concat(from friend in friends.Items
		          select Core.CreateFriendItem(friend, GetFriends<bool>))
		  .Concat(Core.CreateNoticeIfEmpty(friends.Items))
		  .Concat(new [] {
			ItemFolder.EndArea,
		})
		  .Concat(Core.CreatePagerItems(delegate() {
			GetFriends(Core.OnPageGUI(new Rect(1752f, 268f, 84f, 642f)));
		}))
		.ToList();
	}

	private IEnumerable<ItemFolder> CreateDevItems() {
		if (!Debug.isDebugBuild) {
			yield break;
		}
	}

	private void UpdateItems(Result<Friends> react, Exception ex) {
		Core.EnqueueTask(delegate() {
			try {
				Core.LeaveBusy();
				if (Core.Test(react, ex) && react.Content != null && react.Content.Items != null) {
					lock (this) {
						react.Content.Items.ForEach(delegate(Friend friend) {
							Core.GetThumbnail(friend);
						});
						// Merges the reply into friends using the direction saved when the request
						// was sent, then rebuilds the items so the new page is drawn.
						friends = NetHelper.Page(friends, react.Content, direction, ItemsPerPage);
						UpdateItems();
					}
				} else {
					if (react != null) {
						Debug.Log(react.Message);
					}
				}
			} catch (Exception e) {
				Core.Log(e);
			}
		});
	}

	private void OnGUI() {
		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI();
		list.OnGUI();
	}
}
