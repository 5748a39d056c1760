// A stand-in for the Unity engine: textures, meshes, materials, shaders, renderers, cameras, GUI
// elements as data holders, and physics whose rays hit the scene's active collider. Nothing is rendered; Texture2D reads and writes 8-bit RGB(A)
// PNG (Png.cs), ReadPixels has no screen to read and leaves the pixels as they are.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5,
    }

    public class Texture : Object
    {
        internal int textureWidth;
        internal int textureHeight;

        public int width
        {
            get { return textureWidth; }
        }

        public int height
        {
            get { return textureHeight; }
        }
    }

    /// <summary>Pixels are kept bottom row first, as Unity does.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            textureWidth = width;
            textureHeight = height;
            pixels = new Color32[width * height];
        }

        /// <summary>Takes the size and pixels of a PNG; false (and the texture unchanged) for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            Color32[] decoded;
            if (!Png.TryDecode(data, out w, out h, out decoded))
            {
                return false;
            }
            textureWidth = w;
            textureHeight = h;
            pixels = decoded;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return Png.Encode(textureWidth, textureHeight, pixels);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            pixels = (Color32[])colors.Clone();
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private Vector3[] meshNormals = new Vector3[0];
        private readonly List<int[]> subMeshes = new List<int[]> { new int[0] };

        /// <summary>A copy, as in Unity: change it and assign it back.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])meshVertices.Clone(); }
            set { meshVertices = value ?? new Vector3[0]; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])meshNormals.Clone(); }
            set { meshNormals = value ?? new Vector3[0]; }
        }

        public Vector2[] uv { get; set; }

        public BoneWeight[] boneWeights { get; set; }

        public Matrix4x4[] bindposes { get; set; }

        public Bounds bounds { get; set; }

        public Rendering.IndexFormat indexFormat { get; set; }

        /// <summary>All submeshes' triangles; setting makes one submesh.</summary>
        public int[] triangles
        {
            get { return subMeshes.SelectMany(t => t).ToArray(); }
            set
            {
                subMeshes.Clear();
                subMeshes.Add(value ?? new int[0]);
            }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new int[0]);
                }
                subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        /// <summary>As in Unity, a submesh past subMeshCount is refused with an error.</summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh >= subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            subMeshes[submesh] = triangles ?? new int[0];
        }

        public void RecalculateBounds()
        {
            Bounds result = new Bounds();
            if (meshVertices.Length > 0)
            {
                Vector3 min = meshVertices[0];
                Vector3 max = meshVertices[0];
                foreach (Vector3 v in meshVertices)
                {
                    min = Vector3.Min(min, v);
                    max = Vector3.Max(max, v);
                }
                result.SetMinMax(min, max);
            }
            bounds = result;
        }

        /// <summary>Each vertex gets the normalized sum of its triangles' face normals.</summary>
        public void RecalculateNormals()
        {
            Vector3[] result = new Vector3[meshVertices.Length];
            foreach (int[] t in subMeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = meshVertices[t[i]];
                    Vector3 n = Vector3.Cross(meshVertices[t[i + 1]] - a, meshVertices[t[i + 2]] - a);
                    result[t[i]] += n;
                    result[t[i + 1]] += n;
                    result[t[i + 2]] += n;
                }
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            meshNormals = result;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>Any name answers with a shader of that name.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!shaders.TryGetValue(name, out shader))
            {
                shader = new Shader { name = name };
                shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            mainTextureScale = new Vector2(1f, 1f);
            color = new Color(1f, 1f, 1f, 1f);
        }

        public Shader shader { get; set; }

        public Color color { get; set; }

        public Texture mainTexture { get; set; }

        public Vector2 mainTextureOffset { get; set; }

        public Vector2 mainTextureScale { get; set; }

        public void SetColor(string propertyName, Color color)
        {
            properties[propertyName] = color;
        }

        public void SetFloat(string propertyName, float value)
        {
            properties[propertyName] = value;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            properties[propertyName] = texture;
        }
    }

    public class Renderer : Component
    {
        public Renderer()
        {
            enabled = true;
            materials = new Material[0];
        }

        public bool enabled { get; set; }

        public Material[] materials { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; }

        public Mesh sharedMesh { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct Ray
    {
    }

    public class Collider : Component
    {
    }

    public struct RaycastHit
    {
        internal Collider hit;

        public Collider collider
        {
            get { return hit; }
        }

        public Vector3 point
        {
            get { return Vector3.zero; }
        }
    }

    public static class Physics
    {
        /// <summary>No physics: every ray hits the first active collider of the scene, if there is one.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { hit = Engine.FindObjects(typeof(Collider)).Cast<Collider>().FirstOrDefault() };
            return hitInfo.hit != null;
        }
    }

    public class Camera : Behaviour
    {
        public Camera()
        {
            pixelRect = new Rect(0f, 0f, Screen.width, Screen.height);
        }

        /// <summary>The first enabled camera of the scene.</summary>
        public static Camera main
        {
            get { return Engine.FindObjects(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled); }
        }

        public Rect pixelRect { get; set; }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray();
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }

    public class GUIText : Behaviour
    {
        public string text { get; set; }
    }

    public class GUITexture : Behaviour
    {
        public Color color { get; set; }

        public Texture texture { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt32 = 1,
    }
}
