using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// The defaults are the reader's defaults for absent attributes.
    /// </summary>
    public class Camera : SceneElement
    {
        public Vector3 Target { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector4 BackgroundColor { get; set; }

        /// <summary>
        /// Name of an image in the document's Images.
        /// </summary>
        public string BackgroundTexture { get; set; }

        public DrawingStyle DrawingStyle { get; set; }
        public Vector4 GammaValue { get; set; }
        public bool FresnelEnabled { get; set; }

        public Camera()
        {
            this.Target = Vector3Helper.Zero;
            this.Up = Vector3Helper.Up;
            this.AmbientLightColor = Vector3Helper.One;
            this.BackgroundColor = new Vector4(0.5f, 0.5f, 0.5f, 0.0f);
            this.DrawingStyle = DrawingStyle.Default;
            this.GammaValue = Vector4Helper.One;
            this.FresnelEnabled = true;
        }
    }
}
