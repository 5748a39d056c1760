/*
 * Holds a user's id, account and display names, thumbnail, profile, popularity, avatars and a free
 * Tag object, together with a TagChanged callback that takes the user.
 */
using System;
using System.Collections.Generic;


namespace Cyvanix.Cobitto
{
    public class User
    {
        public System.Guid Id { get; set; }
        public string AccountName { get; set; }
        public string DisplayName { get; set; }
        public string Thumbnail { get; set; }
        public Profile Profile { get; set; }
        public Popularity Popularity { get; set; }
        public object Tag { get; set; }
        public System.Collections.Generic.List<Cyvanix.Cobitto.Avatar> Avatars { get; set; }

        public Action<User> TagChanged { get; set; }


    }
}
