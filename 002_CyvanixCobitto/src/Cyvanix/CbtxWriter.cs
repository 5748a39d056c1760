/*
 * Turns a Cbtx document into an XML tree rooted at a Cobitto element and saves it to a caller's
 * stream. Bulk numeric data is packed by BinaryWriter into little-endian records. Write(Stream,
 * Cbtx) is the entry point: it creates the shared side stream when UseBinaryBuffer is set, writes
 * the LayoutsCollection first, then walks tags, images, hulls, models, cameras, lights,
 * animations, sequences, avatars, scenes and embedded items through overloaded Write methods that
 * each append an element and recurse into its children. The packed buffers all end in
 * WriteBuffer(XmlElement, byte[]), which either appends the bytes to the side stream and records
 * BinaryStart and BinaryCount, or puts Base64 text on the element. Record shapes are described by
 * static layout tables whose Key the static constructor resets to each table's position in
 * layoutsCollection, so a Layouts attribute is an index into the LayoutsCollection element, and
 * side-stream offsets follow the order in which buffers are written.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace Cyvanix
{
    namespace Cobitto
    {
        /// <summary>
        /// Writes avatar content as one XML document. Bulk data goes either into a side binary
        /// stream, which Write(Stream, Cbtx) returns, or inline as Base64, chosen by
        /// UseBinaryBuffer. Each buffer element points at a layout that describes its record
        /// shape.
        /// </summary>
        public class CbtxWriter : IDisposable
        {
            /// <summary>
            /// Created only by Write(Stream, Cbtx), and only when UseBinaryBuffer is set. It stays
            /// null otherwise, and WriteBufferBinary must not run before it exists. Dispose
            /// releases it, so the stream returned by Write must be used before this writer is
            /// disposed.
            /// </summary>
            MemoryStream binaryStream = null;

            /// <summary>
            /// Adds an XML declaration for version 1.0 and UTF-8 ahead of the Cobitto root when
            /// set; it is off by default.
            /// </summary>
            public bool UseXmlDeclaration = false;
            /// <summary>
            /// Read once at the start of Write(Stream, Cbtx) to decide whether the side stream is
            /// created, and again by every WriteBuffer(XmlElement, byte[]) call to choose between
            /// Binary and Base64. Both reads must see the same value during one Write call.
            /// </summary>
            public bool UseBinaryBuffer = true;
            /// <summary>
            /// When true, each buffer element gets a Layouts attribute holding an index into the
            /// LayoutsCollection element. When false, the same Layout entries are copied inline
            /// under that buffer. The LayoutsCollection element itself is written either way.
            /// </summary>
            public bool UseLayoutsCollection = true;
            /// <summary>
            /// Private and never set elsewhere in this class, so Write(XmlElement, Model) takes the
            /// packed 16- or 32-bit index path. When true, indices would go out as comma text with
            /// no layout reference attached.
            /// </summary>
            bool UseCommaSplitIndices = false;

            /// <summary>
            /// A mutable reference-type pair, which the static constructor relies on. It sets Key
            /// through the foreach variable, and that changes the shared static instance only
            /// because this is a class, not a struct. Inside CbtxWriter this name hides
            /// System.Collections.Generic.KeyValuePair.
            /// </summary>
            public class KeyValuePair<KEY, VALUE>
            {
                /// <summary>
                /// Internal, so code outside this assembly cannot renumber it. The number given to
                /// each table's constructor below is overwritten by the static constructor.
                /// </summary>
                internal KEY Key;
                public VALUE Value;

                public KeyValuePair(KEY key, VALUE value)
                {
                    Key = key;
                    Value = value;
                }
            };

            /// <summary>
            /// The fixed list of layout tables whose order defines every layout index. It is filled
            /// in the static constructor, after the field initializers below have built each table.
            /// </summary>
            private static readonly KeyValuePair<int, List<Layout>>[] layoutsCollection;

            /// <summary>
            /// One record per moved morph vertex: a 4-byte Index at offset 0 and a Vector3 Position
            /// at offset 4, giving a 16-byte stride. The 8 passed here is replaced by 6, its
            /// position in layoutsCollection.
            /// </summary>
            static readonly KeyValuePair<int, List<Layout>> MorphVertexLayouts = new KeyValuePair<int, List<Layout>>(
                8, new List<Layout>()
            {
                #region Vertex
                new Layout
                {
                    Offset = (0 * 4), Stride = (1 * 4) + (3 * 4),
                    Format = Format.Int32, Semantic = "Index", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = (1 * 4), Stride = (1 * 4) + (3 * 4),
                    Format = Format.Vector3, Semantic = "Position", SemanticIndex = 0,
                },
                #endregion
            });

            /// <summary>
            /// Skinned vertex record of 52 bytes: (3 + 3 + 2) * 4 + 4 * 2 + 3 * 4 = 32 + 8 + 12.
            /// Position sits at 0, Normal at 12, TextureCoordinate at 24, four 16-bit BoneIndices
            /// at 32 and three BoneWeights floats at 40. This is the order WriteBuffer(XmlElement,
            /// List&lt;Vertex&gt;, string) writes them in. The 7 here becomes 8 after renumbering.
            /// </summary>
            public static readonly KeyValuePair<int, List<Layout>> VertexLayouts = new KeyValuePair<int, List<Layout>>(
                7, new List<Layout>()
            {
                #region Vertex
                new Layout
                {
                    Offset = (0 * 4), Stride = (3 + 3 + 2) * 4 + 4 * 2 + 3 * 4,
                    Format = Format.Vector3, Semantic = "Position", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = (3 * 4), Stride = (3 + 3 + 2) * 4 + 4 * 2 + 3 * 4,
                    Format = Format.Vector3, Semantic = "Normal", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = ((3 + 3) * 4), Stride = (3 + 3 + 2) * 4 + 4 * 2 + 3 * 4,
                    Format = Format.Vector2, Semantic = "TextureCoordinate", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = ((3 + 3 + 2) * 4), Stride = (3 + 3 + 2) * 4 + 4 * 2 + 3 * 4,
                    Format = Format.Short4, Semantic = "BoneIndices", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = ((3 + 3 + 2) * 4 + 4 * 2), Stride = (3 + 3 + 2) * 4 + 4 * 2 + 3 * 4,
                    Format = Format.Vector3, Semantic = "BoneWeights", SemanticIndex = 0,
                },
                #endregion
            });

            /// <summary>
            /// Four bytes per index, used when a model has 65535 or more vertices. The 0 here
            /// becomes 4 after renumbering.
            /// </summary>
            public static readonly KeyValuePair<int, List<Layout>> Index32Layouts = new KeyValuePair<int, List<Layout>>(
                0, new List<Layout>()
            {
                #region Index
                new Layout
                {
                    Offset = 0, Stride = 4,
                    Format = Format.Int32, Semantic = "Index", SemanticIndex = 0,
                },
                #endregion
            });

            /// <summary>
            /// Two bytes per index, used for models with fewer than 65535 vertices. Its key ends up
            /// 3.
            /// </summary>
            public static readonly KeyValuePair<int, List<Layout>> Index16Layouts = new KeyValuePair<int, List<Layout>>(
                1, new List<Layout>()
            {
                #region Index
                new Layout
                {
                    Offset = 0, Stride = 2,
                    Format = Format.Short, Semantic = "Index", SemanticIndex = 0,
                },
                #endregion
            });

            #region Layout

            /// <summary>
            /// Bone record of 100 bytes: three dual quaternions of 2 * 4 * 4 = 32 bytes each at
            /// offsets 0, 32 and 64, then a 4-byte ParentIndex at 96. Write(XmlElement,
            /// List&lt;Bone&gt;) writes the fields in this order. Its key stays 2, which is also
            /// its position in layoutsCollection.
            /// </summary>
            static readonly KeyValuePair<int, List<Layout>> BoneLayouts = new KeyValuePair<int, List<Layout>>(
                2,
                new List<Layout>()
            {
                #region Bone
                 new Layout
                {
                    Offset = 0, Stride = (3 * 2 * 4 * 4) + 4,
                    Format = Format.DualQuaternion, Semantic = "Transform", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = (2 * 4 * 4), Stride = (3 * 2 * 4 * 4) + 4,
                    Format = Format.DualQuaternion, Semantic = "InverseBindPose", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = (2 * 2 * 4 * 4), Stride = (3 * 2 * 4 * 4) + 4,
                    Format = Format.DualQuaternion, Semantic = "LocalBindPose", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = (3 * 2 * 4 * 4), Stride = (3 * 2 * 4 * 4) + 4,
                    Format = Format.Int32, Semantic = "ParentIndex", SemanticIndex = 0,
                },
                #endregion
            });

            /// <summary>
            /// Animation key record of 36 bytes: a 4-byte Time, then a 32-byte dual quaternion at
            /// offset 4. Renumbered from 3 to 1.
            /// </summary>
            static readonly KeyValuePair<int, List<Layout>> AnimationKeyLayouts = new KeyValuePair<int, List<Layout>>(
                3,
                new List<Layout>()
            {
                #region AnimationKey
                new Layout
                {
                    Offset = 0, Stride = 4 + 4 * 4 * 2,
                    Format = Format.Single, Semantic = "Time", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = 4, Stride = 4 + 4 * 4 * 2,
                    Format = Format.DualQuaternion, Semantic = "Spatial", SemanticIndex = 0,
                },
                #endregion
            });

            /// <summary>
            /// Curve quad record of 20 bytes: Time at 0, then four 4-byte SByte4 groups at 4, 8, 12
            /// and 16. These hold the X, Y and Z translation curves and the rotation curve, each as
            /// X0, Y0, X1, Y1 in the order WriteAnimationCurveQuads writes them. Its key becomes 0.
            /// </summary>
            static readonly KeyValuePair<int, List<Layout>> AnimationCurveQuadLayouts = new KeyValuePair<int, List<Layout>>(
                4,
                new List<Layout>()
            {
                #region AnimationKey
                new Layout
                {
                    Offset = 0, Stride = 4 + 4 * 4,
                    Format = Format.Single, Semantic = "Time", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = 4, Stride = 4 + 4 * 4,
                    Format = Format.SByte4, Semantic = "XTranslation", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = 8, Stride = 4 + 4 * 4,
                    Format = Format.SByte4, Semantic = "YTranslation", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = 12, Stride = 4 + 4 * 4,
                    Format = Format.SByte4, Semantic = "ZTranslation", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = 16, Stride = 4 + 4 * 4,
                    Format = Format.SByte4, Semantic = "Rotation", SemanticIndex = 0,
                },
                #endregion
            });

            /// <summary>
            /// Morph key record of 8 bytes: Time, then Weight, both 4-byte singles. The key stays
            /// 5.
            /// </summary>
            static readonly KeyValuePair<int, List<Layout>> MorphKeyLayouts = new KeyValuePair<int, List<Layout>>(
                5,
                new List<Layout>()
            {
                #region MorphKey
                new Layout
                {
                    Offset = 0, Stride = (1 * 4) + (1 * 4),
                    Format = Format.Single, Semantic = "Time", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = 4, Stride = (1 * 4) + (1 * 4),
                    Format = Format.Single, Semantic = "Weight", SemanticIndex = 0,
                },
                #endregion
            });

            /// <summary>
            /// Position key record of 16 bytes: Time, then a Vector3 at offset 4. Renumbered from 6
            /// to 7.
            /// </summary>
            static readonly KeyValuePair<int, List<Layout>> PositionAnimationKeyLayouts = new KeyValuePair<int, List<Layout>>(
                6,
                new List<Layout>()
            {
                #region PositionAnimationKey
                new Layout
                {
                    Offset = 0, Stride = 4 + 4 * 3,
                    Format = Format.Single, Semantic = "Time", SemanticIndex = 0,
                },
                new Layout
                {
                    Offset = 4, Stride = 4 + 4 * 3,
                    Format = Format.Vector3, Semantic = "Position", SemanticIndex = 0,
                },
                #endregion
            });
            #endregion

            /// <summary>
            /// Runs after all static field initializers, so every table exists when the array is
            /// built. The array lists the tables in alphabetical order by field name, and the loop
            /// sets each Key to its array position, overriding the constructor numbers:
            /// AnimationCurveQuadLayouts gets 0, BoneLayouts 2 and VertexLayouts 8.
            /// WriteLayoutsCollection emits the same array in the same order, so Layouts="8" refers
            /// to the ninth Layouts element. A new table must be added to this array, or it keeps
            /// its constructor number and may point at another table's definition.
            /// </summary>
            static CbtxWriter()
            {
                layoutsCollection = new KeyValuePair<int, List<Layout>>[] {
                    AnimationCurveQuadLayouts,
                    AnimationKeyLayouts,
                    BoneLayouts,
                    Index16Layouts,
                    Index32Layouts,
                    MorphKeyLayouts,
                    MorphVertexLayouts,
                    PositionAnimationKeyLayouts,
                    VertexLayouts,
                };

                int index = 0;
                foreach (var layout in layoutsCollection)
                {
                    layout.Key = index++;
                }
            }

            /// <summary>
            /// Writes floats as one text value with a comma after every item, the last one
            /// included: [1, 2.5] becomes "1,2.5," and an empty list gives an empty element.
            /// Nothing here touches the side stream, so the result does not depend on
            /// UseBinaryBuffer. The DualQuaternion overload below builds on it.
            /// </summary>
            public static XmlElement WriteBufferCommaSplit(XmlElement parent, List<float> value, string name)
            {
                var xmlBufferElement = parent.OwnerDocument.CreateElement(name);
                Helper.AppendAttribute(xmlBufferElement, "Encoding", "CommaSplit");
                var builder = new StringBuilder();
                foreach (float currentValue in value)
                {
                    // Invariant, so the decimal separator is always a point and never a comma.
                    builder.Append(currentValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    builder.Append(',');
                }
                xmlBufferElement.InnerText = builder.ToString();
                parent.AppendChild(xmlBufferElement);
                return xmlBufferElement;
            }

            /// <summary>
            /// Integer variant with the same trailing-comma format: [3, 0, 7] becomes "3,0,7,".
            /// Write(XmlElement, Model) uses it for indices only when UseCommaSplitIndices is set.
            /// </summary>
            public static XmlElement WriteBufferCommaSplit(XmlElement parent, List<int> value, string name)
            {
                var xmlBufferElement = parent.OwnerDocument.CreateElement(name);
                Helper.AppendAttribute(xmlBufferElement, "Encoding", "CommaSplit");
                var builder = new StringBuilder();
                foreach (int currentValue in value)
                {
                    builder.Append(currentValue);
                    builder.Append(',');
                }
                xmlBufferElement.InnerText = builder.ToString();
                parent.AppendChild(xmlBufferElement);
                return xmlBufferElement;
            }

            /// <summary>
            /// Flattens each dual quaternion into eight floats, Real x, y, z, w then Dual x, y, z,
            /// w, and writes them as comma text. Stride="8" counts floats per item, not bytes, so
            /// two items give sixteen numbers in the text.
            /// </summary>
            public static XmlElement WriteBuffer(XmlElement parent, List<DualQuaternion> value, string name)
            {
                // The capacity is exact: eight floats per item.
                var buffer = new List<float>(value.Count * 8);
                foreach (var current in value)
                {
                    buffer.Add(current.Real.x);
                    buffer.Add(current.Real.y);
                    buffer.Add(current.Real.z);
                    buffer.Add(current.Real.w);
                    buffer.Add(current.Dual.x);
                    buffer.Add(current.Dual.y);
                    buffer.Add(current.Dual.z);
                    buffer.Add(current.Dual.w);
                }
                var xmlElement = WriteBufferCommaSplit(parent, buffer, name);
                Helper.AppendAttribute(xmlElement, "Type", "DualQuaternion");
                Helper.AppendAttribute(xmlElement, "Stride", "8");
                return xmlElement;
            }

            /// <summary>
            /// Replaces the element's content with Base64 text. Setting InnerText removes any child
            /// nodes already under parent, while attributes survive. Callers therefore write the
            /// buffer before appending children such as Layouts or Names, as Write(XmlElement,
            /// List&lt;Bone&gt;) does.
            /// </summary>
            public static void WriteBufferBase64(XmlElement parent, byte[] value)
            {
                parent.InnerText = Convert.ToBase64String(value);
                Helper.AppendAttribute(parent, "Encoding", "Base64");
            }

            /// <summary>
            /// Appends the bytes to the side stream and records where they landed. BinaryStart is
            /// the stream position before the write and BinaryCount the byte length. Buffers are
            /// packed back to back in call order: a first 104-byte buffer gets BinaryStart 0, and
            /// the next one gets BinaryStart 104. The element receives no text content.
            /// </summary>
            public void WriteBufferBinary(XmlElement parent, byte[] value)
            {
                Helper.AppendAttribute(parent, "BinaryStart", binaryStream.Position);
                Helper.AppendAttribute(parent, "BinaryCount", value.LongLength);

                // Requires binaryStream to exist, which holds only after Write(Stream, Cbtx) has
                // created it with UseBinaryBuffer set.
                binaryStream.Write(value, 0, value.Length);

                Helper.AppendAttribute(parent, "Encoding", "Binary");
            }

            /// <summary>
            /// Every byte buffer picks its encoding from UseBinaryBuffer here. Both paths add an
            /// Encoding attribute, Binary or Base64, so the two forms can be told apart when the
            /// element is read back.
            /// </summary>
            public void WriteBuffer(XmlElement parent, byte[] value)
            {
                if (UseBinaryBuffer)
                {
                    WriteBufferBinary(parent, value);
                    return;
                }
                WriteBufferBase64(parent, value);
            }

            /// <summary>
            /// Creates a child element named name, fills it before appending it to parent, and
            /// returns it so callers can add Count and layout attributes.
            /// </summary>
            public XmlElement WriteBuffer(XmlElement parent, byte[] value, string name)
            {
                var xmlBufferElement = parent.OwnerDocument.CreateElement(name);

                WriteBuffer(xmlBufferElement, value);

                parent.AppendChild(xmlBufferElement);
                return xmlBufferElement;
            }

            /// <summary>
            /// Packs each int as four little-endian bytes, which is the byte order BinaryWriter
            /// uses. Count is the number of indices, not bytes: three indices give 12 bytes and
            /// Count="3".
            /// </summary>
            public XmlElement WriteBuffer32(XmlElement parent, List<int> value, string name)
            {
                using (var bufferStream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(bufferStream))
                    {
                        for (int current = 0; current < value.Count; current++)
                        {
                            writer.Write(value[current]);
                        }
                        bufferStream.Flush();

                        // ToArray copies the whole buffer regardless of Position, so every byte
                        // written above reaches the element.
                        var xmlElement = WriteBuffer(parent, bufferStream.ToArray(), name);
                        Helper.AppendAttribute(xmlElement, "Count", value.Count);
                        return xmlElement;
                    }
                }
            }

            /// <summary>
            /// Same as WriteBuffer32 but two bytes per value. In an unchecked context the short
            /// cast keeps the low 16 bits, so 40000 is stored with the bit pattern of unsigned
            /// 40000 (short value -25536). Write(XmlElement, Model) picks this path only when the
            /// model has fewer than 65535 vertices.
            /// </summary>
            public XmlElement WriteBuffer16(XmlElement parent, List<int> value, string name)
            {
                using (var bufferStream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(bufferStream))
                    {
                        for (int current = 0; current < value.Count; current++)
                        {
                            writer.Write((short)(value[current]));
                        }
                        bufferStream.Flush();

                        var xmlElement = WriteBuffer(parent, bufferStream.ToArray(), name);
                        Helper.AppendAttribute(xmlElement, "Count", value.Count);
                        return xmlElement;
                    }
                }
            }

            /// <summary>
            /// Writes one record per morph vertex in the field order of MorphVertexLayouts: Index,
            /// then Position X, Y and Z. The returned element is the one Write(XmlElement, Morph)
            /// turns into a Morph element by adding names, style and the layout reference.
            /// </summary>
            public XmlElement WriteBuffer(XmlElement parent, List<MorphVertex> value, string name)
            {
                using (var bufferStream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(bufferStream))
                    {
                        for (int current = 0; current < value.Count; current++)
                        {
                            writer.Write(value[current].Index);
                            writer.Write(value[current].Position.X);
                            writer.Write(value[current].Position.Y);
                            writer.Write(value[current].Position.Z);
                        }
                    }
                    bufferStream.Flush();

                    // Disposing the BinaryWriter above also closed the MemoryStream, but
                    // MemoryStream.ToArray still returns the contents of a closed stream, so the
                    // array can be taken here.
                    var xmlElement = WriteBuffer(parent, bufferStream.ToArray(), name);
                    Helper.AppendAttribute(xmlElement, "Count", value.Count);
                    return xmlElement;
                }
            }

            /// <summary>
            /// Writes one 52-byte record per vertex in the order of VertexLayouts. Only x, y and z
            /// of BoneWeights go out, matching the Vector3 entry in that layout. Count on the
            /// returned element is the vertex count.
            /// </summary>
            public XmlElement WriteBuffer(XmlElement parent, List<Vertex> value, string name)
            {
                using (var bufferStream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(bufferStream))
                    {
                        for (int current = 0; current < value.Count; current++)
                        {
                            writer.Write(value[current].Position.x);
                            writer.Write(value[current].Position.y);
                            writer.Write(value[current].Position.z);

                            writer.Write(value[current].Normal.x);
                            writer.Write(value[current].Normal.y);
                            writer.Write(value[current].Normal.z);
                            writer.Write(value[current].TextureCoordinate.x);
                            writer.Write(value[current].TextureCoordinate.y);

                            // Bone indices come back as floats from ToVector4. Adding 0.5 before
                            // the cast rounds non-negative values to the nearest whole number: 2.6
                            // becomes 3 and 2.4 becomes 2, and a value such as 2.9999 is not
                            // truncated to 2.
                            var boneIndices = value[current].BoneIndices.ToVector4();
                            writer.Write((short)(boneIndices.x + 0.5f));
                            writer.Write((short)(boneIndices.y + 0.5f));
                            writer.Write((short)(boneIndices.z + 0.5f));
                            writer.Write((short)(boneIndices.w + 0.5f));

                            writer.Write(value[current].BoneWeights.x);
                            writer.Write(value[current].BoneWeights.y);
                            writer.Write(value[current].BoneWeights.z);
                        }
                    }
                    bufferStream.Flush();

                    var xmlElement = WriteBuffer(parent, bufferStream.ToArray(), name);
                    Helper.AppendAttribute(xmlElement, "Count", value.Count);
                    return xmlElement;
                }
            }

            void Write(XmlElement parent, Bone value)
            {
                var element = Helper.AppendChild(parent, "Bone");
                Helper.AppendAttribute(element, "Name", value.Names.Default);
                Helper.AppendAttribute(element, "Name.Alternative", value.Names.Alternative);
                Helper.AppendProperty(element, "Transform", value.Transform);
                Helper.AppendProperty(element, "InverseBindPose", value.InverseBindPose);
            }

            /// <summary>
            /// Links are nested under InverseKinematicsLinks only when the list is not null. An
            /// empty list still produces the empty container element.
            /// </summary>
            void Write(XmlElement parent, InverseKinematicsConstraint value)
            {
                var element = Helper.AppendChild(parent, "InverseKinematicsConstraint");
                Helper.AppendAttribute(element, "AngleChangeLimitPerStep", value.AngleChangeLimitPerStep);
                Helper.AppendAttribute(element, "GoalBone", value.GoalBone);
                Helper.AppendAttribute(element, "TargetBone", value.TargetBone);
                Helper.AppendAttribute(element, "TwistGoalBone", value.TwistGoalBone);
                Helper.AppendAttribute(element, "TwistTargetBone", value.TwistTargetBone);
                if (value.Links != null)
                {
                    var childElement = Helper.AppendChild(element, "InverseKinematicsLinks");
                    foreach (var currentValue in value.Links)
                    {
                        Write(childElement, currentValue);
                    }
                }
            }

            /// <summary>
            /// Constraints follow the same rule as links: a null list adds no container, an empty
            /// list adds an empty one.
            /// </summary>
            void Write(XmlElement parent, InverseKinematicsGroup value)
            {
                var element = Helper.AppendChild(parent, "InverseKinematicsGroup");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "Enabled", value.Enabled);
                Helper.AppendAttribute(element, "Usage", value.Usage.ToString());
                Helper.AppendAttribute(element, "LoopCount", value.LoopCount);
                if (value.Constraints != null)
                {
                    var childElement = Helper.AppendChild(element, "InverseKinematicsConstraints");
                    foreach (var currentValue in value.Constraints)
                    {
                        Write(childElement, currentValue);
                    }
                }
            }

            void Write(XmlElement parent, InverseKinematicsLink value)
            {
                var element = Helper.AppendChild(parent, "InverseKinematicsLink");
                Helper.AppendAttribute(element, "LinkBone", value.LinkBone);
                Helper.AppendAttribute(element, "AngleLimiterEnabled", value.AngleLimiterEnabled);
                Helper.AppendAttribute(element, "MinimumAngles", value.MinimumAngles);
                Helper.AppendAttribute(element, "MaximumAngles", value.MaximumAngles);
            }

            /// <summary>
            /// Each string becomes its own Name element with the text in a Value attribute. The Nth
            /// Name therefore matches the Nth bone in Write(XmlElement, List&lt;Bone&gt;).
            /// </summary>
            void WriteName(XmlElement parent, string value)
            {
                var element = Helper.AppendChild(parent, "Name");
                Helper.AppendAttribute(element, "Value", value);
            }

            /// <summary>
            /// Always appends the container, even for an empty list. A null list throws, because
            /// foreach runs without a check.
            /// </summary>
            void Write(XmlElement parent, List<string> value, string name)
            {
                var element = Helper.AppendChild(parent, name);
                foreach (var current in value)
                {
                    WriteName(element, current);
                }
            }

            /// <summary>
            /// A null list writes nothing at all. An empty list still gives an empty
            /// InverseKinematicsGroups element.
            /// </summary>
            void Write(XmlElement parent, List<InverseKinematicsGroup> value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "InverseKinematicsGroups");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// Writes the bone set as columns: one packed buffer of 100-byte records on the Bones
            /// element itself, then the layout reference, then three parallel Name lists for
            /// default names, alternative names and IK usages, each indexed like the input list.
            /// The buffer must come before the Names children, because the Base64 path sets
            /// InnerText and would remove them. A null list writes nothing; an empty list gives
            /// Count="0" and an empty buffer.
            /// </summary>
            void Write(XmlElement parent, List<Bone> value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "Bones");
                Helper.AppendAttribute(element, "Count", value.Count);

                var boneNames = new List<string>();
                var boneNamesAlternative = new List<string>();
                var boneInverseKinematicsUsages = new List<string>();

                foreach (var current in value)
                {
                    boneNames.Add(current.Names.Default);
                    boneNamesAlternative.Add(current.Names.Alternative);
                    boneInverseKinematicsUsages.Add(current.InverseKinematicsUsage.ToString());
                }

                // The capacity is exactly 100 bytes per bone, the BoneLayouts stride of 32 + 32 +
                // 32 + 4. With 10 bones the stream starts with room for 1000 bytes.
                using (var stream = new MemoryStream(value.Count * (2 * 4 * 4 + 2 * 4 * 4 + 2 * 4 * 4 + 4)))
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        foreach (var current in value)
                        {
                            writer.Write(current.Transform.Value.Real.x);
                            writer.Write(current.Transform.Value.Real.y);
                            writer.Write(current.Transform.Value.Real.z);
                            writer.Write(current.Transform.Value.Real.w);
                            writer.Write(current.Transform.Value.Dual.x);
                            writer.Write(current.Transform.Value.Dual.y);
                            writer.Write(current.Transform.Value.Dual.z);
                            writer.Write(current.Transform.Value.Dual.w);
                            writer.Write(current.InverseBindPose.Value.Real.x);
                            writer.Write(current.InverseBindPose.Value.Real.y);
                            writer.Write(current.InverseBindPose.Value.Real.z);
                            writer.Write(current.InverseBindPose.Value.Real.w);
                            writer.Write(current.InverseBindPose.Value.Dual.x);
                            writer.Write(current.InverseBindPose.Value.Dual.y);
                            writer.Write(current.InverseBindPose.Value.Dual.z);
                            writer.Write(current.InverseBindPose.Value.Dual.w);
                            writer.Write(current.LocalBindPose.Value.Real.x);
                            writer.Write(current.LocalBindPose.Value.Real.y);
                            writer.Write(current.LocalBindPose.Value.Real.z);
                            writer.Write(current.LocalBindPose.Value.Real.w);
                            writer.Write(current.LocalBindPose.Value.Dual.x);
                            writer.Write(current.LocalBindPose.Value.Dual.y);
                            writer.Write(current.LocalBindPose.Value.Dual.z);
                            writer.Write(current.LocalBindPose.Value.Dual.w);
                            // ParentIndex is cast to int so it fills the four bytes at offset 96
                            // that BoneLayouts describes.
                            writer.Write((int)current.ParentIndex);
                        }
                    }
                    stream.Flush();

                    WriteBuffer(element, stream.ToArray());
                }

                Write(element, BoneLayouts);
                Write(element, boneNames, "Names");
                Write(element, boneNamesAlternative, "Names.Alternative");
                Write(element, boneInverseKinematicsUsages, "InverseKinematicsUsages");
            }

            /// <summary>
            /// Colors, power, alpha and texture references go out as attributes of one Material
            /// element. Write(XmlElement, Mesh) calls this without a null check, so each mesh needs
            /// a Material.
            /// </summary>
            void Write(XmlElement parent, Material value)
            {
                var element = Helper.AppendChild(parent, "Material");
                Helper.AppendAttribute(element, "DiffuseColor", value.DiffuseColor);
                Helper.AppendAttribute(element, "AmbientColor", value.AmbientColor);
                Helper.AppendAttribute(element, "EmissiveColor", value.EmissiveColor);
                Helper.AppendAttribute(element, "SpecularColor", value.SpecularColor);
                Helper.AppendAttribute(element, "SpecularPower", value.SpecularPower);
                Helper.AppendAttribute(element, "Alpha", value.Alpha);
                Helper.AppendAttribute(element, "DoubleSided", value.DoubleSided);
                Helper.AppendAttribute(element, "Texture", value.Texture);
                Helper.AppendAttribute(element, "Normal", value.Normal);
            }

            /// <summary>
            /// Level is written as its integer value, while Components goes out as its text form.
            /// The Hull attribute carries the layer's Name.
            /// </summary>
            void Write(XmlElement parent, HullLayer value)
            {
                var element = Helper.AppendChild(parent, "HullLayer");
                Helper.AppendAttribute(element, "Level", (int)value.Level);
                Helper.AppendAttribute(element, "Hull", value.Name);
                Helper.AppendAttribute(element, "Components", value.Components.ToString());
            }

            /// <summary>
            /// No null check here, so each mesh must carry a HullLayers list, even an empty one.
            /// </summary>
            void Write(XmlElement parent, List<HullLayer> value)
            {
                var element = Helper.AppendChild(parent, "HullLayers");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// Writes the start and count values as attributes, then the Material and the
            /// HullLayers as child elements in that order. Neither child is checked for null.
            /// </summary>
            void Write(XmlElement parent, Mesh value)
            {
                var element = Helper.AppendChild(parent, "Mesh");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "IndexStart", value.IndexStart);
                Helper.AppendAttribute(element, "IndexCount", value.IndexCount);
                Helper.AppendAttribute(element, "VertexStart", value.VertexStart);
                Helper.AppendAttribute(element, "VertexCount", value.VertexCount);
                Helper.AppendAttribute(element, "ReceiveShadowEnabled", value.ReceiveShadowEnabled);
                Write(element, value.Material);
                Write(element, value.HullLayers);
            }

            void Write(XmlElement parent, List<Mesh> value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "Meshes");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// Writes one field description. Format is stored as its name text, for example
            /// Vector3, not as a number.
            /// </summary>
            void Write(XmlElement parent, Layout value)
            {
                var element = Helper.AppendChild(parent, "Layout");
                Helper.AppendAttribute(element, "Offset", value.Offset);
                Helper.AppendAttribute(element, "Stride", value.Stride);
                Helper.AppendAttribute(element, "Format", value.Format.ToString());
                Helper.AppendAttribute(element, "Semantic", value.Semantic);
                Helper.AppendAttribute(element, "SemanticIndex", value.SemanticIndex);
            }

            /// <summary>
            /// Chooses between a reference and an inline copy. With UseLayoutsCollection set,
            /// parent gets a Layouts attribute holding the table's Key, which is 8 for
            /// VertexLayouts. Otherwise a Layouts child with one Layout per field is appended. The
            /// inline path adds a child node, so callers run it after any Base64 buffer on the same
            /// element.
            /// </summary>
            void Write(XmlElement parent, KeyValuePair<int, List<Layout>> value)
            {
                if (UseLayoutsCollection)
                {
                    Helper.AppendAttribute(parent, "Layouts", value.Key);
                    return;
                }
                WriteDefinition(parent, value);
            }

            /// <summary>
            /// Used both for the shared LayoutsCollection and for inline copies, so both forms
            /// carry identical Layout elements.
            /// </summary>
            void WriteDefinition(XmlElement parent, KeyValuePair<int, List<Layout>> value)
            {
                var element = Helper.AppendChild(parent, "Layouts");
                foreach (var current in value.Value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// Needs no writer state, so this and the list overload below are static and can be
            /// called without a CbtxWriter instance.
            /// </summary>
            public static void Write(XmlElement parent, AvatarSetting value)
            {
                var element = Helper.AppendChild(parent, "AvatarSetting");
                Helper.AppendAttribute(element, "Method", value.Method);
                Helper.AppendAttribute(element, "Target", value.Target);
                Helper.AppendAttribute(element, "Source", value.Source);
            }

            /// <summary>
            /// Writes the shared scene attributes and DrawingStyle, then the children in a fixed
            /// order: Meshes, Bones, InverseKinematicsGroups, Vertices, Morphs and Indices. In
            /// binary mode the side-stream offsets of these buffers follow the same order.
            /// </summary>
            void Write(XmlElement parent, Model value)
            {
                var element = Helper.AppendChild(parent, "Model");
                WriteAttribute(element, value);
                Helper.AppendAttribute(element, "DrawingStyle", value.DrawingStyle.ToString());
                Write(element, value.Meshes);
                Write(element, value.Bones);
                Write(element, value.InverseKinematicsGroups);

                // Vertices and Morphs are optional. Without vertices there is no Vertices element
                // and no vertex layout reference.
                if (value.Vertices != null)
                {
                    var xmlBufferElement = WriteBuffer(element, value.Vertices, "Vertices");
                    Write(xmlBufferElement, VertexLayouts);
                }
                if (value.Morphs != null)
                {
                    Write(element, value.Morphs);
                }
                if (value.Indices != null)
                {
                    if (UseCommaSplitIndices)
                    {
                        WriteBufferCommaSplit(element, value.Indices, "Indices");
                    }
                    else
                    {
                        // Index width follows the vertex count, not the largest index. 70000
                        // vertices give 32-bit indices with Index32Layouts; 1000 vertices give
                        // 16-bit indices with Index16Layouts. Vertices must be non-null whenever
                        // Indices is, since Count is read here without a check.
                        if (value.Vertices.Count >= 65535)
                        {
                            var xmlBufferElement = WriteBuffer32(element, value.Indices, "Indices");
                            Write(xmlBufferElement, Index32Layouts);
                        }
                        else
                        {
                            var xmlBufferElement = WriteBuffer16(element, value.Indices, "Indices");
                            Write(xmlBufferElement, Index16Layouts);
                        }
                    }
                }
            }

            /// <summary>
            /// A null list writes nothing; otherwise each setting becomes one AvatarSetting element
            /// under Settings.
            /// </summary>
            static public void Write(XmlElement parent, List<AvatarSetting> value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "Settings");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// No null check, so a document must supply a Models list, even an empty one.
            /// </summary>
            void Write(XmlElement parent, List<Model> value)
            {
                var element = Helper.AppendChild(parent, "Models");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// The Morph element is itself the buffer element made by WriteBuffer, so its vertex
            /// data is written first, and the names, style and layout reference are added
            /// afterwards. Each morph has its own buffer, Count and, in binary mode, its own
            /// BinaryStart.
            /// </summary>
            void Write(XmlElement parent, Morph value)
            {
                var element = WriteBuffer(parent, value.Vertices, "Morph");
                Helper.AppendAttribute(element, "Name", value.Names.Default);
                Helper.AppendAttribute(element, "Name.Alternative", value.Names.Alternative);
                Helper.AppendAttribute(element, "Style", value.Style.ToString());
                Write(element, MorphVertexLayouts);
            }

            /// <summary>
            /// Reached only when the model's Morphs list is non-null, so no check is repeated here.
            /// </summary>
            void Write(XmlElement parent, List<Morph> value)
            {
                var element = Helper.AppendChild(parent, "Morphs");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// Shared by Model, Light and Camera for the four attributes every scene element has:
            /// Name, Source, Transform and Visible.
            /// </summary>
            void WriteAttribute(XmlElement current, SceneElement value)
            {
                Helper.AppendAttribute(current, "Name", value.Name);
                Helper.AppendAttribute(current, "Source", value.Source);
                Helper.AppendAttribute(current, "Transform", value.Transform);
                Helper.AppendAttribute(current, "Visible", value.Visible);
            }

            /// <summary>
            /// A light adds only its color and shadow flag to the shared scene attributes.
            /// </summary>
            void Write(XmlElement parent, Light value)
            {
                var element = Helper.AppendChild(parent, "Light");
                WriteAttribute(element, value);

                Helper.AppendAttribute(element, "Color", value.Color);
                Helper.AppendAttribute(element, "ProjectionShadowEnabled", value.ProjectionShadowEnabled);
            }

            void Write(XmlElement parent, List<Light> value)
            {
                var element = Helper.AppendChild(parent, "Lights");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// Writes only the keys that have a CurveQuad, packed back to back. When some keys lack
            /// one, the records do not line up by position with AnimationKeys, and each record
            /// carries its own key's Time. count must equal the number of keys with a quad, which
            /// the caller computes, or Count disagrees with the buffer. The layout reference comes
            /// after the buffer for the same InnerText reason as in Bones.
            /// </summary>
            void WriteAnimationCurveQuads(XmlElement parent, List<AnimationKey> value, int count)
            {
                Helper.AppendAttribute(parent, "Count", count);

                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        foreach (var current in value)
                        {
                            if (current.CurveQuad != null)
                            {
                                // Time first, then X0, Y0, X1, Y1 for each of the four curves, the
                                // order of AnimationCurveQuadLayouts.
                                writer.Write(current.Time);
                                writer.Write(current.CurveQuad.XTranslation.X0);
                                writer.Write(current.CurveQuad.XTranslation.Y0);
                                writer.Write(current.CurveQuad.XTranslation.X1);
                                writer.Write(current.CurveQuad.XTranslation.Y1);
                                writer.Write(current.CurveQuad.YTranslation.X0);
                                writer.Write(current.CurveQuad.YTranslation.Y0);
                                writer.Write(current.CurveQuad.YTranslation.X1);
                                writer.Write(current.CurveQuad.YTranslation.Y1);
                                writer.Write(current.CurveQuad.ZTranslation.X0);
                                writer.Write(current.CurveQuad.ZTranslation.Y0);
                                writer.Write(current.CurveQuad.ZTranslation.X1);
                                writer.Write(current.CurveQuad.ZTranslation.Y1);
                                writer.Write(current.CurveQuad.Rotation.X0);
                                writer.Write(current.CurveQuad.Rotation.Y0);
                                writer.Write(current.CurveQuad.Rotation.X1);
                                writer.Write(current.CurveQuad.Rotation.Y1);
                            }
                        }
                    }
                    stream.Flush();

                    WriteBuffer(parent, stream.ToArray());
                }

                Write(parent, AnimationCurveQuadLayouts);
            }

            /// <summary>
            /// Packs every key as a 36-byte record, Time then the eight dual quaternion components,
            /// and sets Count to the key count. The layout reference follows the buffer.
            /// </summary>
            void Write(XmlElement parent, List<AnimationKey> value)
            {
                Helper.AppendAttribute(parent, "Count", value.Count);

                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        for (int current = 0; current < value.Count; current++)
                        {
                            writer.Write(value[current].Time);
                            writer.Write(value[current].Spatial.Value.Real.x);
                            writer.Write(value[current].Spatial.Value.Real.y);
                            writer.Write(value[current].Spatial.Value.Real.z);
                            writer.Write(value[current].Spatial.Value.Real.w);
                            writer.Write(value[current].Spatial.Value.Dual.x);
                            writer.Write(value[current].Spatial.Value.Dual.y);
                            writer.Write(value[current].Spatial.Value.Dual.z);
                            writer.Write(value[current].Spatial.Value.Dual.w);
                        }
                    }
                    stream.Flush();

                    WriteBuffer(parent, stream.ToArray());
                }

                Write(parent, AnimationKeyLayouts);
            }

            /// <summary>
            /// Per MorphKeyLayouts each key takes 8 bytes, Time then Weight, so 3 keys give a
            /// 24-byte buffer with Count="3".
            /// </summary>
            void Write(XmlElement parent, List<MorphKey> value)
            {
                Helper.AppendAttribute(parent, "Count", value.Count);

                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        for (int current = 0; current < value.Count; current++)
                        {
                            writer.Write(value[current].Time);
                            writer.Write(value[current].Weight);
                        }
                    }
                    stream.Flush();

                    WriteBuffer(parent, stream.ToArray());
                }

                Write(parent, MorphKeyLayouts);
            }

            /// <summary>
            /// Per PositionAnimationKeyLayouts each key takes 16 bytes: Time, then Position x, y
            /// and z.
            /// </summary>
            void Write(XmlElement parent, List<PositionAnimationKey> value)
            {
                Helper.AppendAttribute(parent, "Count", value.Count);

                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        for (int current = 0; current < value.Count; current++)
                        {
                            writer.Write(value[current].Time);
                            writer.Write(value[current].Position.Value.x);
                            writer.Write(value[current].Position.Value.y);
                            writer.Write(value[current].Position.Value.z);
                        }
                    }
                    stream.Flush();

                    WriteBuffer(parent, stream.ToArray());
                }

                Write(parent, PositionAnimationKeyLayouts);
            }

            /// <summary>
            /// Writes every key under AnimationKeys, then counts the keys that have a CurveQuad. An
            /// AnimationCurveQuads element is added only when that count is above zero. Five keys
            /// of which two have quads give Count="5" on AnimationKeys and Count="2" on
            /// AnimationCurveQuads, which holds two records.
            /// </summary>
            void Write(XmlElement parent, AnimationTimeline<AnimationKey> value)
            {
                var element = Helper.AppendChild(parent, "AnimationTimeline");
                Helper.AppendAttribute(element, "Name", value.Name);

                var childElement = Helper.AppendChild(element, "AnimationKeys");
                Write(childElement, value.Items);

                var count = 0;
                foreach (var current in value.Items)
                {
                    if (current.CurveQuad != null)
                    {
                        count++;
                    }
                }
                if (count > 0)
                {
                    var quadElement = Helper.AppendChild(element, "AnimationCurveQuads");
                    WriteAnimationCurveQuads(quadElement, value.Items, count);
                }
            }

            /// <summary>
            /// Morph weight timelines carry no curve data; only their keys are written.
            /// </summary>
            void Write(XmlElement parent, AnimationTimeline<MorphKey> value)
            {
                var element = Helper.AppendChild(parent, "MorphTimeline");
                Helper.AppendAttribute(element, "Name", value.Name);

                var childElement = Helper.AppendChild(element, "MorphKeys");
                Write(childElement, value.Items);
            }

            /// <summary>
            /// Position timelines likewise hold only their keys, packed by the PositionAnimationKey
            /// list writer.
            /// </summary>
            void Write(XmlElement parent, AnimationTimeline<PositionAnimationKey> value)
            {
                var element = Helper.AppendChild(parent, "PositionAnimationTimeline");
                Helper.AppendAttribute(element, "Name", value.Name);

                var childElement = Helper.AppendChild(element, "PositionAnimationKeys");
                Write(childElement, value.Items);
            }

            /// <summary>
            /// Each of the three timeline groups appears only when its list is non-null, in the
            /// order bone, morph, position. An empty list still gives its empty container.
            /// </summary>
            void Write(XmlElement parent, Animation value)
            {
                var element = Helper.AppendChild(parent, "Animation");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "UseInverseKinematics", value.UseInverseKinematics);
                Helper.AppendAttribute(element, "InverseKinematicsUsage", value.InverseKinematicsUsage.ToString());
                Helper.AppendAttribute(element, "Duration", value.Duration);
                Helper.AppendAttribute(element, "RepeatStart", value.RepeatStart);
                Helper.AppendAttribute(element, "RepeatEnd", value.RepeatEnd);
                // Spaces are stripped from MoveContext's text, so a value whose text is "A, B" is
                // stored as "A,B".
                Helper.AppendAttribute(element, "MoveContext", value.MoveContext.ToString().Replace(" ", ""));

                if (value.Items != null)
                {
                    var childElement = Helper.AppendChild(element, "AnimationTimelines");
                    foreach (var current in value.Items)
                    {
                        Write(childElement, current);
                    }
                }
                if (value.MorphItems != null)
                {
                    var childElement = Helper.AppendChild(element, "MorphTimelines");
                    foreach (var current in value.MorphItems)
                    {
                        Write(childElement, current);
                    }
                }
                if (value.PositionItems != null)
                {
                    var childElement = Helper.AppendChild(element, "PositionAnimationTimelines");
                    foreach (var current in value.PositionItems)
                    {
                        Write(childElement, current);
                    }
                }
            }

            /// <summary>
            /// Lets the generic collection writer call any per-item writer. Passing the method
            /// group Write selects the overload whose second parameter matches T.
            /// </summary>
            public delegate void WriteDelegate<T>(XmlElement parent, T value);

            /// <summary>
            /// Appends the named container, then hands each item to writer. Used for animation
            /// sequences and their notes. A null collection throws.
            /// </summary>
            void Write<T>(XmlElement parent, ObservableCollection<T> value, string name, WriteDelegate<T> writer)
            {
                var element = Helper.AppendChild(parent, name);
                foreach (var current in value)
                {
                    writer(element, current);
                }
            }

            /// <summary>
            /// No null check, so the document must supply an Animations list.
            /// </summary>
            void Write(XmlElement parent, List<Animation> value)
            {
                var element = Helper.AppendChild(parent, "Animations");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// Models are handed to DocumentRegistryWriter under a Models child with the item name
            /// Model, and only when the list is non-null. Settings go through the static list
            /// writer.
            /// </summary>
            void Write(XmlElement parent, AvatarAspect value)
            {
                var element = Helper.AppendChild(parent, "AvatarAspect");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "Id", value.Id.ToString());
                Helper.AppendAttribute(element, "Semantic", value.Semantic);
                Helper.AppendAttribute(element, "Gender", value.Gender.ToString());

                if (value.Models != null)
                {
                    var childElement = Helper.AppendChild(element, "Models");
                    DocumentRegistryWriter.Write(childElement, "Model", value.Models);
                }

                if (value.Settings != null)
                {
                    Write(element, value.Settings);
                }
            }

            /// <summary>
            /// A null list writes nothing; an empty list gives an empty Aspects element.
            /// </summary>
            void Write(XmlElement parent, List<AvatarAspect> value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "Aspects");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// LastUpdated goes out as its Ticks count, not as a formatted date. The aspects follow
            /// as children.
            /// </summary>
            void Write(XmlElement parent, Avatar value)
            {
                var element = Helper.AppendChild(parent, "Avatar");
                Helper.AppendAttribute(element, "Id", value.Id.ToString());
                Helper.AppendAttribute(element, "Gender", value.Gender.ToString());
                Helper.AppendAttribute(element, "LastUpdated", value.LastUpdated.Ticks);
                Helper.AppendAttribute(element, "Name", value.Name);
                Write(element, value.Aspects);
            }

            void Write(XmlElement parent, List<Avatar> value)
            {
                if (value == null) return;
                var element = Helper.AppendChild(parent, "Avatars");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            #region 

            void Write(XmlElement parent, Account value)
            {
                if (value == null) return;

                // The password is not written: a document is no place for it.
                var element = Helper.AppendChild(parent, "Account");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "Email", value.Email);
            }

            void Write(XmlElement parent, Profile value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "Profile");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "Title", value.Title);
                Helper.AppendAttribute(element, "AboutMe", value.AboutMe);
                Helper.AppendAttribute(element, "Thumbnail", value.Thumbnail);
                Write(element, value.Account);
            }

            /// <summary>
            /// User, Profile and Account each return without output on null. A user without a
            /// profile therefore still gets a User element with its Avatars.
            /// </summary>
            void Write(XmlElement parent, User value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "User");
                Helper.AppendAttribute(element, "AccountName", value.AccountName);
                Helper.AppendAttribute(element, "Name", value.DisplayName);
                Helper.AppendAttribute(element, "Id", value.Id.ToString());
                Helper.AppendAttribute(element, "Thumbnail", value.Thumbnail);
                Write(element, value.Profile);
                Write(element, value.Avatars);
            }

            /// <summary>
            /// Same as the XmlElement overload below, but appends Users to the document itself
            /// rather than to an element.
            /// </summary>
            public void Write(XmlDocument parent, List<User> value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "Users");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            public void Write(XmlElement parent, List<User> value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "Users");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }
            #endregion

            /// <summary>
            /// A camera adds its target, up vector, lighting, background and drawing settings to
            /// the shared scene attributes.
            /// </summary>
            void Write(XmlElement parent, Camera value)
            {
                var element = Helper.AppendChild(parent, "Camera");
                WriteAttribute(element, value);
                Helper.AppendAttribute(element, "Target", value.Target);
                Helper.AppendAttribute(element, "Up", value.Up);
                Helper.AppendAttribute(element, "AmbientLightColor", value.AmbientLightColor);
                Helper.AppendAttribute(element, "BackgroundColor", value.BackgroundColor);
                Helper.AppendAttribute(element, "BackgroundTexture", value.BackgroundTexture);
                Helper.AppendAttribute(element, "GammaValue", value.GammaValue);
                Helper.AppendAttribute(element, "DrawingStyle", value.DrawingStyle.ToString());
                Helper.AppendAttribute(element, "FresnelEnabled", value.FresnelEnabled);
            }

            /// <summary>
            /// Attributes come first, then the Data bytes go onto the Image element itself through
            /// WriteBuffer. Data must not be null, since both encodings read it directly.
            /// </summary>
            void Write(XmlElement parent, Image value)
            {
                var element = Helper.AppendChild(parent, "Image");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "Width", value.Width);
                Helper.AppendAttribute(element, "Height", value.Height);
                Helper.AppendAttribute(element, "Depth", value.Depth);
                Helper.AppendAttribute(element, "LevelCount", value.LevelCount);
                Helper.AppendAttribute(element, "Format", value.Format.ToString());
                Helper.AppendAttribute(element, "GammaValue", value.GammaValue);
                WriteBuffer(element, value.Data);
            }

            /// <summary>
            /// Container for images whose element name the caller chooses; Write(Stream, Cbtx)
            /// passes "Images".
            /// </summary>
            void Write(XmlElement parent, ObservableCollection<Image> value, string name)
            {
                var element = Helper.AppendChild(parent, name);
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// The bytes go onto the Embedded element itself, like an image's.
            /// </summary>
            void Write(XmlElement parent, Embedded value)
            {
                var element = Helper.AppendChild(parent, "Embedded");
                Helper.AppendAttribute(element, "Name", value.Name);
                WriteBuffer(element, value.Data);
            }

            /// <summary>
            /// A null list writes nothing; otherwise each entry becomes an Embedded element
            /// carrying its own buffer.
            /// </summary>
            void Write(XmlElement parent, List<Embedded> value)
            {
                if (value == null) return;

                var element = Helper.AppendChild(parent, "Embeddeds");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// No null check, so the document must supply a Cameras list.
            /// </summary>
            void Write(XmlElement parent, List<Camera> value)
            {
                var element = Helper.AppendChild(parent, "Cameras");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            void Write(XmlElement parent, Hull value)
            {
                var element = Helper.AppendChild(parent, "Hull");
                Helper.AppendAttribute(element, "Name", value.Name);
            }

            void Write(XmlElement parent, List<Hull> value)
            {
                var element = Helper.AppendChild(parent, "Hulls");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            void Write(XmlElement parent, SceneElement value)
            {
                var element = Helper.AppendChild(parent, "Scene");
            }

            void Write(XmlElement parent, List<SceneElement> value)
            {
                var element = Helper.AppendChild(parent, "Scenes");
                foreach (var current in value)
                {
                    Write(element, current);
                }
            }

            /// <summary>
            /// Releases only the side stream; the XmlDocument is local to Write(Stream, Cbtx) and
            /// needs no disposal. There is nothing to release when binary mode was off or Write was
            /// never called.
            /// </summary>
            public void Dispose()
            {
                if (binaryStream != null)
                {
                    binaryStream.Dispose();
                }
            }

            /// <summary>
            /// Writes the tag as attributes of parent itself, which is the Cobitto root in
            /// Write(Stream, Cbtx), rather than as its own element. Only DistributionChannels
            /// becomes a child.
            /// </summary>
            void Write(XmlElement parent, Tag value)
            {
                Helper.AppendAttribute(parent, "Gender", value.Gender.ToString());
                Helper.AppendAttribute(parent, "Semantics", value.Semantics);
                Helper.AppendAttribute(parent, "Keywords", value.Keywords);
                Helper.AppendAttribute(parent, "SearchKeywords", value.SearchKeywords);
                Helper.AppendAttribute(parent, "Charisma", value.Charisma);
                Helper.AppendAttribute(parent, "CharismaRequiredToGet", value.CharismaRequiredToGet);
                Write(parent, value.DistributionChannels);
            }

            void Write(XmlElement parent, AnimationFade value)
            {
                var element = Helper.AppendChild(parent, "AnimationFade");
                Helper.AppendAttribute(element, "Blend", value.Blend.ToString());
                Helper.AppendAttribute(element, "Duration", value.Duration);
            }

            /// <summary>
            /// Transform is written through its Value. The fade goes in as a nested AnimationFade
            /// element after the attributes.
            /// </summary>
            void Write(XmlElement parent, AnimationNote value)
            {
                var element = Helper.AppendChild(parent, "AnimationNote");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "Duration", value.Duration);
                Helper.AppendAttribute(element, "Start", value.Start);
                Helper.AppendAttribute(element, "MoveContext", value.MoveContext.ToString());
                Helper.AppendAttribute(element, "Transform", value.Transform.Value);
                Helper.AppendAttribute(element, "AngleIndex", value.AngleIndex);
                Helper.AppendAttribute(element, "Offset", value.Offset);
                Write(element, value.Fade);
            }

            /// <summary>
            /// Notes go through the generic collection writer, with Write resolving to the
            /// AnimationNote overload for each item.
            /// </summary>
            void Write(XmlElement parent, AnimationSequence value)
            {
                var element = Helper.AppendChild(parent, "AnimationSequence");
                Helper.AppendAttribute(element, "Name", value.Name);
                Helper.AppendAttribute(element, "Duration", value.Duration);
                Helper.AppendAttribute(element, "RepeatStart", value.RepeatStart);
                Helper.AppendAttribute(element, "RepeatEnd", value.RepeatEnd);
                Write(element, value.Notes, "AnimationNotes", Write);
            }

            /// <summary>
            /// Each channel flag becomes one attribute of a single DistributionChannels child.
            /// </summary>
            void Write(XmlElement parent, DistributionChannels value)
            {
                var element = Helper.AppendChild(parent, "DistributionChannels");
                Helper.AppendAttribute(element, "Composite", value.Composite);
                Helper.AppendAttribute(element, "DevelopersGame", value.DevelopersGame);
                Helper.AppendAttribute(element, "LocalMarketplace", value.LocalMarketplace);
                Helper.AppendAttribute(element, "Marketplace", value.Marketplace);
                Helper.AppendAttribute(element, "OfficialGift", value.OfficialGift);
                Helper.AppendAttribute(element, "Random", value.Random);
                Helper.AppendAttribute(element, "Realistic", value.Realistic);
                Helper.AppendAttribute(element, "Starter", value.Starter);
                Helper.AppendAttribute(element, "UnlockedByCharisma", value.UnlockedByCharisma);
                Helper.AppendAttribute(element, "UnlockedByCheckedIn", value.UnlockedByCheckedIn);
                Helper.AppendAttribute(element, "UnlockedByQuestCompleted", value.UnlockedByQuestCompleted);
            }

            /// <summary>
            /// Writes the XML to the given stream and returns the side binary stream, or null when
            /// UseBinaryBuffer is false. The caller must store the returned bytes together with
            /// the XML, because BinaryStart offsets count from that stream's start.
            /// </summary>
            public MemoryStream Write(Stream stream, Cbtx document)
            {
                // A fresh side stream is created for each call, so the BinaryStart offsets of one
                // saved document start at zero.
                if (UseBinaryBuffer)
                {
                    binaryStream = new MemoryStream();
                }
                else
                {
                    binaryStream = null;
                }

                // The whole tree is built in memory and saved only at the end, so nothing reaches
                // stream if a section throws.
                var xmlDocument = new XmlDocument();
                if (UseXmlDeclaration)
                {
                    xmlDocument
                        .AppendChild(xmlDocument
                        .CreateXmlDeclaration("1.0", "UTF-8", null));
                }

                var root = Helper.AppendChild(xmlDocument, "Cobitto");
                Helper.AppendAttribute(root, "Id", document.Id.ToString());
                Helper.AppendAttribute(root, "Version", document.Version.ToString());
                // LastUpdated goes out as the Ticks count in text.
                Helper.AppendAttribute(root, "LastUpdated", document.LastUpdated.Ticks.ToString());
                Helper.AppendAttribute(root, "Name", document.Name);
                Helper.AppendAttribute(root, "NameVisible", document.NameVisible);
                Helper.AppendAttribute(root, "Order", document.Order);

                // The layout definitions come before any buffer, so a Layouts index always refers
                // to an entry written earlier in the document. This element is written even when
                // UseLayoutsCollection is false.
                WriteLayoutsCollection(root);

                // Section order here is the element order in the file and also the order of
                // buffers in the side stream. Avatars and Embeddeds are skipped when null; the
                // other sections go to overloads with no null check.
                Write(root, document.Tag);
                Write(root, document.Images, "Images");
                Write(root, document.Hulls);
                Write(root, document.Models);
                Write(root, document.Cameras);
                Write(root, document.Lights);
                Write(root, document.Animations);
                Write(root, document.Sequences, "AnimationSequences", Write);
                Write(root, document.Avatars);
                Write(root, document.Scenes);
                Write(root, document.Embeddeds);

                // Save writes only the XML; the side-stream bytes are returned separately. The
                // stream's Position is left at the end of the data, so read it with ToArray or
                // after seeking to 0.
                xmlDocument.Save(stream);
                return binaryStream;
            }

            /// <summary>
            /// Writes every table in layoutsCollection order, one Layouts child per table, so the
            /// Nth child is what Layouts="N" refers to.
            /// </summary>
            void WriteLayoutsCollection(XmlElement parent)
            {
                var element = Helper.AppendChild(parent, "LayoutsCollection");

                foreach (var current in layoutsCollection)
                {
                    WriteDefinition(element, current);
                }
            }
        }
    }
}
