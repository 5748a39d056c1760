/*
 * Shows a group in a form that creates a new group, edits an existing one, or only displays it,
 * depending on whether Core.Group is set and whether the user is its joined owner. Every field
 * writes into the private edit copy, which Revert fills from Core.Group; for an existing group the
 * save button compares the two and enables only when something differs. Creating goes through
 * AddGroup and OnSaved, which on success moves on to the new group's talk and then to adding
 * members. Editing goes through EditGroup, which refreshes Core.Group and edit from the server's
 * answer. Users who have not joined get a button to ask to join.
 */
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FolderButtonGUIHandler = Cyvanix.Cobitto.ItemFolderGUIHandler;
using Group = Cyvanix.Cobitto.Net.Group;
using GroupAdministrator = Cyvanix.Cobitto.User;
using ItemFolder = Cyvanix.Cobitto.ItemFolder;
using ItemList = Cyvanix.Cobitto.ItemList;
using MemberStatus = Cyvanix.Cobitto.Net.MemberStatus;

public class CreateGroupScript : SceneScript
{
	private ItemList list;
	/// <summary>
	/// Working copy bound to every field; it starts with a default name and ten empty tags because
	/// the ten tag fields index Tags from 0 to 9.
	/// </summary>
	private readonly Group edit = new Group
	{
		Name = TextResource.default_group_name,
		About = string.Empty,
		Tags = new List<string>
		{
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
		},
	};

	private static bool NewGroup
	{
		get
		{
			// With no current group, the screen creates one.
			return Core.Group == null;
		}
	}

	private static bool Editable
	{
		get
		{
			// Because && binds tighter than ||, this is true for a new group, or for an existing
			// one the user has joined and owns.
			return NewGroup || Core.Group.MemberStatus == MemberStatus.Joined && Core.Group.IsOwner;
		}
	}

	private void Revert()
	{
		edit.Id = Core.Group.Id;
		edit.Name = Core.Group.Name ?? string.Empty;
		edit.About = Core.Group.About ?? string.Empty;
		// Tags is rebuilt rather than shared with Core.Group, so typing into a tag does not change
		// the group, and Equals can still see the difference.
		edit.Tags = new List<string>(10);
		edit.MemberStatus = Core.Group.MemberStatus;
		edit.IsOwner = Core.Group.IsOwner;
		if (Core.Group.Tags != null)
		{
			Debug.Log("Before: " + Helper.ToCsv(Core.Group.Tags));
			Core.Group.Tags.ForEach(i => edit.Tags.Add(i));
		}
		// Pads the list to ten entries so every tag field has a slot; a group with 3 tags gets 7
		// empty strings, and one with more than ten keeps them all.
		for (int i = edit.Tags.Count; i < 10; i++)
		{
			edit.Tags.Add(string.Empty);
		}
		edit.Permission = Core.Group.Permission;
		Debug.Log("After: " + Helper.ToCsv(edit.Tags));
	}

	private bool Equals()
	{
		// Drives the save button for existing groups; it is false as soon as the name, about text,
		// permission or tags differ from Core.Group.
		return edit.Name == Core.Group.Name && edit.About == Core.Group.About && edit.Permission == Core.Group.Permission && Equals(edit.Tags, Core.Group.Tags);
	}

	private static bool Equals(List<string> a, List<string> b)
	{
		// Same reference, including both null.
		if (a == b)
		{
			return true;
		}
		if (a == null || b == null)
		{
			return false;
		}
		int i;
		int count = Math.Min(a.Count, b.Count);
		for (i = 0; i < count; i++)
		{
			// Null and empty count as the same, so a cleared tag matches a missing one.
			if (a[i] != b[i])
			{
				if (!string.IsNullOrEmpty(a[i]) || !string.IsNullOrEmpty(b[i]))
				{
					return false;
				}
			}
		}
		// Entries past the end of the shorter list must all be empty; x, empty, empty against x is
		// equal, while x, y against x is not.
		for (List<string> list = ((a.Count < b.Count) ? b : a); i < list.Count; i++)
		{
			if (!string.IsNullOrEmpty(list[i]))
			{
				return false;
			}
		}
		return true;
	}

