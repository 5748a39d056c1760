using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Surface settings of a mesh. The defaults are the reader's defaults for absent attributes.
    /// </summary>
    public class Material
    {
        public float Alpha { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 AmbientColor { get; set; }
        public Vector3 EmissiveColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public float SpecularPower { get; set; }
        public bool DoubleSided { get; set; }

        /// <summary>
        /// Name of the colour image in the document's Images.
        /// </summary>
        public string Texture { get; set; }

        /// <summary>
        /// Name of the normal-map image in the document's Images.
        /// </summary>
        public string Normal { get; set; }

        /// <summary>
        /// The images Texture and Normal name, found by Cbtx.ResolveMaterials.
        /// </summary>
        public Image TextureImage { get; set; }
        public Image NormalImage { get; set; }

        /// <summary>
        /// False once the material has changed and until Mesh.Validate applies it again.
        /// </summary>
        public bool IsValid { get; set; }

        public Material()
        {
            this.Alpha = 1.0f;
            this.DiffuseColor = Vector3Helper.One;
            this.AmbientColor = Vector3Helper.Zero;
            this.EmissiveColor = Vector3Helper.Zero;
            this.SpecularColor = Vector3Helper.One;
            this.SpecularPower = 1.0f;
            this.DoubleSided = true;
        }

        /// <summary>
        /// Marks the material changed; called after every change to it.
        /// </summary>
        public void Invalidate()
        {
            this.IsValid = false;
        }
    }
}
