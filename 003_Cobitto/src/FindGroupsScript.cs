/*
 * Finds groups by tag or from hot and latest rankings, pages through the results, and opens a
 * dialog or the Messages level when a group is clicked. Initialize restores the last tag, signs in
 * and then runs a tag search. Each request goes through GetGroups(Direction), which builds a range
 * query from the groups already held, marks Core busy and passes UpdateItems as the callback.
 * UpdateItems merges the returned page into Groups and rebuilds the item list that OnGUI draws
 * every frame. CreateActionItems takes a reload callback, and this scene passes its own GetGroups
 * overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using UnityEngine;

using Group = Cyvanix.Cobitto.Net.Group;
using Resource = TextResource;

public class FindGroupsScript : SceneScript
{
	public int ItemsPerPage = 5;
	public List<Group> Groups = new List<Group>(0);
	public GUIStyle MessageFrameStyle, ProfileStyle;
	Vector2 scrollPosition;
	/// <summary>
	/// The tab and pane lambdas read this field on every frame, so changing it shows or hides the
	/// tag pane without rebuilding the items.
	/// </summary>
	Mode mode = Mode.Tag;
	readonly ItemList list = new ItemList(0);
	/// <summary>
	/// Stored so that UpdateItems can pass the same direction to NetHelper.Page when the response
	/// arrives.
	/// </summary>
	Direction direction;
	public string groupTag = String.Empty;

	public override void Initialize()
	{
		groupTag = Core.SearchGroupTag;
		list.Items = CreateItems(Groups);
		Core.SignIn((Result<bool> react, Exception ex) => {
			if (Core.Test(react, ex))
				GetGroups(Mode.Tag);
		});
	}

	void OnDestroy()
	{
		// Writes the edited tag back so that the next Initialize starts with it.
		Core.SearchGroupTag = groupTag;
	}

	/// <summary>
	/// Combines all four statuses and is passed to Core.RemoveTargetIfLeft after a join or cancel
	/// request.
	/// </summary>
	MemberStatus filter = MemberStatus.NotJoined | MemberStatus.Joined | MemberStatus.Waiting | MemberStatus.Blocked;

	/// <summary>
	/// Has the handler signature that CreateActionItems expects. Core drops or keeps the target in
	/// Groups according to the filter and the new status, and then the current page is reloaded.
	/// The reload happens whether or not the test succeeded.
	/// </summary>
	bool GetGroups(Result<bool> react, Exception ex, Group target, MemberStatus willBe)
	{
		var isSucceeded = Core.Test(react, ex);
		Core.RemoveTargetIfLeft(Groups, filter, isSucceeded, target, willBe);
		GetGroups(Direction.Current);
		return isSucceeded;
	}

	void GetGroups(Mode mode)
	{
		// A search or a ranking tab starts at its list's first page, not at the groups shown.
		Groups = new List<Group>(0);
		this.mode = mode;
		GetGroups(Direction.Current);
	}

	void GetGroups(Direction direction)
	{
		// None means that no page change was asked for, so no request is sent and the stored
		// direction stays as it was.
		if (direction == Direction.None)
			return;
		this.direction = direction;
		// An empty tag skips the tag search and leaves the direction stored; Hot and Latest need
		// no tag.
		if (mode == Mode.Tag && String.IsNullOrEmpty(groupTag)) {
			Debug.Log("Skipped to GetGroups due to search tag is empty or null.");
			return;
		}
		// If the tag differs from the last one searched, the held groups are dropped, so the query
		// starts from the first page instead of paging on from the old results.
		if (Core.SearchGroupTag != groupTag)
			Groups = new List<Group>(0);
		Core.SearchGroupTag = groupTag;
		// The range is built from the held groups, the page size and the direction. When Groups is
		// empty, it describes the first page.
		var query = Cyvanix.Cobitto.Net.Range.Create(Groups, ItemsPerPage, direction);
		switch (mode)
		{
			case Mode.Tag:
				Core.Client.FindGroupsByTags(groupTag, query, UpdateItems);
				// Each request enters busy, and UpdateItems leaves it once the response is
				// handled.
				Core.EnterBusy();
				break;
			case Mode.Hot:
				Core.Client.FindHotGroups(query, UpdateItems);
				Core.EnterBusy();
				break;
			case Mode.Latest:
				Core.Client.FindLatestGroups(query, UpdateItems);
				Core.EnterBusy();
				break;
			case Mode.Pending:
				Core.Client.GetGroups(query, UpdateItems);
				Core.EnterBusy();
				break;
		}
	}

	void UpdateItems(Result<GroupRegistry> react, Exception ex)
	{
		// LeaveBusy runs first inside the queued task, so the busy state clears on failure as well
		// as on success.
		Core.EnqueueTask(() => {
			Core.LeaveBusy();
			if (Core.Test(react, ex))
				if (react.Content != null && react.Content.Groups != null)
					Groups = NetHelper.Page(Groups, react.Content.Groups, direction, ItemsPerPage);
			// The list is rebuilt even when the test fails, so it always shows whatever Groups
			// holds.
			list.Items = CreateItems(Groups);
		});
	}

	/// <summary>
	/// Builds a left area with the tabs and the tag pane, a right area with one button per group or
	/// a notice when there are none, and then the pager. Begin and End items are paired by their
	/// order in this sequence.
	/// </summary>
	List<ItemFolder> CreateItems(List<Group> groups)
	{
		var script = Core.ResourcesScript;
		return (new ItemFolder[] {
			ItemFolder.BeginArea(new Rect(180, 272, 736, 660)),
			ItemFolder.BeginVertical(736, 400),
			Core.CreateTabItem(Resource.search_tag, () => mode == Mode.Tag, () => mode = Mode.Tag, () => !Debug.isDebugBuild),
			new ItemFolder(FolderType.BeginVertical) {
				IsCollapsed = () => mode != Mode.Tag,
				GUI = (item, selected) => {
					// This vertical group is closed by the later item that calls EndVertical, so
					// those items must stay in this order.
					GUILayout.BeginVertical(script.PaneStyle, GUILayout.Width(736));
					return selected;
				}
			},
			new ItemFolder(FolderType.Button) {
				IsCollapsed = () => mode != Mode.Tag,
				GUI = (item, selected) => {
					GUILayout.Label(Resource.search_tag, script.LabelStyle);
					// The row holds the text area and the Search button and is closed by the
					// EndHorizontal in the next tag item.
					GUILayout.BeginHorizontal();
					// Input is capped at Core.GroupTagMaximumLength, and the style switches to the
					// editable one while the field is selected.
					groupTag = Core.TextArea(groupTag, ref selected, true, Core.GroupTagMaximumLength, false, false, selected ? script.EditableTextAreaStyle : script.TextAreaStyle, GUILayout.Width(592));
					return selected;
				}
			},
			new ItemFolder(FolderType.Button) {
				Name = "Search",
				IsCollapsed = () => mode != Mode.Tag,
				IsEnabled = () => !string.IsNullOrEmpty(groupTag),
				Style = Core.ResourcesScript.SearchStyle,
				FocusedStyle = Core.ResourcesScript.SearchFocusedStyle,
				Width = 96,
				Height = 96,
				Click = () => GetGroups(Mode.Tag)
			},
			new ItemFolder(FolderType.BeginVertical) {
				IsCollapsed = () => mode != Mode.Tag,
				GUI = (item, selected) => {
					GUILayout.EndHorizontal();
					GUILayout.Label(Resource.search_public_groups_by_tag, script.LabelStyle);
					return false;
				}
			},
			new ItemFolder(FolderType.BeginVertical) {
				IsCollapsed = () => mode != Mode.Tag,
				GUI = (item, selected) => {
					GUILayout.EndVertical();
					return selected;
				}
			},
			Core.CreateTabItem(Resource.button_hot, () => mode == Mode.Hot, () => GetGroups(Mode.Hot), () => !Debug.isDebugBuild),
			Core.CreateTabItem(Resource.button_latest, () => mode == Mode.Latest, () => GetGroups(Mode.Latest), () => !Debug.isDebugBuild),
			ItemFolder.EndVertical,
			ItemFolder.EndArea,
			ItemFolder.BeginArea(new Rect(916, 224, 830, 720f), Core.ResourcesScript.PaneStyle)
		}).Concat(groups.Select((group, index) => {
			return new ItemFolder(FolderType.Button) {
				GUI = (item, selected) => {
					// When OnGroupGUI reports a press, PerformClick runs the Click handler below
					// for this item.
					var r = Core.OnGroupGUI(group, selected);
					if (r) Core.PerformClick(item);
					return r;
				},
				Click = () => {
					// NotJoined and Waiting open the same action dialog. The buttons in it depend
					// on the status.
					switch (group.MemberStatus)
					{
						case MemberStatus.NotJoined:
						{
							var title = string.Format(Resource.group_request_to_send, group.Name);
							var message = new ItemList(0)
							{
								Items = CreateActionItems(group, GetGroups).ToList()
							};
							Core.ShowDialog(title, message);
						}
							break;
						case MemberStatus.Joined:
							// The group is stored in Core before the level is pushed.
							Core.Group = group;
							Core.PushLevel("Messages");
							break;
						case MemberStatus.Waiting:
						{
							var title = string.Format(Resource.group_request_to_cancel, group.Name);
							var message = new ItemList(0)
							{
								Items = CreateActionItems(group, GetGroups).ToList()
							};
							Core.ShowDialog(title, message);
						}
							break;
						case MemberStatus.Blocked:
							Core.ShowOkDialog(string.Format(Resource.failed_to_enter_group, group.Name), null);
							break;
					}
				}
			};
		}).Concat(Core.CreateNoticeIfEmpty(Groups))).Concat(new ItemFolder[] {
			ItemFolder.EndArea
		}).Concat(Core.CreatePagerItems(() => GetGroups(Core.OnPageGUI(new Rect(1752, 268, 84, 642))))).ToList();
	}


	/// <summary>
	/// Builds dialog buttons: info for any status except Blocked, join for NotJoined, cancel for
	/// Waiting. After a successful request, the status is updated locally before the list reloads.
	/// </summary>
	public static IEnumerable<ItemFolder> CreateActionItems(Group group, Core.GetListHandler<bool, Group, MemberStatus> getGroups)
	{
		yield return ItemFolder.BeginDialogButtonsArea;
		yield return ItemFolder.BeginHorizontal;
		yield return ItemFolder.FlexibleSpace;
		// Blocked groups get no info button. Since join and cancel need NotJoined or Waiting, such
		// a dialog holds only the layout items.
		if (group.MemberStatus != MemberStatus.Blocked)
			yield return new ItemFolder(FolderType.Button) {
				Name = Resource.scene_group_info,
				Width = 0,
				Click = () => {
					Debug.Log("scene_group_info clicked");
					Core.CloseDialog();
					Core.Group = group;
					Core.PushLevel("CreateGroup");
				}
			};
		if (group.MemberStatus == MemberStatus.NotJoined) {
			yield return new ItemFolder(FolderType.Button) {
				Name = Resource.button_add_group,
				Width = 0,
				Click = () => {
					Core.CloseDialog();
					Core.EnqueueTask(() => {
						Core.EnterBusy();
						// The dialog closes before the request is queued, and the response is
						// queued again through EnqueueTask. The status is set to Waiting before
						// getGroups runs.
						Core.Client.ApplyGroupMember(group.Id, new React<bool>((react, ex) => { Core.EnqueueTask(() => {
							if (Core.Test(react, ex)) {
								group.MemberStatus = MemberStatus.Waiting;
								Core.ShowOkDialog(string.Format(Resource.group_request_sent, group.Name), null);
								getGroups(react, ex, group, MemberStatus.Waiting);
							}
							Core.LeaveBusy();
						});}));
					});
				}
			};
		}
		if (group.MemberStatus == MemberStatus.Waiting) {
			yield return new ItemFolder(FolderType.Button) {
				Name = Resource.button_cancel_request,
				Width = 0,
				Click = () => {
					// Cancel removes the signed-in account's own membership. LeaveBusy runs after
					// the result is tested, whatever the outcome.
					Core.EnterBusy();
					Core.Client.RemoveGroupMember(group.Id, Core.AccountName, new React<bool>((react, ex) => { Core.EnqueueTask(() => {
						if (Core.Test(react, ex)) {
							group.MemberStatus = MemberStatus.NotJoined;
							Core.ShowOkDialog(Resource.group_request_canceled, null);
							getGroups(react, ex, group, MemberStatus.NotJoined);
						}
						Core.LeaveBusy();
					});}));
				}
			};
		}
		yield return ItemFolder.FlexibleSpace;
		yield return ItemFolder.EndHorizontal;
		yield return ItemFolder.EndArea;
		yield return ItemFolder.Close;
	}


	void Update()
	{
		// Runs every frame, and the scroll position carries across frames in the field.
		Core.HandleScroll(ref scrollPosition);
	}

	void OnGUI()
	{
		// The matrix is set first so that all later drawing is scaled. The dialog and the back
		// control are drawn before the list.
		Core.SetGUIMatrix();

		Core.OnDialogGUI();
		Core.OnBackGUI();

		list.OnGUI();
	}



	/// <summary>
	/// Tag, Hot and Latest match the tabs. Pending fetches through Client.GetGroups.
	/// </summary>
	enum Mode
	{
		Tag,
		Hot,
		Latest,
		Pending,
	}
}
