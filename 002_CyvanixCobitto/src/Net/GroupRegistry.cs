/*
 * Bundles a message string with lists of groups and folders.
 */
using System.Collections.Generic;

namespace Cyvanix.Cobitto.Net
{
    public class GroupRegistry
    {
        public string Message;
        public List<Group> Groups;
        public List<Folder> Folders;
    }
}
