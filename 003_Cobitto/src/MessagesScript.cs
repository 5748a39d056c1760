/*
 * Drives a group chat screen: it fetches pages of group messages, rebuilds an immediate-mode GUI
 * item list each time a reply arrives, and lets the user post, copy, paste, reply to or remove
 * messages. Network replies are queued with Core.EnqueueTask and then go through UpdateItems,
 * which saves the selection, rebuilds Messages and the list, and restores the selection by message
 * id. Update starts a default reload once the reload time has passed, but only while the first
 * shown message is still the pinned topMessage, so a user who has paged away is not pulled back.
 * OnGUI draws the list each frame, and one item opens the scroll view that a later item closes, so
 * item order matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using UnityEngine;

public class MessagesScript : SceneScript
{
    /// <summary>
    /// The page currently shown, replaced on every applied reply; its first entry is compared with
    /// topMessage to decide whether auto reload may run.
    /// </summary>
    public List<Message> Messages = new List<Message>();
    /// <summary>
    /// Page size; a Previous request asks for one more than this and the reply is cut back to it.
    /// </summary>
    public int MessagesPerPage = 5;
    /// <summary>
    /// Length limit passed both to the draft text area and to the read-only message bodies.
    /// </summary>
    public int MaximumTalkTextLength = 500;

    #region Selection
    /// <summary>
    /// Holds the selected list position and, when the selected item is a message, its id, so the
    /// selection can survive a rebuild that shifts indexes.
    /// </summary>
    private struct Selection
    {
        public int Index;
        /// <summary>
        /// Null when nothing or a non-message item is selected; Select then falls back to Index.
        /// </summary>
        public Guid? Id;
    }
    #endregion

    public GUIStyle MessageFrameStyle;
    public GUIStyle MyMessageFrameStyle;
    public GUIStyle TimestampStyle;
    public GUIStyle PostStyle;
    public GUIStyle PostFocusedStyle;
    public GUIStyle SettingsStyle;
    public GUIStyle SettingsFocusedStyle;
    public GUIStyle ProfileStyle;
    public GUIStyle FrameStyle;
    public GUIStyle BaloonTipLeftStyle;
    public GUIStyle BaloonTipRightStyle;
    public GUISkin Skin;

    private Vector2 scrollPosition;
    /// <summary>
    /// Target that scrollPosition eases toward; set to the selected message's row on repaint.
    /// </summary>
    private Vector2 goalScrollPosition;
    /// <summary>
    /// Applied once on the next Layout event in the closing list item, then cleared.
    /// </summary>
    private Vector2? pendingScrollPosition;
    /// <summary>
    /// Replaced wholesale by UpdateItemsInternal and drawn by OnGUI, so UpdateItems must run before
    /// the first OnGUI; Initialize does this with null.
    /// </summary>
    private Cyvanix.Cobitto.ItemList list;
    /// <summary>
    /// Draft being composed; cleared only when the server reports a successful post.
    /// </summary>
    private string text = string.Empty; 
    private DateTime lastPost = new DateTime();
    private DateTime nextReloadTime = new DateTime();
    /// <summary>
    /// Set when a request is sent and cleared when a reply is applied, which keeps Update from
    /// stacking auto-reload requests.
    /// </summary>
    private bool reloading;
    private TimeSpan cooldownSpan = TimeSpan.FromSeconds(5);
    private TimeSpan reloadSpan = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Direction of the latest request, read later by UpdateItemsInternal to decide trimming and
    /// paging of the reply.
    /// </summary>
    private Direction direction = Direction.Next;
    /// <summary>
    /// Pinned first message of the default page; used to detect whether the user has paged away.
    /// </summary>
    private Message topMessage;

    /// <summary>
    /// True when nothing is shown, nothing is pinned, or the first shown message is the pinned one.
    /// After paging to other messages the first id differs, so auto reload pauses.
    /// </summary>
    private bool AutoReloadable
    {
        get
        {
            return
                Messages == null ||
                Messages.Count == 0 ||
                topMessage == null ||
                Messages.First().Id == topMessage.Id;
        }
    }

    /// <summary>
    /// Keeps an existing pin unless force is set, so paging can later be detected by
    /// AutoReloadable; an empty list clears the pin instead.
    /// </summary>
    private void SetTopMessage(bool force)
    {
		if (topMessage != null && !force)
		{
			Debug.Log("Top Message: keep " + topMessage.Id);
			return;
		}
		if (Messages == null || Messages.Count == 0)
		{
            ResetTopMessage();
            return;
		}
		topMessage = Messages[0];
		Debug.Log("Top Message: set " + topMessage.Id);
    }

    private void ResetTopMessage()
    {
		topMessage = null;
		Debug.Log("Top Message: empty");
    }

    private bool InCooldown
    {
        get { return DateTime.Now - lastPost < cooldownSpan; }
    }

    #region Reload

    /// <summary>
    /// Requests a page relative to the current Messages. Called every GUI pass from the closing
    /// list item with the result of Core.OnPageGUI, so None returns at once without a request.
    /// </summary>
    private void GetGroupMessages(Direction direction)
    {
        if (direction == Direction.None)
        {
            return;
        }
        reloading = true;
        this.direction = direction;

        // Previous asks for one extra message. With 5 per page, 6 are requested.
        int loadMessagesPerPage = MessagesPerPage;
        if (direction == Direction.Previous)
        {
            loadMessagesPerPage++;
        }

        // Range.Create builds the request window from the current messages, page size and
        // direction.
        Range range = Range.Create(Messages, loadMessagesPerPage, direction);

        // The callback queues its work with Core.EnqueueTask, so UpdateItems runs as a queued task
        // rather than inside the network callback.
        Core.Client.GetGroupMessages(Core.Group.Id, range,
            (react, ex) => Core.EnqueueTask(() =>
                {
                    if (Core.GroupTalkTest(react, ex))
                    {
                        UpdateItems(react.Content);
                    }
                }));
    }

    /// <summary>
    /// Fetches the default page and replaces Messages entirely, unlike the directional overload,
    /// which pages from the current list. With asAutoReload, the reply is dropped if the user has
    /// paged away.
    /// </summary>
    private void GetGroupMessages(bool asAutoReload = false)
    {
		reloading = true;
		direction = Direction.Next;

		Core.Client.GetGroupMessages(Core.Group.Id, Range.CreateDefault(MessagesPerPage),
            (react, ex) => Core.EnqueueTask(() =>
                {
                    if (Core.GroupTalkTest(react, ex))
                    {
						// Checked again at reply time because the user may have paged while the
						// request was in flight.
						if (asAutoReload && !AutoReloadable)
						{
							Debug.Log("Abort updating messages by auto reload.");
							return;
						}
						Debug.Log("Updated messages.");
						// Cleared once the reply is taken, so it pins its own first message as the
						// top, and a page turned meanwhile still stops this reload.
						ResetTopMessage();
						Messages = new List<Message>(0);
                        UpdateItems(react.Content);
                    }
                }));
    }

    /// <summary>
    /// A null list gives Index -1; an out-of-range index or a non-message item gives a null Id but
    /// keeps the raw index.
    /// </summary>
    private static Selection GetSelection(ItemList list)
    {
        if (list == null)
        {
            return new Selection { Index = -1, Id = null };
        }
        if (list.Items == null)
        {
            return new Selection { Index = list.SelectedIndex, Id = null };
        }
        var item = list.SelectedIndex < 0 || list.SelectedIndex >= list.Items.Count ? null : list.Items[list.SelectedIndex];
        var message = item == null ? null : item.Tag as Message;
        return new Selection { Index = list.SelectedIndex, Id = message == null ? null : (Guid?)message.Id };
    }

    /// <summary>
    /// Restores selection by message id first, then by the old index if still in range, else
    /// defaultIndex. Example: a message at index 7 that shifts to 9 is reselected at 9; if it is
    /// gone and only 5 items remain, old index 7 falls back to 0.
    /// </summary>
    private static void Select(ItemList list, Selection selection, int defaultIndex = 0)
    {
        if (selection.Id == null)
        {
            list.SelectedIndex = selection.Index < 0 || selection.Index >= list.Items.Count ? defaultIndex : selection.Index;
        }
        else
        {
            var index = list.Items.FindIndex(i =>
                    {
                        var m = i.Tag as Message;
                        if (m == null)
                        {
                            return false;
                        }
                        return m.Id == selection.Id.Value;
                    });
            if (index >= 0)
            {
                list.SelectedIndex = index < 0 || index >= list.Items.Count ? defaultIndex : index;
            }
            else
            {
                list.SelectedIndex = selection.Index < 0 || selection.Index >= list.Items.Count ? defaultIndex : selection.Index;
            }
        }
    }

    /// <summary>
    /// Selection is captured before UpdateItemsInternal replaces the list and reapplied to the new
    /// one.
    /// </summary>
    private void UpdateItems(List<Message> items)
    {
        var selection = GetSelection(list);
        UpdateItemsInternal(items);
        Select(list, selection);
    }

    private void UpdateItemsInternal(List<Message> items)
    {
        // Every applied reply, including null, pushes the next auto reload ten seconds out.
        nextReloadTime = DateTime.Now + reloadSpan;
        reloading = false;

        if (items != null)
        {
            // With 5 per page, a Previous reply of 6 keeps only the last 5. A reply of 5 or fewer
            // sets init, which forces the top message to be pinned again to the new first message.
            var init = direction == Direction.Previous && items.Count <= MessagesPerPage;
            if (direction == Direction.Previous && items.Count > MessagesPerPage)
            {
                items = items.Last(MessagesPerPage).ToList();
            }
            // NetHelper.Page combines the old page and the reply for the direction; a default
            // reload empties Messages first, so the old page is not passed in.
            Messages = NetHelper.Page(Messages, items, direction, MessagesPerPage);
            SetTopMessage(init);
            // Thumbnails are requested for every shown message.
            Messages.ForEach(item => Core.GetThumbnail(item));
        }
        else
        {
            Messages = new List<Message>(0);
        }

        // Fixed body area shared by the scroll view and the empty notice, in the coordinate space
        // Core.SetGUIMatrix sets up.
        Rect bodyRect = new Rect(0, 428, Core.Width, 589);
        // Order matters: the input row, an item that opens the scroll view, one item per message,
        // an item that closes the scroll view and reads paging input, then any empty notice.
        list = new Cyvanix.Cobitto.ItemList(0)
        {
            Items = new[] {
                ItemFolder.BeginHorizontal,
                new ItemFolder(2) {
                    GUI = (item, selected) => {
                        var resourcesScript = Core.ResourcesScript;
                        // The text area draws and edits the draft; its returned string replaces
                        // text each pass.
                        text = Core.TextArea(new Rect(338, 316, 1244, 96), text, ref selected, true, MaximumTalkTextLength, false, false, selected ? resourcesScript.EditableTextAreaStyle : resourcesScript.TextAreaStyle);
                        return selected;
                    }
                },
                ItemFolder.Space(24),
                new ItemFolder(1) {
                    Name = "Post",
                    Style = PostStyle,
                    FocusedStyle = PostFocusedStyle,
                    Rect = new Rect(1606, 316, 96, 96),
                    IsEnabled = () => !Core.Busy && text.Length > 0 && !InCooldown,
                    Click = () =>
                    {
                        if (!Core.Busy && text.Length > 0)
                        {
                            // Stamped before sending, so the cooldown runs even if the post fails.
                            lastPost = DateTime.Now;
                            Core.EnterBusy();
                            Core.Client.AddGroupMessage(Core.Group.Id, text,
                                (react, ex) =>
                                {
                                    Core.LeaveBusy();
                                    // The draft is cleared only on a true result, so a failed post
                                    // keeps the text.
                                    if (react != null && react.Content)
                                    {
                                        text = string.Empty;
                                    }
                                    if (Core.GroupTalkTest(react, ex))
                                    {
                                        // A successful post triggers a default reload so the new
                                        // message appears.
                                        GetGroupMessages();
                                    }
                                });
                        }
                    }
                },
                ItemFolder.Space(24),
                new ItemFolder(1) {
                    Name = "Settings",
                    Style = SettingsStyle,
                    FocusedStyle = SettingsFocusedStyle,
                    Rect = new Rect(1726, 316, 96, 96),
                    IsEnabled = () => !Core.Busy,
                    Click = () => Core.PushLevel("GroupSettings")
                },
                ItemFolder.EndHorizontal,
                new ItemFolder(0) {
                    GUI = (item, selected) => {
						// Eases halfway toward the goal each pass; from 0 toward 400 it goes 200,
						// 300, 350.
						scrollPosition.y = (scrollPosition.y + goalScrollPosition.y) * 0.5f;
						GUI.skin = Skin;
                        // Content height is fixed at 10800; the call returns the scroll position
                        // after input.
                        var result = GUIHacks.BeginScrollView(bodyRect, scrollPosition, new Rect(0, 0, bodyRect.width, 10800), true, true, Skin.GetStyle("horizontalScrollbar"), Skin.GetStyle("verticalScrollbar"));
                        // A negative result is ignored and the previous position kept.
                        if (result.y >= 0) scrollPosition = result;
                        return false;
                    }
                }
            }.Concat(Messages.Select(message => CreateMessageItem(message)).Concat(new[] { new ItemFolder(0) {
					GUI = (item, selected) => {
						// Only applied during Layout so Layout and Repaint see the same position.
						if (pendingScrollPosition.HasValue && Event.current.type == EventType.Layout)
						{
							scrollPosition = pendingScrollPosition.Value;
							pendingScrollPosition = null;
						}
						// Closes the scroll view opened by the earlier item; the two must stay
						// paired in the list.
						GUI.EndScrollView();
						GetGroupMessages(Core.OnPageGUI(new Rect(1738, 436, 96, 588)));
						return false;
					}}})).Concat(Core.CreateNoticeIfEmpty(bodyRect, Messages)).ToList()
        };
    }
    #endregion

    /// <summary>
    /// Builds an empty list first so OnGUI can draw, then signs in and starts a reload flagged as
    /// auto, which is dropped if the user has paged by then.
    /// </summary>
    public override void Initialize()
    {
        Core.WorldVisible = false;
        Core.WallpaperVisible = true;
        UpdateItems(null);
        Core.SignIn((react, ex) => { if (Core.Test(react, ex)) { GetGroupMessages(true); } });
    }

    /// <summary>
    /// Auto reload runs when nextReloadTime has passed, no request is in flight, and the user is
    /// still on the pinned top page.
    /// </summary>
    private void Update()
    {
        Core.HandleScroll(ref scrollPosition);
        Core.ProcessUserLoading(this);
        if (DateTime.Now >= nextReloadTime && !reloading && AutoReloadable)
        {
			Debug.Log("Try to update messages by auto reload.");
            GetGroupMessages(true);
        }
    }

    /// <summary>
    /// Others' messages start with a 218 spacer, a thumbnail and a left tip beside it; the user's
    /// own start with a 320 spacer and put the thumbnail and right tip after the frame.
    /// </summary>
    private ItemFolder CreateMessageItem(Message message)
    {
        return new ItemFolder(2)
        {
            GUI = (item, selected) =>
            {
                Core.EnterGUI(item.Enabled, selected);

                GUILayout.BeginHorizontal(GUILayout.Width(1728));
                Rect tipRect = new Rect();

                bool isMine = Core.IsMine(message);
                if (!isMine)
                {
                    GUILayout.Space(218);
                    OnUserThumbnailGUI(message);
                    Rect thumbnailRect = GUILayoutUtility.GetLastRect();
                    // The tip sits at the thumbnail's right edge (96 wide) and halfway down its 96
                    // height.
                    tipRect = new Rect(thumbnailRect.xMin + 96, thumbnailRect.yMin + 48, 30, 24);
                    GUILayout.Space(30);
                }
                else
                {
                    GUILayout.Space(320);
                }
                GUILayout.BeginVertical(isMine ? MyMessageFrameStyle : MessageFrameStyle, GUILayout.Width(1228));
                OnMessageHeaderGUI(message);
                if (selected)
                {
                    Rect headerRect = GUILayoutUtility.GetLastRect();
                    Core.DrawButton(Buttons.O, headerRect.x - 64, headerRect.y);
                }
                bool oldSelected = selected;
                bool showButton = selected;
                // selected is reset before the read-only body area, so the returned value comes
                // from that call, while oldSelected and showButton keep the incoming state.
                selected = false;
                Core.TextArea(message.Body, ref selected, false, MaximumTalkTextLength, false, false, Core.ResourcesScript.MessageBodyStyle);
                // The action button appears only in debug builds.
                if (Debug.isDebugBuild)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    if (Core.Button(TextResource.button_action_to_message, showButton, Buttons.O, KeyCode.Return, GUILayout.MinWidth(300)) != InputDeviceType.None)
                    {
                        Core.ShowDialog(string.Format(TextResource.action_to_message, message.UserName), new Cyvanix.Cobitto.ItemList(0) { Items = CreateActionItems(message, GetMessages).ToList() });
                    }
                    GUILayout.EndHorizontal();
                    GUILayout.Space(24);
                }
                GUILayout.EndVertical();

                if (isMine)
                {
                    GUILayout.Label("", BaloonTipRightStyle);
                    OnUserThumbnailGUI(message);
                }
                else
                {
                    GUI.Label(tipRect, "", BaloonTipLeftStyle);
                }
                GUILayout.EndHorizontal();
				// On repaint the selected message's row becomes the scroll goal, so selecting a
				// message scrolls it into view.
				if (oldSelected && Event.current.type == EventType.Repaint)
				{
					goalScrollPosition = new Vector2(0, GUILayoutUtility.GetLastRect().y);
				}
                Core.LeaveGUI();

                return selected;
            },
            Tag = message,
        };
    }

    private void OnMessageHeaderGUI(Message message)
    {
        // LastUpdated is shown in local time using the long format.
        DateTime localtime = message.LastUpdated.ToLocalTime();
        string timestamp = localtime.ToString(TextResource.long_timestamp);

        GUILayout.BeginHorizontal();
        if (!Core.IsMine(message))
        {
            string userName = message.UserName;
            GUILayout.Label(userName, Core.ResourcesScript.MessageHeaderStyle, GUILayout.MinWidth(90), GUILayout.Height(48));
        }
        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace();
        GUILayout.Label(timestamp, TimestampStyle, GUILayout.MinWidth(90), GUILayout.Height(42));
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Same as the header timestamp but with the short format and a smaller height.
    /// </summary>
    private void OnTimestampGUI(Message message)
    {
        GUILayout.BeginVertical();            
        DateTime localtime = message.LastUpdated.ToLocalTime();
        string timestamp = localtime.ToString(TextResource.short_timestamp);
        GUILayout.FlexibleSpace();
        GUILayout.Label(timestamp, TimestampStyle, GUILayout.MinWidth(90), GUILayout.Height(36));
        GUILayout.EndVertical();
    }

    /// <summary>
    /// A UserTag on the message supplies the thumbnail; otherwise an empty box of the same size is
    /// drawn.
    /// </summary>
    private void OnUserThumbnailGUI(Message message)
    {
        GUILayout.BeginVertical(GUILayout.Width(96));
        GUILayout.Space(20);
        Texture2D thumb = null;
        var userTag = message.Tag as UserTag;
        if (userTag != null)
        {
            thumb = userTag.Thumbnail;
        }
        GUILayout.Box(thumb, ProfileStyle, GUILayout.Width(96), GUILayout.Height(96));
        GUILayout.EndVertical();
    }

    /// <summary>
    /// The GUI matrix is set first, so the dialog, back, group and list drawing all use it.
    /// </summary>
    private void OnGUI()
    {
        Core.SetGUIMatrix();
        Core.OnDialogGUI();
        Core.OnBackGUI();
        Core.OnGroupGUI();
        list.OnGUI();
    }
    #region Actions
    /// <summary>
    /// Handler for actions: reloads the default page whatever the test result, then returns that
    /// result.
    /// </summary>
    private bool GetMessages(Result<bool> react, Exception ex, Message target, MemberStatus willBe)
    {
        var result = Core.GroupTalkTest(react, ex);
        GetGroupMessages();
        return result;
    }

    /// <summary>
    /// Yields the dialog items lazily; the caller turns them into a list when the dialog opens.
    /// Reply and remove appear only in debug builds, reply only for others' messages, remove only
    /// for the author or the group owner.
    /// </summary>
    public IEnumerable<ItemFolder> CreateActionItems(Message message, Core.GetListHandler<bool, Message, MemberStatus> getMessages)
    {
        yield return ItemFolder.BeginDialogButtonsArea;
        yield return ItemFolder.BeginHorizontal;
        yield return ItemFolder.FlexibleSpace;
        if (Debug.isDebugBuild)
        {
            if (!Core.IsMine(message))
            {
                yield return new ItemFolder(2)
                {
                    Name = TextResource.button_reply_message,
                    Width = 0,
                    Click = () =>
                    {
                        Core.CloseDialog();
                        // Prepends "@name " to whatever draft already exists.
                        text = "@" + message.UserName + " " + text;
                    }
                };
            }
        }

        yield return new ItemFolder(2)
        {
            Name = TextResource.button_copy_message,
            Width = 0,
            Click = () =>
            {
                Core.CloseDialog();
				ClipboardHelper.ClipBoard = message.Body;
            }
        };

        yield return new ItemFolder(2)
        {
            Name = TextResource.button_paste_message,
            Width = 0,
            Click = () =>
            {
                Core.CloseDialog();
                // Paste replaces the whole draft; a null clipboard becomes an empty string.
                text = ClipboardHelper.ClipBoard ?? string.Empty;
            }
        };

        if (Debug.isDebugBuild)
        {
            if (Core.IsMine(message) || Core.Group.IsOwner)
            {
                yield return new ItemFolder(2)
                {
                    Name = TextResource.button_remove_message,
                    Width = 0,
                    Click = () =>
                    {
                        // Removal runs only after the confirmation dialog passes Core.Test.
                        Core.ShowDialog(TextResource.message_to_remove, (react2, ex2) =>
                            {
                                if (Core.Test(react2, ex2))
                                {
                                    Core.EnterBusy();
                                    Core.Client.RemoveGroupMessage(Core.Group.Id, message.Id,
                                        (react3, ex3) =>
                                        {
                                            Core.LeaveBusy();
                                            if (Core.GroupTalkTest(react3, ex3))
                                            {
                                                Core.ShowOkDialog(TextResource.message_removed);
                                                // The reload runs as a queued task, with Blocked
                                                // passed as the status.
                                                Core.EnqueueTask(() => getMessages(react3, ex3, message, MemberStatus.Blocked));
                                            }
                                        });
                                }
                            });
                    }
                };
            }
        }
        yield return ItemFolder.FlexibleSpace;
        yield return ItemFolder.EndHorizontal;
        yield return ItemFolder.EndArea;
        yield return ItemFolder.Close;
    }
    #endregion

    /// <summary>
    /// Calls the non-public GUI.BeginScrollView by reflection, with the method looked up once in a
    /// static field, so separate scrollbar styles can be given; a new scrollView style is passed as
    /// the last argument.
    /// </summary>
    public static class GUIHacks
    {
        private static MethodInfo beginScrollViewMethod = typeof(GUI).GetMethod("BeginScrollView", BindingFlags.NonPublic | BindingFlags.Static);

        public static Vector2 BeginScrollView(Rect rect, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalStyle, GUIStyle verticalStyle)
        {
            return (Vector2)beginScrollViewMethod.Invoke(
                null,
                new object[]
                {
                    rect,
                    scrollPosition,
                    viewRect,
                    alwaysShowHorizontal,
                    alwaysShowVertical,
                    horizontalStyle,
                    verticalStyle,
                    new GUIStyle("scrollView")
                });
        }
    }

	/// <summary>
	/// Reads and writes the non-public static GUIUtility.systemCopyBuffer by reflection; the lookup
	/// is cached once found and throws when the property cannot be found.
	/// </summary>
	public class ClipboardHelper
	{
		private static PropertyInfo m_systemCopyBufferProperty = null;
		private static PropertyInfo GetSystemCopyBufferProperty()
		{
			if (m_systemCopyBufferProperty == null)
			{
				Type t = typeof(GUIUtility);

				m_systemCopyBufferProperty = t.GetProperty("systemCopyBuffer", BindingFlags.Static | BindingFlags.NonPublic);

				if (m_systemCopyBufferProperty == null)
					throw new Exception("Can't access internal member 'GUIUtility.systemCopyBuffer' it may have been removed / renamed");
			}

			return m_systemCopyBufferProperty;
		}

		public static string ClipBoard
		{
			get
			{
				PropertyInfo p = GetSystemCopyBufferProperty();

				return (string)p.GetValue(null, null);
			}
			set
			{
				PropertyInfo p = GetSystemCopyBufferProperty();

				p.SetValue(null, value, null);
			}
		}
	}
}
