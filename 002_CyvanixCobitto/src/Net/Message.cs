/*
 * Holds a message's id, the author's account name, user name and image, its update time, the body
 * text, attached images and a free tag.
 */
using System;
using System.Collections.Generic;

namespace Cyvanix.Cobitto.Net
{
    public class Message : Entity
    {
        public Guid Id
        {
            get;
            set;
        }

        public string AccountName;
        public string UserName;
        public ImageLink UserImage;
        public DateTime LastUpdated;
        public string Body;
        public List<ImageLink> Images;
        public Object Tag;

    }
}
