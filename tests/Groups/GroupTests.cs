// Groups and group talk (issue 7), driven through the host's scene loading and the stand-in engine
// against the server stand-in, with accounts made through the app. Remote (the program's own
// client) reads what the server keeps and makes the memberships a job needs before it starts.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Groups
{
    using App = Tests.Screens.App;

    /// <summary>
    /// Each test signs up accounts in separate programs, drives them with screen commands, and
    /// checks the results both on the screen and through Remote against what the server keeps. The
    /// helpers find controls by reading the screen's text lines. They retry about fifty times, 0.1
    /// s apart, because controls are drawn or enabled a few frames after the action that brings
    /// them.
    /// </summary>
    public class GroupTests
    {
        const string Password = "password1";
        /// <summary>
        /// These are screen positions as the screen lines print them, and PressAt looks for an
        /// unlabelled button at one. OpenSettings uses Settings to reach GroupSettings from
        /// Messages; TalkField is pressed before typing a message and Post after it.
        /// </summary>
        const string Settings = "@1726,316";
        const string TalkField = "@338,316";
        const string Post = "@1606,316";

        static string[] Lines(App app)
        {
            return app.Screen.Split('\n');
        }

        static string IndexOf(string line)
        {
            // A control's line starts with its number in brackets, which is the number click
            // takes: a line starting [12] gives 12.
            return line.Substring(1, line.IndexOf(']') - 1);
        }

        // Clicks the control, waiting for it to be drawn and enabled (dialogs open a frame or two later).
        static void Press(App app, string label)
        {
            // A non-empty answer from click means it failed, so the click is tried again for about
            // five seconds in 0.1 s waits before the test fails and prints the screen.
            for (int i = 0; app.Do("click " + label).Length > 0; i++)
            {
                Assert.True(i < 50, "no " + label + "\n" + app.Screen);
                app.Do("wait 0.1");
            }
        }

        static void PressAt(App app, string at)
        {
            for (int i = 0; ; i++)
            {
                // Only a button with an empty label at that position counts, and a disabled one is
                // skipped until it is enabled.
                string button = Lines(app).FirstOrDefault(l => l.Contains("] Button \"\" " + at) && !l.EndsWith("(disabled)"));
                if (button != null)
                {
                    app.Do("click " + IndexOf(button));
                    return;
                }
                Assert.True(i < 50, "no button at " + at + "\n" + app.Screen);
                app.Do("wait 0.1");
            }
        }

        // Clicks the nth button drawn after the label, and types into the keyboard it opens.
        static void Type(App app, string label, string text, int nth = 0)
        {
            for (int i = 0; ; i++)
            {
                PressAfter(app, label, nth);
                // type answers with text when no keyboard is open, so the field is pressed again
                // and the typing is retried.
                if (app.Do("type " + text).Length == 0)
                {
                    return;
                }
                Assert.True(i < 50, "no keyboard for " + label + "\n" + app.Screen);
                app.Do("wait 0.1");
            }
        }

        // Waits for the button to be drawn enabled (forms are drawn or enabled once sign-in is done).
        static void PressAfter(App app, string label, int nth = 0)
        {
            for (int i = 0; ; i++)
            {
                string[] lines = Lines(app);
                // Lines before the label are skipped and the nth button after it is taken; with
                // nth 1 after Search Tags that is the second tag field.
                string button = lines.SkipWhile(l => !l.Contains("] Label \"" + label + "\"")).Where(l => l.Contains("] Button ")).ElementAtOrDefault(nth);
                // A disabled control's line ends with (disabled), so the button is clicked only
                // once it is enabled.
                if (button != null && !button.EndsWith("(disabled)"))
                {
                    app.Do("click " + IndexOf(button));
                    return;
                }
                Assert.True(i < 50, "no " + label + "\n" + string.Join("\n", lines));
                app.Do("wait 0.1");
            }
        }

        static void ToGroups(App app)
        {
            // On Top, Right moves the selection past the first tile, Friends, and Return opens the
            // selected tile.
            app.Do("key RightArrow", "key Return");
            app.WaitForScene("Groups");
        }

        /// <summary>
        /// Only the name and one tag are typed; the other fields stay as the form opens.
        /// </summary>
        static void CreateGroup(App app, string name, string tag)
        {
            Press(app, "Create Group");
            app.WaitForScene("CreateGroup");
            Type(app, "Group Name", name);
            Type(app, "Search Tags", tag);
            Press(app, "Create");
            // Create takes a new group straight on to AddGroupMembers.
            app.WaitForScene("AddGroupMembers");
        }

        /// <summary>
        /// Goes from AddGroupMembers through the group talk to its settings, so it can follow
        /// CreateGroup directly.
        /// </summary>
        static void OpenSettings(App app)
        {
            Press(app, "Go to GroupTalk!");
            app.WaitForScene("Messages");
            PressAt(app, Settings);
            app.WaitForScene("GroupSettings");
        }

        // Makes bob a member of alice's group (bob applies, alice accepts).
        static GroupInfo Join(Remote alice, Remote bob, string group, string bobName)
        {
            // alice.Group looks the group up by name; bob then applies, and alice accepts him by
            // his name.
            GroupInfo g = alice.Group(group);
            bob.Apply(g);
            alice.Accept(g, bobName);
            return g;
        }

        // The names on the group rows, drawn enabled (the list is disabled while busy).
        static string[] GroupRows(App app)
        {
            // A disabled row's line ends with (disabled) instead of its size, so only enabled rows
            // are returned.
            return Lines(app).Where(l => l.Contains("] Button \"") && l.EndsWith(" 512x72")).Select(l => l.Split('"')[1]).ToArray();
        }

        static bool Shows(App app, string text)
        {
            // The text must stand whole inside quotes: m1 matches a control reading m1 but not one
            // reading m10.
            return app.Screen.Contains("\"" + text + "\"");
        }

        // Waits for the list's reload: the screen idle (Back enabled: no busy, no dialog) without the text.
        static void AssertGone(App app, string text)
        {
            app.Until(() => app.Screen.Contains("<Back>\n") && !Shows(app, text), "still shows " + text);
        }

        [Fact]
        public void CreateGroup_TypedGroupIsStoredOpensTalkThenAddMembers_MyGroupsListsItWithCount()
        {
            string alice = App.NewName(), name = alice + " cats";
            using (App app = new App("Top"))
            {
                app.SignUp(alice, Password);
                ToGroups(app);
                Press(app, "Create Group");
                app.WaitForScene("CreateGroup");
                // The new group's name starts as blank lines: Create stays disabled until a name is typed.
                Assert.False(app.Enabled("Create"));
                Type(app, "Group Name", name);
                Type(app, "About this group", "All about cats");
                Type(app, "Search Tags", "cat");
                // nth 1 types pets into the second tag field, so the stored tags read cat,pets.
                Type(app, "Search Tags", "pets", 1);
                Press(app, "Create");

                app.WaitForScene("AddGroupMembers");
                Press(app, "Go to GroupTalk!");
                app.WaitForScene("Messages");
                Assert.True(app.WaitFor("Box \"" + name + "\""), app.Screen);
                app.Do("key Escape");
                app.WaitForScene("Groups");
                Assert.True(app.WaitFor("Button \"" + name + "\""), app.Screen);
                string[] lines = Lines(app);
                // The line after the group's button holds the member count; the part from " @" on,
                // which is the position, is cut off before the check.
                Assert.EndsWith("Label \"1\"", lines[Array.FindIndex(lines, l => l.Contains("\"" + name + "\"")) + 1].Split(" @")[0]);
                GroupInfo group = new Remote(app).Group(name);
                // The server keeps the tags comma-joined in the order they were typed, and the
                // creator as the only member, the owner, and Joined.
                Assert.Equal(new object[] { "All about cats", "cat,pets", 1, true, "Joined" }, new object[] { group.About, group.Tags, group.Count, group.IsOwner, group.MemberStatus });
                // The library's group info call gives the same group.
                Assert.Equal(new[] { name, "All about cats" }, new Remote(app).Info(group));

                // The same owner cannot have two groups of one name.
                Press(app, "Create Group");
                app.WaitForScene("CreateGroup");
                Type(app, "Group Name", name);
                Press(app, "Create");
                Assert.True(app.WaitFor("You have already same group name."), app.Screen);
            }
        }

        [Fact]
        public void EditGroup_OwnerSavesOnServer_MemberSeesAboutGroupReadOnlyWithOwner()
        {
            string alice = App.NewName(), bob = App.NewName(), name = alice + " club";
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            {
                a.SignUp(alice, Password);
                b.SignUp(bob, Password);
                ToGroups(a);
                CreateGroup(a, name, "club");
                Remote ra = new Remote(a);
                // A second group of alice's, made directly on the server, supplies the name the
                // edit then tries to take.
                ra.AddGroup(name + " taken", "club");
                OpenSettings(a);
                Press(a, "Edit Group");
                a.WaitForScene("CreateGroup");
                Assert.True(a.WaitFor("Box \"Edit Group\""), a.Screen);
                // Save is disabled when the edit screen opens.
                Assert.False(a.Enabled("Save"));
                // A name the owner already uses is refused with the server's text.
                Type(a, "Group Name", name + " taken");
                Press(a, "Save");
                Assert.True(a.WaitFor("You have already same group name."), a.Screen);
                Press(a, "OK");
                // The group found afterwards is named name two, so the typed text replaces what
                // the field held.
                Type(a, "Group Name", name + " two");
                Type(a, "About this group", "Cats and kittens");
                Type(a, "Search Tags", "kitten", 1);
                Press(a, "Make Public");
                Press(a, "Save");
                Assert.True(a.WaitFor("\"Saved.\""), a.Screen);
                GroupInfo group = ra.Group(name + " two");
                // The new tag joins the first one, club, which is kept, and Make Public set the
                // permission to Public.
                Assert.Equal(new[] { "Cats and kittens", "club,kitten", "Public" }, new[] { group.About, group.Tags, group.Permission });

                Join(ra, new Remote(b), name + " two", bob);
                ToGroups(b);
                // bob opens the group from its row, and its talk opens in Messages.
                Press(b, name + " two");
                b.WaitForScene("Messages");
                PressAt(b, Settings);
                b.WaitForScene("GroupSettings");
                // A member sees no Edit Group; About Group opens the same CreateGroup scene with
                // the owner named and no Save.
                Assert.False(Shows(b, "Edit Group"));
                Press(b, "About Group");
                b.WaitForScene("CreateGroup");
                Assert.True(b.WaitFor("\"Group Owner: " + alice + "\""), b.Screen);
                Assert.Contains("Box \"About Group\"", b.Screen);
                Assert.False(Shows(b, "Save"));
                // Pressing the name field opens no keyboard, because the form is read-only for a
                // member.
                PressAfter(b, "Group Name");
                Assert.DoesNotContain("keyboard open", b.Screen);
            }
        }

        [Fact]
        public void FindGroups_TagSearchHotLatest_JoinAppliesAndCancelWithdraws()
        {
            string alice = App.NewName(), bob = App.NewName(), tag = "tag" + alice;
            string cats = alice + " cats", dogs = alice + " dogs";
            using (App a = new App("Top"))
            using (App b = new App("Top", true))
            {
                a.SignUp(alice, Password);
                b.SignUp(bob, Password);
                Remote ra = new Remote(a);
                // Passing true makes a group that the tag search finds, unlike the secret group
                // below, which has the same tag.
                GroupInfo group = ra.AddGroup(cats, tag, true);
                // Hot ranks every group of the server by its posts: ten put this one on the first page.
                for (int i = 0; i < 10; i++)
                {
                    ra.Post(group, "meow");
                }
                // Tag search finds public groups only.
                ra.AddGroup(alice + " secret", tag);
                ra.AddGroup(dogs, "dog");

                ToGroups(b);
                Press(b, "Discover Groups");
                b.WaitForScene("FindGroups");
                // Rankings need no tag.
                Press(b, "[dev] Hot!");
                Assert.True(b.WaitFor("\"meow\""), b.Screen);
                Press(b, "Search Groups");
                Type(b, "Search Groups", tag);
                // This is the second button after the Search Groups label; the first is the field
                // typed into above.
                PressAfter(b, "Search Groups", 1);
                // The tag's reply replaces the Hot list (which shows the cats group too) with the cats group alone.
                b.Until(() => GroupRows(b).SequenceEqual(new[] { cats }), "not " + cats + " alone");
                // The stored search tag is Base64 of the tag's UTF-16 bytes, so it is decoded
                // before the comparison.
                Assert.Equal(tag, Encoding.Unicode.GetString(Convert.FromBase64String(b.Pref("SearchGroupTag"))));

                // Latest starts at its own first page (the newest group), not at the groups shown.
                Press(b, "[dev] Latest");
                Assert.True(b.WaitFor("Button \"" + dogs + "\""), b.Screen);
                string[] lines = Lines(b);
                // dogs was added after cats, so Latest lists it higher on the screen.
                Assert.True(Array.FindIndex(lines, l => l.Contains("\"" + dogs + "\"")) < Array.FindIndex(lines, l => l.Contains("\"" + cats + "\"")), b.Screen);

                Press(b, cats);
                Press(b, "Join Group");
                Assert.True(b.WaitFor("Your request has been sent to group"), b.Screen);
                Press(b, "OK");
                // After Join Group bob stands as Waiting in the group; after Cancel Request the
                // Waiting list is empty.
                Assert.Equal(new[] { bob }, ra.Members(group, "Waiting"));

                Press(b, cats);
                Press(b, "Cancel Request");
                Assert.True(b.WaitFor("Your request has been canceled."), b.Screen);
                Assert.Empty(ra.Members(group, "Waiting"));
            }
        }

        [Fact]
        public void GroupTalk_PostIsListedWithSenderAndTime_PagesWithL1R1_RemovesOwnMessage()
        {
            string alice = App.NewName(), bob = App.NewName(), name = alice + " talk", hello = "hello " + bob;
            using (App a = new App("Top", true))
            using (App b = new App("Top", true))
            {
                a.SignUp(alice, Password);
                b.SignUp(bob, Password);
                ToGroups(a);
                CreateGroup(a, name, "talk");
                Remote rb = new Remote(b);
                GroupInfo group = Join(new Remote(a), rb, name, bob);
                Press(a, "Go to GroupTalk!");
                a.WaitForScene("Messages");
                // TalkField is the input that takes the typed text; Post sends what was typed.
                PressAt(a, TalkField);
                a.Do("type " + hello);
                PressAt(a, Post);
                // The posted message's row: its time above it (the talk field shows the text until the post is done).
                for (int i = 0; !Regex.IsMatch(a.Screen, "Label \"\\d\\d:\\d\\d  \\d\\d/\\d\\d/\\d{4}\""); i++)
                {
                    Assert.True(i < 100, a.Screen);
                    a.Do("wait 0.1");
                }
                Assert.Contains("Button \"" + hello + "\"", a.Screen);

                for (int i = 1; i <= 6; i++)
                {
                    // With these six the group holds seven messages: alice's hello first, then m1
                    // to m6 from bob.
                    rb.Post(group, "m" + i);
                }
                ToGroups(b);
                Press(b, name);
                b.WaitForScene("Messages");
                Assert.True(b.WaitFor("\"m6\""), b.Screen);
                // The first page opens on the newest messages, so m6 shows and m1 does not.
                Assert.False(Shows(b, "m1"));
                // R1 pages to older messages: alice's, under her name.
                b.Do("pad R1");
                Assert.True(b.WaitFor("Button \"" + hello + "\""), b.Screen);
                Assert.Contains("Label \"" + alice + "\"", b.Screen);
                Assert.False(Shows(b, "m6"));
                // L1 returns to the newest page.
                b.Do("pad L1");
                Assert.True(b.WaitFor("\"m6\""), b.Screen);
                Assert.False(Shows(b, hello));

                // The first message's menu is bob's own newest one.
                Press(b, "[Dev] Menu");
                Press(b, "[Dev] Delete");
                Press(b, "OK");
                Assert.True(b.WaitFor("Message deleted."), b.Screen);
                Press(b, "OK");
                // Deleting m6 moves m1 up onto the first page.
                Assert.True(b.WaitFor("\"m1\""), b.Screen);
                Assert.False(Shows(b, "m6"));
            }
        }

        [Fact]
        public void DeletedGroupTalk_ShowsGroupDeletedAndReturnsToGroups()
        {
            string alice = App.NewName(), bob = App.NewName(), name = alice + " gone";
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            {
                a.SignUp(alice, Password);
                b.SignUp(bob, Password);
                Remote ra = new Remote(a);
                ra.AddGroup(name, "gone");
                GroupInfo group = Join(ra, new Remote(b), name, bob);
                ToGroups(b);
                Assert.True(b.WaitFor("Button \"" + name + "\""), b.Screen);

                // The group is removed on the server while b still lists it, so b's press reaches
                // a group that is gone.
                ra.RemoveGroup(group);
                Press(b, name);
                Assert.True(b.WaitFor("This Group has been deleted."), b.Screen);
                // b is not taken to Messages; it stays at Groups, and after OK the reloaded list
                // lacks the group.
                Assert.Equal("Groups", b.Scene);
                Press(b, "OK");
                AssertGone(b, name);
            }
        }

        [Fact]
        public void Members_OwnerAcceptsPendingBlocksUnblocksAndTransfersOwnership()
        {
            string alice = App.NewName(), bob = App.NewName(), name = alice + " team";
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            {
                a.SignUp(alice, Password);
                b.SignUp(bob, Password);
                ToGroups(a);
                CreateGroup(a, name, "team");
                Remote ra = new Remote(a), rb = new Remote(b);
                GroupInfo group = ra.Group(name);
                // bob applies through his own client, so his request waits under Pending Users.
                rb.Apply(group);
                OpenSettings(a);

                Press(a, "Pending Users");
                a.WaitForScene("GroupMembers");
                Press(a, bob);
                Press(a, "Accept");
                Press(a, "OK");
                // Accept asks for confirmation; the notice follows OK, and the server then lists
                // bob as Joined.
                Assert.True(a.WaitFor("has now joined to group"), a.Screen);
                Press(a, "OK");
                Assert.Contains(bob, ra.Members(group, "Joined"));

                // Escape leaves the list, and the next list is opened from the settings again.
                a.Do("key Escape");
                Press(a, "Group Members");
                Press(a, bob);
                Press(a, "Block");
                Press(a, "OK");
                Assert.True(a.WaitFor("has been blocked from your group."), a.Screen);
                Press(a, "OK");
                // Blocking moves bob from the members to the group's Blocked list.
                Assert.Equal(new[] { bob }, ra.Members(group, "Blocked"));

                a.Do("key Escape");
                Press(a, "Block List");
                Press(a, bob);
                Press(a, "Unblock");
                Press(a, "OK");
                Assert.True(a.WaitFor("has been unblocked from your group."), a.Screen);
                Press(a, "OK");
                // Unblocking empties the Blocked list.
                Assert.Empty(ra.Members(group, "Blocked"));

                a.Do("key Escape");
                Press(a, "Group Members");
                Press(a, bob);
                Press(a, "Transfer");
                Press(a, "OK");
                Assert.True(a.WaitFor("Ownership has been transferred to"), a.Screen);
                // After the transfer alice stays at GroupSettings, now as a member: Leave Group
                // shows, and bob's client reports him as owner.
                Assert.Equal("GroupSettings", a.Scene);
                Press(a, "OK");
                Assert.True(a.WaitFor("\"Leave Group\""), a.Screen);
                Assert.True(rb.Group(name).IsOwner);
            }
        }

        [Fact]
        public void AddGroupMembers_ListsOwnersFriendWhoIsNoMemberAndAddsThem()
        {
            string alice = App.NewName(), bob = App.NewName(), name = alice + " pals";
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            {
                a.SignUp(alice, Password);
                b.SignUp(bob, Password);
                // Friends through the friend screens: alice asks, bob accepts.
                a.Do("key Return");
                a.WaitForScene("Friends");
                Press(a, "Add Friends");
                a.WaitForScene("AddFriends");
                Type(a, "Search User", bob);
                // The button after the Search User field runs the search.
                PressAfter(a, "Search User", 1);
                // Friend rows sit at x 916, the same column Steps.Row looks for.
                Assert.True(a.WaitFor("Button \"" + bob + "\" @916"), a.Screen);
                // The last line naming bob is taken, because the search field typed into above
                // also reads bob.
                a.Do("click " + IndexOf(Lines(a).Last(l => l.Contains("Button \"" + bob + "\""))));
                Press(a, "Add Friend");
                Press(a, "Send Request");
                Assert.True(a.WaitFor("Your request has been sent to"), a.Screen);
                Press(a, "OK");
                b.Do("key Return");
                b.WaitForScene("Friends");
                Press(b, "Invitations");
                Press(b, alice);
                Press(b, "Accept");

                // scene Top loads Top directly and leaves the Friends screens.
                a.Do("scene Top");
                a.WaitForScene("Top");
                ToGroups(a);
                CreateGroup(a, name, "pals");
                // AddGroupMembers lists bob because he is alice's friend and not yet a member.
                Press(a, bob);
                Press(a, "Add");
                Assert.True(a.WaitFor("has been added!"), a.Screen);
                Press(a, "OK");
                // Once bob is added, he leaves the list when it reloads.
                AssertGone(a, bob);
                Remote ra = new Remote(a);
                Assert.Contains(bob, ra.Members(ra.Group(name), "Joined"));
            }
        }

        [Fact]
        public void LeaveAndDelete_MemberLeavesOwnerDeletes_BothBackAtGroupsWithoutIt()
        {
            string alice = App.NewName(), bob = App.NewName(), name = alice + " leave";
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            {
                a.SignUp(alice, Password);
                b.SignUp(bob, Password);
                ToGroups(a);
                CreateGroup(a, name, "leave");
                Remote ra = new Remote(a);
                GroupInfo group = Join(ra, new Remote(b), name, bob);

                ToGroups(b);
                Press(b, name);
                b.WaitForScene("Messages");
                PressAt(b, Settings);
                b.WaitForScene("GroupSettings");
                // A member's settings offer Leave Group but no Delete Group; the owner's settings,
                // checked below, offer the reverse.
                Assert.False(Shows(b, "Delete Group"));
                Press(b, "Leave Group");
                Press(b, "OK");
                // Leaving takes bob back to Groups, and the list reloads without the group.
                b.WaitForScene("Groups");
                AssertGone(b, name);
                Assert.DoesNotContain(bob, ra.Members(group, "Joined"));

                OpenSettings(a);
                Assert.False(Shows(a, "Leave Group"));
                Press(a, "Delete Group");
                Press(a, "OK");
                a.WaitForScene("Groups");
                AssertGone(a, name);
                // After deletion the server has no group of that name for alice.
                Assert.Null(ra.Group(name));
            }
        }

        [Fact]
        public void SceneScreens_SetGroupRenames_SetGroupPublicityAsksToSaveOnBack_TopicsListsTopics()
        {
            string alice = App.NewName(), name = alice + " old";
            using (App app = new App("Top"))
            {
                app.SignUp(alice, Password);
                ToGroups(app);
                CreateGroup(app, name, "old");
                Remote ra = new Remote(app);

                app.Do("scene SetGroup");
                app.WaitForScene("SetGroup");
                // The field takes a click once the screen's sign-in is done (busy draws it disabled).
                Tests.Friends.Steps.ClickLine(app, "] TextArea \"" + name + "\"");
                // type answers with nothing when a keyboard took the text.
                Assert.Empty(app.Do("type " + alice + " new"));
                Assert.True(app.WaitFor("] TextArea \"" + alice + " new\""), app.Screen);
                // Rename takes the screen on to Messages.
                Press(app, "Rename");
                app.WaitForScene("Messages");
                // Renaming leaves the permission as the group was created, Private.
                Assert.Equal("Private", ra.Group(alice + " new").Permission);

                app.Do("scene SetGroupPublicity");
                app.WaitForScene("SetGroupPublicity");
                // Choosing Public is not saved yet; Escape asks first, and OK saves it.
                Press(app, "Public");
                app.Do("key Escape");
                Assert.True(app.WaitFor("\"Save changes?\""), app.Screen);
                Press(app, "OK");
                // Waits for the screen to show scene Groups, the load that follows OK.
                Assert.True(app.WaitFor("scene Groups\n"), app.Screen);
                Assert.Equal("Public", ra.Group(alice + " new").Permission);

                // A user message sent through alice's Remote shows up as a topic in the Topics
                // scene.
                ra.SendUserMessage("a topic for " + alice, alice);
                app.Do("scene Topics");
                Assert.True(app.WaitFor("Button \"[Private] a topic for " + alice + "\""), app.Screen);
            }
        }
    }
}
