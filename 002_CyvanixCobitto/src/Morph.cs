using System.Collections.Generic;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// The first morph of a model holds the base positions of the vertices it touches; each later
    /// morph holds offsets that Model.UpdateMorphs adds scaled by Weight.
    /// </summary>
    public class Morph
    {
        public Names Names { get; set; }
        public MorphStyle Style { get; set; }

        /// <summary>
        /// Set at run time (by MorphSampler or AvatarSetting); not stored in the document.
        /// </summary>
        public float Weight { get; set; }

        public List<MorphVertex> Vertices { get; set; }
    }

    public class MorphVertex
    {
        /// <summary>
        /// In the first morph, an index into the model's vertices; in later morphs, an index into
        /// the first morph's vertex list.
        /// </summary>
        public int Index { get; set; }

        public CbtxVector3 Position { get; set; }
    }
}
