/*
 * Account holds a name, an email and a password. Profile holds display text, a thumbnail, image
 * links and the account it belongs to.
 */
using System.Collections.Generic;
using Cyvanix.Cobitto.Net;

namespace Cyvanix.Cobitto
{
    public class Account
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class Profile
    {
        public string Name { get; set; }
        public string AboutMe { get; set; }
        public string Thumbnail { get; set; }
        public string Title { get; set; }
        public List<ImageLink> Images { get; set; }

        public Account Account { get; set; }
    }
}
