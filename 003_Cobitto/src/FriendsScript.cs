/*
 * Drives a friends screen with three tabs (accepted friends, received invitations, blocked users)
 * and a paged pane of friend rows. It also provides static builders for the per-friend action
 * dialog and the friend-request dialog. Tab clicks and pager moves go through the GetFriends
 * overloads, which record the tab and paging direction and ask Core.Client for a page. The reply
 * reaches UpdateItems, which merges it with NetHelper.Page on the task queue and rebuilds the item
 * list that OnGUI draws. Dialog actions call the server, then pass the outcome to a GetListHandler
 * that drops the affected row and reloads the current page.
 */
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class FriendsScript : SceneScript
{
    /// <summary>
    /// Gates the Visit button in CreateActionItems; being static, it is shared by every instance
    /// and by the static builders.
    /// </summary>
    static bool canVisit = false;

	public GUIStyle UserFinderStyle;
    public GUIStyle UserFrameStyle;
	public GUIStyle LabelStyle;
    public GUISkin Skin;

    /// <summary>
    /// Rows of the selected tab. It starts empty so the tabs can be drawn before sign-in finishes,
    /// and UpdateItems replaces it wholesale.
    /// </summary>
    Friends friends = Friends.CreateEmpty();
    readonly ItemList list = new ItemList();
    /// <summary>
    /// The selected tab. It is the filter sent to the server, the value the tab items compare
    /// against, and the list RemoveTargetIfLeft judges removals by.
    /// </summary>
    FriendStatus status = FriendStatus.Connected;
	Vector2 scrollPosition = new Vector2();
    /// <summary>
    /// Direction of the last page request, kept until its reply arrives so NetHelper.Page merges
    /// with the same direction.
    /// </summary>
    Direction direction;
    /// <summary>
    /// Page size, used both to build the request range and to merge the reply.
    /// </summary>
    public int ItemsPerPage = 5;

    public override void Initialize()
    {
        Core.WorldVisible = false;
        Core.WallpaperVisible = true;


        // Builds the menu and an empty pane at once, so the screen is not blank while sign-in and
        // the first request are pending.
        UpdateItemsInternal();

        // Only a successful sign-in loads the first Connected page; on failure the pane keeps no
        // rows.
        Core.SignIn(delegate(Result<bool> react, Exception ex)
        {
            if (Core.Test(react, ex))
            {
                GetFriends(FriendStatus.Connected);
            }
        });
    }

    void Update()
    {
        Core.HandleScroll(ref scrollPosition);
        Core.ProcessUserLoading(this);
    }

    /// <summary>
    /// Switching tabs clears the rows before requesting, so Range.Create works from an empty list
    /// rather than the previous tab's rows.
    /// </summary>
    void GetFriends(FriendStatus status)
    {
        this.status = status;
        this.friends.Items = new List<Friend>(0);
        GetFriends(Direction.Current);
    }

    /// <summary>
    /// Completion handler for friend actions, matching GetListHandler. It removes the target when
    /// its new status takes it off the current tab, then reloads the current page whether or not
    /// the action succeeded. The returned test result lets callers decide whether to show a
    /// confirmation.
    /// </summary>
    bool GetFriends(Result<bool> react, Exception ex, Friend target, FriendStatus willBe)
    {
        var result = Core.Test(react, ex);
        Core.RemoveTargetIfLeft(this.friends.Items, this.status, result, target, willBe);
        GetFriends(Direction.Current);
        return result;
    }

    void GetFriends(Direction direction)
    {
        // Direction.None, as the pager can pass here, means no page change: no request is sent and
        // no busy state is entered.
        if (direction == Direction.None)
        {
            return;
        }

        // Stored before the request so the reply is merged with the same direction.
        this.direction = direction;
        // Paired with LeaveBusy at the start of the two-argument UpdateItems, which runs on every
        // reply.
        Core.EnterBusy();
        // The method group UpdateItems resolves to the two-argument overload, which becomes the
        // reply callback.
        Core.Client.GetFriends(this.status, Range.Create(friends.Items, ItemsPerPage, direction), UpdateItems);
    }

    void UpdateItems()
    {
        UpdateItemsInternal();
    }


    void UpdateItemsInternal()
    {
        // While the invitations tab is shown, every rebuild queues an update of the inbox view
        // timestamp.
        if (this.status == FriendStatus.Received)
        {
            Core.EnqueueTask(delegate
            {
                Core.UpdateFriendInboxViewTimestamp();
            });
        }

        var resourcesScript = Core.ResourcesScript;

        var listItems = new List<ItemFolder>();
        // Left column in a fixed rect: profile, add-friends, then three tabs that compare status
        // to show selection and call GetFriends(FriendStatus) on click.
        listItems.Add(ItemFolder.BeginArea(new Rect(180f, 272f, 736f, 660f)));
        listItems.Add(ItemFolder.BeginVertical(736f, 400f));
        listItems.Add(new ItemFolder() { Name = TextResource.scene_my_profile, Click = () => { Core.ShowMyProfile(); } });
        listItems.Add(new ItemFolder() { Name = TextResource.scene_add_friends, Click = () => { Core.PushLevel("AddFriends"); } });
        listItems.Add(Core.CreateTabItem(TextResource.scene_friends, () => status == FriendStatus.Connected, () => GetFriends(FriendStatus.Connected)));
        listItems.Add(Core.CreateTabItem(TextResource.scene_friends_invitations, () => status == FriendStatus.Received, () => GetFriends(FriendStatus.Received)));
        listItems.Add(Core.CreateTabItem(TextResource.scene_friends_block_list, () => status == FriendStatus.Blocked, () => GetFriends(FriendStatus.Blocked)));
        listItems.Add(ItemFolder.EndVertical);
        listItems.Add(ItemFolder.BeginVertical(resourcesScript.TabSelectedStyle, GUILayout.Height(700)));
        // Begin and End items must pair up in this order. The right pane gets one row per friend,
        // with this.GetFriends as the completion callback, and a notice when there are no rows.
        // The pager's click feeds the direction from OnPageGUI into GetFriends(Direction).
        this.list.Items = listItems
            .Concat(new ItemFolder[] { ItemFolder.EndVertical, ItemFolder.EndArea })
            .Concat(new ItemFolder[] { ItemFolder.BeginArea(new Rect(916f, 268f, 824f, 642f), resourcesScript.PaneStyle) })
            .Concat(this.friends.Items.Select((item) => Core.CreateFriendItem(item, this.GetFriends)))
            .Concat(Core.CreateNoticeIfEmpty(this.friends.Items))
            .Concat(new ItemFolder[] { ItemFolder.EndArea })
            .Concat(Core.CreatePagerItems(() => GetFriends(Core.OnPageGUI(new Rect(1752f, 268f, 84f, 642f))))).ToList();
    }

    void UpdateItems(Result<Friends> react, Exception ex)
    {
        // Runs for failures too, so the busy state set in GetFriends(Direction) is always
        // released.
        Core.LeaveBusy();

        try
        {
            // The work is deferred to the task queue; the catch logs exceptions thrown while
            // enqueuing.
            Core.EnqueueTask(delegate
            {
                // A failed reply, or one whose Items is null, leaves friends and the drawn list
                // unchanged.
                if ((Core.Test(react, ex) && react.Content.Items != null))
                {
                    react.Content.Items.ForEach(delegate(Friend friend)
                    {
                        Core.GetThumbnail(friend);
                    });

                    // Merges the new page with the current rows using the stored direction and
                    // page size, then rebuilds the list from the result.
                    this.friends = NetHelper.Page(this.friends, react.Content, this.direction, this.ItemsPerPage);
                    UpdateItems();
                }
            });
        }
        catch (Exception e)
        {
            Core.Log(e);
        }
    }

    void OnGUI()
    {
        // The GUI matrix is set before any drawing, so the dialog, back button and list all use
        // it.
        Core.SetGUIMatrix();
        Core.OnDialogGUI();
        Core.OnBackGUI();

        this.list.OnGUI();
    }

    /// <summary>
    /// Builds the button row of a friend's dialog. Which buttons appear depends on friend.Status;
    /// for example, a Received friend gets Profile, Decline, Block and Accept, and a Connected
    /// friend gets Profile, Remove and Block. getFriends is the screen's completion handler.
    /// </summary>
    public static IEnumerable<ItemFolder> CreateActionItems(Friend friend, Core.GetListHandler<bool, Friend, FriendStatus> getFriends)
    {
        // Opens the dialog buttons area and a centred horizontal row, closed in reverse order at
        // the end.
        yield return ItemFolder.BeginDialogButtonsArea;
        yield return ItemFolder.BeginHorizontal;
        yield return ItemFolder.FlexibleSpace;

        if (canVisit)
        {
            yield return new ItemFolder() { Name = "Visit", Width = 0, Click = () => { Core.CloseDialog(); Core.PushLevel("FriendChat"); } };
        }

        yield return new ItemFolder() { Name = TextResource.button_profile, Width = 0, Click = () => { Core.CloseDialog(); Core.ShowProfile(friend); } };

        // Remove asks for confirmation first; only a confirmed dialog calls RemoveFriend. The
        // reply is handled on the task queue with None as the new status, and the message is shown
        // only on success.
        if (friend.Status == FriendStatus.Connected)
        {
            yield return new ItemFolder()
            {
                Name = TextResource.button_remove_friend,
                Width = 0,
                Click = () =>
                {
                    Core.ShowDialog
                        (
                            string.Format(TextResource.friend_to_remove, friend.User.DisplayName),
                            (react, ex) =>
                            {
                                if (Core.TestResult(react, ex))
                                {
                                    Core.Client.RemoveFriend
                                    (
                                        friend.User.AccountName,
                                        (react2, ex2) =>
                                        {
                                            Core.EnqueueTask(delegate
                                            {
                                                if (getFriends(react2, ex2, friend, FriendStatus.None))
                                                {
                                                    Core.ShowOkDialog(string.Format(TextResource.friend_removed, friend.User.DisplayName));
                                                }
                                            });
                                        }
                                    );
                                }
                            }
                        );
                }
            };
        }

        // Declining an invitation uses the same RemoveFriend call as removing a friend.
        if (friend.Status == FriendStatus.Received)
        {
            yield return new ItemFolder()
            {
                Name = TextResource.button_decline,
                Width = 0,
                Click = () =>
                {
                    Core.ShowDialog
                        (
                            string.Format(TextResource.friend_to_decline, friend.User.DisplayName),
                            (react, ex) =>
                            {
                                if (Core.TestResult(react, ex))
                                {
                                    Core.Client.RemoveFriend
                                    (
                                        friend.User.AccountName,
                                        (react2, ex2) =>
                                        {
                                            Core.EnqueueTask(delegate
                                            {
                                                if (getFriends(react2, ex2, friend, FriendStatus.None))
                                                {
                                                    Core.ShowOkDialog(string.Format(TextResource.friend_declined, friend.User.DisplayName));
                                                }
                                            });
                                        }
                                    );
                                }
                            }
                        );
                }
            };
        }

        // Cancelling an outgoing request has no confirmation and no success message; the dialog
        // closes first and the server call is made from the task queue.
        if (friend.Status == FriendStatus.Sent)
        {
            yield return new ItemFolder()
            {
                Name = TextResource.button_cancel_request,
                Width = 0,
                Click = () =>
                {
                    Core.CloseDialog();
                    Core.EnqueueTask(delegate
                    {
                        Core.Client.RemoveFriend
                        (
                            friend.User.AccountName,
                            (react, ex) =>
                            {
                                Core.EnqueueTask(delegate
                                {
                                    getFriends(react, ex, friend, FriendStatus.None);
                                });
                            }
                        );
                    });
                }
            };
        }

        // Block is offered for accepted friends and received requests, never for users already
        // blocked, the user themself, unrelated users or those with a pending outgoing request.
        if (friend.Status != FriendStatus.Blocked && friend.Status != FriendStatus.Me && friend.Status != FriendStatus.None && friend.Status != FriendStatus.Sent)
        {
            yield return new ItemFolder()
            {
                Name = TextResource.button_block,
                Width = 0,
                Click = () =>
                {
                    Core.ShowDialog
                        (
                            string.Format(TextResource.friend_to_block, friend.User.DisplayName),
                            (react, ex) =>
                            {
                                if (Core.TestResult(react, ex))
                                {
                                    // The completion reports Blocking as the new status to the
                                    // handler.
                                    Core.Client.BlockFriend
                                    (
                                        friend.User.AccountName,
                                        (react2, ex2) =>
                                        {
                                            Core.EnqueueTask(delegate
                                            {
                                                if (getFriends(react2, ex2, friend, FriendStatus.Blocking))
                                                {
                                                    Core.ShowOkDialog(string.Format(TextResource.friend_blocked, friend.User.DisplayName));
                                                }
                                            });
                                        }
                                    );
                                }
                            }
                        );
                }
            };
        }

        if (friend.Status == FriendStatus.Blocked)
        {
            yield return new ItemFolder()
            {
                Name = TextResource.button_unblock_friend,
                Width = 0,
                Click = () =>
                {
                    Core.ShowDialog
                        (
                            string.Format(TextResource.friend_to_unblock, friend.User.DisplayName),
                            (react, ex) =>
                            {
                                if (Core.TestResult(react, ex))
                                {
                                    Core.Client.UnblockFriend
                                    (
                                        friend.User.AccountName,
                                        (react2, ex2) =>
                                        {
                                            Core.EnqueueTask(delegate
                                            {
                                                // Unblocking moves the user to Connected, which takes
                                                // the row off the block list.
                                                if (getFriends(react2, ex2, friend, FriendStatus.Connected))
                                                {
                                                    Core.ShowOkDialog(string.Format(TextResource.friend_unblocked, friend.User.DisplayName));
                                                }
                                            });
                                        }
                                    );
                                }
                            }
                        );
                }
            };
        }

        // Accept goes straight to the server without confirmation; Connected as the new status
        // takes the row off the invitations tab.
        if (friend.Status == FriendStatus.Received)
        {
            yield return new ItemFolder()
            {
                Name = TextResource.button_accept,
                Width = 0,
                Click = () =>
                {
                    Core.CloseDialog();
                    Core.Client.AcceptFriend
                    (
                        friend.User.AccountName,
                        (react, ex) =>
                        {
                            Core.EnqueueTask(delegate
                            {
                                getFriends(react, ex, friend, FriendStatus.Connected);
                            });
                        }
                    );
                }
            };
        }

        // Add replaces this dialog with the request-text dialog, shown from the task queue after
        // CloseDialog has run.
        if (friend.Status == FriendStatus.None)
        {
            yield return new ItemFolder()
            {
                Name = TextResource.button_add_friend,
                Width = 0,
                Click = () =>
                {
                    Core.CloseDialog();
                    Core.EnqueueTask(delegate
                    {
                        Core.ShowDialog(new ItemList() { Items = CreateFriendRequestItems(friend, getFriends).ToList() });
                    });
                }
            };
        }

        // Closes the row and the buttons area; Close ends the dialog's items.
        yield return ItemFolder.FlexibleSpace;
        yield return ItemFolder.EndHorizontal;
        yield return ItemFolder.EndArea;
        yield return ItemFolder.Close;
    }

    /// <summary>
    /// Builds the friend-request dialog: an editable message in a balloon and a send button.
    /// </summary>
    public static IEnumerable<ItemFolder> CreateFriendRequestItems(Friend friend, Core.GetListHandler<bool, Friend, FriendStatus> getFriends)
    {
        var script = Core.ResourcesScript;

        yield return ItemFolder.BeginArea(new Rect(360f, 212f, 1200f, 560f), script.BalloonStyle);
        ItemFolder textItem;
        // textItem is kept so the send button's closure can read the message from its Tag.
        yield return textItem = new ItemFolder()
        {
            GUI = (item, selected) =>
            {
                // Tag holds the edited text across frames; while it is null, the default request
                // text with the display name is shown and the returned text is stored back. Length
                // is capped by FriendRequestTextMaximumLength, and the style changes while the
                // field is selected.
                item.Tag = Core.TextArea(item.Tag as string ?? string.Format(TextResource.default_friend_request_text, friend.User.DisplayName), ref selected, true, Core.FriendRequestTextMaximumLength, false, false, selected ? script.EditableTextAreaStyle : script.TextAreaStyle, GUILayout.Height(416));
                return selected;
            }
        };
        yield return ItemFolder.EndArea;
        yield return ItemFolder.BeginDialogButtonsArea;
        yield return ItemFolder.BeginHorizontal;
        yield return ItemFolder.FlexibleSpace;
        yield return new ItemFolder()
        {
            Name = TextResource.button_friend_request,
            Width = 0,
            Click = () =>
            {
                Core.CloseDialog();
                Core.Client.RequestFriend
                (
                    friend.User.AccountName,
                    textItem.Tag as string,
                    (react, ex) =>
                    {
                        Core.EnqueueTask(delegate
                        {
                            // Sent as the new status lets the handler judge whether the row leaves
                            // the current tab.
                            if (getFriends(react, ex, friend, FriendStatus.Sent))
                            {
                                // Only after success does the friend object itself become
                                // Sent, so its next dialog offers Cancel instead of Add.
                                friend.Status = FriendStatus.Sent;
                                Core.ShowOkDialog(string.Format(TextResource.friend_request_sent, friend.User.DisplayName));
                            }
                            else
                            {
                                // On failure, the reply and exception are shown instead.
                                Core.ShowOkDialog(react, ex);
                            }
                        });
                    }
                );
            }
        };
        yield return ItemFolder.FlexibleSpace;
        yield return ItemFolder.EndHorizontal;
        yield return ItemFolder.EndArea;
        yield return ItemFolder.Close;
    }
}
