/*
 * A scene element with a Vector4 colour, set to Vector4Helper.One on construction, and a
 * projection-shadow flag.
 */
using UnityEngine;

namespace Cyvanix.Cobitto
{
    public class Light : SceneElement
    {
        public Vector4 Color { get; set; }
        public bool ProjectionShadowEnabled { get; set; }

        public Light()
        {
            this.Color = Vector4Helper.One;
        }
    }
}
