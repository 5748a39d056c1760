/*
 * Builds the settings menu for the group held in Core.Group and runs the owner and member actions
 * reached from it. Initialize creates one ItemList. Each entry is shown or collapsed based on
 * ownership or permission, and its click either pushes another level or asks for confirmation
 * before calling Core.Client. Five entries reuse the GroupMembers level, each setting a header, a
 * member status and one of this class's private methods as Core.ActionToMember before pushing it.
 * Of those methods, all but ShowProfile return early for non-owners and confirm through a dialog
 * before sending a request.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;

public class GroupSettings : SceneScript {
	private ItemList list;

	public override void Initialize() {
		// The entries are opened by BeginArea and BeginVertical and closed in reverse order by
		// EndVertical and EndArea at the end of the list, so new entries belong between them.
		list = new ItemList(2) {
			Items = new List<ItemFolder> {
				ItemFolder.BeginArea(new Rect(224, 272, 1472, 660)),
				ItemFolder.BeginVertical(1472, 660),
				new ItemFolder (2) { Name = TextResource.scene_group_members, Click = ()=>{
							// Members entry: lists Joined members with adding disabled and
							// ShowProfile as the member action, setting all four Core fields
							// before PushLevel.
							Core.MembersHeader = TextResource.scene_group_members;
							Core.TargetMemberStatus = MemberStatus.Joined; 
							Core.AddGroupMembersEnabled = false;
							Core.ActionToMember = ShowProfile; 
							Core.PushLevel("GroupMembers");} },
				new ItemFolder (2) { Name = TextResource.button_add_group_members, 
						IsCollapsed = new GetHandler<bool>(()=> Core.Group.Permission == GroupPermission.Private && !Core.Group.IsOwner),
						Click = ()=>{Core.PushLevel("AddGroupMembers");} },
				new ItemFolder (2) { 
						IsCollapsed = new GetHandler<bool>(()=>!Core.Group.IsOwner),
						Name = TextResource.scene_edit_group, Click = ()=>{Core.PushLevel("CreateGroup");} },
				new ItemFolder (2) { 
						IsCollapsed = new GetHandler<bool>(()=>Core.Group.IsOwner),
						Name = TextResource.scene_group_info, Click = ()=>{Core.PushLevel("CreateGroup");} },
				new ItemFolder (2) { Name = TextResource.scene_change_wallpaper, IsCollapsed = ()=>true, Click = ()=>{Core.PushLevel("BackgroundSelector");} },
				new ItemFolder (2) { 
							GetName = new GetHandler<string>(
								()=> Core.Group.Permission == GroupPermission.Public ? TextResource.button_make_private : TextResource.button_make_public),
									IsCollapsed = ()=>true,
						Click = ()=>{Core.ShowDialog(Core.Group.Permission == GroupPermission.Public ? TextResource.group_to_make_private : TextResource.group_to_make_public, (react, ex)=>{
									if(Core.TestResult(react, ex))
									{
										// Sends a copy of the group with only the permission
										// flipped, e.g. Public becomes Private; Core.Group keeps
										// its old permission until the server result passes
										// GroupTalkTest.
										var edit = new Group{
														Id = Core.Group.Id,
														About = Core.Group.About, 
														Name = Core.Group.Name, 
														Owner = Core.Group.Owner, 
														Permission = Core.Group.Permission == GroupPermission.Public ? GroupPermission.Private : GroupPermission.Public,
														Tags = Core.Group.Tags,
														IsOwner = Core.Group.IsOwner};
										
										Core.Client.EditGroup(edit, (react2, ex2)=>{
											if(Core.GroupTalkTest(react2, ex2))
											{
												// Applies the permission that was sent, so the
												// GetName label above switches to the opposite
												// action.
												Core.Group.Permission = edit.Permission;
											}
											else
											{
												Core.ShowOkDialog(react2, ex2);
											}
										});
									}
								});} },
				new ItemFolder (2) { Name = TextResource.scene_pending_users, IsCollapsed = ()=>Core.Group.IsOwner == false, Click = ()=>{
							// Pending users entry, shown only to owners: lists Waiting members and
							// uses Accept as the member action.
							Core.MembersHeader = TextResource.scene_pending_users;
							Core.TargetMemberStatus = MemberStatus.Waiting; 
							Core.AddGroupMembersEnabled = false;
							Core.ActionToMember = Accept; 
							Core.PushLevel("GroupMembers");} },
				new ItemFolder (2) { Name = TextResource.scene_transfer_ownership, IsCollapsed = ()=>true, Click = ()=>{
							Core.MembersHeader = TextResource.scene_transfer_ownership;
							Core.AddGroupMembersEnabled = false;
							Core.TargetMemberStatus = MemberStatus.Joined; 
							Core.ActionToMember = Handover; 
							Core.PushLevel("GroupMembers");} },
				new ItemFolder (2) { Name = TextResource.scene_group_block_users, IsCollapsed = ()=>true, Click = ()=>{
							Core.MembersHeader = TextResource.scene_group_block_users;
							Core.TargetMemberStatus = MemberStatus.Joined; 
							Core.AddGroupMembersEnabled = false;
							Core.ActionToMember = Block; 
							Core.PushLevel("GroupMembers");} },
				new ItemFolder (2) { Name = TextResource.scene_group_unblock_users, IsCollapsed = ()=>Core.Group.IsOwner == false,  Click = ()=>{
							Core.MembersHeader = TextResource.scene_group_unblock_users;
							Core.AddGroupMembersEnabled = false;
							Core.TargetMemberStatus = MemberStatus.Blocked; 
							Core.ActionToMember = Unblock; 
							Core.PushLevel("GroupMembers");} },
				new ItemFolder (2) { Name = TextResource.scene_delete_group, IsCollapsed = ()=>Core.Group.IsOwner == false, 
						Click = ()=>{Core.ShowDialog(TextResource.group_to_delete, (react, ex)=>{
											if(Core.TestResult(react, ex))
											{
												// The group is removed only after the confirm dialog
												// passes TestResult, and on success the return to
												// Groups is queued through EnqueueTask.
												Core.Client.RemoveGroup(Core.Group.Id, (react2, ex2)=>{
													if(Core.GroupTalkTest(react2, ex2))
													{
														Core.EnqueueTask(()=>{Core.PopLevel("Groups");});
													}
												});
											}
										});} },
				new ItemFolder (2) { Name = TextResource.scene_leave_group, IsCollapsed = ()=>Core.Group.IsOwner == true, 
						Click = ()=>{Core.ShowDialog(TextResource.group_to_leave, (react, ex)=>{
											if(Core.TestResult(react, ex))
											{
												// Leaving is done by removing Core.AccountName from
												// the group's members; the entry is collapsed for
												// owners.
												Core.Client.RemoveGroupMember(Core.Group.Id, Core.AccountName, (react2, ex2)=>{
													if(Core.GroupTalkTest(react2, ex2))
													{
														Core.EnqueueTask(()=>{Core.PopLevel("Groups");});
													}
												});
											}
										});} },
				ItemFolder.EndVertical,
				ItemFolder.EndArea,
				}};
	}

	/// <summary>
	/// Fetches the member's profile and shows it in a queued task; getMembers is not used, and a
	/// failed Core.Test shows nothing further here.
	/// </summary>
	private void ShowProfile(Member member, Core.GetListHandler<bool, Member, MemberStatus> getMembers) {
		Core.Client.GetProfile(member.AccountName, (react, ex)=>{
			if(Core.Test(react, ex))
			{
				Core.EnqueueTask(()=>{Core.ShowProfile(member, react.Content);});
			}
		});
	}

	/// <summary>
	/// Ownership transfer: non-owners return silently, and picking one's own account shows a
	/// message instead of sending a request.
	/// </summary>
	private void Handover(Member member, Core.GetListHandler<bool, Member, MemberStatus> getMembers) {
		if(Core.Group.IsOwner == false) 
			return;

		if(Core.AccountName == member.AccountName)
		{
			Core.ShowOkDialog(TextResource.group_owner_is_me, null);
			return;
		}
		
		Core.ShowDialog(string.Format(TextResource.group_owner_to_change, member.Name), (react, ex)=>{
			if(Core.TestResult(react, ex))
			{
				// The edit request carries the chosen member as Owner and copies the other fields
				// unchanged, including Permission.
				var group = new Group{
					Id = Core.Group.Id,
					Owner = member,
					Name = Core.Group.Name, 
					About = Core.Group.About, 
					Tags = Core.Group.Tags, 
					Permission = Core.Group.Permission
				};
				Core.Client.EditGroup(group, (react2, ex2)=>{
					Core.EnqueueTask(()=>{
						if(Core.GroupTalkTest(react2, ex2))
						{
							// Local state changes only on success: the current account stops being
							// owner, so owner-only entries collapse, and PopLevel leaves the
							// member list.
							Core.Group.Owner = member;
							Core.Group.IsOwner = false;
							Core.ShowOkDialog(string.Format(TextResource.group_owner_changed, member.Name), null);
							Core.PopLevel();
						}
						else
						{
							Core.ShowOkDialog(TextResource.failed, null);
						}
					});
				});
			}
		});
	}

	private void Accept(Member member, Core.GetListHandler<bool, Member, MemberStatus> getMembers) {
		if(Core.Group.IsOwner == false) 
			return;
		
		Core.ShowDialog(string.Format(TextResource.group_member_to_accept, member.Name, Core.Group.Name), (react, ex)=>{
			if(Core.TestResult(react, ex))
			{
				var group = new Group{
					Id = Core.Group.Id,
					Owner = Core.Group.Owner,
					Name = Core.Group.Name, 
                    About = Core.Group.About, 
					Tags = Core.Group.Tags, 
				};
				Core.Client.AcceptGroupMember(Core.Group.Id, member.AccountName, (react2, ex2)=>{
					// getMembers receives the server result plus the member and its new status
					// Joined; its boolean chooses between the success message and an error dialog
					// built from the same result.
					if(getMembers(react2, ex2, member, MemberStatus.Joined))
					{
						Core.ShowOkDialog(string.Format(TextResource.group_member_accepted, member.Name, Core.Group.Name), null);
					}
					else
					{
						Core.ShowOkDialog(react2, ex2);
					}
				});
			}
		});
		
	}
	
	private void Block(Member member, Core.GetListHandler<bool, Member, MemberStatus> getMembers) {
		if(Core.Group.IsOwner == false)
			return;

		// Only the owner gets past the check above, so a member matching Core.AccountName is the
		// owner, who cannot be blocked.
		if(member.AccountName == Core.AccountName)
		{
			Core.ShowOkDialog(TextResource.unable_to_block_group_owner, null);
			return;
		}
		
		Core.ShowDialog(string.Format(TextResource.group_member_to_block, member.Name), (react, ex)=>{
			if(Core.TestResult(react, ex))
			{
				var group = new Group{
					Id = Core.Group.Id,
					Owner = Core.Group.Owner,
					Name = Core.Group.Name, 
					About = Core.Group.About, 
					Tags = Core.Group.Tags, 
				};
				Core.Client.BlockGroupMember(group.Id, member.AccountName, (react2, ex2)=>{
					// Reports the member with status Blocked on success, otherwise shows the error
					// from the result.
					if(getMembers(react2, ex2, member, MemberStatus.Blocked))
					{
						Core.ShowOkDialog(string.Format(TextResource.group_member_blocked, member.Name), null);
					}
					else
					{
						Core.ShowOkDialog(react2, ex2);
					}
				});
			}
		});
		
	}
	
	/// <summary>
	/// Member action for the blocked list; on success the member is reported with Joined status.
	/// </summary>
	private void Unblock(Member member, Core.GetListHandler<bool, Member, MemberStatus> getMembers) {
		// Same owner-only guard as Block, without the self check.
		if(Core.Group.IsOwner == false)
			return;
		
		Core.ShowDialog(string.Format(TextResource.group_member_to_unblock, member.Name), (react, ex)=>{
			if(Core.TestResult(react, ex))
			{
				var group = new Group{
					Id = Core.Group.Id,
					Owner = Core.Group.Owner,
					Name = Core.Group.Name, 
					About = Core.Group.About, 
					Tags = Core.Group.Tags, 
				};
				Core.Client.UnblockGroupMember(group.Id, member.AccountName, (react2, ex2)=>{
					if(getMembers(react2, ex2, member, MemberStatus.Joined))
					{
						Core.ShowOkDialog(string.Format(TextResource.group_member_unblocked, member.Name), null);
					}
					else
					{
						Core.ShowOkDialog(react2, ex2);
					}
				});
			}
		});
		
	}

	void OnGUI()
	{
		// SetGUIMatrix runs first so the dialog, back button, group GUI and menu drawn after it
		// all use its transform.
		Core.SetGUIMatrix();
		
		Core.OnDialogGUI();
		Core.OnBackGUI();
		
		Core.OnGroupGUI();

		list.OnGUI();
	}
}
