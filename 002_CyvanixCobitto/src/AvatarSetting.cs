/*
 * Describes one edit to a loaded document as three strings: Method names the edit, Target is a
 * mesh or morph name prefix, and Source carries the value. Apply picks a setter by Method, and
 * that setter parses Source and changes every mesh material or morph, in every model, whose name
 * starts with Target. Colour edits read Source as three comma-separated invariant-culture floats.
 * The static factories build such strings by formatting a Vector3 the same way, so their output
 * parses back unchanged. Texture edits also look up images in a second document, and changes and
 * misses are written to the Unity log.
 */
using Ionic.Zip;
using System;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using System.Globalization;

/// <summary>
/// アバターの操作をする設定。
/// </summary>
namespace Cyvanix.Cobitto
{
    public class AvatarSetting
    {
        /// <summary>
        /// 実行するメソッド。
        /// </summary>
        public string Method
        {
            get;
            set;
        }

        /// <summary>
        /// 設定情報。
        /// </summary>
        public string Target
        {
            get;
            set;
        }

        /// <summary>
        /// 設定情報。
        /// </summary>
        public string Source
        {
            get;
            set;
        }

        /// <summary>
        /// マテリアルの拡散光の色をセットする。
        /// Source : R,G,B の色。CSV 指定で渡ってくる。
        /// </summary>
        public void SetMaterialDiffuseColor(Cbtx document)
        {
            // The one-argument overload uses Target as the prefix; the two-argument form lets a
            // caller recolour a different set of meshes with the same Source.
            SetMaterialDiffuseColor(document, Target);
        }


        /// <summary>
        /// マテリアルの拡散光の色をセットする。
        /// Source : R,G,B の色。CSV 指定で渡ってくる。
        /// </summary>
        public void SetMaterialDiffuseColor(Cbtx document, string startsWith)
        {
            // Source needs at least three comma-separated numbers: fewer throw
            // IndexOutOfRangeException, non-numeric text throws FormatException, and extra values
            // are ignored. The invariant culture keeps '.' as the decimal mark on any device
            // locale, so "1,0.5,0" gives (1, 0.5, 0).
            string[] items = Source.Split(',');
            Vector3 color = new Vector3(float.Parse(items[0], CultureInfo.InvariantCulture), float.Parse(items[1], CultureInfo.InvariantCulture), float.Parse(items[2], CultureInfo.InvariantCulture));

            // Models must be non-null here. Matching meshes in several models are all recoloured,
            // and an empty prefix matches every mesh.
            foreach (var model in document.Models)
            {
                foreach (var mesh in model.Meshes.Where((item) => item.Name.StartsWith(startsWith) ))
                {
                    mesh.Material.DiffuseColor = color;
                    mesh.Material.Invalidate();
                }
            }
        }

        /// <summary>
        /// Morph によるモデルの変型の割合をセットする。
        /// </summary>
        public void SetMorphAmount(Cbtx document)
        {
            // Source is a single invariant-culture float such as "0.75", and it becomes the weight
            // of every matching morph in every model.
            float weight = float.Parse(Source, CultureInfo.InvariantCulture);
            foreach (var model in document.Models)
            {
                // Morphs are matched on their default name, not on a mesh name.
                foreach (var morph in model.Morphs.Where((item) => item.Names.Default.StartsWith(Target)))
                {
                    morph.Weight = weight;
                }
            }
        }


        /// <summary>
        /// マテリアルの環境光の色をセットする。
        /// Source : R,G,B の色。CSV 指定で渡ってくる。
        /// </summary>
        public void SetMaterialAmbientColor(Cbtx document)
        {
            // Same parsing and prefix rules as the diffuse setter; only AmbientColor changes.
            SetMaterialAmbientColor(document, Target);
        }

        /// <summary>
        /// マテリアルの環境光の色をセットする。
        /// Source : R,G,B の色。CSV 指定で渡ってくる。
        /// </summary>
        public void SetMaterialAmbientColor(Cbtx document, string startsWith)
        {
            string[] items = Source.Split(',');
            Vector3 color = new Vector3(float.Parse(items[0], CultureInfo.InvariantCulture), float.Parse(items[1], CultureInfo.InvariantCulture), float.Parse(items[2], CultureInfo.InvariantCulture));

            foreach (var model in document.Models)
            {
                foreach (var mesh in model.Meshes.Where((item) => item.Name.StartsWith(startsWith)))
                {
                    mesh.Material.AmbientColor = color;
                    mesh.Material.Invalidate();
                }
            }
        }

        /// <summary>
        /// マテリアルの反射光の色をセットする。
        /// Source : R,G,B の色。CSV 指定で渡ってくる。
        /// </summary>
        public void SetMaterialSpecularColor(Cbtx document)
        {
            // Same rules as the diffuse setter, but for SpecularColor.
            SetMaterialSpecularColor(document, Target);
        }

        /// <summary>
        /// マテリアルの反射光の色をセットする。
        /// Source : R,G,B の色。CSV 指定で渡ってくる。
        /// </summary>
        public void SetMaterialSpecularColor(Cbtx document, string startsWith)
        {
            string[] items = Source.Split(',');
            Vector3 color = new Vector3(float.Parse(items[0], CultureInfo.InvariantCulture), float.Parse(items[1], CultureInfo.InvariantCulture), float.Parse(items[2], CultureInfo.InvariantCulture));

            foreach (var model in document.Models)
            {
                foreach (var mesh in model.Meshes.Where((item) => item.Name.StartsWith(startsWith)))
                {
                    mesh.Material.SpecularColor = color;
                    mesh.Material.Invalidate();
                }
            }
        }

