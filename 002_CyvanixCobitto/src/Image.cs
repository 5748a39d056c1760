using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Pixel data stored in the document, found by Name (materials and cameras refer to it).
    /// </summary>
    public class Image
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Depth { get; set; }
        public int LevelCount { get; set; }
        public Format Format { get; set; }
        public float GammaValue { get; set; }
        public byte[] Data { get; set; }

        public Image()
        {
            this.GammaValue = 2.2f;
        }

        /// <summary>
        /// Stores the pixels as Rgba32 data, four bytes each, in the order given.
        /// </summary>
        public void SetDataRgba32(Color32[] pixels)
        {
            var data = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                data[i * 4] = pixels[i].r;
                data[i * 4 + 1] = pixels[i].g;
                data[i * 4 + 2] = pixels[i].b;
                data[i * 4 + 3] = pixels[i].a;
            }
            this.Data = data;
        }

        /// <summary>
        /// A copy of this Rgba32 image at width x height, each pixel taken from the nearest source
        /// pixel.
        /// </summary>
        public Image Resize(int width, int height)
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    System.Array.Copy(this.Data, ((y * this.Height / height) * this.Width + x * this.Width / width) * 4, data, (y * width + x) * 4, 4);
                }
            }
            return new Image { Name = this.Name, Width = width, Height = height, Format = this.Format, GammaValue = this.GammaValue, Data = data };
        }

        /// <summary>
        /// A texture holding this Rgba32 image's pixels.
        /// </summary>
        public Texture2D ToTexture2D()
        {
            var pixels = new Color32[this.Width * this.Height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(this.Data[i * 4], this.Data[i * 4 + 1], this.Data[i * 4 + 2], this.Data[i * 4 + 3]);
            }
            var texture = new Texture2D(this.Width, this.Height);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }
    }

    /// <summary>
    /// A named block of bytes carried in the document.
    /// </summary>
    public class Embedded
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }
}
