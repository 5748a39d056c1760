// Server calls for a test's setup (a membership, messages, a topic) and for reading what the server
// keeps, made with the running program's own signed-in client (Core.Client, inside the program's
// load context): the server stand-in keeps one session per account, so a second sign-in would end
// the program's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyvanix.Cobitto.Net;
using Xunit;

namespace Tests.Groups
{
    using App = Tests.Screens.App;
    using Range = Cyvanix.Cobitto.Net.Range;

    /// <summary>A group as the account sees it.</summary>
    sealed class GroupInfo
    {
        /// <summary>
        /// Filled from the string array that FindGroup returns, in index order 0 to 6; Tags holds
        /// the group's tags joined with commas, and Count and IsOwner are parsed back from their
        /// string forms.
        /// </summary>
        public string Id, About, Tags, MemberStatus, Permission;
        public int Count;
        public bool IsOwner;
    }

    /// <summary>
    /// Each public method hands its work to one of the static methods below through Run, so only
    /// strings, nulls and string arrays cross between the test and the program.
    /// </summary>
    sealed class Remote
    {
        readonly App app;

        public Remote(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// The method is named with nameof, so renaming a static method keeps its callers in step;
        /// the result comes back as a plain object and the caller casts it.
        /// </summary>
        object Run(string method, params object[] args)
        {
            return app.Inside(typeof(Remote), method, args);
        }

        /// <summary>The group of that name, or null.</summary>
        public GroupInfo Group(string name)
        {
            // Null when no group of that exact name is among the latest 100 groups that FindGroup
            // reads, so an older group is not found.
            string[] g = (string[])Run(nameof(FindGroup), name);
            return g == null ? null : new GroupInfo { Id = g[0], About = g[1], Tags = g[2], Count = int.Parse(g[3]), IsOwner = bool.Parse(g[4]), MemberStatus = g[5], Permission = g[6] };
        }

        /// <summary>The account names of the members with that status (the account must be a member).</summary>
        public string[] Members(GroupInfo group, string status)
        {
            // The status must be a MemberStatus member name, since GetMembers parses it with
            // Enum.Parse, which throws on any other text; only the first 50 members are read.
            return (string[])Run(nameof(GetMembers), group.Id, status);
        }

        /// <summary>The name and about text that the group info call gives.</summary>
        public string[] Info(GroupInfo group)
        {
            return (string[])Run(nameof(GetInfo), group.Id);
        }

        /// <summary>
        /// The new group is found again by name, so when two groups share a name, the one FindGroup
        /// meets first is returned.
        /// </summary>
        public GroupInfo AddGroup(string name, string tag, bool isPublic = false)
        {
            Run(nameof(Call), isPublic ? "AddPublicGroup" : "AddGroup", name, tag);
            return Group(name);
        }

        public void Apply(GroupInfo group)
        {
            // Call's Apply branch reads only the first argument; the null fills the second slot.
            Run(nameof(Call), "Apply", group.Id, null);
        }

        public void Accept(GroupInfo group, string name)
        {
            Run(nameof(Call), "Accept", group.Id, name);
        }

        public void Post(GroupInfo group, string text)
        {
            Run(nameof(Call), "Post", group.Id, text);
        }

        public void RemoveGroup(GroupInfo group)
        {
            Run(nameof(Call), "RemoveGroup", group.Id, null);
        }

        public void SendUserMessage(string text, string to)
        {
            // Call has no case for this name, so it reaches the default branch, which sends the
            // text to the account given as the second argument.
            Run(nameof(Call), "SendUserMessage", text, to);
        }

        // ---- inside the program ----

        static T Wait<T>(Action<React<T>> call)
        {
            // Blocks until the callback fires and fails the test after 15 seconds; both a thrown
            // exception and an error in the result fail it, with the result's message as the
            // failure text.
            Result<T> result = null;
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The callback stores both values before it signals, so after Wait returns they
                // can be read on this thread.
                call((r, ex) => { result = r; error = ex; done.Set(); });
                Assert.True(done.Wait(15000));
            }
            Assert.Null(error);
            Assert.True(result.Error == null, result.Message);
            return result.Content;
        }

        static string[] FindGroup(string name)
        {
            // A name that occurs more than once matches the first such group in the returned list.
            Group g = Wait<GroupRegistry>(r => Core.Client.FindLatestGroups(Range.CreateDefault(100), r)).Groups.FirstOrDefault(i => i.Name == name);
            // The order of the fields here must match the indexes that Group reads.
            return g == null ? null : new[] { g.Id.ToString(), g.About, string.Join(",", g.Tags), g.JoinedMemberCount.ToString(), g.IsOwner.ToString(), g.MemberStatus.ToString(), g.Permission.ToString() };
        }

        static string[] GetInfo(string id)
        {
            Group g = Wait<Group>(r => Core.Client.GetGroupInfo(new Guid(id), r));
            return new[] { g.Name, g.About };
        }

        static string[] GetMembers(string id, string status)
        {
            MemberStatus s = (MemberStatus)Enum.Parse(typeof(MemberStatus), status);
            // new Guid throws on text that is not a GUID, so the id must come from a GroupInfo.
            return Wait<Group>(r => Core.Client.GetGroupMembers(new Guid(id), s, Range.CreateDefault(50), r)).Members.Select(m => m.AccountName).ToArray();
        }

        /// <summary>
        /// Group creation returns as soon as the call succeeds; every other action must also report
        /// true, and the action name is the assertion message.
        /// </summary>
        static void Call(string what, string a, string b)
        {
            ItemManagerClient client = Core.Client;
            bool done;
            switch (what)
            {
            case "AddGroup":
            case "AddPublicGroup":
                // Only the name AddPublicGroup makes a public group; AddGroup makes a private one.
                GroupPermission permission = what == "AddPublicGroup" ? GroupPermission.Public : GroupPermission.Private;
                Wait<Group>(r => client.AddGroup(new Group { Name = a, About = string.Empty, Tags = new List<string> { b }, Permission = permission }, r));
                return;
            case "Apply":
                done = Wait<bool>(r => client.ApplyGroupMember(new Guid(a), r));
                break;
            case "Accept":
                done = Wait<bool>(r => client.AcceptGroupMember(new Guid(a), b, r));
                break;
            case "Post":
                done = Wait<bool>(r => client.AddGroupMessage(new Guid(a), b, r));
                break;
            case "RemoveGroup":
                done = Wait<bool>(r => client.RemoveGroup(new Guid(a), r));
                break;
            default:
                // Every name without its own case ends here, so a mistyped action sends a user
                // message.
                done = Wait<bool>(r => client.AddUserMessage(a, b, r));
                break;
            }
            Assert.True(done, what);
        }
    }
}
