// Helpers of the friends and profile screen tests (issue 6): reading friend rows off the host's
// screen, and preparing relations between accounts through each program's own client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using Range = Cyvanix.Cobitto.Net.Range;
using Xunit;

namespace Tests.Friends
{
    using App = Tests.Screens.App;

    static class Steps
    {
        /// <summary>Signs up a new account through the app and opens Friends from Top (its first tile).</summary>
        public static string SignUpToFriends(App app)
        {
            string name = App.NewName();
            app.SignUp(name, "password1");
            app.Do("key Return");
            app.WaitForScene("Friends");
            return name;
        }

        /// <summary>
        /// Clicks the first enabled control with the label (or the drawn control of that number),
        /// once the screen is no longer busy (busy disables every control); fails when there is none.
        /// </summary>
        public static void Press(App app, string label)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !label.All(char.IsDigit) && !app.Enabled(label) && DateTime.Now < end; app.Do("wait 0.1"))
            {
            }
            string output = app.Do("click " + label);
            Assert.True(output.Length == 0, output + "\n" + app.Screen);
        }

        /// <summary>The number of the first enabled control whose screen line holds the text, once there is one.</summary>
        static string EnabledLine(App app, string text)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); ; app.Do("wait 0.1"))
            {
                string line = app.Screen.Split('\n').FirstOrDefault(l => l.StartsWith("[") && l.Contains(text) && !l.EndsWith("(disabled)"));
                if (line != null || DateTime.Now > end)
                {
                    Assert.True(line != null, text + "\n" + app.Screen);
                    return line.Substring(1, line.IndexOf(']') - 1);
                }
            }
        }

        /// <summary>Clicks the first enabled control whose screen line holds the text.</summary>
        public static void ClickLine(App app, string text)
        {
            Press(app, EnabledLine(app, text));
        }

        /// <summary>Add Friends: types the name into the search field and presses Search (the control after it).</summary>
        public static void Search(App app, string name)
        {
            EnabledLine(app, "\"Search User\"");
            app.Fill("Search User", name);
            Press(app, (int.Parse(EnabledLine(app, "\"Search User\"")) + 2).ToString());
        }

        static string SearchUserName()
        {
            return Core.SearchUserName;
        }

        /// <summary>The names on the friend rows of the pane (752x96 buttons), in order.</summary>
        public static string[] Rows(App app)
        {
            return app.Screen.Split('\n')
                .Where(l => l.Contains("] Button \"") && l.Contains(" 752x96") && !l.EndsWith("(disabled)"))
                .Select(l => l.Split('"')[1]).ToArray();
        }

        /// <summary>
        /// Runs frames until the screen is idle (Back enabled: no busy spinner, no dialog) and the pane
        /// shows exactly these rows; fails after 10 seconds.
        /// </summary>
        public static void AssertRows(App app, params string[] names)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !(app.Screen.Contains("<Back>\n") && Rows(app).SequenceEqual(names)) && DateTime.Now < end; app.Do("wait 0.1"))
            {
            }
            Assert.Equal(names, Rows(app));
        }

        /// <summary>
        /// Waits for the friend row of the name and gives its control number (a search by name also
        /// finds longer names holding it, so only that row is looked for).
        /// </summary>
        public static string Row(App app, string name)
        {
            return EnabledLine(app, "] Button \"" + name + "\" @916,");
        }

        /// <summary>Opens the action dialog of a friend row.</summary>
        public static void OpenRow(App app, string name)
        {
            Press(app, Row(app, name));
        }

        /// <summary>Waits for the text; fails with the screen.</summary>
        public static void Shows(App app, string text)
        {
            Assert.True(app.WaitFor(text), app.Screen);
        }

        /// <summary>Sends a friend request with the app's own client (runs inside the program).</summary>
        public static void Request(App app, string to, string body)
        {
            app.Inside(typeof(Steps), nameof(RequestInside), to, body);
        }

        /// <summary>Accepts a request with the app's own client (runs inside the program).</summary>
        public static void Accept(App app, string from)
        {
            app.Inside(typeof(Steps), nameof(AcceptInside), from);
        }

        static void RequestInside(string to, string body)
        {
            Wait<bool>(react => Core.Client.RequestFriend(to, body, react));
        }

        static void AcceptInside(string from)
        {
            Wait<bool>(react => Core.Client.AcceptFriend(from, react));
        }

        /// <summary>
        /// Inside the program: signs up each name with a client of its own and has it send a friend
        /// request, which the program's signed-in client accepts.
        /// </summary>
        static void MakeFriendsInside(string[] names)
        {
            foreach (string name in names)
            {
                ItemManagerClient client = new ItemManagerClient();
                client.SetAccount(new Account { Name = name, Email = name + "@example.com", Password = "password1" });
                Wait<bool>(react => client.Sign(SignAction.SignUp, react));
                Wait<bool>(react => client.RequestFriend(Core.AccountName, null, react));
                Wait<bool>(react => Core.Client.AcceptFriend(name, react));
            }
        }

        public static void MakeFriends(App app, string[] names)
        {
            app.Inside(typeof(Steps), nameof(MakeFriendsInside), new object[] { names });
        }

        /// <summary>
        /// Inside the program: the relation and request text of another account as the server gives
        /// them to this one (from a search by that name).
        /// </summary>
        static string RelationInside(string name)
        {
            Result<Cyvanix.Cobitto.Net.Friends> found = Wait<Cyvanix.Cobitto.Net.Friends>(react => Core.Client.FindFriends(name, FriendStatus.Default | FriendStatus.Blocked | FriendStatus.Blocking, Range.CreateDefault(5), react));
            Friend friend = found.Content.Items.Single(f => f.User.AccountName == name);
            return friend.Status + (friend.Message == null ? "" : ": " + friend.Message);
        }

        /// <summary>How the account of the app sees the other one on the server ("Connected", "Received: text", ...).</summary>
        public static string Relation(App app, string name)
        {
            return (string)app.Inside(typeof(Steps), nameof(RelationInside), name);
        }

        internal static Result<T> Wait<T>(Action<React<T>> call)
        {
            Result<T> result = null;
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                call((react, ex) =>
                {
                    result = react;
                    error = ex;
                    done.Set();
                });
                Assert.True(done.Wait(10000), "no answer");
            }
            Assert.Null(error);
            Assert.True(result != null && result.Error == null, result == null ? "no result" : result.Message);
            return result;
        }
    }
}
