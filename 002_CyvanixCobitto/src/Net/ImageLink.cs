/*
 * Names an image and carries its display size, its link and an attached object.
 */
using UnityEngine;

namespace Cyvanix.Cobitto.Net
{
    public class ImageLink
    {
        public string Name;
        public Vector2 DisplaySize;
        public string Link;
        public object Tag;
    }
}
