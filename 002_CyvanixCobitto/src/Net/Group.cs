/*
 * Holds a group's id, name, description, tags, number and permission, an ownership flag, the owner
 * and members, friends, a membership status, the joined member count and a message.
 */
using System;
using System.Collections.Generic;

namespace Cyvanix.Cobitto.Net
{
    public class Group : Entity
    {
        public Guid Id
        {
            get;
            set;
        }

        public string Name;
        public string About;
        public List<string> Tags;
        public string Number;
        public GroupPermission Permission;
        public bool IsOwner;
        public Member Owner;
        public List<Member> Members;
        public Friends Friends;
        public MemberStatus MemberStatus;
        public int JoinedMemberCount;
        public Message Message;
    }
}
