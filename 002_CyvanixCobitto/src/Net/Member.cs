/*
 * Pairs a user with a member status and a friend status. Name and AccountName are read-only views
 * of the User's display name and account name, and both give null when no User is set.
 */
using System;

namespace Cyvanix.Cobitto.Net
{
    public class Member : Entity
    {
        public Guid Id
        {
            get;
            set;
        }

        public User User;
        public MemberStatus MemberStatus;
        public FriendStatus FriendStatus;

        public string Name
        {
            get
            {
                if (User == null) return null;
                return User.DisplayName;
            }
        }

        public string AccountName
        {
            get
            {
                if (User == null) return null;
                return User.AccountName;
            }
        }

        public override string ToString()
        {
            // A member with no User prints Name="" and AccountName="", followed by the Id.
            return string.Format("Name=\"{0}\", AccountName=\"{1}\" [{2}]", Name, AccountName, Id);
        }
    }
}
