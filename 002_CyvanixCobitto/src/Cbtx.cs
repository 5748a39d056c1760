/*
 * Represents a whole document, written to XML under the type name "Document", with models, lights,
 * cameras, hulls, scenes, animations, avatars, images and embedded data. CreateEmpty allocates
 * every list, and JoinHull, Join and ReplaceModel depend on that because they add to Models and
 * Hulls without null checks. ResolveMaterials links material texture and normal names to image
 * objects. RefreshTransforms runs the per-model bone pipeline, and UpdateBonePreviousTransforms
 * records each model's transforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Ionic.Zip;


namespace Cyvanix.Cobitto
{
    [XmlType("Document")]
    public class Cbtx : Element
    {
        public Guid Id { get; set; }
        public Version Version { get; set; }
        public DateTime LastUpdated { get; set; }
        public int Order { get; set; }
        public bool NameVisible { get; set; }
        public List<Model> Models { get; set; }
        public List<Light> Lights { get; set; }
        public List<Camera> Cameras { get; set; }
        public List<Hull> Hulls { get; set; }
        public List<SceneElement> Scenes { get; set; }
        public List<Animation> Animations { get; set; }
        public ObservableCollection<AnimationSequence> Sequences { get; set; }
        public List<Avatar> Avatars { get; set; }
        public Tag Tag { get; set; }
        public ObservableCollection<Image> Images { get; set; }
        public List<Embedded> Embeddeds { get; set; }

        public static Cbtx CreateEmpty()
        {
            Cbtx document = new Cbtx();
            document.Version = new Version(0,0,0,0);
            document.Id = Guid.NewGuid();
            document.NameVisible = true;
            // Every collection is created here so that later Add and AddRange calls need no null
            // checks.
            document.Animations = new List<Animation>();
            document.Sequences = new ObservableCollection<AnimationSequence>();
            document.Scenes = new List<SceneElement>();
            document.Models = new List<Model>();
            document.Lights = new List<Light>();
            document.Cameras = new List<Camera>();
            document.Hulls = new List<Hull>();
            document.Avatars = new List<Avatar>();
            document.Tag = new Tag();
            document.Images = new ObservableCollection<Image>();
            document.Embeddeds = new List<Embedded>();

            return document;
        }

        public void ResolveMaterials()
        {
            // Does nothing when either list is null. Each mesh is relinked every time, so a call
            // after Images changes picks up the new images.
            if (Images == null || Models == null) return;

            Models.ForEach((model) =>
                {
                    model.Meshes.ForEach((mesh) =>
                        {
                            mesh.Material.TextureImage = Helper.Find(Images, mesh.Material.Texture);
                            mesh.Material.NormalImage = Helper.Find(Images, mesh.Material.Normal);
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Searches models in list order and returns the material of the first mesh whose name
        /// starts with the prefix, or null when there is no model list or no match.
        /// </summary>
        public Material FirstMaterialOrDefaultByMeshNameStartsWith(string meshName)
        {
            if (Models == null)
            {
                return null;
            }

            foreach (var model in Models)
            {
                Mesh mesh = model.Meshes.FirstOrDefault( (item) => item.Name.StartsWith(meshName) );
                if (mesh != null)
                {
                    return mesh.Material;
                }
            }

            return null;
        }

        /// <summary>
        /// Unity 向けに再度計算が必要なデータを再計算する。
        /// </summary>
        public void ValidateHullVisibles()
        {
            if (Models == null)
            {
                return;
            }

            foreach (var model in Models)
            {
                model.ValidateHullVisibles();
            }
        }

        public Hull JoinHull(string name)
        {
            // Names are compared exactly. Repeated calls with one name return the same hull; a new
            // name creates the hull and appends it.
            int index = Hulls.FindIndex((Hull item) => item.Name == name);
            if (index >= 0)
            {
                return Hulls[index];
            }
            else
            {
                Hull item = new Hull();
                item.Name = name;
                Hulls.Add(item);
                return item;
            }
        }

        public void Join(Cbtx document)
        {
            IsValid = false;

            // Only Models are merged; hulls, lights and the other lists of the joined document are
            // left out.
            foreach (var item in document.Models)
            {
                Models.Add(item);
            }
        }


        public void ReplaceModel(Cbtx document)
        {
            IsValid = false;

            // Unlike Join, the existing models and hulls are removed first, so the result holds
            // exactly the other document's models and hulls, while the other lists stay as they
            // were.
            Models.Clear();
            foreach (var item in document.Models)
            {
                Models.Add(item);
            }

            Hulls.Clear();
            Hulls.AddRange(document.Hulls);
        }

        /// <summary>
        /// Join and ReplaceModel set this to false; nothing in this class sets it to true.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// How the document is drawn at run time; not stored in the document.
        /// </summary>
        public RuntimePreference RuntimePreference = new RuntimePreference();

        public void RefreshTransforms(float boneSpeedLimitPerFrame, float boneAngleChangeLimitPerFrame)
        {
            if (Models == null) return;

            // For each model the steps run in this fixed order, so skin transforms are updated
            // only after inverse kinematics and the per-frame speed and angle limits have run.
            foreach (var model in Models)
            {
                model.UpdateBones();
                model.UpdateInverseKinematics(model.InverseKinematicsUsage);
                model.LimitBonesMovement(boneSpeedLimitPerFrame, boneAngleChangeLimitPerFrame);
                model.UpdateSkinTransforms();
            }

        }

        public void UpdateBonePreviousTransforms()
        {
            if (Models == null) return;

            foreach (var model in Models)
            {
                model.UpdatePreviousTransforms();
            }
        }


    }
}
