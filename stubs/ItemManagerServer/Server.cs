// A stand-in for the item-manager server (a game's server): its data and its answers. It keeps
// accounts, tokens, profiles, friends, groups, members, messages, key-values, topics,
// notifications, user states and uploaded items in memory behind one lock, and answers each path
// ItemManagerClient calls in the XML the client parses (shared/gaps/api.md). Errors are
// <Error Code="E1.rr.aa.mmmm"/> with codes that 003's ErrorTextResource maps; rr is the resource
// (00 any, 01 tokens, 02 profiles, 10 friends, 11 users, 20 groups, 21 members, 23 messages,
// 31 key-values), aa the action (05 create, 06 update, 07 delete, 08 read, 10 sign up / accept,
// 11 sign in / request / apply, 12 block, 13 unblock / availability).

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace ItemManagerServer
{
    [Flags]
    enum FriendStatus
    {
        None = 1,
        Me = 2,
        Connected = 4,
        Sent = 8,
        Received = 16,
        Blocking = 32,
        Blocked = 64,
        Default = Me | Connected | Sent | Received | None,
    }

    [Flags]
    enum MemberStatus
    {
        NotJoined = 1,
        Joined = 2,
        Waiting = 4,
        Blocked = 8,
    }

    enum GroupPermission
    {
        Private,
        Public,
        Pair,
        Forum,
    }

    class Account
    {
        public Guid Id = Guid.NewGuid();
        public string Name, Email, Password, Platform, Token;
        public string DisplayName, Title, AboutMe;
        public byte[] Thumbnail;
        public string Avatars;
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public readonly List<Notice> Notices = new List<Notice>();
    }

    class Group
    {
        public Guid Id = Guid.NewGuid();
        public string Number, Name, About;
        public List<string> Tags = new List<string>();
        public GroupPermission Permission;
        public Guid Owner;
        public long Created = DateTime.UtcNow.Ticks;
        public readonly List<Membership> Members = new List<Membership>();
        // Newest first.
        public readonly List<Post> Posts = new List<Post>();
    }

    class Membership
    {
        public Guid User;
        public MemberStatus Status;
    }

    class Post
    {
        public Guid Id = Guid.NewGuid();
        public Guid Author;
        public string Body;
        public long Time = DateTime.UtcNow.Ticks;
    }

    class Notice
    {
        public Guid Id = Guid.NewGuid();
        public string Type, Name, Body, Scene;
        public long Time = DateTime.UtcNow.Ticks;
    }

    class Topic
    {
        public Guid Id = Guid.NewGuid();
        public string Channel;
        public Guid Sender, Receiver;
        public string Content;
        public long Time = DateTime.UtcNow.Ticks;
    }

    class Folder
    {
        public Guid Id = Guid.NewGuid();
        public string Name, Query;
        public List<string> Tags = new List<string>();
    }

    class Item
    {
        public Guid Id;
        public XElement Entry;
        public byte[] Data;
    }

    public class Server
    {
        // The account-name, e-mail and password rules of 003's Core.
        static readonly Regex AccountNamePattern = new Regex(@"^[a-z][0-9a-z_]{3,15}$", RegexOptions.IgnoreCase);
        static readonly Regex EmailPattern = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+(?:[a-z]{2}|com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$", RegexOptions.IgnoreCase);
        static readonly Regex PasswordPattern = new Regex(@"^[\u0020-\u007e]{8,16}$");

        readonly object gate = new object();
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        readonly HashSet<Tuple<Guid, Guid>> friendships = new HashSet<Tuple<Guid, Guid>>();
        // (from, to) -> the request's message
        readonly Dictionary<Tuple<Guid, Guid>, string> requests = new Dictionary<Tuple<Guid, Guid>, string>();
        // (blocker, blocked)
        readonly HashSet<Tuple<Guid, Guid>> blocks = new HashSet<Tuple<Guid, Guid>>();
        readonly List<Group> groups = new List<Group>();
        readonly List<Topic> topics = new List<Topic>();
        readonly List<Folder> folders = new List<Folder>();
        readonly List<Item> items = new List<Item>();
        readonly List<string> passwordResets = new List<string>();
        int groupNumber = 10000000;

        public Reply Answer(Call c)
        {
            if (c.Is("GET", "debug/ping.xml"))
            {
                // Sleeps outside the lock, so the other requests go on meanwhile.
                return Ping(c);
            }
            lock (gate)
            {
                try
                {
                    return Route(c);
                }
                catch (Fail fail)
                {
                    return Reply.Xml(ErrorEnvelope(fail));
                }
            }
        }

        Reply Route(Call c)
        {
            // Tokens and account
            if (c.Is("POST", "api/v1/tokens/sign_in.xml")) return Reply.Xml(SignIn(c));
            if (c.Is("POST", "api/v1/tokens/sign_up.xml")) return Reply.Xml(SignUp(c));
            if (c.Is("DELETE", "api/v1/tokens/sign_out.xml")) return Reply.Xml(SignOut(c));
            if (c.Is("GET", "api/v1/tokens/account_available.xml")) return Reply.Xml(AccountAvailable(c));
            if (c.Is("GET", "api/v1/tokens/request_reset_password.xml")) return Reply.Xml(RequestResetPassword(c));
            if (c.Is("PUT", "api/v1/tokens/*.xml")) return Reply.Xml(EditPassword(c));
            if (c.Is("POST", "users/password")) return ResetPasswordHtml(c);
            // Users, profiles, settings
            if (c.Is("GET", "users.xml")) return Reply.Xml(GetUsers(c, Me(c)));
            if (c.Is("POST", "users/states.xml")) return Reply.Xml(SetUsers(c));
            if (c.Is("GET", "users/*.xml")) return Reply.Xml(GetUsers(c, accounts.FirstOrDefault(a => a.Id.ToString() == c.Args[0])));
            if (c.Is("GET", "api/v1/profiles/*.xml")) return Reply.Xml(GetProfile(c));
            if (c.Is("POST", "api/v1/profiles.xml")) return Reply.Xml(EditProfile(c));
            if (c.Is("GET", "api/v1/key_values.xml")) return Reply.Xml(GetKeyValues(c));
            if (c.Is("POST", "api/v1/key_values.xml")) return Reply.Xml(EditKeyValue(c));
            if (c.Is("DELETE", "api/v1/key_values.xml")) return Reply.Xml(RemoveKeyValues(c));
            if (c.Is("GET", "api/v1/notification/user_messages.xml")) return Reply.Xml(GetNotifications(c));
            if (c.Is("GET", "topics.xml")) return Reply.Xml(GetTopics(c));
            // Friends
            if (c.Is("GET", "api/v1/friends.xml")) return Reply.Xml(GetFriends(c, c["q"] != null ? FriendStatus.Connected : Status<FriendStatus>(c["status"], "E1.10.08.0011"), c["q"]));
            if (c.Is("GET", "api/v1/friends/search.xml")) return Reply.Xml(GetFriends(c, Status<FriendStatus>(c["status"], "E1.10.08.0011"), c["name"]));
            if (c.Is("POST", "api/v1/friends.xml")) return Reply.Xml(RequestFriend(c));
            if (c.Is("POST", "api/v1/friends/*/accept.xml")) return Reply.Xml(AcceptFriend(c));
            if (c.Is("POST", "api/v1/friends/*/block.xml")) return Reply.Xml(BlockFriend(c));
            if (c.Is("POST", "api/v1/friends/*/unblock.xml")) return Reply.Xml(UnblockFriend(c));
            if (c.Is("DELETE", "api/v1/friends/*.xml")) return Reply.Xml(RemoveFriend(c));
            // Groups
            if (c.Is("GET", "api/v1/groups.xml")) return Reply.Xml(MyGroups(c));
            if (c.Is("POST", "api/v1/groups.xml")) return Reply.Xml(AddGroup(c, c["permission"]));
            if (c.Is("PUT", "api/v1/groups/*.xml")) return Reply.Xml(EditGroup(c));
            if (c.Is("DELETE", "api/v1/groups/*.xml")) return Reply.Xml(RemoveGroup(c));
            if (c.Is("GET", "api/v1/group.xml")) return Reply.Xml(FindGroups(c, Keyword(c["q"]), null));
            if (c.Is("GET", "api/v1/groups/rankings/keyword.xml")) return Reply.Xml(FindGroups(c, Keyword(c["q"]), null));
            if (c.Is("GET", "api/v1/groups/tags.xml")) return Reply.Xml(FindGroups(c, g => g.Permission == GroupPermission.Public && HasTag(g.Tags, c["name"]), null));
            if (c.Is("GET", "api/v1/groups/rankings/hot.xml")) return Reply.Xml(FindGroups(c, g => true, g => g.Posts.Count));
            if (c.Is("GET", "api/v1/groups/rankings/latest.xml")) return Reply.Xml(FindGroups(c, g => true, null));
            if (c.Is("GET", "api/v1/groups/*.xml")) return Reply.Xml(GetGroupInfo(c));
            // Group members
            if (c.Is("GET", "api/v1/groups/*/members.xml")) return Reply.Xml(GetGroupMembers(c));
            if (c.Is("POST", "api/v1/groups/*/members.xml")) return Reply.Xml(AddGroupMember(c));
            if (c.Is("POST", "api/v1/groups/*/members/apply.xml")) return Reply.Xml(ApplyGroupMember(c));
            if (c.Is("POST", "api/v1/groups/*/members/*/accept.xml")) return Reply.Xml(AcceptGroupMember(c));
            if (c.Is("POST", "api/v1/groups/*/members/*/block.xml")) return Reply.Xml(BlockGroupMember(c));
            if (c.Is("POST", "api/v1/groups/*/members/*/unblock.xml")) return Reply.Xml(UnblockGroupMember(c));
            if (c.Is("DELETE", "api/v1/groups/*/members/*.xml")) return Reply.Xml(RemoveGroupMember(c));
            if (c.Is("GET", "api/v1/groups/*/member_candidates/from_friends.xml")) return Reply.Xml(GetMemberCandidates(c));
            // Messages
            if (c.Is("GET", "api/v1/groups/*/messages.xml")) return Reply.Xml(GetGroupMessages(c));
            if (c.Is("POST", "api/v1/groups/*/messages.xml")) return Reply.Xml(AddGroupMessage(c));
            if (c.Is("DELETE", "api/v1/groups/*/messages/destroy_all.xml")) return Reply.Xml(ClearGroupMessages(c));
            if (c.Is("DELETE", "api/v1/groups/*/messages/*.xml")) return Reply.Xml(RemoveGroupMessage(c));
            if (c.Is("POST", "api/v1/pair_messages.xml")) return Reply.Xml(AddPairMessage(c));
            if (c.Is("POST", "api/v1/messages.xml")) return Reply.Xml(AddUserMessage(c));
            // Forums
            if (c.Is("GET", "api/v1/forums.xml")) return Reply.Xml(GetForums(c));
            if (c.Is("POST", "api/v1/forums.xml")) return Reply.Xml(AddGroup(c, "Forum"));
            if (c.Is("POST", "api/v1/forum_folders.xml")) return Reply.Xml(AddForumFolder(c));
            if (c.Is("PUT", "api/v1/forum_folders/*.xml")) return Reply.Xml(EditForumFolder(c));
            if (c.Is("DELETE", "api/v1/forum_folders/*.xml")) return Reply.Xml(RemoveForumFolder(c));
            // Items, ids and files
            if (c.Is("GET", "aspect_items/registry.xml")) return Reply.Xml(new XElement("CobittoRegistry", new XAttribute("Result", "Success"), items.Select(i => i.Entry)));
            if (c.Is("POST", "aspect_items.xml")) return Reply.Xml(UploadItems(c));
            if (c.Is("GET", "milerel_uuids/new.xml")) return Reply.Xml(new XElement("milerel-uuid", new XElement("uuid", Guid.NewGuid())));
            if (c.Is("GET", "items/*.cbtx")) return Reply.Bytes(items.Where(i => i.Id.ToString() == c.Args[0]).Select(i => i.Data).FirstOrDefault(), "application/octet-stream");
            if (c.Is("GET", "thumbnails/*.png")) return Reply.Bytes(accounts.Where(a => a.Id.ToString() == c.Args[0]).Select(a => a.Thumbnail).FirstOrDefault(), "image/png");
            return Reply.Xml(ErrorEnvelope(new Fail("E1.00.00.0031", "Not found: " + c.Method + " " + c.Path)), 404);
        }

        // ---- envelopes and shapes -------------------------------------------------------------

        public static XElement ErrorEnvelope(Fail fail)
        {
            return new XElement("Result", new XElement("Message", fail.Message),
                new XElement("Error", new XAttribute("Code", fail.Code), new XAttribute("Reference", Guid.NewGuid().ToString("N").Substring(0, 8))));
        }

        static XElement Ok(params object[] content)
        {
            return new XElement("Result", new XElement("Message", "Success"), content);
        }

        static XAttribute A(string name, object value)
        {
            return value == null ? null : new XAttribute(name, value);
        }

        static string ThumbnailUrl(Call c, Account a)
        {
            return a.Thumbnail == null ? null : c.Base + "thumbnails/" + a.Id + ".png";
        }

        XElement ProfileElement(Call c, Account a, bool withAccount)
        {
            var url = ThumbnailUrl(c, a);
            return new XElement("Profile", A("Name", a.DisplayName), A("Title", a.Title), A("AboutMe", a.AboutMe), A("Thumbnail", url),
                url == null ? null : new XElement("Images",
                    new XElement("Image", new XAttribute("Path", url), new XAttribute("Name", "small"), new XAttribute("DisplaySize", "96,96")),
                    new XElement("Image", new XAttribute("Path", url), new XAttribute("Name", "large"), new XAttribute("DisplaySize", "256,256"))),
                withAccount ? new XElement("Account", new XAttribute("Email", a.Email)) : null);
        }

        XElement UserElement(Call c, Account a, Account viewer, bool avatars = false)
        {
            return new XElement("User", A("AccountName", a.Name), A("Name", a.DisplayName), A("Id", a.Id), A("Thumbnail", ThumbnailUrl(c, a)),
                ProfileElement(c, a, a == viewer),
                avatars ? (a.Avatars == null ? new XElement("Avatars") : XElement.Parse(a.Avatars)) : null);
        }

        XElement FriendElement(Call c, Account a, Account viewer)
        {
            var status = Relation(viewer, a);
            string message = null;
            if (status == FriendStatus.Received)
            {
                requests.TryGetValue(Tuple.Create(a.Id, viewer.Id), out message);
            }
            return new XElement("Friend", new XAttribute("Status", status), A("Message", message), UserElement(c, a, viewer));
        }

        XElement MemberElement(Call c, string name, Group g, Account a, Account viewer)
        {
            return new XElement(name, new XAttribute("Id", a.Id), new XAttribute("MemberStatus", StatusIn(g, a.Id)),
                new XAttribute("FriendStatus", Relation(viewer, a)), UserElement(c, a, viewer));
        }

        XElement MessageElement(Call c, Post p)
        {
            var author = accounts.First(a => a.Id == p.Author);
            var url = ThumbnailUrl(c, author);
            return new XElement("Message", new XAttribute("Id", p.Id), A("UserAccountName", author.Name), A("UserName", author.DisplayName),
                A("UserImage", url), url == null ? null : new XAttribute("UserImageSize", "96,96"),
                new XAttribute("LastUpdated", p.Time), new XElement("Body", p.Body));
        }

        XElement GroupElement(Call c, Group g, Account viewer, params object[] content)
        {
            var last = g.Posts.FirstOrDefault();
            return new XElement("Group", new XAttribute("Id", g.Id), A("Name", g.Name), A("Number", g.Number),
                new XAttribute("MemberStatus", StatusIn(g, viewer.Id)),
                new XAttribute("JoinedMemberCount", g.Members.Count(m => m.Status == MemberStatus.Joined)),
                A("About", g.About), new XAttribute("Tags", Csv.Encode(g.Tags)), new XAttribute("IsOwner", g.Owner == viewer.Id),
                new XAttribute("Permission", g.Permission),
                MemberElement(c, "Owner", g, AccountById(g.Owner), viewer),
                last == null ? null : MessageElement(c, last),
                content);
        }

        // ---- lookups ------------------------------------------------------------------------

        Account Me(Call c)
        {
            var token = c["auth_token"];
            if (string.IsNullOrEmpty(token))
            {
                throw new Fail("E1.00.00.0001", "Authentication token cannot be blank");
            }
            Account a;
            if (!tokens.TryGetValue(token, out a))
            {
                throw new Fail("E1.00.00.0002", "Invalid token");
            }
            return a;
        }

        Account AccountById(Guid id)
        {
            return accounts.First(a => a.Id == id);
        }

        Account AccountByName(string name, string code)
        {
            var a = accounts.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            if (a == null)
            {
                throw new Fail(code, "User does not exist");
            }
            return a;
        }

        Group GroupById(string id, string code)
        {
            var g = groups.FirstOrDefault(i => i.Id.ToString() == id);
            if (g == null)
            {
                throw new Fail(code, "Group does not exist");
            }
            return g;
        }

        static MemberStatus StatusIn(Group g, Guid user)
        {
            var m = g.Members.FirstOrDefault(i => i.User == user);
            return m == null ? MemberStatus.NotJoined : m.Status;
        }

        static void SetStatus(Group g, Guid user, MemberStatus status)
        {
            var m = g.Members.FirstOrDefault(i => i.User == user);
            if (m == null)
            {
                g.Members.Add(new Membership { User = user, Status = status });
            }
            else
            {
                m.Status = status;
            }
        }

        // How other looks from viewer: Blocked = viewer blocks other, Blocking = other blocks
        // viewer, Sent / Received = a friend request from / to viewer.
        FriendStatus Relation(Account viewer, Account other)
        {
            if (viewer == other) return FriendStatus.Me;
            if (blocks.Contains(Tuple.Create(viewer.Id, other.Id))) return FriendStatus.Blocked;
            if (blocks.Contains(Tuple.Create(other.Id, viewer.Id))) return FriendStatus.Blocking;
            if (friendships.Contains(Tuple.Create(viewer.Id, other.Id))) return FriendStatus.Connected;
            if (requests.ContainsKey(Tuple.Create(viewer.Id, other.Id))) return FriendStatus.Sent;
            if (requests.ContainsKey(Tuple.Create(other.Id, viewer.Id))) return FriendStatus.Received;
            return FriendStatus.None;
        }

        // Enum names as the client sends them: lower case, flags joined by "," or ", ".
        static T Status<T>(string text, string code) where T : struct
        {
            T value;
            if (text == null || !Enum.TryParse(text, true, out value))
            {
                throw new Fail(code, "Invalid status: " + text);
            }
            return value;
        }

        // "<base id or empty>,<count>,<include base>": count items from the base on, or with a
        // negative count the items before it; without a range, all items.
        static List<T> Page<T>(List<T> all, Func<T, Guid> id, string range)
        {
            if (string.IsNullOrEmpty(range))
            {
                return all;
            }
            var parts = range.Split(',');
            var count = int.Parse(parts[1].Trim());
            var include = bool.Parse(parts[2].Trim());
            var index = parts[0].Length == 0 ? -1 : all.FindIndex(i => id(i).ToString() == parts[0].Trim());
            if (index < 0)
            {
                return all.Take(Math.Abs(count)).ToList();
            }
            if (count >= 0)
            {
                return all.Skip(include ? index : index + 1).Take(count).ToList();
            }
            var end = include ? index + 1 : index;
            var start = Math.Max(0, end + count);
            return all.GetRange(start, end - start);
        }

        static bool HasTag(List<string> tags, string tag)
        {
            return tags.Any(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase));
        }

        static Func<Group, bool> Keyword(string q)
        {
            q = q ?? "";
            return g => (g.Name ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                || (g.About ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                || g.Tags.Any(t => t.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        static void Notify(Account to, string type, string name, string body, string scene)
        {
            to.Notices.Insert(0, new Notice { Type = type, Name = name, Body = body, Scene = scene });
        }

        // ---- tokens and account ------------------------------------------------------------

        XElement Signed(Call c, Account a)
        {
            if (a.Token != null)
            {
                // One session per account: signing in again ends the other device's session.
                tokens.Remove(a.Token);
            }
            a.Token = Guid.NewGuid().ToString("N");
            tokens[a.Token] = a;
            if (!string.IsNullOrEmpty(c["platform"]))
            {
                a.Platform = c["platform"];
            }
            return Ok(new XElement("AuthToken", a.Token), new XElement("ItemDownload", c.Base + "items/"), UserElement(c, a, a, true));
        }

        XElement SignIn(Call c)
        {
            var name = c["account_name"];
            var email = c["email"];
            var a = !string.IsNullOrEmpty(name)
                ? accounts.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))
                : accounts.FirstOrDefault(i => !string.IsNullOrEmpty(email) && string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase));
            if (a == null || a.Password != c["password"])
            {
                throw new Fail("E1.01.11.0101", "Invalid account name, e-mail or password");
            }
            return Signed(c, a);
        }

        XElement SignUp(Call c)
        {
            var name = c["account_name"] ?? "";
            var email = c["email"] ?? "";
            var password = c["password"] ?? "";
            CheckAccountName(name, "10");
            if (accounts.Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Fail("E1.01.10.0202", "Account name is already registered");
            }
            if (!EmailPattern.IsMatch(email))
            {
                throw new Fail("E1.01.10.0131", "E-mail address is invalid");
            }
            if (accounts.Any(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Fail("E1.01.10.0203", "E-mail address is already registered");
            }
            if (!PasswordPattern.IsMatch(password))
            {
                throw new Fail("E1.01.10.0122", "Password must be 8 to 16 US-ASCII characters");
            }
            var a = new Account { Name = name, Email = email, Password = password, DisplayName = name };
            accounts.Add(a);
            return Signed(c, a);
        }

        static void CheckAccountName(string name, string action)
        {
            if (name.Length == 0)
            {
                throw new Fail("E1.01." + action + ".0113", "Account name cannot be blank");
            }
            if (!AccountNamePattern.IsMatch(name))
            {
                throw new Fail("E1.01." + action + ".0111", "Account name is invalid");
            }
        }

        XElement SignOut(Call c)
        {
            var a = Me(c);
            tokens.Remove(a.Token);
            a.Token = null;
            return Ok();
        }

        XElement AccountAvailable(Call c)
        {
            var name = c["account_name"] ?? "";
            CheckAccountName(name, "13");
            var taken = accounts.Any(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            return new XElement("Result", new XElement("Message", taken ? "Not available" : "Available"));
        }

        XElement RequestResetPassword(Call c)
        {
            var email = c["email"] ?? "";
            if (!accounts.Any(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Fail("E1.01.12.0012", "No account has this e-mail address");
            }
            passwordResets.Add(email);
            return Ok();
        }

        // The obsolete HTML form: the client looks for "redirected" in the page.
        Reply ResetPasswordHtml(Call c)
        {
            var email = c["user[email]"] ?? "";
            var known = accounts.Any(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase));
            if (known)
            {
                passwordResets.Add(email);
            }
            var html = known ? "<html><body>You are being <a href=\"" + c.Base + "\">redirected</a>.</body></html>" : "<html><body>Email not found</body></html>";
            return new Reply { ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html) };
        }

        XElement EditPassword(Call c)
        {
            var a = Me(c);
            if (!string.Equals(a.Name, c.Args[0], StringComparison.OrdinalIgnoreCase))
            {
                throw new Fail("E1.01.06.0012", "User does not exist");
            }
            if (a.Password != c["old_password"])
            {
                throw new Fail("E1.01.06.0102", "Invalid password");
            }
            var password = c["new_password"] ?? "";
            if (!PasswordPattern.IsMatch(password))
            {
                throw new Fail("E1.01.06.0122", "Password must be 8 to 16 US-ASCII characters");
            }
            a.Password = password;
            return Ok();
        }

        // ---- users, profiles, settings -----------------------------------------------------

        XElement GetUsers(Call c, Account a)
        {
            var viewer = Me(c);
            return new XElement("Users", a == null ? null : UserElement(c, a, viewer, c["avatars"] == "true"));
        }

        // users.xml as the client's CbtxWriter writes it: the <Avatars> part is kept as sent.
        XElement SetUsers(Call c)
        {
            var a = Me(c);
            var users = c.File("users");
            if (users != null)
            {
                // Read as text: the part is UTF-8 although its declaration says utf-16.
                var document = new XmlDocument();
                try
                {
                    document.LoadXml(Encoding.UTF8.GetString(users));
                }
                catch (XmlException ex)
                {
                    throw new Fail("E1.11.05.0151", "users.xml is not readable: " + ex.Message);
                }
                var avatars = document.GetElementsByTagName("Avatars");
                if (avatars.Count > 0)
                {
                    a.Avatars = avatars[0].OuterXml;
                }
            }
            var thumbnail = c.File("thumbnail");
            if (thumbnail != null)
            {
                a.Thumbnail = thumbnail;
            }
            return Ok();
        }

        XElement GetProfile(Call c)
        {
            var viewer = Me(c);
            var a = AccountByName(c.Args[0], "E1.02.08.0012");
            return Ok(ProfileElement(c, a, a == viewer));
        }

        XElement EditProfile(Call c)
        {
            var a = Me(c);
            var email = c["email"];
            if (email != null && !string.Equals(email, a.Email, StringComparison.OrdinalIgnoreCase))
            {
                if (!EmailPattern.IsMatch(email))
                {
                    throw new Fail("E1.02.05.0131", "E-mail address is invalid");
                }
                if (accounts.Any(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new Fail("E1.02.05.0201", "E-mail address is already registered");
                }
                a.Email = email;
            }
            if (c["name"] != null) a.DisplayName = c["name"];
            if (c["about_me"] != null) a.AboutMe = c["about_me"];
            var thumbnail = c.File("thumbnail");
            if (thumbnail != null) a.Thumbnail = thumbnail;
            return Ok(ProfileElement(c, a, true));
        }

        static XElement ItemsElement(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            var list = pairs.ToList();
            return new XElement("Items", new XAttribute("Count", list.Count),
                list.Select(p => new XElement("Item", new XAttribute("Key", p.Key), p.Value == null ? new XAttribute("Error", "This key is not registered.") : (object)p.Value)));
        }

        XElement GetKeyValues(Call c)
        {
            var a = Me(c);
            if (c["key"] == null)
            {
                return Ok(ItemsElement(a.Values));
            }
            return Ok(ItemsElement(Csv.Decode(c["key"]).Select(k => new KeyValuePair<string, string>(k, a.Values.ContainsKey(k) ? a.Values[k] : null))));
        }

        XElement EditKeyValue(Call c)
        {
            var a = Me(c);
            var key = c["key"];
            if (string.IsNullOrEmpty(key))
            {
                throw new Fail("E1.31.05.0101", "Key cannot be blank");
            }
            a.Values[key] = c["value"] ?? "";
            return Ok(ItemsElement(new[] { new KeyValuePair<string, string>(key, a.Values[key]) }));
        }

        XElement RemoveKeyValues(Call c)
        {
            var a = Me(c);
            var keys = c["key"] == null ? a.Values.Keys.ToList() : Csv.Decode(c["key"]);
            var removed = keys.Where(k => a.Values.ContainsKey(k)).Select(k => new KeyValuePair<string, string>(k, a.Values[k])).ToList();
            foreach (var k in keys)
            {
                a.Values.Remove(k);
            }
            return Ok(ItemsElement(removed));
        }

        XElement GetNotifications(Call c)
        {
            var a = Me(c);
            var page = Page(a.Notices, n => n.Id, c["range"]);
            return Ok(new XElement("Notifications", new XAttribute("Count", page.Count),
                page.Select(n => new XElement("Notification", new XAttribute("Id", n.Id), A("Type", n.Type), A("Name", n.Name),
                    A("Body", n.Body), A("Scene", n.Scene), new XAttribute("LastUpdated", n.Time)))));
        }

        XElement GetTopics(Call c)
        {
            var a = Me(c);
            return new XElement("Topics", topics.Where(t => t.Channel == "Public" || t.Receiver == a.Id).Reverse()
                .Select(t => new XElement("Topic", new XAttribute("Id", t.Id), new XAttribute("Style", "Default"), new XAttribute("Channel", t.Channel),
                    new XAttribute("Sender", t.Sender), new XAttribute("Receiver", t.Receiver), new XAttribute("LastUpdated", t.Time), t.Content)));
        }

        Reply Ping(Call c)
        {
            var sleep = c["sleep"] == null ? 0 : int.Parse(c["sleep"]);
            Thread.Sleep(TimeSpan.FromSeconds(sleep));
            var status = c["status_code"] == null ? 200 : int.Parse(c["status_code"]);
            var code = c["errorCode"];
            return Reply.Xml(new XElement("Result", new XElement("Message", c["message"] ?? "Success"),
                string.IsNullOrEmpty(code) ? null : new XElement("Error", new XAttribute("Code", code), new XAttribute("Reference", "ping"))), status);
        }

        // ---- friends -----------------------------------------------------------------------

        XElement GetFriends(Call c, FriendStatus filter, string name)
        {
            var viewer = Me(c);
            var found = accounts.Where(a => (Relation(viewer, a) & filter) != 0
                && (name == null || a.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0
                    || (a.DisplayName ?? "").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            var page = Page(found, a => a.Id, c["range"]);
            return Ok(new XElement("Friends", new XAttribute("Count", page.Count), page.Select(a => FriendElement(c, a, viewer))));
        }

        XElement RequestFriend(Call c)
        {
            var viewer = Me(c);
            var other = AccountByName(c["account_name"], "E1.10.11.0012");
            if (other == viewer)
            {
                throw new Fail("E1.10.11.0203", "A friend request to yourself");
            }
            var relation = Relation(viewer, other);
            if (relation == FriendStatus.Received)
            {
                // Both asked: they become friends.
                return AcceptFrom(viewer, other);
            }
            if (relation != FriendStatus.None)
            {
                throw new Fail("E1.10.11.0211", "Cannot send a friend request now (" + relation + ")");
            }
            requests[Tuple.Create(viewer.Id, other.Id)] = c["body"];
            Notify(other, "Friendship", viewer.Name, c["body"], "Friends");
            return Ok();
        }

        XElement AcceptFriend(Call c)
        {
            var viewer = Me(c);
            var other = AccountByName(c.Args[0], "E1.10.10.0012");
            if (!requests.ContainsKey(Tuple.Create(other.Id, viewer.Id)))
            {
                throw new Fail("E1.10.10.0211", "No friend request from " + other.Name);
            }
            return AcceptFrom(viewer, other);
        }

        XElement AcceptFrom(Account viewer, Account other)
        {
            requests.Remove(Tuple.Create(other.Id, viewer.Id));
            requests.Remove(Tuple.Create(viewer.Id, other.Id));
            friendships.Add(Tuple.Create(viewer.Id, other.Id));
            friendships.Add(Tuple.Create(other.Id, viewer.Id));
            Notify(other, "Friendship", viewer.Name, null, "Friends");
            return Ok();
        }

        // A block hides the friendship or request underneath it; unblocking shows it again.
        XElement BlockFriend(Call c)
        {
            var viewer = Me(c);
            var other = AccountByName(c.Args[0], "E1.10.12.0012");
            if (other == viewer || !blocks.Add(Tuple.Create(viewer.Id, other.Id)))
            {
                throw new Fail("E1.10.12.0211", "Cannot block " + other.Name);
            }
            return Ok();
        }

        XElement UnblockFriend(Call c)
        {
            var viewer = Me(c);
            var other = AccountByName(c.Args[0], "E1.10.13.0012");
            if (!blocks.Remove(Tuple.Create(viewer.Id, other.Id)))
            {
                throw new Fail("E1.21.13.0252", "Not blocking " + other.Name);
            }
            return Ok();
        }

        // Remove a friend, decline a received request or cancel a sent one.
        XElement RemoveFriend(Call c)
        {
            var viewer = Me(c);
            var other = AccountByName(c.Args[0], "E1.10.07.0012");
            var removed = friendships.Remove(Tuple.Create(viewer.Id, other.Id));
            friendships.Remove(Tuple.Create(other.Id, viewer.Id));
            removed |= requests.Remove(Tuple.Create(viewer.Id, other.Id));
            removed |= requests.Remove(Tuple.Create(other.Id, viewer.Id));
            if (!removed)
            {
                throw new Fail("E1.10.07.0211", "No friendship or request with " + other.Name);
            }
            return Ok();
        }

        // ---- groups ------------------------------------------------------------------------

        XElement Registry(Call c, Account viewer, IEnumerable<Group> found)
        {
            var page = Page(found.ToList(), g => g.Id, c["range"]);
            return Ok(new XElement("Groups", page.Select(g => GroupElement(c, g, viewer))));
        }

        XElement MyGroups(Call c)
        {
            var viewer = Me(c);
            return Registry(c, viewer, groups.Where(g => StatusIn(g, viewer.Id) == MemberStatus.Joined).OrderByDescending(g => g.Created));
        }

        XElement FindGroups(Call c, Func<Group, bool> match, Func<Group, int> rank)
        {
            var viewer = Me(c);
            var found = groups.Where(match).OrderByDescending(g => g.Created);
            return Registry(c, viewer, rank == null ? found : found.OrderByDescending(rank));
        }

        static GroupPermission Permission(string text)
        {
            GroupPermission value;
            if (text == null || !Enum.TryParse(text, true, out value) || !Enum.IsDefined(typeof(GroupPermission), value))
            {
                throw new Fail("E1.20.06.0131", "Invalid permission: " + text);
            }
            return value;
        }

        void CheckGroupName(Account owner, string name, Group except, string code)
        {
            if (groups.Any(g => g != except && g.Owner == owner.Id && g.Name == name))
            {
                throw new Fail(code, "The requested Group name already exists.");
            }
        }

        XElement AddGroup(Call c, string permission)
        {
            var viewer = Me(c);
            var name = c["name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new Fail("E1.20.05.0101", "Name can't be blank");
            }
            CheckGroupName(viewer, name, null, "E1.20.05.0201");
            var g = new Group
            {
                Name = name,
                About = c["about"],
                Tags = Csv.Decode(c["tags"]).Where(t => t.Length > 0).ToList(),
                Permission = Permission(permission ?? "private"),
                Owner = viewer.Id,
                Number = (++groupNumber).ToString(),
            };
            g.Members.Add(new Membership { User = viewer.Id, Status = MemberStatus.Joined });
            groups.Add(g);
            return Ok(GroupElement(c, g, viewer));
        }

        XElement EditGroup(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.20.06.0104");
            if (g.Owner != viewer.Id)
            {
                throw new Fail("E1.20.06.0311", "Only the owner can edit the group");
            }
            var name = c["name"] ?? g.Name;
            if (name.Length == 0)
            {
                throw new Fail("E1.20.06.0101", "Name can't be blank");
            }
            var owner = c["owner"] == null ? viewer : AccountByName(c["owner"], "E1.20.06.0012");
            if (StatusIn(g, owner.Id) != MemberStatus.Joined)
            {
                throw new Fail("E1.20.06.0221", "The new owner is not a member");
            }
            CheckGroupName(owner, name, g, owner == viewer ? "E1.20.05.0201" : "E1.20.06.0202");
            var permission = c["permission"] == null ? g.Permission : Permission(c["permission"]);
            g.Name = name;
            if (c["about"] != null) g.About = c["about"];
            if (c["tags"] != null) g.Tags = Csv.Decode(c["tags"]).Where(t => t.Length > 0).ToList();
            g.Permission = permission;
            g.Owner = owner.Id;
            return Ok(GroupElement(c, g, viewer));
        }

        XElement RemoveGroup(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.20.07.0104");
            if (g.Owner != viewer.Id)
            {
                throw new Fail("E1.20.07.0315", "Only the owner can delete the group");
            }
            groups.Remove(g);
            return Ok();
        }

        XElement GetGroupInfo(Call c)
        {
            var viewer = Me(c);
            return Ok(GroupElement(c, GroupById(c.Args[0], "E1.20.08.0104"), viewer));
        }

        // ---- group members -----------------------------------------------------------------

        XElement GetGroupMembers(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.21.08.0104");
            if (StatusIn(g, viewer.Id) != MemberStatus.Joined)
            {
                throw new Fail("E1.21.08.0421", "Not a member of the group");
            }
            var filter = c["status"] == null ? MemberStatus.Joined : Status<MemberStatus>(c["status"], "E1.21.08.0011");
            var page = Page(g.Members.Where(m => (m.Status & filter) != 0).ToList(), m => m.User, c["range"]);
            return Ok(GroupElement(c, g, viewer, new XElement("Members", new XAttribute("Count", page.Count),
                page.Select(m => MemberElement(c, "Member", g, AccountById(m.User), viewer)))));
        }

        XElement AddGroupMember(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.21.05.0104");
            if (StatusIn(g, viewer.Id) != MemberStatus.Joined || (g.Permission == GroupPermission.Private && g.Owner != viewer.Id))
            {
                throw new Fail("E1.21.05.0401", "No permission to add members");
            }
            var other = AccountByName(c["account_name"], "E1.21.05.0012");
            if (StatusIn(g, other.Id) == MemberStatus.Joined)
            {
                throw new Fail("E1.21.05.0271", other.Name + " is already a member");
            }
            SetStatus(g, other.Id, MemberStatus.Joined);
            Notify(other, "Group", g.Name, viewer.Name, "Groups");
            return Ok();
        }

        XElement ApplyGroupMember(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.21.11.0104");
            var status = StatusIn(g, viewer.Id);
            if (status != MemberStatus.NotJoined)
            {
                throw new Fail("E1.21.11.0421", "Cannot apply (" + status + ")");
            }
            SetStatus(g, viewer.Id, MemberStatus.Waiting);
            Notify(AccountById(g.Owner), "Group", g.Name, viewer.Name, "GroupMembers");
            return Ok();
        }

        Account OwnerAction(Call c, Group g, string code)
        {
            var viewer = Me(c);
            if (g.Owner != viewer.Id)
            {
                throw new Fail(code, "Only the owner can do this");
            }
            return AccountByName(c.Args[1], code.Substring(0, 9) + "0012");
        }

        XElement AcceptGroupMember(Call c)
        {
            var g = GroupById(c.Args[0], "E1.21.10.0104");
            var other = OwnerAction(c, g, "E1.21.10.0402");
            if (StatusIn(g, other.Id) != MemberStatus.Waiting)
            {
                throw new Fail("E1.21.10.0421", other.Name + " has not applied");
            }
            SetStatus(g, other.Id, MemberStatus.Joined);
            Notify(other, "Group", g.Name, null, "Groups");
            return Ok();
        }

        XElement BlockGroupMember(Call c)
        {
            var g = GroupById(c.Args[0], "E1.21.12.0104");
            var other = OwnerAction(c, g, "E1.21.12.0404");
            var status = StatusIn(g, other.Id);
            if (other.Id == g.Owner || (status != MemberStatus.Joined && status != MemberStatus.Waiting))
            {
                throw new Fail("E1.21.12.0272", "Cannot block " + other.Name + " (" + status + ")");
            }
            SetStatus(g, other.Id, MemberStatus.Blocked);
            return Ok();
        }

        XElement UnblockGroupMember(Call c)
        {
            var g = GroupById(c.Args[0], "E1.21.13.0104");
            var other = OwnerAction(c, g, "E1.21.13.0421");
            if (StatusIn(g, other.Id) != MemberStatus.Blocked)
            {
                throw new Fail("E1.21.13.0252", other.Name + " is not blocked");
            }
            SetStatus(g, other.Id, MemberStatus.Joined);
            return Ok();
        }

        // Leave, cancel one's application, or (owner) decline / remove another.
        XElement RemoveGroupMember(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.21.07.0104");
            var other = AccountByName(c.Args[1], "E1.21.07.0012");
            var status = StatusIn(g, other.Id);
            if (other.Id == g.Owner || (other != viewer && g.Owner != viewer.Id))
            {
                throw new Fail("E1.21.07.0403", "No permission to remove " + other.Name);
            }
            if (status == MemberStatus.NotJoined || (other == viewer && status == MemberStatus.Blocked))
            {
                throw new Fail("E1.21.07.0411", other.Name + " cannot be removed (" + status + ")");
            }
            g.Members.RemoveAll(m => m.User == other.Id);
            return Ok();
        }

        XElement GetMemberCandidates(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.21.08.0104");
            if (StatusIn(g, viewer.Id) != MemberStatus.Joined)
            {
                throw new Fail("E1.21.08.0421", "Not a member of the group");
            }
            var found = accounts.Where(a => Relation(viewer, a) == FriendStatus.Connected && StatusIn(g, a.Id) != MemberStatus.Joined).ToList();
            var page = Page(found, a => a.Id, c["range"]);
            return Ok(GroupElement(c, g, viewer, new XElement("Friends", new XAttribute("Count", page.Count), page.Select(a => FriendElement(c, a, viewer)))));
        }

        // ---- messages ----------------------------------------------------------------------

        XElement GetGroupMessages(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.23.08.0104");
            if (StatusIn(g, viewer.Id) != MemberStatus.Joined)
            {
                throw new Fail("E1.23.08.0253", "Not a member of the group");
            }
            var page = Page(g.Posts, p => p.Id, c["range"]);
            return Ok(new XElement("Group", new XAttribute("Id", g.Id), A("Name", g.Name),
                new XElement("Messages", new XAttribute("Count", page.Count), page.Select(p => MessageElement(c, p)))));
        }

        XElement AddGroupMessage(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.23.05.0104");
            if (StatusIn(g, viewer.Id) != MemberStatus.Joined)
            {
                throw new Fail("E1.23.05.0403", "No permission to add a message");
            }
            g.Posts.Insert(0, new Post { Author = viewer.Id, Body = c["body"] ?? "" });
            return Ok();
        }

        XElement RemoveGroupMessage(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.23.07.0104");
            var p = g.Posts.FirstOrDefault(i => i.Id.ToString() == c.Args[1]);
            if (p == null)
            {
                throw new Fail("E1.23.07.0252", "Message does not exist");
            }
            if (p.Author != viewer.Id && g.Owner != viewer.Id)
            {
                throw new Fail("E1.23.07.0401", "No permission to delete the message");
            }
            g.Posts.Remove(p);
            return Ok();
        }

        XElement ClearGroupMessages(Call c)
        {
            var viewer = Me(c);
            var g = GroupById(c.Args[0], "E1.23.07.0104");
            if (g.Owner != viewer.Id)
            {
                throw new Fail("E1.23.07.0401", "Only the owner can delete all messages");
            }
            g.Posts.Clear();
            return Ok();
        }

        // A message between two users goes to their Pair group, made on the first message.
        XElement AddPairMessage(Call c)
        {
            var viewer = Me(c);
            var other = AccountByName(c["to"], "E1.23.05.0012");
            var g = groups.FirstOrDefault(i => i.Permission == GroupPermission.Pair
                && i.Members.Any(m => m.User == viewer.Id) && i.Members.Any(m => m.User == other.Id));
            if (g == null)
            {
                g = new Group { Name = viewer.Name + "," + other.Name, Permission = GroupPermission.Pair, Owner = viewer.Id, Number = (++groupNumber).ToString() };
                g.Members.Add(new Membership { User = viewer.Id, Status = MemberStatus.Joined });
                g.Members.Add(new Membership { User = other.Id, Status = MemberStatus.Joined });
                groups.Add(g);
            }
            g.Posts.Insert(0, new Post { Author = viewer.Id, Body = c["body"] ?? "" });
            return Ok();
        }

        // A message to one user is kept as a private topic for that user.
        XElement AddUserMessage(Call c)
        {
            var viewer = Me(c);
            var other = AccountByName(c["account_name"], "E1.23.05.0012");
            topics.Add(new Topic { Channel = "Private", Sender = viewer.Id, Receiver = other.Id, Content = c["text"] ?? "" });
            return Ok();
        }

        // ---- forums ------------------------------------------------------------------------

        XElement GetForums(Call c)
        {
            var viewer = Me(c);
            var tag = c["tag"];
            var found = groups.Where(g => g.Permission == GroupPermission.Forum && (string.IsNullOrEmpty(tag) || HasTag(g.Tags, tag)))
                .OrderByDescending(g => g.Created).ToList();
            var page = Page(found, g => g.Id, c["range"]);
            return Ok(new XElement("Forums", page.Select(g => GroupElement(c, g, viewer)),
                folders.Where(f => string.IsNullOrEmpty(tag) || HasTag(f.Tags, tag)).Select(f => new XElement("Folder",
                    new XAttribute("Id", f.Id), A("Name", f.Name), A("Query", f.Query), new XAttribute("Tags", Csv.Encode(f.Tags))))));
        }

        XElement AddForumFolder(Call c)
        {
            Me(c);
            folders.Add(new Folder { Name = c["name"], Query = c["query"], Tags = Csv.Decode(c["tags"]) });
            return Ok();
        }

        Folder FolderById(string id, string code)
        {
            var f = folders.FirstOrDefault(i => i.Id.ToString() == id);
            if (f == null)
            {
                throw new Fail(code, "Folder does not exist");
            }
            return f;
        }

        XElement EditForumFolder(Call c)
        {
            Me(c);
            var f = FolderById(c.Args[0], "E1.20.06.0104");
            if (c["name"] != null) f.Name = c["name"];
            if (c["query"] != null) f.Query = c["query"];
            if (c["tags"] != null) f.Tags = Csv.Decode(c["tags"]);
            return Ok();
        }

        XElement RemoveForumFolder(Call c)
        {
            Me(c);
            folders.Remove(FolderById(c.Args[0], "E1.20.07.0104"));
            return Ok();
        }

        // ---- items -------------------------------------------------------------------------

        static readonly string[] ItemAttributes = { "Id", "Name", "NameVisible", "Semantics", "Keywords", "SearchKeywords", "Gender", "Version", "LastUpdated", "Order" };

        // Each .cbtx is a zip whose index.xml root (<Cobitto>) carries the registry attributes.
        XElement UploadItems(Call c)
        {
            var registry = new XElement("CobittoRegistry", new XAttribute("Result", "Success"));
            try
            {
                Me(c);
            }
            catch (Fail fail)
            {
                registry.SetAttributeValue("Result", "Error");
                registry.Add(new XElement("Error", new XAttribute("Message", fail.Message)));
                return registry;
            }
            List<KeyValuePair<string, byte[]>> files;
            c.Files.TryGetValue("cbtx_files[]", out files);
            foreach (var file in files ?? new List<KeyValuePair<string, byte[]>>())
            {
                try
                {
                    XElement root;
                    using (var zip = new ZipArchive(new MemoryStream(file.Value)))
                    using (var index = zip.GetEntry("index.xml").Open())
                    {
                        root = XDocument.Load(index).Root;
                    }
                    var id = Guid.Parse((string)root.Attribute("Id"));
                    var entry = new XElement("Item", ItemAttributes.Select(n => A(n, (string)root.Attribute(n))), new XAttribute("FileName", file.Key));
                    items.RemoveAll(i => i.Id == id);
                    items.Add(new Item { Id = id, Entry = entry, Data = file.Value });
                    registry.Add(entry);
                }
                catch (Exception ex)
                {
                    registry.SetAttributeValue("Result", "Error");
                    registry.Add(new XElement("Error", new XAttribute("Message", ex.Message), new XAttribute("File", file.Key)));
                }
            }
            return registry;
        }
    }
}
