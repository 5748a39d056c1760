using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// How a document is drawn at run time: the offset and scale of its colour (RGB) textures, and
    /// an opacity that applies when it is drawn transparent.
    /// </summary>
    public class RuntimePreference
    {
        public TextureChannels TextureOffset = new TextureChannels { RGB = Vector2.zero };
        public TextureChannels TextureScale = new TextureChannels { RGB = new Vector2(1f, 1f) };
        public bool IsTransparent;
        public float Opacity = 1f;

        public class TextureChannels
        {
            public Vector2 RGB;
        }
    }
}
