// Friends, Add Friends, Profile and FriendChat driven through the host's scene loading and the
// stand-in engine against the server stand-in, with accounts made through the app (issue 6).
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Friends
{
    using App = Tests.Screens.App;

    /// <summary>
    /// Each test starts one or more programs at Top and drives them with screen commands. The Steps
    /// helpers read those screens and, through Inside, run static methods in a program to set up or
    /// read relations on the server.
    /// </summary>
    public class FriendsTests
    {
        [Fact]
        public void AddFriend_SearchFindsUser_RequestCarriesItsText_SearchNameKept()
        {
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            {
                // a only signs up and stays at Top; the request from b reaches it only through
                // what Relation reads from the server.
                string nameA = App.NewName();
                a.SignUp(nameA, "password1");
                string nameB = Steps.SignUpToFriends(b);
                Steps.Press(b, "Add Friends");
                b.WaitForScene("AddFriends");
                Steps.Search(b, nameA);

                Steps.OpenRow(b, nameA);
                Steps.Press(b, "Add Friend");
                Steps.Shows(b, "add me as your friend!");
                Steps.ClickLine(b, "add me as your friend!");
                // The request text is cut to its limit of 150 characters.
                string text = "Let us be friends " + new string('x', 182);
                b.Do("type " + text);
                Steps.Press(b, "Send Request");
                Steps.Shows(b, "Your request has been sent to");
                Assert.Equal("Received: " + text.Substring(0, 150), Steps.Relation(a, nameB));

                // The search name is kept: Add Friends opens on it and searches again.
                Steps.Press(b, "OK");
                // pad A leaves Add Friends for Friends; when Add Friends opens again, nameA's row
                // must show without a new search being typed.
                b.Do("pad A");
                b.WaitForScene("Friends");
                Steps.Press(b, "Add Friends");
                b.WaitForScene("AddFriends");
                Steps.Row(b, nameA);
                // SearchUserName is a private static of Steps, called by name inside b's program,
                // and it returns Core.SearchUserName.
                Assert.Equal(nameA, b.Inside(typeof(Steps), "SearchUserName"));
            }
        }

        [Fact]
        public void AddFriend_SearchForNobody_ShowsEmptyContentNotice()
        {
            using (App b = new App("Top"))
            {
                string nameB = Steps.SignUpToFriends(b);
                Steps.Press(b, "Add Friends");
                b.WaitForScene("AddFriends");
                // A search for one's own name gives a row, so the empty notice is not drawn.
                Steps.Search(b, nameB);
                Steps.Row(b, nameB);
                Assert.False((bool)b.Inside(typeof(FriendsTests), nameof(EmptyContentIconDrawn)));

                Steps.Search(b, "nobody");
                Steps.AssertRows(b);
                Assert.True((bool)b.Inside(typeof(FriendsTests), nameof(EmptyContentIconDrawn)));
            }
        }

        static bool EmptyContentIconDrawn()
        {
            // Looks through StandIn.Drawn for a control showing the resources' empty-content icon;
            // the null check keeps controls with no image from matching if the icon itself is
            // null.
            return StandIn.Drawn.Any(c => c.Image != null && c.Image == Core.ResourcesScript.EmptyContentIcon);
        }

        [Fact]
        public void Invitations_ListReceived_AcceptMakesBothFriends_DeclineAndCancelRemove()
        {
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            using (App c = new App("Top"))
            {
                string nameA = Steps.SignUpToFriends(a);
                string nameB = Steps.SignUpToFriends(b);
                // c only signs up, because its request goes out through its own client and needs
                // no Friends screen.
                string nameC = App.NewName();
                c.SignUp(nameC, "password1");
                Steps.Request(b, nameA, "hello");
                // A null body sends the request with no text of its own.
                Steps.Request(c, nameA, null);

                Steps.Press(a, "Invitations");
                // Both requests are listed on the Invitations tab, b's above c's.
                Steps.AssertRows(a, nameB, nameC);
                Steps.OpenRow(a, nameB);
                Steps.Shows(a, "From " + nameB + ":\\nhello");
                Steps.Press(a, "Accept");
                Steps.AssertRows(a, nameC);
                Steps.Press(a, "Friends");
                Steps.AssertRows(a, nameB);
                Steps.Press(b, "Friends");
                Steps.AssertRows(b, nameA);

                Steps.Press(a, "Invitations");
                Steps.OpenRow(a, nameC);
                Steps.Press(a, "Ignore");
                Steps.Press(a, "OK");
                Steps.Shows(a, "has been ignored.");
                Steps.Press(a, "OK");
                Steps.AssertRows(a);
                // After Ignore the request is gone for c as well, and the server reports no
                // relation.
                Assert.Equal("None", Steps.Relation(c, nameA));

                // A sent request shows in the search, where its dialog cancels it.
                Steps.Request(a, nameC, null);
                Steps.Press(a, "Add Friends");
                a.WaitForScene("AddFriends");
                Steps.Search(a, nameC);
                Steps.OpenRow(a, nameC);
                Steps.Press(a, "Cancel Request");
                // c's view of a is polled up to 50 times, 0.1 s apart, until it reads None; the
                // assertion after the loop fails if it never does.
                for (int i = 0; i < 50 && Steps.Relation(c, nameA) != "None"; i++)
                {
                    a.Do("wait 0.1");
                }
                Assert.Equal("None", Steps.Relation(c, nameA));
            }
        }

        [Fact]
        public void BlockUnblockAndRemove_MoveBetweenTabs_RemoveEndsFriendshipOnBothSides()
        {
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            {
                string nameA = Steps.SignUpToFriends(a);
                string nameB = Steps.SignUpToFriends(b);
                Steps.Request(b, nameA, null);
                Steps.Accept(a, nameB);
                Steps.Press(a, "Friends");
                Steps.AssertRows(a, nameB);
                // Runs LeaveNoGroup inside a's program, which clears Core.Group before the
                // friend's dialog is opened.
                a.Inside(typeof(FriendsTests), nameof(LeaveNoGroup));

                Steps.OpenRow(a, nameB);
                Steps.Press(a, "Block");
                Steps.Press(a, "OK");
                Steps.Shows(a, "has been blocked.");
                Steps.Press(a, "OK");
                // A blocked friend leaves the Friends tab and shows on Block List; unblocking
                // moves it back.
                Steps.AssertRows(a);
                Steps.Press(a, "Block List");
                Steps.AssertRows(a, nameB);

                Steps.OpenRow(a, nameB);
                Steps.Press(a, "Unblock");
                Steps.Press(a, "OK");
                Steps.Shows(a, "has been unblocked.");
                Steps.Press(a, "OK");
                Steps.AssertRows(a);
                Steps.Press(a, "Friends");
                Steps.AssertRows(a, nameB);

                Steps.OpenRow(a, nameB);
                Steps.Press(a, "Remove");
                Steps.Press(a, "OK");
                Steps.Shows(a, "has been removed from your friends list.");
                Steps.Press(a, "OK");
                Steps.AssertRows(a);
                Steps.Press(b, "Friends");
                Steps.AssertRows(b);
                // After Remove, b's list is empty too, and the server reports no relation between
                // them.
                Assert.Equal("None", Steps.Relation(b, nameA));
            }
        }

        // What Groups → Create Group leaves behind when backed out of.
        static void LeaveNoGroup()
        {
            Core.Group = null;
        }

        [Fact]
        public void Paging_NextAndPreviousPages_StopAtTheEnds()
        {
            using (App m = new App("Top"))
            {
                Steps.SignUpToFriends(m);
                // With seven friends and five rows a page, the first page holds friends 0 to 4 and
                // the second holds friends 5 and 6, in the order they were made.
                string[] friends = Enumerable.Range(0, 7).Select(i => App.NewName()).ToArray();
                Steps.MakeFriends(m, friends);
                Steps.Press(m, "Friends");
                Steps.AssertRows(m, friends.Take(5).ToArray());

                m.Do("pad R1");
                Steps.AssertRows(m, friends.Skip(5).ToArray());
                // PageDown on the last page must change nothing; the one-second wait gives any
                // page change time to show before the rows are checked.
                m.Do("key PageDown", "wait 1");
                Steps.AssertRows(m, friends.Skip(5).ToArray());

                m.Do("key PageUp");
                Steps.AssertRows(m, friends.Take(5).ToArray());
                m.Do("pad L1", "wait 1");
                Steps.AssertRows(m, friends.Take(5).ToArray());
            }
        }

        [Fact]
        public void AddFriends_SecondPageOfResults_RepeatedSearchStartsAtTheFirstPage()
        {
            using (App m = new App("Top"))
            {
                Steps.SignUpToFriends(m);
                string stem = App.NewName() + "p";
                // The names are the stem plus 1 to 7, so a single search for the stem finds all
                // seven, because a name search also finds longer names that hold it.
                string[] users = Enumerable.Range(1, 7).Select(i => stem + i).ToArray();
                Steps.MakeFriends(m, users);
                Steps.Press(m, "Add Friends");
                m.WaitForScene("AddFriends");
                Steps.Search(m, stem);
                Steps.AssertRows(m, users.Take(5).ToArray());

                m.Do("pad R1");
                Steps.AssertRows(m, users.Skip(5).ToArray());
                // Searching again from the second page brings back the first five rows.
                Steps.Search(m, stem);
                Steps.AssertRows(m, users.Take(5).ToArray());
            }
        }

        [Fact]
        public void Profile_MineEditedAndSaved_SeenAgainAndByAFriend_FriendsNotEditable()
        {
            using (App a = new App("Top"))
            using (App b = new App("Top"))
            {
                string nameA = Steps.SignUpToFriends(a);
                string nameB = Steps.SignUpToFriends(b);
                Steps.Request(b, nameA, null);
                Steps.Accept(a, nameB);

                Steps.Press(a, "My Profile");
                a.WaitForScene("Profile");
                Steps.Shows(a, "\"My Profile\"");
                // The account name shows twice: as a label at this position, and as the button of
                // the editable name, which reads Alice after typing.
                Assert.Contains("Label \"" + nameA + "\" @848,258", a.Screen);
                Steps.Press(a, nameA);
                a.Do("type Alice");
                // The second field is picked by the position printed on its screen line.
                Steps.ClickLine(a, "@436,606");
                a.Do("type I like cats");
                Steps.Press(a, "Save");
                Steps.Shows(a, "\"Saved.\"");
                Steps.Press(a, "OK");
                a.Do("pad A");
                a.WaitForScene("Friends");
                Steps.Press(a, "My Profile");
                a.WaitForScene("Profile");
                Steps.Shows(a, "Button \"Alice\"");
                Steps.Shows(a, "Button \"I like cats\"");

                Steps.Press(b, "Friends");
                // b's Friends row now shows the name a typed, Alice, not the account name.
                Steps.OpenRow(b, "Alice");
                Steps.Press(b, "Profile");
                b.WaitForScene("Profile");
                Steps.Shows(b, "\"Friend's Profile\"");
                Steps.Shows(b, "Button \"I like cats\"");
                Assert.Contains("Label \"" + nameA + "\" @848,258", b.Screen);
                // On a friend's profile Save is disabled, and pressing the name opens no keyboard.
                Assert.False(b.Enabled("Save"));
                Steps.Press(b, "Alice");
                Assert.DoesNotContain("keyboard open", b.Screen);
            }
        }

        [Fact]
        public void FriendChat_OpensFromItsScene_BackGoesToFriends()
        {
            using (App app = new App("Top"))
            {
                app.SignUp(App.NewName(), "password1");
                // scene FriendChat loads that scene directly instead of going through a button.
                app.Do("scene FriendChat");
                app.WaitForScene("FriendChat");
                Assert.True(app.WaitFor("Button \"[U,U] Hi\""), app.Screen);
                app.Do("key Escape");
                app.WaitForScene("Friends");
            }
        }
    }
}