	public override void Initialize()
	{
		ResourcesScript resources = Core.ResourcesScript;
		// For an existing group, edit is filled before the form is built, and the header depends
		// on Editable.
		if (!NewGroup)
		{
			Revert();
			Header.text = (Editable ? TextResource.scene_edit_group : TextResource.scene_group_info);
		}
		list = new ItemList
		{
			Items = new List<ItemFolder>
			{
				ItemFolder.BeginHorizontal,
				ItemFolder.FlexibleSpace,
				ItemFolder.BeginVertical(),
				ItemFolder.Space(28f),
				new ItemFolder((int)FolderType.Default)
				{
					GUI = (item, selected) =>
					{
						// The status area is drawn from edit rather than Core.Group, and it never
						// reports itself as selected.
						Core.OnGroupStatusGUI(edit);
						return false;
					},
				},
				ItemFolder.EndVertical,
				ItemFolder.Space(20f),
				ItemFolder.BeginVertical(),
				new ItemFolder((int)FolderType.Button)
				{
					GUI = (item, selected) =>
					{
						GUILayout.BeginHorizontal(GUILayout.Width(300f));
						GUILayout.Label(TextResource.group_name, resources.LabelStyle);
						if (Editable)
						{
							GUILayout.Label(TextResource.group_name_info, resources.LabelStyle);
						}
						GUILayout.EndHorizontal();
						// The text area is read-only when not Editable and gets the editable style
						// only while it is both selected and editable; the updated selected value
						// is returned to the list.
						edit.Name = Core.TextArea(edit.Name, ref selected, Editable, Core.GroupNameMaximumLength, false, false, selected && Editable ? resources.EditableTextAreaStyle : resources.TextAreaStyle, GUILayout.Width(Core.ListItemWidth), GUILayout.Height(96f));
						return selected;
					},
				},
				ItemFolder.EndVertical,
				ItemFolder.FlexibleSpace,
				ItemFolder.EndHorizontal,
				new ItemFolder((int)FolderType.Button)
				{
					GUI = (item, selected) =>
					{
						GUILayout.BeginHorizontal(GUILayout.Width(300f));
						GUILayout.Label(TextResource.group_about, resources.LabelStyle);
						if (Editable)
						{
							GUILayout.Label(TextResource.group_about_info, resources.LabelStyle);
						}
						GUILayout.EndHorizontal();
						edit.About = Core.TextArea(edit.About, ref selected, Editable, Core.GroupAboutMaximumLength, false, false, selected && Editable ? resources.EditableTextAreaStyle : resources.TextAreaStyle, GUILayout.Width(1728f), GUILayout.Height(168f));
						return selected;
					},
				},
				ItemFolder.BeginHorizontal,
				ItemFolder.FlexibleSpace,
				ItemFolder.BeginVertical(),
				AddTagItem(0, true, false, true),
				ItemFolder.Space(20f),
				AddTagItem(1, false, false, false),
				ItemFolder.Space(20f),
				AddTagItem(2, false, false, false),
				ItemFolder.Space(20f),
				AddTagItem(3, false, false, false),
				ItemFolder.Space(20f),
				AddTagItem(4, false, true, false),
				ItemFolder.Space(20f),
				AddTagItem(5, true, false, false),
				ItemFolder.Space(20f),
				AddTagItem(6, false, false, false),
				ItemFolder.Space(20f),
				AddTagItem(7, false, false, false),
				ItemFolder.Space(20f),
				AddTagItem(8, false, false, false),
				ItemFolder.Space(20f),
				AddTagItem(9, false, true, false),
				ItemFolder.EndVertical,
				ItemFolder.FlexibleSpace,
				ItemFolder.EndHorizontal,
				ItemFolder.BeginHorizontal,
				ItemFolder.FlexibleSpace,
				new ItemFolder((int)FolderType.Button)
				{
					Width = 0f,
					GetName = () => (edit.Permission == Cyvanix.Cobitto.Net.GroupPermission.Private) ? TextResource.button_make_public : TextResource.button_make_private,
					IsCollapsed = () => !Editable || NewGroup || (edit.Permission != Cyvanix.Cobitto.Net.GroupPermission.Private && edit.Permission != Cyvanix.Cobitto.Net.GroupPermission.Public),
					Click = () =>
					{
						// The label names the permission the button switches to. Values other than
						// Public and Private stay unchanged, and the button is collapsed for them
						// anyway.
						switch (edit.Permission)
						{
						case Cyvanix.Cobitto.Net.GroupPermission.Public:
							edit.Permission = Cyvanix.Cobitto.Net.GroupPermission.Private;
							break;
						case Cyvanix.Cobitto.Net.GroupPermission.Private:
							edit.Permission = Cyvanix.Cobitto.Net.GroupPermission.Public;
							break;
						}
					},
				},
				new ItemFolder((int)FolderType.Button)
				{
					Width = 0f,
					Name = NewGroup ? TextResource.button_create : TextResource.button_save,
					IsCollapsed = () => !Editable,
					// The default name is blank lines, so a name of blanks only counts as empty.
					IsEnabled = () => !string.IsNullOrEmpty(edit.Name.Trim()) && (NewGroup || !Equals()),
					Click = NewGroup ? new Action(AddGroup) : new Action(EditGroup),
				},
				new ItemFolder((int)FolderType.Default)
				{
					Width = 0f,
					Name = "Owner",
					IsCollapsed = () => Editable || Core.Group.Owner == null,
					GUI = (item, selected) =>
					{
						// Shown only to viewers who cannot edit and only when the group has an
						// owner, so Owner is not null here.
						GUILayout.Label(string.Format(TextResource.group_owner_info, Core.Group.Owner.Name), resources.LabelStyle);
						return false;
					},
				},
				new ItemFolder((int)FolderType.Button)
				{
					Width = 0f,
					Name = TextResource.button_add_group,
					IsCollapsed = () => NewGroup || Core.Group.MemberStatus != MemberStatus.NotJoined,
					Click = delegate
					{
						// The group is captured before the request, so the Waiting status goes
						// to the group the request was made for even if Core.Group changes
						// meanwhile.
						Group group = Core.Group;
						Core.CloseDialog();
						Core.EnqueueTask(delegate
						{
							Core.EnterBusy();
							Core.Client.ApplyGroupMember(Core.Group.Id, delegate(Result<bool> react, Exception ex)
							{
								Core.EnqueueTask(delegate
								{
									// On success the status becomes Waiting, which also collapses
									// this join button because it shows only for NotJoined;
									// LeaveBusy runs on both outcomes.
									if (Core.Test(react, ex))
									{
										group.MemberStatus = MemberStatus.Waiting;
										Core.ShowOkDialog(string.Format(TextResource.group_request_sent, group.Name));
									}
									Core.LeaveBusy();
								});
							});
						});
					},
				},
				ItemFolder.FlexibleSpace,
				ItemFolder.EndHorizontal,
			},
		};
		// A debug-only button for new groups; NewGroup is true inside this branch, so Click is
		// AddForum.
		if (NewGroup && Debug.isDebugBuild)
		{
			list.Items.Add(new ItemFolder((int)FolderType.Button)
			{
				Rect = new Rect(1300f, 0f, 400f, 192f),
				Name = "[dev/admin]\r\nCreate Forum",
				IsCollapsed = () => !Editable,
				IsEnabled = () => !string.IsNullOrEmpty(edit.Name),
				Click = NewGroup ? new Action(AddForum) : new Action(EditGroup),
			});
		}
		// OnGUI draws the form only while signed in; the sign-in result is only passed to
		// Core.Test.
		Core.SignIn((react, ex) =>
		{
			Core.Test(react, ex);
		});
	}

