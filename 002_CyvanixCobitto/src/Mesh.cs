using System.Collections.Generic;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// A part of a model drawn with one material: IndexStart/IndexCount and
    /// VertexStart/VertexCount are ranges in the model's Indices and Vertices.
    /// </summary>
    public class Mesh
    {
        public string Name { get; set; }
        public int IndexStart { get; set; }
        public int IndexCount { get; set; }
        public int VertexStart { get; set; }
        public int VertexCount { get; set; }
        public Material Material { get; set; }
        public List<HullLayer> HullLayers { get; set; }
        public bool ReceiveShadowEnabled { get; set; }

        /// <summary>
        /// Shown by choice; not stored in the document.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// False while a mesh of a higher hull layer covers this one; set by HullStates.Validate.
        /// </summary>
        public bool VisibleHull { get; set; }

        public Mesh()
        {
            this.Material = new Material();
            this.HullLayers = new List<HullLayer>();
            this.ReceiveShadowEnabled = true;
            this.Visible = true;
            this.VisibleHull = true;
        }

        /// <summary>
        /// Readies the mesh for drawing: its material counts as applied from here until the next
        /// Material.Invalidate.
        /// </summary>
        public void Validate(RenderingContext context)
        {
            this.Material.IsValid = true;
        }

        /// <summary>
        /// Sets VertexStart and VertexCount to the span of vertices this mesh's indices use. A mesh
        /// without indices keeps its start and gets a count of 0.
        /// </summary>
        public void UpdateVertexRange(Model model)
        {
            if (this.IndexCount <= 0)
            {
                this.VertexCount = 0;
                return;
            }
            var min = int.MaxValue;
            var max = int.MinValue;
            for (var i = this.IndexStart; i < this.IndexStart + this.IndexCount; i++)
            {
                var index = model.Indices[i];
                if (index < min) min = index;
                if (index > max) max = index;
            }
            this.VertexStart = min;
            this.VertexCount = max - min + 1;
        }
    }
}
