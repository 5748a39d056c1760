/*
 * Lists the current user's friends who are not yet in the current group, one page at a time, and
 * lets each one be added through a confirm dialog or opened as a profile. Every fetch or
 * membership change ends in UpdateItems, which rebuilds the whole ItemList from the candidates
 * field, so OnGUI always draws the last page stored there. Network callbacks pass their work to
 * Core.EnqueueTask before touching candidates or the list, and each request is wrapped in
 * EnterBusy and LeaveBusy.
 */
using Cyvanix.Cobitto.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FolderButtonGUIHandler = Cyvanix.Cobitto.ItemFolderGUIHandler;
using Friend = Cyvanix.Cobitto.Friend;
using IsCurrentSelection = Core.IsCurrentSelection;
using ItemFolder = Cyvanix.Cobitto.ItemFolder;
using ItemList = Cyvanix.Cobitto.ItemList;

public class AddGroupMembers : SceneScript
{
	/// <summary>
	/// Rebuilt from scratch by UpdateItems and drawn by OnGUI every frame, so it must exist before
	/// the first OnGUI.
	/// </summary>
	private ItemList list;
	/// <summary>
	/// Show members who have not participated in the group, from the friend of yourself, to the buttons so that they can participate.
	/// </summary>
	private List<Friend> candidates = new List<Friend>();

	/// <summary>
	/// Displaying page as number of friends to buttons for adding to the group
	/// </summary>
	public int ItemsPerPage = 5;

	public override void Initialize()
	{
		// The list is built before the fetch so OnGUI has a non-null list to draw while the first
		// page is still loading; list.OnGUI would otherwise throw on null.
		UpdateItems();
		GetCandidates(Direction.Current);
	}

	private void UpdateItems()
	{
		// Requests a thumbnail for every candidate before their buttons are created.
		candidates.ForEach(candidate => Core.GetThumbnail(candidate));
		ResourcesScript resources = Core.ResourcesScript;
		// The layout has a left area with the tab and a button back to the group talk, which shows
		// only when a Messages level sits above this screen. A right pane follows with one button
		// per candidate, a notice when there are none, and pager items that fetch in the direction
		// returned by Core.OnPageGUI.
		list = new ItemList
		{
			Items = new List<ItemFolder>()
				.Concat(new List<ItemFolder>
				{
					ItemFolder.BeginArea(new Rect(180f, 340f, 736f, 634f)),
					Core.CreateTabItem(TextResource.button_add_group_members, () => true, () => GetCandidates(Direction.Current)),
					new ItemFolder((int)FolderType.Button)
					{
						IsCollapsed = () => !Core.HasParentLevel("Messages"),
						Name = TextResource.button_go_to_group_talk,
						Click = () => Core.PopLevel("Messages"),
					},
					ItemFolder.FlexibleSpace,
					ItemFolder.EndArea,
					ItemFolder.BeginArea(new Rect(916f, 340f, 830f, 634f), resources.PaneStyle),
				})
				.Concat(candidates.Select(candidate => new ItemFolder((int)FolderType.Button)
				{
					Name = candidate.User.DisplayName,
					Tag = candidate,
					Click = () =>
					{
						// The confirm text is filled with the candidate's display name and the
						// current group's name.
						string text = string.Format(TextResource.group_member_to_add, candidate.User.DisplayName, Core.Group.Name);
						Core.ShowDialog(text, new ItemList(1)
						{
							Items = new List<ItemFolder>
							{
								ItemFolder.BeginDialogButtonsArea,
								ItemFolder.BeginHorizontal,
								ItemFolder.FlexibleSpace,
								new ItemFolder((int)FolderType.Button)
								{
									Width = 0f,
									Name = TextResource.button_profile,
									Click = () =>
									{
										Core.CloseDialog();
										// A new Friend with status None is passed to the profile,
										// so the profile screen does not treat the candidate as an
										// existing friend.
										Core.ShowProfile(new Friend
										{
											Status = Cyvanix.Cobitto.FriendStatus.None,
											User = candidate.User,
										});
									},
								},
								new ItemFolder((int)FolderType.Button)
								{
									Width = 0f,
									Name = TextResource.button_add,
									Click = () =>
									{
										Core.CloseDialog();
										Core.EnterBusy();
										// The request addresses the candidate by account name,
										// while the dialogs show the display name.
										Core.Client.AddGroupMember(Core.Group.Id, candidate.User.AccountName, (react, ex) =>
										{
											Core.EnqueueTask(() =>
											{
												Core.LeaveBusy();
												// The overload below returns whether the request
												// succeeded and fetches the current page again
												// either way; the joined count is raised and the
												// confirmation shown only on success.
												if (GetCandidates(react, ex, candidate, Cyvanix.Cobitto.Net.MemberStatus.Joined))
												{
													Core.Group.JoinedMemberCount++;
													Core.ShowOkDialog(string.Format(TextResource.group_member_added, candidate.User.DisplayName));
												}
											});
										});
									},
								},
								ItemFolder.FlexibleSpace,
								ItemFolder.EndHorizontal,
								ItemFolder.EndArea,
								ItemFolder.Close,
							},
						});
					},
					GUI = (item2, selected) => Core.UserGUI(item2, selected, GetCandidates<bool>),
				}))
				.Concat(Core.CreateNoticeIfEmpty(candidates))
				.Concat(new ItemFolder[]
				{
					ItemFolder.EndArea,
				})
				.Concat(Core.CreatePagerItems(() => GetCandidates(Core.OnPageGUI(new Rect(1752f, 340f, 84f, 634f)))))
				.ToList(),
		};
	}