	/// <summary>
	/// Builds the field for one tag index and lays the ten tags out as two rows of five: index 0
	/// draws the caption and opens the first row, 5 opens the second, and 4 and 9 close them.
	/// </summary>
	private ItemFolder AddTagItem(int index, bool beginHorizontal = false, bool endHorizontal = false, bool caption = false)
	{
		ResourcesScript resources = Core.ResourcesScript;
		return new ItemFolder(index % 5 == 0 ? 2 : 1)
		{
			GUI = (item, selected) =>
			{
				if (index == 0)
				{
					GUILayout.BeginHorizontal(GUILayout.Width(300f));
					GUILayout.Label(TextResource.group_tags, resources.LabelStyle);
					if (Editable)
					{
						GUILayout.Label(TextResource.group_tags_info, resources.LabelStyle);
					}
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal(GUILayout.Width(500f));
				}
				else if (index == 5)
				{
					GUILayout.BeginHorizontal(GUILayout.Width(500f));
				}
				// Writes back into edit.Tags, which must hold at least ten entries; both the
				// initializer and Revert ensure that.
				edit.Tags[index] = Core.TextArea(edit.Tags[index], ref selected, Editable, Core.GroupTagMaximumLength, false, false, selected && Editable ? resources.EditableTextAreaStyle : resources.TextAreaStyle, GUILayout.Width(300f), GUILayout.Height(96f));
				if (index == 4)
				{
					GUILayout.EndHorizontal();
				}
				else if (index == 9)
				{
					GUILayout.EndHorizontal();
				}
				return selected;
			},
		};
	}

