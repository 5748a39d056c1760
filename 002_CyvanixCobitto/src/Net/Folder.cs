/*
 * Holds a folder's id, its name, a query string and a list of tags.
 */
using System;
using System.Collections.Generic;

namespace Cyvanix.Cobitto.Net
{
    public class Folder : Entity
    {
        public Guid Id
        {
            get;
            set;
        }

        public string Name;
        public string Query;

        public List<string> Tags;

    }
}
