/*
 * Links a user to a friend status and a message; Id reads and writes User.Id, so User must be set
 * first.
 */
using System;
using Cyvanix.Cobitto.Net;

namespace Cyvanix.Cobitto
{
    public class Friend : Cyvanix.Cobitto.Net.Entity
    {
        public User User;
        public FriendStatus Status;
        public string Message;

        public Guid Id
        {
            get
            {
                return User.Id;
            }
            set
            {
                User.Id = value;
            }
        }
    }

}
