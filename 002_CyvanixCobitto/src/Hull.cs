using System.Collections.Generic;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// A named body region that clothing meshes cover in layers.
    /// </summary>
    public class Hull
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// States that a mesh covers the given components of a hull at a level; a higher level lies
    /// over a lower one.
    /// </summary>
    public class HullLayer
    {
        private string name;

        /// <summary>
        /// The hull's name. A layer made by Model.CloneHullLayers carries only Hull, so its name
        /// is taken from there.
        /// </summary>
        public string Name
        {
            get { return this.name ?? (this.Hull == null ? null : this.Hull.Name); }
            set { this.name = value; }
        }

        public Hull Hull { get; set; }
        public byte Level { get; set; }
        public HullComponents Components { get; set; }
    }

    /// <summary>
    /// Works out which meshes of a model the higher hull layers cover.
    /// </summary>
    public class HullStates
    {
        /// <summary>
        /// Highest level among the model's visible meshes for each hull name and component bit
        /// (x, y, z, w); -1 where no layer covers the component.
        /// </summary>
        private readonly Dictionary<string, int[]> topLevels = new Dictionary<string, int[]>();

        /// <summary>
        /// Sets Mesh.VisibleHull: a mesh is hidden when every component of every one of its hull
        /// layers is covered by a layer of a higher level on the same hull, from a visible mesh.
        /// Meshes without hull layers always stay shown.
        /// </summary>
        public void Validate(Model model)
        {
            this.topLevels.Clear();
            foreach (var mesh in model.Meshes)
            {
                if (mesh.Visible == false || mesh.HullLayers == null)
                {
                    continue;
                }
                foreach (var layer in mesh.HullLayers)
                {
                    int[] levels;
                    var key = layer.Name ?? "";
                    if (this.topLevels.TryGetValue(key, out levels) == false)
                    {
                        this.topLevels.Add(key, levels = new[] { -1, -1, -1, -1 });
                    }
                    for (var bit = 0; bit < 4; bit++)
                    {
                        if (((int)layer.Components & (1 << bit)) != 0 && levels[bit] < layer.Level)
                        {
                            levels[bit] = layer.Level;
                        }
                    }
                }
            }

            foreach (var mesh in model.Meshes)
            {
                var covered = 0;
                var components = 0;
                if (mesh.HullLayers != null)
                {
                    foreach (var layer in mesh.HullLayers)
                    {
                        int[] levels;
                        this.topLevels.TryGetValue(layer.Name ?? "", out levels);
                        for (var bit = 0; bit < 4; bit++)
                        {
                            if (((int)layer.Components & (1 << bit)) == 0)
                            {
                                continue;
                            }
                            components++;
                            if (levels != null && levels[bit] > layer.Level)
                            {
                                covered++;
                            }
                        }
                    }
                }
                mesh.VisibleHull = components == 0 || covered < components;
            }
        }
    }
}