        /// <summary>
        /// マテリアルのテクスチャをセットする。
        /// Source : テクスチャの名前を設定する。
        /// </summary>
        public void SetMaterialTexture(Cbtx document, Cbtx sourceDocument)
        {
            string startsWith = Target;
            // Unlike the colour setters, a document with no model list is left unchanged.
            if (document.Models == null) return;

            document.Models.ForEach((model) =>
            {
                foreach (var mesh in model.Meshes.Where((item) => item.Name.StartsWith(startsWith)))
                {
                    // Source is both stored as the texture name and looked up in
                    // sourceDocument.Images, so it must name an image of the source document, not
                    // of the edited one.
                    mesh.Material.Texture = Source;
                    mesh.Material.TextureImage = Helper.Find(sourceDocument.Images, Source);
                    mesh.Material.Invalidate();
                    Log(string.Format("SetMaterialTexture {0} to {1}", this, mesh.Name));
                }
            }
            );
        }

        static void Log(string text)
        {
            Debug.Log(text);
        }

        static void LogWarning(string text)
        {
            Debug.LogWarning(text);
        }
        

        /// <summary>
        /// マテリアルを参照によって差し替えする。
        /// </summary>
        public void ReferenceMaterial(Cbtx document, Cbtx sourceDocument)
        {
            // Counts replaced meshes so that a warning is logged when Target matched none.
            int materialHitCount = 0;
            if (document.Models == null) return;

            // Source is a mesh-name prefix in sourceDocument. Models are searched in order, and
            // the material of the first matching mesh is used; with no match, a warning is logged
            // and nothing changes.
            Material material = sourceDocument.FirstMaterialOrDefaultByMeshNameStartsWith(Source);
            if (material == null)
            {
                LogWarning(string.Format("ReferenceMaterial: Material not found at {0}", this));
                return;
            }

            foreach (var model in document.Models)
            {
                foreach (var mesh in model.Meshes.Where((item) => item.Name.StartsWith(Target)))
                {
                    // Material is a reference type, since it is compared with null above. Every
                    // matching mesh therefore shares this one instance with the source mesh, and a
                    // later edit to it shows on all of them.
                    mesh.Material = material;
                    mesh.Material.Invalidate();
                    materialHitCount++;
                    Log(string.Format("ReferenceMaterial {0} to {1}", this, mesh.Name));
                }
            }

            if (materialHitCount == 0)
            {
                LogWarning(string.Format("ReferenceMaterial: target not found at {0}", this));
            }
        }


        /// <summary>
        /// 渡された文書に対して設定を適用する。
        /// </summary>
        public void Apply(Cbtx document, Cbtx sourceDocument)
        {
            // Method is compared exactly and case-sensitively, and a null or unknown Method does
            // nothing. SetBackgroundTexture is accepted without any action. ReferenceMaterial is
            // passed this document as both target and source, while the colour and morph setters
            // ignore sourceDocument.
            switch (Method)
            {
                case "SetMaterialAmbientColor":
                    SetMaterialAmbientColor(document);
                    break;
                case "SetMaterialDiffuseColor":
                    SetMaterialDiffuseColor(document);
                    break;
                case "SetMaterialSpecularColor":
                    SetMaterialSpecularColor(document);
                    break;
                case "SetMaterialTexture":
                    SetMaterialTexture(document, sourceDocument);
                    break;
                case "SetBackgroundTexture":
                    break;
                case "ReferenceMaterial":
                    ReferenceMaterial(document, document);
                    break;
                case "SetMorphAmount":
                    SetMorphAmount(document);
                    break;
            }
        }

        public override string ToString()
        {
            // Used in the log messages, e.g. AvatarSetting { Method="SetMorphAmount",
            // Source="0.5", Target="Smile" }.
            return string.Format("AvatarSetting {{ Method=\"{0}\", Source=\"{1}\", Target=\"{2}\" }}", Method, Source, Target);
        }

        /// <summary>
        /// Writes "x,y,z" with the invariant culture, the form the colour setters parse; (1, 0.5,
        /// 0) becomes "1,0.5,0".
        /// </summary>
        static string ToString(ref Vector3 value)
        {
            return string.Format("{0},{1},{2}", value.x.ToString(CultureInfo.InvariantCulture), value.y.ToString(CultureInfo.InvariantCulture), value.z.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each factory fixes Method and a Target prefix and formats the argument into Source; this
        /// one recolours meshes whose names start with "Hair0".
        /// </summary>
        public static AvatarSetting CreateHairColorSettings(Vector3 color)
        {
            return new AvatarSetting
            {
                Method = "SetMaterialDiffuseColor",
                Target = "Hair0",
                Source = ToString(ref color)
            };
        }

        public static AvatarSetting CreateEyebrowColorSettings(Vector3 color)
        {
            return new AvatarSetting
            {
                Method = "SetMaterialDiffuseColor",
                Target = "Eyebrow0",
                Source = ToString(ref color)
            };
        }

        public static AvatarSetting CreateEyelashColorSettings(Vector3 color)
        {
            return new AvatarSetting
            {
                Method = "SetMaterialDiffuseColor",
                Target = "Eyelash0",
                Source = ToString(ref color)
            };
        }

        /// <summary>
        /// "body_" matches every mesh whose name begins with that prefix.
        /// </summary>
        public static AvatarSetting CreateBodyColorSettings(Vector3 color)
        {
            return new AvatarSetting
            {
                Method = "SetMaterialDiffuseColor",
                Target = "body_",
                Source = ToString(ref color)
            };
        }

        /// <summary>
        /// The texture name is passed through unchanged, and Apply looks it up in the source
        /// document's images.
        /// </summary>
        public static AvatarSetting CreateEyeTextureSettings(string texture)
        {
            return new AvatarSetting
            {
                Method = "SetMaterialTexture",
                Target = "Eye0",
                Source = texture
            };
        }
    }
}
