/*
 * Turns a Cobitto XML document and an accompanying byte block into a Cbtx object graph. The graph
 * covers document metadata and tags, hulls, models with their meshes, vertices, indices, morphs,
 * bones and inverse kinematics, cameras, lights, animations, sequences, avatars, images and
 * embedded data. Read is the entry point: it stores the byte block and a fresh result in fields,
 * reads the shared table of layouts, then hands each section element to a reader that walks
 * further down. Large arrays are kept as records described by Layout lists and a Count. Their
 * bytes are either Base64 text inside the element or a BinaryStart/BinaryCount slice of the block
 * given to Read, so the buffer-decoding readers depend on state that Read sets first.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using System.IO;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// The fields carry per-read state, so concurrent Read calls on one instance would overwrite
    /// each other's buffer and layout table.
    /// </summary>
    public class CbtxReader
    {
        /// <summary>
        /// Signature of the per-item readers passed to ReadList and ReadObservableCollection; each
        /// receives the element of one item and returns the parsed value.
        /// </summary>
        public delegate T ReadDelegate<T>(XmlElement parent);

        /// <summary>
        /// The document being built; it is replaced at the start of every Read and returned at its
        /// end.
        /// </summary>
        private Cbtx result;
        /// <summary>
        /// The byte block passed to Read, which ReadBufferBinary slices; the reference stays here
        /// after Read returns until the next Read replaces it.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Layout lists from the root's LayoutsCollection, addressed by position; ReadLayouts
        /// returns an entry from here when an element carries a non-negative Layouts index.
        /// </summary>
        private List<List<Layout>> layoutsCollection;
        /// <summary>
        /// Passed to Helper.ReadGuid only for the root Id, so the caller decides how a document
        /// without an Id is treated; avatar and aspect Ids pass false instead.
        /// </summary>
        public bool CreateNewGuidIfNotExists;

        #region Animations

        /// <summary>
        /// Buffer-based pattern shared with the morph, bone, vertex and key readers: Count bounds
        /// the loop, layouts are picked by semantic, and field values for record i are decoded from
        /// one byte array. Without a PositionAnimationKeys element the list is empty.
        /// </summary>
        public List<PositionAnimationKey> ReadPositionAnimationKeys(XmlElement parent)
        {
            List<PositionAnimationKey> keys = new List<PositionAnimationKey>();
            XmlElement element = Helper.Get(parent, "PositionAnimationKeys");
            if (element != null)
            {
                int count = Helper.ReadInt32(element, "Count", 0);

                var layouts = ReadLayouts(element);
                // Helper.Find selects a layout by its semantic name; Time and Position are both
                // read at the same record index i.
                var time = Helper.Find(layouts, "Time");
                var pos = Helper.Find(layouts, "Position");

                // ReadBuffer either decodes Base64 text or slices the shared buffer, depending on
                // the element's Encoding value.
                var data = ReadBuffer(element);
                for (int i = 0; i < count; i++)
                {
                    keys.Add(new PositionAnimationKey()
                        {
                            Time = Helper.ReadSingle(data, time, i),
                            Position = Helper.ReadVector3(data, pos, i)
                        });
                }
            }
            return keys;
        }

        /// <summary>
        /// Same scheme as ReadPositionAnimationKeys, with a scalar Weight per key in place of a
        /// position.
        /// </summary>
        public List<MorphKey> ReadMorphKeys(XmlElement parent)
        {
            List<MorphKey> keys = new List<MorphKey>();
            XmlElement element = Helper.Get(parent, "MorphKeys");
            if (element != null)
            {
                int count = Helper.ReadInt32(element, "Count", 0);

                var layouts = ReadLayouts(element);
                var time = Helper.Find(layouts, "Time");
                var weight = Helper.Find(layouts, "Weight");

                var data = ReadBuffer(element);
                for (int i = 0; i < count; i++)
                {
                    keys.Add(new MorphKey()
                        {
                            Time = Helper.ReadSingle(data, time, i),
                            Weight = Helper.ReadSingle(data, weight, i)
                        });
                }
            }
            return keys;
        }

        /// <summary>
        /// Unlike the other key readers, this returns null rather than an empty list when
        /// AnimationCurveQuads is missing; ReadAnimationKeys relies on that null to skip merging.
        /// Each record becomes a pair of its time and a CurveQuad of four curve channels.
        /// </summary>
        public List<KeyValuePair<float, CurveQuad>> ReadAnimationCurveQuads(XmlElement parent)
        {
            XmlElement element = Helper.Get(parent, "AnimationCurveQuads");
            if (element == null)
            {
                return null;
            }

            List<KeyValuePair<float, CurveQuad>> keys = new List<KeyValuePair<float, CurveQuad>>();
            int count = Helper.ReadInt32(element, "Count", 0);

            var layouts = ReadLayouts(element);
            var time = Helper.Find(layouts, "Time");
            // Each curve channel has its own layout, and ReadSingleCurve decodes record i for it.
            var translationX = Helper.Find(layouts, "XTranslation");
            var translationY = Helper.Find(layouts, "YTranslation");
            var translationZ = Helper.Find(layouts, "ZTranslation");
            var rotation = Helper.Find(layouts, "Rotation");

            var data = ReadBuffer(element);
            for (int i = 0; i < count; i++)
            {
                // The time becomes the pair's key so that ReadAnimationKeys can match it against
                // key times.
                keys.Add(new KeyValuePair<float, CurveQuad>(Helper.ReadSingle(data, time, i), new CurveQuad()
                    {
                        XTranslation = Helper.ReadSingleCurve(data, translationX, i),
                        YTranslation = Helper.ReadSingleCurve(data, translationY, i),
                        ZTranslation = Helper.ReadSingleCurve(data, translationZ, i),
                        Rotation = Helper.ReadSingleCurve(data, rotation, i)
                    }));
            }

            return keys;
        }

        /// <summary>
        /// Reads dual-quaternion keys from AnimationKeys, then attaches curve quads from the same
        /// parent to keys whose time matches.
        /// </summary>
        public List<AnimationKey> ReadAnimationKeys(XmlElement parent)
        {
            List<AnimationKey> keys = new List<AnimationKey>();
            XmlElement element = Helper.Get(parent, "AnimationKeys");
            if (element != null)
            {
                int count = Helper.ReadInt32(element, "Count", 0);

                var layouts = ReadLayouts(element);
                var time = Helper.Find(layouts, "Time");
                var spatial = Helper.Find(layouts, "Spatial");

                var data = ReadBuffer(element);
                for (int i = 0; i < count; i++)
                {
                    keys.Add(new AnimationKey()
                        {
                            Time = Helper.ReadSingle(data, time, i),
                            Spatial = Helper.ReadDualQuaternion(data, spatial, i)
                        });
                }
            }

            // Curve quads are looked up on parent, not inside AnimationKeys. When AnimationKeys is
            // absent the key list is empty, so the merge assigns nothing.
            var curveQuads = ReadAnimationCurveQuads(parent);
            if (curveQuads != null)
            {
                foreach (var curveQuad in curveQuads)
                {
                    // Matching uses exact float equality, and List.Find returns the first hit. A
                    // quad at time 0.5 attaches only to a key whose Time is exactly 0.5, and a
                    // quad with no such key is dropped. Keys without a quad keep their default
                    // CurveQuad. With duplicate key times, only the first key receives the quad.
                    AnimationKey item = keys.Find(em => em.Time == curveQuad.Key);
                    if (item != null)
                    {
                        item.CurveQuad = curveQuad.Value;
                    }
                }
            }

            return keys;
        }

        /// <summary>
        /// The timeline readers pair the element's Name with its key list; the three variants
        /// differ only in key type.
        /// </summary>
        public AnimationTimeline<AnimationKey> ReadAnimationTimeline(XmlElement parent)
        {
            AnimationTimeline<AnimationKey> timeline = new AnimationTimeline<AnimationKey>();

            timeline.Name = Helper.ReadString(parent, "Name");
            timeline.Items = ReadAnimationKeys(parent);

            return timeline;
        }

        public AnimationTimeline<MorphKey> ReadMorphTimeline(XmlElement parent)
        {
            AnimationTimeline<MorphKey> timeline = new AnimationTimeline<MorphKey>();

            timeline.Name = Helper.ReadString(parent, "Name");
            timeline.Items = ReadMorphKeys(parent);

            return timeline;
        }

        public AnimationTimeline<PositionAnimationKey> ReadPositionAnimationTimeline(XmlElement parent)
        {
            AnimationTimeline<PositionAnimationKey> timeline = new AnimationTimeline<PositionAnimationKey>();

            timeline.Name = Helper.ReadString(parent, "Name");
            timeline.Items = ReadPositionAnimationKeys(parent);

            return timeline;
        }

        /// <summary>
        /// GetElementsByTagName matches AnimationTimeline elements at any depth below
        /// AnimationTimelines, not only direct children, and yields them in document order.
        /// </summary>
        public List<AnimationTimeline<AnimationKey>> ReadAnimationTimelines(XmlElement parent)
        {
            List<AnimationTimeline<AnimationKey>> items = new List<AnimationTimeline<AnimationKey>>();

            XmlElement element = Helper.Get(parent, "AnimationTimelines");
            if (element != null)
            {
                foreach (XmlElement timelineElement in element.GetElementsByTagName("AnimationTimeline"))
                {
                    items.Add(ReadAnimationTimeline(timelineElement));
                }
            }

            return items;
        }

        /// <summary>
        /// Same collection walk as ReadAnimationTimelines, over MorphTimelines and MorphTimeline.
        /// </summary>
        public List<AnimationTimeline<MorphKey>> ReadMorphTimelines(XmlElement parent)
        {
            List<AnimationTimeline<MorphKey>> items = new List<AnimationTimeline<MorphKey>>();

            XmlElement element = Helper.Get(parent, "MorphTimelines");
            if (element != null)
            {
                foreach (XmlElement timelineElement in element.GetElementsByTagName("MorphTimeline"))
                {
                    items.Add(ReadMorphTimeline(timelineElement));
                }
            }

            return items;
        }

        /// <summary>
        /// Same collection walk, over PositionAnimationTimelines and PositionAnimationTimeline.
        /// </summary>
        public List<AnimationTimeline<PositionAnimationKey>> ReadPositionAnimationTimelines(XmlElement parent)
        {
            List<AnimationTimeline<PositionAnimationKey>> items = new List<AnimationTimeline<PositionAnimationKey>>();

            XmlElement element = Helper.Get(parent, "PositionAnimationTimelines");
            if (element != null)
            {
                foreach (XmlElement timelineElement in element.GetElementsByTagName("PositionAnimationTimeline"))
                {
                    items.Add(ReadPositionAnimationTimeline(timelineElement));
                }
            }

            return items;
        }

        /// <summary>
        /// Fills one Animation. The defaults passed here are inverse kinematics on, Nui usage, Move
        /// context and zero times; the three timeline kinds come from separate child collections.
        /// </summary>
        public Animation ReadAnimation(XmlElement parent)
        {
            Animation animation = new Animation();

            animation.Name = Helper.ReadString(parent, "Name");
            animation.UseInverseKinematics = Helper.ReadBoolean(parent, "UseInverseKinematics", true);
            animation.InverseKinematicsUsage = Helper.Read(parent, "InverseKinematicsUsage", InverseKinematicsUsage.Nui);
            animation.Duration = Helper.ReadSingle(parent, "Duration", 0.0f);
            animation.RepeatStart = Helper.ReadSingle(parent, "RepeatStart", 0.0f);
            animation.RepeatEnd = Helper.ReadSingle(parent, "RepeatEnd", 0.0f);
            animation.Items = ReadAnimationTimelines(parent);
            animation.MorphItems = ReadMorphTimelines(parent);
            animation.PositionItems = ReadPositionAnimationTimelines(parent);
            animation.MoveContext = Helper.Read(parent, "MoveContext", MoveContext.Move);

            return animation;
        }

        /// <summary>
        /// Collects every Animation element below parent at any depth; Read passes it the
        /// Animations element.
        /// </summary>
        public List<Animation> ReadAnimations(XmlElement parent)
        {
            List<Animation> animations = new List<Animation>();

            foreach (XmlElement current in parent.GetElementsByTagName("Animation"))
            {
                animations.Add(ReadAnimation(current));
            }

            return animations;
        }

        #endregion

        /// <summary>
        /// Always returns a new fade. With an AnimationFade child, its Blend and Duration are read;
        /// otherwise the result is a Lerp fade of zero duration, the same values the read uses as
        /// defaults.
        /// </summary>
        public AnimationFade ReadAnimationFade(XmlElement parent)
        {
            XmlElement element = Helper.Get(parent, "AnimationFade");

            if (element != null)
            {
                AnimationFade fade = new AnimationFade();
                fade.Blend = Helper.Read(element, "Blend", AnimationBlend.Lerp);
                fade.Duration = Helper.ReadSingle(element, "Duration", 0.0f);
                return fade;
            }
            else
            {
                AnimationFade fade = new AnimationFade();
                fade.Blend = AnimationBlend.Lerp;
                fade.Duration = 0.0f;
                return fade;
            }
        }

        /// <summary>
        /// Reads one note of a sequence. Its MoveContext default is None, whereas ReadAnimation
        /// defaults to Move, and its fade comes from a nested AnimationFade element.
        /// </summary>
        public AnimationNote ReadAnimationNote(XmlElement parent)
        {
            AnimationNote note = new AnimationNote();

            note.Name = Helper.ReadString(parent, "Name");
            note.Duration = Helper.ReadSingle(parent, "Duration", 0.0f);
            note.Start = Helper.ReadSingle(parent, "Start", 0.0f);
            note.MoveContext = Helper.Read(parent, "MoveContext", MoveContext.None);
            note.AngleIndex = Helper.ReadInt32(parent, "AngleIndex", 0);
            note.Fade = ReadAnimationFade(parent);
            note.Transform = Helper.ReadDualQuaternion(parent, "Transform");
            note.Offset = Helper.ReadSingle(parent, "Offset", 0.0f);

            return note;
        }

        /// <summary>
        /// Generic collection reader: it finds listName under parent and calls reader for each
        /// itemName element at any depth, in document order. A missing list element gives an empty
        /// list, never null. Read uses it for the shared layout table.
        /// </summary>
        public List<T> ReadList<T>(XmlElement parent, string listName, string itemName, ReadDelegate<T> reader)
        {
            List<T> items = new List<T>();

            XmlElement element = Helper.Get(parent, listName);
            if (element != null)
            {
                foreach (XmlElement itemElement in element.GetElementsByTagName(itemName))
                {
                    items.Add(reader(itemElement));
                }
            }

            return items;
        }

        /// <summary>
        /// Same as ReadList but builds an ObservableCollection; it serves both sequence notes and
        /// the document's sequence list.
        /// </summary>
        public ObservableCollection<T> ReadObservableCollection<T>(XmlElement parent, string listName, string itemName, ReadDelegate<T> reader)
        {
            ObservableCollection<T> items = new ObservableCollection<T>();

            XmlElement element = Helper.Get(parent, listName);
            if (element != null)
            {
                foreach (XmlElement itemElement in element.GetElementsByTagName(itemName))
                {
                    items.Add(reader(itemElement));
                }
            }

            return items;
        }

        /// <summary>
        /// Reads one sequence's name and timing values, then its notes from
        /// AnimationNotes/AnimationNote.
        /// </summary>
        public AnimationSequence ReadAnimationSequence(XmlElement parent)
        {
            AnimationSequence sequence = new AnimationSequence();

            sequence.Name = Helper.ReadString(parent, "Name");
            sequence.Duration = Helper.ReadSingle(parent, "Duration", 0.0f);            
            sequence.RepeatStart = Helper.ReadSingle(parent, "RepeatStart", 0.0f);
            sequence.RepeatEnd = Helper.ReadSingle(parent, "RepeatEnd", 0.0f);
            sequence.Notes = ReadObservableCollection<AnimationNote>(parent, "AnimationNotes", "AnimationNote", ReadAnimationNote);

            return sequence;
        }

        /// <summary>
        /// Static because it uses no reader state; reads the three string fields of one setting.
        /// </summary>
        public static AvatarSetting ReadAvatarSetting(XmlElement parent)
        {
            AvatarSetting setting = new AvatarSetting();

            setting.Method = Helper.ReadString(parent, "Method");
            setting.Target = Helper.ReadString(parent, "Target");
            setting.Source = Helper.ReadString(parent, "Source");

            return setting;
        }

        /// <summary>
        /// Settings come from a Settings element; without it the aspect gets an empty list.
        /// </summary>
        public static List<AvatarSetting> ReadAvatarSettings(XmlElement parent)
        {
            List<AvatarSetting> settings = new List<AvatarSetting>();

            XmlElement element = Helper.Get(parent, "Settings");
            if (element != null)
            {
                foreach (XmlElement settingElement in element.GetElementsByTagName("AvatarSetting"))
                {
                    settings.Add(ReadAvatarSetting(settingElement));
                }
            }

            return settings;
        }

        /// <summary>
        /// The Id read passes false where the root Id passes CreateNewGuidIfNotExists. Models uses
        /// the indexer parent["Models"], which finds only a direct child element, and hands its
        /// Model links to DocumentRegistryReader.
        /// </summary>
        public AvatarAspect ReadAvatarAspect(XmlElement parent)
        {
            AvatarAspect aspect = new AvatarAspect();

            aspect.Name = Helper.ReadString(parent, "Name");
            aspect.Id = Helper.ReadGuid(parent, "Id", false);
            aspect.Semantic = Helper.ReadString(parent, "Semantic");
            aspect.Gender = Helper.Read<Gender>(parent, "Gender", Gender.None);
            aspect.Models = DocumentRegistryReader.ReadLinks(parent["Models"], "Model");
            aspect.Settings = ReadAvatarSettings(parent);

            return aspect;
        }

        /// <summary>
        /// Accepts the list under either Aspects or AvatarAspects, preferring Aspects when both
        /// exist.
        /// </summary>
        public List<AvatarAspect> ReadAvatarAspects(XmlElement parent)
        {
            List<AvatarAspect> aspects = new List<AvatarAspect>();

            XmlElement element = Helper.Get(parent, "Aspects") ?? Helper.Get(parent, "AvatarAspects");
            if (element != null)
            {
                foreach (XmlElement aspectElement in element.GetElementsByTagName("AvatarAspect"))
                {
                    aspects.Add(ReadAvatarAspect(aspectElement));
                }
            }

            return aspects;
        }

        /// <summary>
        /// Reads one avatar's identity fields and LastUpdated, then its aspects.
        /// </summary>
        public Avatar ReadAvatar(XmlElement parent)
        {
            Avatar avatar = new Avatar();

            avatar.Name = Helper.ReadString(parent, "Name");
            avatar.Gender = Helper.Read<Gender>(parent, "Gender", Gender.None);
            avatar.Id = Helper.ReadGuid(parent, "Id", false);
            avatar.LastUpdated = Helper.ReadDateTime(parent, "LastUpdated");
            avatar.Aspects = ReadAvatarAspects(parent);

            return avatar;
        }

        /// <summary>
        /// Returns null for a null parent; Read only calls it with an existing Avatars element.
        /// </summary>
        public List<Avatar> ReadAvatars(XmlElement parent)
        {
            if (parent == null)
            {
                return null;
            }

            List<Avatar> avatars = new List<Avatar>();

            foreach (XmlElement element in parent.GetElementsByTagName("Avatar"))
            {
                avatars.Add(ReadAvatar(element));
            }

            return avatars;
        }

        /// <summary>
        /// A null element yields a HullLayer with constructor values. The layer's Name is read from
        /// the key Hull, not Name.
        /// </summary>
        public HullLayer ReadHullLayer(XmlElement parent)
        {
            HullLayer layer = new HullLayer();
            if (parent != null)
            {
                layer.Name = Helper.ReadString(parent, "Hull");
                layer.Level = Helper.ReadByte(parent, "Level", 0);
                layer.Components = Helper.Read(parent, "Components", HullComponents.None);
            }
            return layer;
        }

        /// <summary>
        /// Reads every HullLayer below the mesh's HullLayers element, in document order.
        /// </summary>
        private List<HullLayer> ReadHullLayers(XmlElement parent)
        {
            List<HullLayer> layers = new List<HullLayer>();

            XmlElement element = Helper.Get(parent, "HullLayers");
            if (element != null)
            {
                foreach (XmlElement layerElement in element.GetElementsByTagName("HullLayer"))
                {
                    layers.Add(ReadHullLayer(layerElement));
                }
            }

            return layers;
        }

        /// <summary>
        /// Static and stateless. Without a Material child, the Material keeps its constructor
        /// values; otherwise each property takes the read value, with defaults such as Alpha 1.0
        /// and SpecularPower 1.0.
        /// </summary>
        public static Material ReadMaterial(XmlElement parent)
        {
            Material material = new Material();

            XmlElement element = Helper.Get(parent, "Material");
            if (element != null)
            {
                material.Alpha = Helper.ReadSingle(element, "Alpha", 1.0f);
                material.DiffuseColor = Helper.ReadVector3(element, "DiffuseColor", Vector3Helper.One);
                material.AmbientColor = Helper.ReadVector3(element, "AmbientColor", Vector3Helper.Zero);
                material.EmissiveColor = Helper.ReadVector3(element, "EmissiveColor", Vector3Helper.Zero);
                material.SpecularColor = Helper.ReadVector3(element, "SpecularColor", Vector3Helper.One);
                material.SpecularPower = Helper.ReadSingle(element, "SpecularPower", 1.0f);
                material.DoubleSided = Helper.ReadBoolean(element, "DoubleSided", true);
                material.Texture = Helper.ReadString(element, "Texture");
                material.Normal = Helper.ReadString(element, "Normal");
            }

            return material;
        }

        /// <summary>
        /// Fills the fields common to scene elements: name, source, transform and visibility.
        /// ReadCamera and ReadLight call it before setting their own fields.
        /// </summary>
        public void ReadAttribute(XmlElement parent, SceneElement target)
        {
            target.Name = Helper.ReadString(parent, "Name");
            target.Source = Helper.ReadString(parent, "Source");
            target.Transform = Helper.ReadDualQuaternion(parent, "Transform");
            target.Visible = Helper.ReadBoolean(parent, "Visible", true);
        }

        /// <summary>
        /// Target, up vector and rendering options are read next; the background default is (0.5,
        /// 0.5, 0.5, 0), mid grey with zero alpha.
        /// </summary>
        public Camera ReadCamera(XmlElement parent)
        {
            Camera camera = new Camera();
            ReadAttribute(parent, camera);

            camera.Target = Helper.ReadVector3(parent, "Target", Vector3Helper.Zero);
            camera.Up = Helper.ReadVector3(parent, "Up", Vector3Helper.Up);

            camera.AmbientLightColor = Helper.ReadVector3(parent, "AmbientLightColor", Vector3Helper.One);
            camera.BackgroundColor = Helper.ReadVector4(parent, "BackgroundColor", new UnityEngine.Vector4(0.5f, 0.5f, 0.5f, 0.0f));
            camera.BackgroundTexture = Helper.ReadString(parent, "BackgroundTexture");

            camera.DrawingStyle = Helper.Read<DrawingStyle>(parent, "DrawingStyle", DrawingStyle.Default);
            camera.GammaValue = Helper.ReadVector4(parent, "GammaValue", Vector4Helper.One);
            camera.FresnelEnabled = Helper.ReadBoolean(parent, "FresnelEnabled", true);

            return camera;
        }

        /// <summary>
        /// Pixel data goes through ReadBuffer, so the Image element itself carries the Encoding, or
        /// the BinaryStart and BinaryCount of its slice. GammaValue defaults to 2.2 and the sizes
        /// to 0.
        /// </summary>
        public Image ReadImage(XmlElement parent)
        {
            Image image = new Image();

            image.Name = Helper.ReadString(parent, "Name");
            image.Width = Helper.ReadInt32(parent, "Width", 0);
            image.Height = Helper.ReadInt32(parent, "Height", 0);
            image.Depth = Helper.ReadInt32(parent, "Depth", 0);
            image.Format = Helper.Read<Format>(parent, "Format", Format.None);
            image.LevelCount = Helper.ReadInt32(parent, "LevelCount", 0);
            image.GammaValue = Helper.ReadSingle(parent, "GammaValue", 2.2f);
            image.Data = ReadBuffer(parent);

            return image;
        }

        /// <summary>
        /// A named byte block decoded the same way as image data.
        /// </summary>
        public Embedded ReadEmbedded(XmlElement parent)
        {
            Embedded embedded = new Embedded();

            embedded.Name = Helper.ReadString(parent, "Name");
            embedded.Data = ReadBuffer(parent);

            return  embedded;
        }

        /// <summary>
        /// Adds a colour and a projection-shadow flag, which defaults to off, to the common
        /// attributes.
        /// </summary>
        public Light ReadLight(XmlElement parent)
        {
            Light light = new Light();
            ReadAttribute(parent, light);
            light.Color = Helper.ReadVector4(parent, "Color", Vector4Helper.One);
            light.ProjectionShadowEnabled = Helper.ReadBoolean(parent, "ProjectionShadowEnabled", false);
            return light;
        }

        #region Hull

        /// <summary>
        /// Only the hull's Name is read.
        /// </summary>
        public Hull ReadHull(XmlElement parent)
        {
            Hull hull = new Hull();
            hull.Name = Helper.ReadString(parent, "Name");
            return hull;
        }

        #endregion

        /// <summary>
        /// This and the collection readers below take the collection element itself and gather
        /// matching tags at any depth, in document order; they need a non-null parent.
        /// </summary>
        public List<Hull> ReadHulls(XmlElement parent)
        {
            List<Hull> hulls = new List<Hull>();
            foreach (XmlElement current in parent.GetElementsByTagName("Hull"))
            {
                hulls.Add(ReadHull(current));
            }
            return hulls;
        }

        public List<Camera> ReadCameras(XmlElement parent)
        {
            List<Camera> cameras = new List<Camera>();
            foreach (XmlElement current in parent.GetElementsByTagName("Camera"))
            {
                cameras.Add(ReadCamera(current));
            }
            return cameras;
        }

        public ObservableCollection<Image> ReadImages(XmlElement parent)
        {
            ObservableCollection<Image> images = new ObservableCollection<Image>();
            foreach (XmlElement current in parent.GetElementsByTagName("Image"))
            {
                images.Add(ReadImage(current));
            }
            return images;
        }

        public List<Embedded> ReadEmbeddeds(XmlElement parent)
        {
            List<Embedded> embeddeds = new List<Embedded>();
            foreach (XmlElement current in parent.GetElementsByTagName("Embedded"))
            {
                embeddeds.Add(ReadEmbedded(current));
            }
            return embeddeds;
        }

        public List<Light> ReadLights(XmlElement parent)
        {
            List<Light> lights = new List<Light>();
            foreach (XmlElement current in parent.GetElementsByTagName("Light"))
            {
                lights.Add(ReadLight(current));
            }
            return lights;
        }

        /// <summary>
        /// Collects the Value of each Name element under the named collection, in document order.
        /// ReadBones indexes the result by bone position, so the i-th Name belongs to bone i.
        /// </summary>
        private List<string> GetNames(XmlElement parent, string collectionElementName)
        {
            List<string> result = new List<string>();
            XmlElement current = Helper.Get(parent, collectionElementName);
            if (current != null)
            {
                foreach (XmlElement item in current.GetElementsByTagName("Name"))
                {
                    result.Add(Helper.ReadString(item, "Value"));
                }
            }
            return result;
        }

        /// <summary>
        /// A missing LinkBone falls back to -1; the angle limits default to zero vectors with the
        /// limiter off.
        /// </summary>
        public List<InverseKinematicsLink> ReadInverseKinematicsLinks(XmlElement parent)
        {
            List<InverseKinematicsLink> links = new List<InverseKinematicsLink>();

            XmlElement element = Helper.Get(parent, "InverseKinematicsLinks");
            if (element != null)
            {
                foreach (XmlElement linkElement in element.GetElementsByTagName("InverseKinematicsLink"))
                {
                    links.Add(new InverseKinematicsLink()
                    {
                        LinkBone = Helper.ReadInt32(linkElement, "LinkBone", -1),
                        AngleLimiterEnabled = Helper.ReadBoolean(linkElement, "AngleLimiterEnabled", false),
                        MinimumAngles = Helper.ReadVector3(linkElement, "MinimumAngles", Vector3Helper.Zero),
                        MaximumAngles = Helper.ReadVector3(linkElement, "MaximumAngles", Vector3Helper.Zero)
                    });
                }
            }

            return links;
        }

        /// <summary>
        /// Each constraint also reads its own nested links. Its bone fields fall back to -1 and the
        /// per-step angle limit to 0.
        /// </summary>
        public List<InverseKinematicsConstraint> ReadInverseKinematicsConstraints(XmlElement parent)
        {
            List<InverseKinematicsConstraint> constraints = new List<InverseKinematicsConstraint>();

            XmlElement element = Helper.Get(parent, "InverseKinematicsConstraints");
            if (element != null)
            {
                foreach (XmlElement constraintElement in element.GetElementsByTagName("InverseKinematicsConstraint"))
                {
                    constraints.Add(new InverseKinematicsConstraint()
                    {
                        GoalBone = Helper.ReadInt32(constraintElement, "GoalBone", -1),
                        TargetBone = Helper.ReadInt32(constraintElement, "TargetBone", -1),
                        TwistGoalBone = Helper.ReadInt32(constraintElement, "TwistGoalBone", -1),
                        TwistTargetBone = Helper.ReadInt32(constraintElement, "TwistTargetBone", -1),
                        AngleChangeLimitPerStep = Helper.ReadSingle(constraintElement, "AngleChangeLimitPerStep", 0),
                        Links = ReadInverseKinematicsLinks(constraintElement)
                    });
                }
            }

            return constraints;
        }

        /// <summary>
        /// Groups nest constraints, which nest links, so one call reads a model's whole inverse
        /// kinematics tree. Groups default to enabled, Nui usage and a LoopCount of -1.
        /// </summary>
        public List<InverseKinematicsGroup> ReadInverseKinematicsGroups(XmlElement parent)
        {
            List<InverseKinematicsGroup> groups = new List<InverseKinematicsGroup>();

            XmlElement element = Helper.Get(parent, "InverseKinematicsGroups");
            if (element != null)
            {
                foreach (XmlElement groupElement in element.GetElementsByTagName("InverseKinematicsGroup"))
                {
                    groups.Add(new InverseKinematicsGroup()
                    {
                        Name = Helper.ReadString(groupElement, "Name"),
                        Enabled = Helper.ReadBoolean(groupElement, "Enabled", true),
                        Usage = Helper.Read(groupElement, "Usage", InverseKinematicsUsage.Nui),
                        LoopCount = Helper.ReadInt32(groupElement, "LoopCount", -1),
                        Constraints = ReadInverseKinematicsConstraints(groupElement)
                    });
                }
            }

            return groups;
        }

        /// <summary>
        /// Bones take parent indices and transforms from the buffer records, while names and usages
        /// come from three parallel Name lists. A list shorter than Count leaves the later bones
        /// with null names or Nui usage.
        /// </summary>
        public List<Bone> ReadBones(XmlElement parent)
        {
            List<Bone> bones = new List<Bone>();

            XmlElement element = Helper.Get(parent, "Bones");
            if (element != null)
            {
                // バッファベース
                int count = Helper.ReadInt32(element, "Count", 0);
                var data = ReadBuffer(element);
                var layouts = ReadLayouts(element);
                var parentIndex = Helper.Find(layouts, "ParentIndex");
                var transform = Helper.Find(layouts, "Transform");
                var inverseBindPose = Helper.Find(layouts, "InverseBindPose");
                var localBindPose = Helper.Find(layouts, "LocalBindPose");
                var names = GetNames(element, "Names");
                var namesAlternative = GetNames(element, "Names.Alternative");
                var inverseKinematicsUsages = GetNames(element, "InverseKinematicsUsages");
                // ParentIndex is read as Int32 and cast to short, which in the default unchecked
                // context wraps values above 32767; for example, 40000 becomes -25536. Usage
                // strings go through Enum.Parse, which is case-sensitive and throws
                // ArgumentException for a name that is not an InverseKinematicsUsage member.
                for (int i = 0; i < count; i ++)
                {
                    Bone bone = new Bone
                    {
                        Names = new Names()
                        {
                            Default = i < names.Count ? names[i] : null,
                            Alternative = i < namesAlternative.Count ? namesAlternative[i] : null
                        },
                        ParentIndex = (short)Helper.ReadInt32(data, parentIndex, i),
                        Transform = Helper.ReadDualQuaternion(data, transform, i),
                        ValidWorldTransform = false,
                        InverseBindPose = Helper.ReadDualQuaternion(data, inverseBindPose, i),
                        LocalBindPose = Helper.ReadDualQuaternion(data, localBindPose, i),
                        InverseKinematicsUsage = i < inverseKinematicsUsages.Count ? (InverseKinematicsUsage)Enum.Parse(typeof(InverseKinematicsUsage), inverseKinematicsUsages[i]) : InverseKinematicsUsage.Nui
                    };
                    bones.Add(bone);
                }
            }

            return bones;
        }

        /// <summary>
        /// Semantics is taken from Semantic and falls back to Semantics when that read yields null.
        /// CharismaRequiredToGet falls back to Int32.MinValue rather than 0.
        /// </summary>
        private Tag ReadTag(XmlElement parent)
        {
            Tag result = new Tag();
            result.Semantics = Helper.ReadString(parent, "Semantic") ?? Helper.ReadString(parent, "Semantics");
            result.Keywords = Helper.ReadString(parent, "Keywords");
            result.SearchKeywords = Helper.ReadString(parent, "SearchKeywords");
            result.Gender = Helper.Read<Gender>(parent, "Gender", Gender.None);
            result.Charisma = Helper.ReadInt32(parent, "Charisma", 0);
            result.CharismaRequiredToGet = Helper.ReadInt32(parent, "CharismaRequiredToGet", Int32.MinValue);
            result.DistributionChannels = ReadDistributionChannels(parent);
            return result;
        }

        /// <summary>
        /// parent["DistributionChannels"] finds only a direct child element. Without it, a
        /// default-constructed object is returned; with it, each flag is read with false as its
        /// default.
        /// </summary>
        private DistributionChannels ReadDistributionChannels(XmlElement parent)
        {
            XmlElement current = parent["DistributionChannels"];
            if (current == null)
            {
                return new DistributionChannels();
            }
           
            DistributionChannels result = new DistributionChannels();
            result.Composite = Helper.ReadBoolean(current, "Composite", false);
            result.DevelopersGame = Helper.ReadBoolean(current, "DevelopersGame", false);
            result.LocalMarketplace = Helper.ReadBoolean(current, "LocalMarketplace", false);
            result.Marketplace = Helper.ReadBoolean(current, "Marketplace", false);
            result.OfficialGift = Helper.ReadBoolean(current, "OfficialGift", false);
            result.Random = Helper.ReadBoolean(current, "Random", false);
            result.Realistic = Helper.ReadBoolean(current, "Realistic", false);
            result.Starter = Helper.ReadBoolean(current, "Starter", false);
            result.UnlockedByCharisma = Helper.ReadBoolean(current, "UnlockedByCharisma", false);
            result.UnlockedByCheckedIn = Helper.ReadBoolean(current, "UnlockedByCheckedIn", false);
            result.UnlockedByQuestCompleted = Helper.ReadBoolean(current, "UnlockedByQuestCompleted", false);
            return result;
        }

        /// <summary>
        /// The buffer and a fresh result are stored in fields before parsing, because the nested
        /// readers reach them only through the instance.
        /// </summary>
        public Cbtx Read(Stream xmlStream, byte[] buffer, string rootPath)
        {
            this.buffer = buffer;
            result = Cbtx.CreateEmpty();
            result.Source = rootPath;

            XmlDocument document = new XmlDocument();
            // A null XmlResolver keeps Load from fetching external DTDs or entities named by the
            // document.
            document.XmlResolver = null;
            document.Load(xmlStream);
            // The root must be a Cobitto element; otherwise no section is read, and the empty
            // document from CreateEmpty is returned after material resolution.
            XmlElement parent = document["Cobitto"];

            if (parent != null)
            {
                result.Id = Helper.ReadGuid(parent, "Id", CreateNewGuidIfNotExists);
                result.Version = Helper.ReadVersion(parent, "Version", new Version());
                result.LastUpdated = Helper.ReadDateTime(parent, "LastUpdated");                
                result.Name = Helper.ReadString(parent, "Name");
                result.NameVisible = Helper.ReadBoolean(parent, "NameVisible", true);
                result.Order = Helper.ReadInt32(parent, "Order", 0);
                result.Tag = ReadTag(parent);

                // The shared layout table is read before any section, because models and
                // animations may refer to its entries by Layouts index. Without a
                // LayoutsCollection element the table is empty, and any such index makes the list
                // indexer in ReadLayouts throw ArgumentOutOfRangeException.
                layoutsCollection = ReadList<List<Layout>>(parent, "LayoutsCollection", "Layouts", (p) => ReadLayouts(p));

                // Each section is assigned only when its element exists; otherwise result keeps
                // the value set by Cbtx.CreateEmpty.
                XmlElement hullCollection = Helper.Get(parent, "Hulls");
                if (hullCollection != null)
                {
                    result.Hulls = ReadHulls(hullCollection);
                }

                XmlElement modelCollection = Helper.Get(parent, "Models");
                if (modelCollection != null)
                {
                    result.Models = ReadModels(modelCollection);
                }

                XmlElement cameraCollection = Helper.Get(parent, "Cameras");
                if (cameraCollection != null)
                {
                    result.Cameras = ReadCameras(cameraCollection);
                }

                XmlElement lightCollection = Helper.Get(parent, "Lights"); 
                if (lightCollection != null)
                {
                    result.Lights = ReadLights(lightCollection);
                }

                XmlElement animationCollection = Helper.Get(parent, "Animations");
                if (animationCollection != null)
                {
                    result.Animations = ReadAnimations(animationCollection);
                }

                // Sequences are always assigned, as an empty collection when AnimationSequences is
                // absent.
                result.Sequences = ReadObservableCollection<AnimationSequence>(parent, "AnimationSequences", "AnimationSequence", ReadAnimationSequence);

                XmlElement avatarCollection = Helper.Get(parent, "Avatars");
                if (avatarCollection != null)
                {
                    result.Avatars = ReadAvatars(avatarCollection);
                }

                XmlElement imageCollection = Helper.Get(parent, "Images");
                if (imageCollection != null)
                {
                    result.Images = ReadImages(imageCollection);
                }

                XmlElement embeddedCollection = Helper.Get(parent, "Embeddeds");
                if (embeddedCollection != null)
                {
                    result.Embeddeds = ReadEmbeddeds(embeddedCollection);
                }
            }

            // Material resolution runs on every path, including a document without a Cobitto root,
            // once all sections are in place.
            result.ResolveMaterials();
            return result;
        }

        #region Model

        /// <summary>
        /// Start and count values are stored as read; nothing here checks them against the model's
        /// index or vertex lists. ReceiveShadowEnabled falls back to true.
        /// </summary>
        private Mesh ReadMesh(XmlElement parent)
        {
            Mesh mesh = new Mesh();
            mesh.Name = Helper.ReadString(parent, "Name");
            mesh.IndexStart = Helper.ReadInt32(parent, "IndexStart", 0);
            mesh.IndexCount = Helper.ReadInt32(parent, "IndexCount", 0);
            mesh.VertexStart = Helper.ReadInt32(parent, "VertexStart", 0);
            mesh.VertexCount = Helper.ReadInt32(parent, "VertexCount", 0);
            mesh.Material = ReadMaterial(parent);
            mesh.HullLayers = ReadHullLayers(parent);
            mesh.ReceiveShadowEnabled = Helper.ReadBoolean(parent, "ReceiveShadowEnabled", true);
            return mesh;
        }

        private List<Mesh> ReadMeshes(XmlElement parent)
        {
            List<Mesh> meshes = new List<Mesh>();

            XmlElement element = Helper.Get(parent, "Meshes");
            if (element != null)
            {
                foreach (XmlElement meshElement in element.GetElementsByTagName("Mesh"))
                {
                    meshes.Add(ReadMesh(meshElement));
                }
            }

            return meshes;
        }

        /// <summary>
        /// Copies BinaryCount bytes starting at BinaryStart out of the shared buffer into a new
        /// array. The range test compares start against available minus count instead of adding
        /// start and count, so large values cannot overflow. With a 100-byte buffer, start 90 and
        /// count 20 give 90 &gt; 80 and throw InvalidDataException, while start 80 and count 20
        /// pass.
        /// </summary>
        private byte[] ReadBufferBinary(XmlElement parent)
        {
            long binaryStart = Helper.ReadInt64(parent, "BinaryStart");
            long binaryCount = Helper.ReadInt64(parent, "BinaryCount");
            long available = buffer != null ? buffer.LongLength : 0;
            if (binaryStart < 0 || binaryCount < 0 || binaryStart > available - binaryCount)
            {
                throw new InvalidDataException("BinaryStart/BinaryCount lie outside the data buffer.");
            }
            byte[] vertexData = new byte[binaryCount];
            Array.Copy(buffer, binaryStart, vertexData, 0, binaryCount);
            return vertexData;
        }

        /// <summary>
        /// An Encoding of Base64 selects text decoding of the element itself; any other value,
        /// including none, selects a slice of the shared buffer.
        /// </summary>
        private byte[] ReadBuffer(XmlElement parent)
        {
            string encodingType = Helper.ReadString(parent, "Encoding");
            if (encodingType == "Base64")
            {
                return ReadBase64FromText(parent);
            }
            return ReadBufferBinary(parent);
        }

        /// <summary>
        /// InnerText concatenates all descendant text of the element; Convert.FromBase64String
        /// throws FormatException for malformed input.
        /// </summary>
        private byte[] ReadBase64FromText(XmlElement parent)
        {
            return Convert.FromBase64String(parent.InnerText);
        }

        /// <summary>
        /// Describes one field of a binary record; Helper.Find later selects a layout by its
        /// Semantic.
        /// </summary>
        private Layout ReadLayout(XmlElement parent)
        {
            Layout layout = new Layout();
            layout.Offset = Helper.ReadInt32(parent, "Offset", 0);
            layout.Stride = Helper.ReadInt32(parent, "Stride", 0);
            layout.Format = Helper.Read<Format>(parent, "Format", Format.None);
            layout.Semantic = Helper.ReadString(parent, "Semantic");
            layout.SemanticIndex = Helper.ReadInt32(parent, "SemanticIndex", 0);
            return layout;
        }

        /// <summary>
        /// A non-negative Layouts value returns that list object from layoutsCollection itself, so
        /// all elements using one index share it, and any inline Layout children are ignored.
        /// Otherwise the Layout elements under parent, at any depth, are read into a new list.
        /// </summary>
        private List<Layout> ReadLayouts(XmlElement parent)
        {
            var layoutsIndex = Helper.ReadInt32(parent, "Layouts", -1);
            if (layoutsIndex >= 0)
            {
                return layoutsCollection[layoutsIndex];
            }

            List<Layout> layouts = new List<Layout>();
            foreach (XmlElement current in parent.GetElementsByTagName("Layout"))
            {
                layouts.Add(ReadLayout(current));
            }
            return layouts;
        }

        /// <summary>
        /// Indices are read as comma-separated text unless Encoding is Binary or Base64. The
        /// default label shares the CommaSplit branch, so a missing or unknown Encoding also takes
        /// the text path. Without an Indices element the list is empty.
        /// </summary>
        private List<int> ReadIndices(XmlElement parent)
        {
            XmlElement element = Helper.Get(parent, "Indices");
            if (element != null)
            {
                string encodingType = Helper.ReadString(element, "Encoding");
                switch (encodingType)
                {
                    default:
                    case "CommaSplit":
                        return GetBufferCommaSplit(element);
                    // Binary and Base64 share one branch because ReadBuffer inspects Encoding
                    // again to choose between a buffer slice and Base64 text.
                    case "Binary":
                    case "Base64":
                        return ReadIndicesBuffer(element);
                }
            }

            return new List<int>();
        }

        /// <summary>
        /// Only Int32 and Short index layouts produce indices; any other format leaves the list
        /// empty. Short values are widened to int.
        /// </summary>
        private List<int> ReadIndicesBuffer(XmlElement current)
        {
            List<int> indices = new List<int>();

            List<Layout> layouts = ReadLayouts(current);
            Layout indexLayout = Helper.Find(layouts, "Index");

            int count = Helper.ReadInt32(current, "Count", 0);
            byte[] data = ReadBuffer(current);

            switch (indexLayout.Format)
            {
                case Format.Int32:
                    for (int i = 0; i < count; i++)
                    {
                        indices.Add(Helper.ReadInt32(data, indexLayout, i));
                    }
                    break;

                case Format.Short:
                    for (int i = 0; i < count; i++)
                    {
                        indices.Add(Helper.ReadInt16(data, indexLayout, i));
                    }
                    break;
            }

            return indices;
        }

        /// <summary>
        /// Each morph record holds the target vertex Index and a Position. The list is pre-sized to
        /// Count, and Style falls back to Absolute.
        /// </summary>
        private Morph ReadMorph(XmlElement parent)
        {
            var layouts = ReadLayouts(parent);
            var data = ReadBuffer(parent);
            int count = Helper.ReadInt32(parent, "Count", 0);

            List<MorphVertex> vertices = new List<MorphVertex>(count);
            var index = Helper.Find(layouts, "Index");
            var position = Helper.Find(layouts, "Position");

            for (int i = 0; i < count; i++)
            {
                vertices.Add(new MorphVertex()
                    {
                        Index = Helper.ReadInt32(data, index, i),
                        Position = Helper.ReadVector3(data, position, i),
                    });
            }

            return new Morph()
            {
                Names = new Names()
                {
                    Default = Helper.ReadString(parent, "Name"),
                    Alternative = Helper.ReadString(parent, "Name.Alternative"),
                },
                Style = Helper.Read(parent, "Style", MorphStyle.Absolute),
                Vertices = vertices,
            };
        }

        /// <summary>
        /// Reads every Morph below a Morphs element; without that element the model gets an empty
        /// list.
        /// </summary>
        private List<Morph> ReadMorphs(XmlElement parent)
        {
            XmlElement morphsElement = Helper.Get(parent, "Morphs");
            List<Morph> morphs = new List<Morph>();

            if (morphsElement != null)
            {
                foreach (XmlElement current in morphsElement.GetElementsByTagName("Morph"))
                {
                    morphs.Add(ReadMorph(current));
                }
            }

            return morphs;
        }

        /// <summary>
        /// Each vertex takes its position, normal, texture coordinate, bone indices and bone
        /// weights from the same record index of one buffer, using layouts that may come from the
        /// shared table.
        /// </summary>
        private List<Vertex> ReadVertices(XmlElement parent)
        {
            List<Vertex> vertices = new List<Vertex>();

            XmlElement element = Helper.Get(parent, "Vertices");
            if (element != null)
            {
                var layouts = ReadLayouts(element);
                int count = Helper.ReadInt32(element, "Count", 0);
                var data = ReadBuffer(element);
                var position = Helper.Find(layouts, "Position");
                var normal = Helper.Find(layouts, "Normal");
                var textureCoordinate = Helper.Find(layouts, "TextureCoordinate");
                var boneIndices = Helper.Find(layouts, "BoneIndices");
                var boneWeights = Helper.Find(layouts, "BoneWeights");
                for (int i = 0; i < count; i++)
                {
                    Vertex vertex = new Vertex()
                    {
                        Position = Helper.ReadVector3(data, position, i),
                        Normal = Helper.ReadVector3(data, normal, i),
                        TextureCoordinate = Helper.ReadVector2(data, textureCoordinate, i),
                        BoneIndices = Helper.ReadShort4(data, boneIndices, i),
                        BoneWeights = Helper.ReadVector3(data, boneWeights, i)
                    };
                    vertices.Add(vertex);
                }
            }

            return vertices;
        }

        /// <summary>
        /// Empty entries are dropped, so "1,,2," gives [1, 2]. int.Parse accepts surrounding
        /// whitespace such as "1, 2", but throws FormatException for any other non-numeric entry
        /// and OverflowException beyond the Int32 range.
        /// </summary>
        private List<int> GetBufferCommaSplit(XmlElement parent)
        {
            string[] vals = parent.InnerText.Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries);
            List<int> nums = new List<int>(vals.Length);
            foreach (string val in vals)
            {
                nums.Add(int.Parse(val));
            }

            return nums;
        }

        /// <summary>
        /// Each Model element at any depth under Models starts from Model.CreateEmpty, then
        /// receives its scene fields and geometry, bones and inverse kinematics groups.
        /// </summary>
        private List<Model> ReadModels(XmlElement parent)
        {
            List<Model> models = new List<Model>();
            if (parent != null)
            {
                foreach (var current in parent.GetElementsByTagName("Model"))
                {
                    // GetElementsByTagName yields only elements, so this cast always succeeds.
                    var element = current as XmlElement;
                    var model = Model.CreateEmpty();
                    model.Name = Helper.ReadString(element, "Name");
                    model.Source = Helper.ReadString(element, "Source");
                    model.Visible = Helper.ReadBoolean(element, "Visible", true);
                    model.DrawingStyle = Helper.Read<DrawingStyle>(element, "DrawingStyle", DrawingStyle.Inherit);
                    // The transform is written into the existing Transform object's Value rather
                    // than replacing that object.
                    model.Transform.Value = Helper.ReadDualQuaternion(element, "Transform");
                    model.Meshes = ReadMeshes(element);
                    model.Vertices = ReadVertices(element);
                    model.Morphs = ReadMorphs(element);
                    model.Indices = ReadIndices(element);
                    model.Bones = ReadBones(element);
                    model.InverseKinematicsGroups = ReadInverseKinematicsGroups(element);
                    models.Add(model);
                }
            }

            return models;
        }

        #endregion
    }
}