	private void OnSaved(Result<Group> react, Exception ex)
	{
		Core.EnqueueTask(delegate
		{
			try
			{
				if (Core.GroupTalkTest(react, ex))
				{
					if (NewGroup)
					{
						if (react.Content != null)
						{
							Core.Group = react.Content;
						}
						// Pops back to the Groups level, then pushes Messages and AddGroupMembers;
						// the member screen reads Core.Group and shows its button back to the talk
						// because Messages is now a parent level.
						Core.PopLevel("Groups");
						// Set again after the pop, with the same null check, so a null Content
						// keeps Core.Group for the Messages screen.
						if (react.Content != null)
						{
							Core.Group = react.Content;
						}
						Core.PushLevel("Messages");
						Core.PushLevel("AddGroupMembers");
					}
					else
					{
						Core.ShowOkDialog(TextResource.group_saved);
						// For an existing group, the response replaces Core.Group and Revert
						// copies it into edit, so the form shows the saved values.
						Core.Group = react.Content;
						Revert();
					}
				}
				Core.LeaveBusy();
			}
			catch (Exception e)
			{
				// An exception while handling the result is logged instead of leaving the queued
				// task.
				Debug.Log(e);
			}
		});
	}

	private void AddForum()
	{
		Core.EnterBusy();
		// The Forum permission is set on edit just before it is sent.
		edit.Permission = Cyvanix.Cobitto.Net.GroupPermission.Forum;
		Core.Client.AddGroup(edit, OnSaved);
	}

	private void AddGroup()
	{
		Core.EnterBusy();
		// Groups created here always start as Private, whatever privacy was chosen on the form.
		edit.Permission = Cyvanix.Cobitto.Net.GroupPermission.Private;
		Core.Client.AddGroup(edit, OnSaved);
	}

	private void EditGroup()
	{
		Core.EnterBusy();
		// Unlike OnSaved, the result is handled in the callback itself without EnqueueTask, and
		// Core.Group and edit are refreshed only when the response carries a group.
		Core.Client.EditGroup(edit, (react, ex) =>
		{
			if (Core.GroupTalkTest(react, ex))
			{
				if (react.Content != null)
				{
					Core.ShowOkDialog(TextResource.group_saved);
					Core.Group = react.Content;
					Revert();
				}
			}
			Core.LeaveBusy();
		});
	}

	private void OnGUI()
	{
		Core.SetGUIMatrix();
		Core.OnDialogGUI();
		Core.OnBackGUI();
		GUILayout.BeginArea(new Rect(96f, 200f, 1728f, 780f));
		// While a request is running or before sign-in, a placeholder replaces the form, so fields
		// cannot change during a request.
		if (Core.Client.IsSignedIn && !Core.Busy)
		{
			list.OnGUI();
		}
		else
		{
			Core.OnEmptyContentGUI();
		}
		Core.EndBody();
	}

	private void OnDestroy()
	{
		// When the screen is destroyed, empty and null entries are dropped from the current
		// group's tag list.
		if (Core.Group != null && Core.Group.Tags != null)
		{
			Core.Group.Tags = Core.Group.Tags.Where(item => !string.IsNullOrEmpty(item)).ToList();
		}
	}
}