	private bool GetCandidates<T>(Result<T> react, Exception ex, Friend target, Cyvanix.Cobitto.Net.MemberStatus willBe)
	{
		bool done = Core.GroupTalkTest(react, ex);
		// The candidates list is adjusted for the target using the success flag and the target's
		// new status before the page is fetched again.
		Core.RemoveTargetIfLeft(candidates, Cyvanix.Cobitto.Net.MemberStatus.NotJoined, done, target, willBe);
		GetCandidates(Direction.Current);
		return done;
	}

	/// <summary>
	/// Fetches one page of friends who can still be added. Current starts again from an empty list,
	/// None does nothing, and without a current group the list is just emptied.
	/// </summary>
	private void GetCandidates(Direction direction)
	{
		if (direction == Direction.None)
		{
			return;
		}
		if (Core.Group == null)
		{
			candidates = new List<Friend>();
			UpdateItems();
		}
		else
		{
			if (direction == Direction.Current)
			{
				candidates = new List<Friend>();
			}
			Core.EnterBusy();
			// For Current the list was just emptied, so the range is built from an empty list;
			// other directions build it from the page already on screen.
			Core.Client.GetGroupMemberCandidatesFromFriends(Core.Group.Id, Range.Create(candidates, ItemsPerPage, direction), (react, ex) =>
			{
				// When the test fails, candidates is not replaced and UpdateItems is not run, but
				// LeaveBusy below still runs.
				if (Core.GroupTalkTest(react, ex))
				{
					Core.EnqueueTask(() =>
					{
						// A null Items from the server counts as an empty page, and NetHelper.Page
						// combines it with the current candidates according to direction and
						// ItemsPerPage.
						candidates = NetHelper.Page(candidates, react.Content.Friends.Items ?? new List<Friend>(), direction, ItemsPerPage);
						UpdateItems();
					});
				}
				Core.LeaveBusy();
			});
		}
	}

	private void Update()
	{
		Core.ProcessUserLoading(this);
	}

	/// <summary>
	/// The GUI matrix is set before anything is drawn, and the dialog, back button and group header
	/// are drawn before the candidate list.
	/// </summary>
	private void OnGUI()
	{
		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI();
		Core.OnGroupGUI();
		list.OnGUI();
	}
}
