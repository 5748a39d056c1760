/*
 * A Unity scene script that shows one page of the current group's members at a time and builds the
 * buttons in a member's dialog. Initialize builds an empty list, signs in, then requests the first
 * page, and each reply replaces `members` and rebuilds `list` through a queued task. OnGUI runs
 * every frame: it draws the shared chrome, reads the page control and asks for a page when one is
 * chosen, then draws the list. CreateActionItems yields a member's dialog buttons, each going from
 * confirmation to a server call to a queued result that reports back through the `getMembers`
 * callback. Every server request here is bracketed by EnterBusy and LeaveBusy.
 */
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GroupMembers : SceneScript
{
    /// <summary>
    /// Replaced as a whole by UpdateItems and drawn by OnGUI; the call in Initialize gives it a
    /// value before any members have arrived.
    /// </summary>
    private ItemList list;
    /// <summary>
    /// The page now shown; starts empty, is replaced by NetHelper.Page after each reply, and is
    /// passed to Range.Create to work out the next request.
    /// </summary>
    private List<Cyvanix.Cobitto.Net.Member> members = new List<Member>(0);

    /// <summary>
    /// Page size, passed both to Range.Create for the request and to NetHelper.Page when merging
    /// the reply.
    /// </summary>
    public int ItemsPerPage = 5;

    /// <summary>
    /// Gates the decline button in CreateActionItems; while it is false that button is never
    /// yielded.
    /// </summary>
    static bool CanDecline = false;



    public override void Initialize()
    {
        Header.text = Core.MembersHeader;
        // Builds the list from the still empty `members`, so OnGUI has something to draw while
        // sign-in and the first fetch are pending.
        UpdateItems();
        Core.SignIn(
            (react, ex) =>
            {
                // The first page is requested only when sign-in passes Core.Test.
                if (Core.Test(react, ex))
                {
                    GetMembers(Direction.Next);
                }
            });
    }

    void UpdateItems()
    {
        // Asks for a thumbnail for each member on the page before the rows are built; with no
        // members nothing is requested.
        members.ForEach(member =>
        {
            Core.GetThumbnail(member);
        });
        var resourcesScript = Core.ResourcesScript;
        // A fresh list is built in a local and only assigned to the field at the end, so OnGUI
        // keeps drawing the old list until the new one is complete.
        var list = new ItemList(0);
        // Layout is begin area, add button, one row per member, an empty-list notice, end area.
        // The add button's IsCollapsed reads as (private and not owner) or adding disabled: a
        // private group seen by a non-owner hides it, and so does a disabled add feature even for
        // the owner.
        list.Items = new ItemFolder[]
            { ItemFolder.BeginArea(new UnityEngine.Rect(548F, 340F, 824F, 634F), resourcesScript.PaneStyle)
            , new ItemFolder(ItemType.Button){Name=TextResource.button_add_group_members, Width = 750F, Height = 96F, IsCollapsed=()=>Core.Group.Permission == GroupPermission.Private && !Core.Group.IsOwner || !Core.AddGroupMembersEnabled, Click=()=>Core.PushLevel("AddGroupMembers")}
            }.Concat(members.Select(member=>Core.CreateMemberItem(member, GetMembers)))
                .Concat(Core.CreateNoticeIfEmpty(members))
                .Concat(new ItemFolder[]{ItemFolder.EndArea})
                .ToList();

        this.list = list;
    }

    /// <summary>
    /// Callback handed to each member row and to CreateActionItems; it tests the action's result,
    /// may drop the target, then reloads and returns the test result.
    /// </summary>
    bool GetMembers(Result<bool> react, Exception ex, Member target, MemberStatus willBe)
    {
        var done = Core.GroupTalkTest(react, ex);
        // `done` is passed along so the removal can depend on whether the action succeeded.
        Core.RemoveTargetIfLeft(members, Core.TargetMemberStatus, done, target, willBe);

        // The reload runs whether or not the action succeeded, with the range derived from the
        // list as it now stands.
        GetMembers(Direction.Next);
        return done;
    }


    /// <summary>
    /// Fetches the page in the given direction. None means no page button was pressed and does
    /// nothing.
    /// </summary>
    void GetMembers(Direction direction)
    {
        // OnGUI calls this on every frame, so this check is what keeps frames without a page press
        // from sending requests.
        if (direction== Direction.None)
        {
            return;
        }
        // Busy is entered before the request; the matching LeaveBusy runs in the callback on every
        // outcome.
        Core.EnterBusy();
        // The range comes from the current page, the page size and the direction, so the same call
        // serves paging forward, back and reloading.
        Core.Client.GetGroupMembers(Core.Group.Id, Core.TargetMemberStatus, Range.Create(members, ItemsPerPage, direction),
            (react, ex) =>
            {
                // A failed test or a null member array leaves the current page untouched.
                if (Core.GroupTalkTest(react, ex) && react.Content.Members != null)
                {
                    // The merge and rebuild are deferred through EnqueueTask rather than done
                    // inside the network callback.
                    Core.EnqueueTask(
                        () =>
                        {
                            members = NetHelper.Page(members, react.Content.Members, direction, ItemsPerPage);
                            UpdateItems();
                        });
                }
                // Unlike the dialog actions, busy is left directly in the callback, outside the
                // queued task.
                Core.LeaveBusy();
            });
    }

    void Update()
    {
        // Runs every frame, passing this scene to Core's user loading.
        Core.ProcessUserLoading(this);
    }

    void OnGUI()
    {
        // The GUI matrix is set first so the calls after it draw under it; the list is drawn last,
        // after the shared chrome.
        Core.SetGUIMatrix();
        Core.OnDialogGUI();
        Core.OnBackGUI();
        Core.OnGroupGUI();
        // The page control sits just right of the list area: the list spans x 548 to 1372 (548 +
        // 824), and the control starts at 1384.
        var direction = Core.OnPageGUI(new UnityEngine.Rect(1384F, 340F, 84F, 634F));
        GetMembers(direction);

        list.OnGUI();
    }

    /// <summary>
    /// Yields IMGUI layout items for one member's dialog: opening area and horizontal group, any
    /// buttons that apply, then the matching closers. Each button closes the current dialog and
    /// queues a confirmation; on confirm it sends the request and, on success, reports the member's
    /// new status to `getMembers`.
    /// </summary>
    public static IEnumerable<ItemFolder> CreateActionItems(Member member, Core.GetListHandler<bool, Member, MemberStatus> getMembers)
    {
        yield return ItemFolder.BeginDialogButtonsArea;
        yield return ItemFolder.BeginHorizontal;
        yield return ItemFolder.FlexibleSpace;
        // The profile button is left out when the member's friend status is Blocking.
        if(member.FriendStatus != FriendStatus.Blocking)
        {
            yield return new ItemFolder(ItemType.Button){Name=TextResource.button_profile, Width = 0F, Click=()=> {
                Core.CloseDialog(); Core.ShowProfile(member, member.User.Profile);
            } };
        }
        // Block is offered only to the owner, only for joined members, and not when the friend
        // status is already Blocked.
        if(member.MemberStatus==MemberStatus.Joined && Core.Group.IsOwner && member.FriendStatus!=FriendStatus.Blocked)
        {
            yield return new ItemFolder(ItemType.Button){Name=TextResource.button_block, Width = 0F, Click=()=>
                {
                    // The member dialog is closed before the confirmation is queued, so the two
                    // dialogs do not overlap.
                    Core.CloseDialog();
                    Core.EnqueueTask(
                        () => Core.ShowDialog(string.Format(TextResource.group_member_to_block, member.Name),
                                        (react, ex) =>
                                        {
                                            // The request is sent only if the confirmation result
                                            // passes Core.Test.
                                            if (Core.Test(react, ex))
                                            {
                                                Core.EnterBusy();
                                                Core.Client.BlockGroupMember(Core.Group.Id, member.User.AccountName,
                                                    (react2, ex2) =>
                                                    {
                                                        // The reply is handled in a queued task, and
                                                        // LeaveBusy runs inside it after the outcome is
                                                        // shown.
                                                        Core.EnqueueTask(
                                                            () =>
                                                            {
                                                                if(Core.GroupTalkTest(react2, ex2))
                                                                {
                                                                    // The local count is adjusted on success rather than
                                                                    // refetching the group.
                                                                    Core.Group.JoinedMemberCount--;
                                                                    Core.ShowOkDialog(string.Format(TextResource.group_member_blocked, member.Name), null);
                                                                    // Blocked is the status the member will have, so
                                                                    // RemoveTargetIfLeft can drop it from a list
                                                                    // filtered by another status.
                                                                    getMembers(react2, ex2, member, MemberStatus.Blocked);
                                                                }
                                                                Core.LeaveBusy();
                                                            });
                                                        });
                                                
                                            }
                                        }));
                }
            };
        }
        // Unblock is offered to the owner only for members whose status is Blocked.
        if (member.MemberStatus == MemberStatus.Blocked && Core.Group.IsOwner)
        {
            yield return new ItemFolder(ItemType.Button){Name=TextResource.button_unblock, Width = 0F, Click=()=>
                {
                    Core.CloseDialog();
                    Core.EnqueueTask(
                        () => Core.ShowDialog(string.Format(TextResource.group_member_to_unblock, member.Name),
                                        (react, ex) =>
                                        {
                                            if (Core.Test(react, ex))
                                            {
                                                Core.EnterBusy();
                                                Core.Client.UnblockGroupMember(Core.Group.Id, member.User.AccountName,
                                                    (react2, ex2) =>
                                                    {
                                                        Core.EnqueueTask(
                                                            () =>
                                                            {
                                                                if(Core.GroupTalkTest(react2, ex2))
                                                                {
                                                                    // A member who is unblocked is counted as joined
                                                                    // again.
                                                                    Core.Group.JoinedMemberCount++;
                                                                    Core.ShowOkDialog(string.Format(TextResource.group_member_unblocked, member.Name), null);
                                                                    // Joined is reported as the new status, so a list
                                                                    // filtered by Blocked can drop this member.
                                                                    getMembers(react2, ex2, member, MemberStatus.Joined);
                                                                }
                                                                Core.LeaveBusy();
                                                            });
                                                        });

                                            }
                                        }));
                }
            };
        }
        // Decline needs CanDecline as well as a waiting member and an owner.
        if (CanDecline && member.MemberStatus == MemberStatus.Waiting && Core.Group.IsOwner)
        {
            yield return new ItemFolder(ItemType.Button){Name=TextResource.button_decline, Width = 0F, Click=()=>
                {
                    Core.CloseDialog();
                    Core.EnqueueTask(
                        () => Core.ShowDialog(string.Format(TextResource.group_member_to_decline, member.Name, Core.Group.Name),
                                        (react, ex) =>
                                        {
                                            if (Core.Test(react, ex))
                                            {
                                                Core.EnterBusy();
                                                // JoinedMemberCount is left as is here, since the
                                                // member was waiting, not joined.
                                                Core.Client.RemoveGroupMember(Core.Group.Id, member.User.AccountName,
                                                    (react2, ex2) =>
                                                    {
                                                        Core.EnqueueTask(
                                                            () =>
                                                            {
                                                                if(Core.GroupTalkTest(react2, ex2))
                                                                {
                                                                    Core.ShowOkDialog(string.Format(TextResource.group_member_declined, member.Name, Core.Group.Name), null);
                                                                    // NotJoined is reported so a list filtered by
                                                                    // Waiting can drop this member.
                                                                    getMembers(react2, ex2, member, MemberStatus.NotJoined);
                                                                }
                                                                Core.LeaveBusy();
                                                            });
                                                        });

                                            }
                                        }));
                }
            };
        }
        // Accept has the same conditions as decline apart from CanDecline.
        if (member.MemberStatus == MemberStatus.Waiting && Core.Group.IsOwner)
        {
            yield return new ItemFolder(ItemType.Button){Name=TextResource.button_accept, Width = 0F, Click=()=>
                {
                    Core.CloseDialog();
                    Core.EnqueueTask(
                        () => Core.ShowDialog(string.Format(TextResource.group_member_to_accept, member.Name, Core.Group.Name),
                                        (react, ex) =>
                                        {
                                            if (Core.Test(react, ex))
                                            {
                                                Core.EnterBusy();
                                                Core.Client.AcceptGroupMember(Core.Group.Id, member.User.AccountName,
                                                    (react2, ex2) =>
                                                    {
                                                        Core.EnqueueTask(
                                                            () =>
                                                            {
                                                                if(Core.GroupTalkTest(react2, ex2))
                                                                {
                                                                    // Accepting turns a waiting member into a joined
                                                                    // one, so the count grows by one.
                                                                    Core.Group.JoinedMemberCount++;
                                                                    Core.ShowOkDialog(string.Format(TextResource.group_member_accepted, member.Name, Core.Group.Name), null);
                                                                    getMembers(react2, ex2, member, MemberStatus.Joined);
                                                                }
                                                                Core.LeaveBusy();
                                                            });
                                                        });

                                            }
                                        }));
                }
            };
        }
        // Transfer is offered only to the owner, for another joined member, and not in Forum
        // groups.
        if (Core.Group.IsOwner && Core.AccountName != member.AccountName && member.MemberStatus==MemberStatus.Joined && Core.Group.Permission!=GroupPermission.Forum)
        {
            yield return new ItemFolder(ItemType.Button){Name=TextResource.button_transfer, Width = 0F, Click=()=>
                {
                    Core.CloseDialog();
                    Core.EnqueueTask(
                        () => Core.ShowDialog(string.Format(TextResource.group_owner_to_change, member.Name),
                                        (react, ex) =>
                                        {
                                            // This handler closes the dialog before testing the
                                            // result, which the other actions do not do.
                                            Core.CloseDialog();
                                            if (Core.Test(react, ex))
                                            {
                                                Core.EnterBusy();
                                                // The edit sends a whole group built from the
                                                // current values, with only Owner changed.
                                                var group = new Cyvanix.Cobitto.Net.Group { Id = Core.Group.Id, Owner = member, Name = Core.Group.Name, About = Core.Group.About, Tags = Core.Group.Tags, Permission = Core.Group.Permission};
                                                Core.Client.EditGroup(group,
                                                    (react2, ex2) =>
                                                    {
                                                        Core.EnqueueTask(
                                                            () =>
                                                            {
                                                                if(Core.GroupTalkTest(react2, ex2))
                                                                {
                                                                    // On success the local group records the new owner
                                                                    // and the caller is no longer owner; PopLevel then
                                                                    // leaves this level, and no member reload is done
                                                                    // for this action.
                                                                    Core.Group.Owner = member;
                                                                    Core.Group.IsOwner = false;
                                                                    Core.ShowOkDialog(string.Format(TextResource.group_owner_changed, member.Name), null);
                                                                    Core.PopLevel(null);
                                                                }
                                                                Core.LeaveBusy();
                                                            });
                                                        });

                                            }
                                        }));
                }
            };
        }
        // A friend request is offered only to permitted members whose friend status is None.
        if (member.MemberStatus == MemberStatus.Joined && member.FriendStatus == FriendStatus.None)
        {
            yield return new ItemFolder(ItemType.Button){Name=TextResource.button_add_friend, Width = 0F, Click=()=>
                {
                    Core.CloseDialog();
                    Core.EnqueueTask(
                        () =>
                            {
                                // A Friend is built from the member's own status and user, for the
                                // friend request items.
                                var friend = new Friend { Status = member.FriendStatus, User = member.User };
                                // GetFriends is passed as the request callback, so the outcome is
                                // only tested and nothing here is reloaded.
                                Core.ShowDialog(new ItemList(0) { Items = FriendsScript.CreateFriendRequestItems(friend, GetFriends).ToList() });
                            });
                }
            };
        }
        // These closers mirror the opening items, so the layout areas stay balanced however many
        // buttons were yielded.
        yield return ItemFolder.FlexibleSpace;
        yield return ItemFolder.EndHorizontal;
        yield return ItemFolder.EndArea;
        // Close comes last, after the areas are closed.
        yield return ItemFolder.Close;
    }

    /// <summary>
    /// Only tests the friend request's result; the member list and its friend statuses are not
    /// refreshed here.
    /// </summary>
    static bool GetFriends(Result<bool> react, Exception ex, Friend target, FriendStatus willBe)
    {
        return Core.Test(react, ex);
    }
}
