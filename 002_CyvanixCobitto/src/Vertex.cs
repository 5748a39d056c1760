using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// One entry of a model's vertex buffer. Only three bone weights are stored.
    /// </summary>
    public class Vertex
    {
        public Vector3 Position { get; set; }
        public Vector3 Normal { get; set; }
        public Vector2 TextureCoordinate { get; set; }
        public Short4 BoneIndices { get; set; }
        public Vector3 BoneWeights { get; set; }
    }

    /// <summary>
    /// Four signed 16-bit integers, as the vertex buffer stores bone indices.
    /// </summary>
    public struct Short4
    {
        public short X;
        public short Y;
        public short Z;
        public short W;

        public Short4(short x, short y, short z, short w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        public Vector4 ToVector4()
        {
            return new Vector4(X, Y, Z, W);
        }
    }
}
