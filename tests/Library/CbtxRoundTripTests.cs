/*
 * Builds one document with many fields set, writes it with the Cbtx zip writer and reads it back,
 * then compares the two by turning each object into a line of text with the Describe helpers. The
 * round trip runs twice: once through a temporary .cbtx file on disk, and once through an
 * in-memory stream with text buffers. Two more tests check that written users can be read by the
 * item-manager client and carry no password, and that float buffers keep a decimal point under a
 * culture that writes commas. F, V, D, J and C format floats, vectors, dual quaternions, value
 * lists and curves for those strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Xml;
using Cyvanix.Cobitto;
using Cyvanix.Cobitto.Net;
using Xunit;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

namespace Tests.Library;

public class CbtxRoundTripTests
{
    /// <summary>
    /// Fills each collection the round-trip test checks: tag, images, hulls, one model, a camera, a
    /// light, an animation, a sequence, an avatar and an embedded file, so a part the writer or
    /// reader skips shows up as a difference.
    /// </summary>
    static Cbtx Document()
    {
        var document = Cbtx.CreateEmpty();
        document.Name = "Sample";
        document.Version = new Version(1, 2, 3, 4);
        document.NameVisible = false;
        document.Order = 5;
        document.Tag = new Tag { Semantics = "aspect", Keywords = "hair,long", SearchKeywords = "hair", Gender = Gender.Female, Charisma = 7, CharismaRequiredToGet = 3 };
        // Marketplace is left unset here, and the test expects it to read back as false.
        document.Tag.DistributionChannels.LocalMarketplace = true;
        document.Tag.DistributionChannels.Starter = true;
        // The data length matches the size: 2 by 1 pixels at 4 bytes for Rgba32 is 8 bytes, and
        // the second image's 1 pixel at 3 bytes for Rgb24 is 3 bytes. The second image leaves
        // Depth and LevelCount unset, so whatever the Image holds for them must also survive.
        document.Images.Add(new Image { Name = "skin", Width = 2, Height = 1, Depth = 1, LevelCount = 1, Format = Format.Rgba32, GammaValue = 1.8f, Data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } });
        document.Images.Add(new Image { Name = "hairNormal", Width = 1, Height = 1, Format = Format.Rgb24, Data = new byte[] { 9, 8, 7 } });
        // The hull name "Torso" is the name the hair mesh's hull layer refers to below.
        document.Hulls.Add(new Hull { Name = "Torso" });

        // Starts from the shared sample model (bones Root, Arm, Hand; meshes Body and Hair01) and
        // then changes values so they are not left as the sample gave them.
        var model = CbtxSamples.Model();
        model.Source = "parts/body";
        model.Visible = false;
        model.DrawingStyle = DrawingStyle.Normal;
        model.Transform = DualQuaternion.CreateFromRotationPosition(CbtxSamples.AboutZ(0.3f), new Vector3(1, 2, 3));
        // Bones[1] is Arm; Bones[2] is Hand.
        model.Bones[1].InverseKinematicsUsage = InverseKinematicsUsage.Tip;
        model.Bones[2].Transform = DualQuaternion.CreateFromRotationPosition(CbtxSamples.AboutZ(-0.2f), new Vector3(0, 1.5f, 0));
        var hair = model.Meshes[1];
        hair.ReceiveShadowEnabled = false;
        // Texture and Normal name the two images above; after reading, the test checks that the
        // material points at those same Image objects.
        hair.Material = new Material
        {
            Alpha = 0.5f, DiffuseColor = new Vector3(0.1f, 0.2f, 0.3f), AmbientColor = new Vector3(0.4f, 0.5f, 0.6f),
            EmissiveColor = new Vector3(0.7f, 0.8f, 0.9f), SpecularColor = new Vector3(0.25f, 0.5f, 0.75f), SpecularPower = 8,
            DoubleSided = false, Texture = "skin", Normal = "hairNormal",
        };
        hair.HullLayers.Add(new HullLayer { Name = "Torso", Level = 2, Components = HullComponents.xzw });
        model.InverseKinematicsGroups.Add(new InverseKinematicsGroup
        {
            Name = "Leg", Enabled = false, Usage = InverseKinematicsUsage.Basic, LoopCount = 7,
            Constraints =
            {
                new InverseKinematicsConstraint
                {
                    // Bone numbers index the sample's bones: 0 Root, 1 Arm, 2 Hand.
                    GoalBone = 0, TargetBone = 2, TwistGoalBone = 1, TwistTargetBone = 2, AngleChangeLimitPerStep = 0.5f,
                    Links = { new InverseKinematicsLink { LinkBone = 1, AngleLimiterEnabled = true, MinimumAngles = new Vector3(-1.5f, 0, -0.25f), MaximumAngles = new Vector3(0.125f, 0, 0.75f) } },
                },
            },
        });
        document.Models.Add(model);

        document.Cameras.Add(new Camera
        {
            Name = "Main", Source = "cam", Visible = false, Transform = DualQuaternion.CreateFromPosition(new Vector3(0, 1, -5)),
            Target = new Vector3(0, 1, 0), Up = new Vector3(0, 0, 1), AmbientLightColor = new Vector3(0.2f, 0.3f, 0.4f),
            BackgroundColor = new Vector4(0.1f, 0.2f, 0.3f, 1), BackgroundTexture = "skin", DrawingStyle = DrawingStyle.WireFrame,
            GammaValue = new Vector4(2.2f, 2.2f, 2.2f, 1), FresnelEnabled = false,
        });
        // Source and Visible are not set on the light, but Describe compares them, so their
        // starting values must survive too.
        document.Lights.Add(new Light { Name = "Sun", Transform = DualQuaternion.CreateFromRotation(CbtxSamples.AboutZ(1)), Color = new Vector4(1, 0.9f, 0.8f, 0.5f), ProjectionShadowEnabled = true });

        var animation = CbtxSamples.Animation();
        animation.UseInverseKinematics = false;
        animation.InverseKinematicsUsage = InverseKinematicsUsage.Tip;
        animation.MoveContext = MoveContext.Move | MoveContext.Step;
        // Items[0] is the Arm timeline and Items[1] its key at time 1. Each SingleCurve takes X0,
        // Y0, X1, Y1 in that order, as the C helper reads them back. Keys without a curve keep a
        // null CurveQuad, which Describe writes as nothing.
        animation.Items[0].Items[1].CurveQuad = new CurveQuad
        {
            XTranslation = new SingleCurve(20, 20, 107, 107), YTranslation = new SingleCurve(127, 0, 0, 127),
            ZTranslation = new SingleCurve(1, 2, 3, 4), Rotation = new SingleCurve(64, 0, 127, 64),
        };
        document.Animations.Add(animation);

        // Both notes use the name "Wave", the name the sample animation gets by default.
        // Fade.Blend is never set but is compared.
        document.Sequences.Add(new AnimationSequence
        {
            Name = "Walk", Duration = 3.5f, RepeatStart = 1, RepeatEnd = 3,
            Notes = new ObservableCollection<AnimationNote>
            {
                new AnimationNote { Name = "Wave", Duration = 2, Start = 0.25f, Offset = 0, AngleIndex = 3, MoveContext = MoveContext.Standby, Transform = DualQuaternion.Identity, Fade = new AnimationFade { Duration = 0.5f } },
                new AnimationNote { Name = "Wave", Duration = 1.5f, Start = 0, Offset = 1.5f, MoveContext = MoveContext.Move, Transform = DualQuaternion.CreateFromPosition(new Vector3(0, 0, 2)), Fade = new AnimationFade { Duration = 0.25f } },
            },
        });

        // Ids come from Guid.NewGuid, so they differ on each run, but each written id must still
        // equal its read id. LastUpdated is compared by Ticks.
        document.Avatars.Add(new Avatar
        {
            Name = "Me", Id = Guid.NewGuid(), Gender = Gender.Male, LastUpdated = new DateTime(2013, 5, 6, 7, 8, 9),
            Aspects = new List<AvatarAspect>
            {
                new AvatarAspect
                {
                    Name = "Hair", Id = Guid.NewGuid(), Semantic = "hair", Gender = Gender.Male,
                    Models = new List<DocumentLink> { new DocumentLink { Id = Guid.NewGuid(), Name = "LongHair", Keywords = "hair", Gender = Gender.Both, Version = new Version(1, 0), Order = 2 } },
                    Settings = new List<AvatarSetting> { new AvatarSetting { Method = "SetMaterialDiffuseColor", Target = "Hair0", Source = "1,0.5,0" } },
                },
            },
        });
        // The bytes include 0 and 255, the two ends of the byte range.
        document.Embeddeds.Add(new Embedded { Name = "notes.txt", Data = new byte[] { 42, 0, 255 } });
        return document;
    }

    /// <summary>
    /// Runs the same checks once through a saved file and once through text buffers in memory.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void EveryValueComesBack(bool binaryBuffer)
    {
        var written = Document();
        Cbtx read;
        if (binaryBuffer)
        {
            // Save writes the buffers to index.bin and the layouts once, in LayoutsCollection.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cbtx");
            try
            {
                CbtxZip.Save(path, written);
                // The "root/" argument comes back as read.Source, which is asserted below.
                read = CbtxZip.Load(path, "root/");
            }
            finally
            {
                File.Delete(path);
            }
        }
        else
        {
            // Base64 text buffers, with the layouts written out beside each buffer.
            using (var stream = new MemoryStream())
            {
                CbtxZip.WriteCbtx(stream, "index.xml", written, false, true, false, false);
                // The writer leaves the stream at its end, so it must be rewound before the reader
                // starts, or the reader would see no data.
                stream.Position = 0;
                read = CbtxZip.ReadCbtx(stream, "index.xml", "index.bin", "root/", false);
            }
        }

        Assert.Equal(written.Id, read.Id);
        Assert.Equal("root/", read.Source);
        // Comparing object arrays makes a failure show which position differs. LastUpdated is
        // never set, so it compares whatever CreateEmpty gave.
        Assert.Equal(new object[] { written.Name, written.Version, written.NameVisible, written.Order, written.LastUpdated },
                     new object[] { read.Name, read.Version, read.NameVisible, read.Order, read.LastUpdated });
        // Expected values are written out literally rather than taken from written, with
        // Marketplace expected to be false.
        Assert.Equal(new object[] { "aspect", "hair,long", "hair", Gender.Female, 7, 3, true, true, false },
                     new object[] { read.Tag.Semantics, read.Tag.Keywords, read.Tag.SearchKeywords, read.Tag.Gender, read.Tag.Charisma, read.Tag.CharismaRequiredToGet,
                                    read.Tag.DistributionChannels.LocalMarketplace, read.Tag.DistributionChannels.Starter, read.Tag.DistributionChannels.Marketplace });

        Assert.Equal(written.Images.Select(Describe), read.Images.Select(Describe));
        Assert.Equal(new[] { "Torso" }, read.Hulls.Select(h => h.Name));
        // Embedded files are compared as "name:base64" so that both name and bytes must match.
        Assert.Equal(written.Embeddeds.Select(e => e.Name + ":" + Convert.ToBase64String(e.Data)), read.Embeddeds.Select(e => e.Name + ":" + Convert.ToBase64String(e.Data)));

        var model = written.Models[0];
        // Assert.Single fails unless exactly one model was read, and returns it.
        var readModel = Assert.Single(read.Models);
        Assert.Equal(Describe(model), Describe(readModel));
        Assert.Equal(model.Vertices.Select(Describe), readModel.Vertices.Select(Describe));
        Assert.Equal(model.Indices, readModel.Indices);
        Assert.Equal(model.Bones.Select(Describe), readModel.Bones.Select(Describe));
        Assert.Equal(model.Meshes.Select(Describe), readModel.Meshes.Select(Describe));
        // Assert.Same requires the reader to link the material to the image objects by name:
        // Normal "hairNormal" is Images[1] and Texture "skin" is Images[0].
        Assert.Same(read.Images[1], readModel.Meshes[1].Material.NormalImage);
        Assert.Same(read.Images[0], readModel.Meshes[1].Material.TextureImage);
        Assert.Equal(model.Morphs.Select(Describe), readModel.Morphs.Select(Describe));
        Assert.Equal(model.InverseKinematicsGroups.Select(Describe), readModel.InverseKinematicsGroups.Select(Describe));

        Assert.Equal(written.Cameras.Select(Describe), read.Cameras.Select(Describe));
        Assert.Equal(written.Lights.Select(Describe), read.Lights.Select(Describe));
        Assert.Equal(written.Animations.Select(Describe), read.Animations.Select(Describe));
        Assert.Equal(written.Sequences.Select(Describe), read.Sequences.Select(Describe));
        Assert.Equal(written.Avatars.Select(Describe), read.Avatars.Select(Describe));
    }

    [Fact]
    public void UsersAreWrittenAsTheClientReadsThemWithoutTheirPasswords()
    {
        // Ann has a full profile and account with a password; Bob has no profile, which Describe
        // writes as "-".
        var users = new List<User>
        {
            new User { AccountName = "ann", DisplayName = "Ann", Id = Guid.NewGuid(), Thumbnail = "ann.png",
                       Profile = new Profile { Name = "Ann A", Title = "Cook", AboutMe = "Soup", Thumbnail = "p.png", Account = new Account { Name = "ann", Email = "ann@example.com", Password = "secret12" } } },
            new User { AccountName = "bob", DisplayName = "Bob", Id = Guid.NewGuid(), Thumbnail = "bob.png" },
        };
        var document = new XmlDocument();

        new CbtxWriter().Write(document, users);

        // Describe(User) compares the account's email but not its password. The read users must
        // match the written ones in order.
        Assert.Equal(users.Select(Describe), ItemManagerClient.ReadUsers(document.DocumentElement, 2).Select(Describe));
        // The password must not appear anywhere in the written XML text.
        Assert.DoesNotContain("secret12", document.OuterXml);
    }

    [Fact]
    public void FloatBuffersUseAPointInACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so a number formatted with the current culture would
        // give "1,5" instead of "1.5".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var document = new XmlDocument();
            var root = document.AppendChild(document.CreateElement("Root"));
            // Expected "1.5,2,": each value is followed by a comma, the last one included.
            Assert.Equal("1.5,2,", CbtxWriter.WriteBufferCommaSplit((XmlElement)root, new List<float> { 1.5f, 2f }, "Values").InnerText);
        }
        finally
        {
            // The culture is restored in finally so a failed assertion does not leave de-DE in
            // place for later code on this thread.
            CultureInfo.CurrentCulture = culture;
        }
    }

    // Each Describe lists every stored value of an object as text, so two objects compare in one
    // assertion and a failure shows what differs. "R" keeps every bit of a float.
    static string F(float value) { return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
    /// <summary>
    /// Vectors are written as "(x,y,z)" or "(x,y,z,w)", with each part formatted by F.
    /// </summary>
    static string V(Vector3 v) { return "(" + F(v.x) + "," + F(v.y) + "," + F(v.z) + ")"; }
    static string V(Vector4 v) { return "(" + F(v.x) + "," + F(v.y) + "," + F(v.z) + "," + F(v.w) + ")"; }
    /// <summary>
    /// The Real part's four values come first and the Dual part's after "|", so a swap of the parts
    /// or a change in either shows.
    /// </summary>
    static string D(DualQuaternion d) { return "[" + F(d.Real.x) + "," + F(d.Real.y) + "," + F(d.Real.z) + "," + F(d.Real.w) + "|" + F(d.Dual.x) + "," + F(d.Dual.y) + "," + F(d.Dual.z) + "," + F(d.Dual.w) + "]"; }
    /// <summary>
    /// Joins with spaces and writes null as "null", so a missing value differs from an empty
    /// string.
    /// </summary>
    static string J(params object[] values) { return string.Join(" ", values.Select(v => v == null ? "null" : v.ToString())); }
    /// <summary>
    /// A missing curve is written as "-".
    /// </summary>
    static string C(SingleCurve c) { return c == null ? "-" : J(c.X0, c.Y0, c.X1, c.Y1); }

    static string Describe(User u)
    {
        var p = u.Profile;
        // A missing profile or missing account is written as "-". Only the account's email is
        // included, never its password.
        return J(u.AccountName, u.DisplayName, u.Id, u.Thumbnail, p == null ? "-" : J(p.Name, p.Title, p.AboutMe, p.Thumbnail, p.Account == null ? "-" : p.Account.Email));
    }
    static string Describe(Image i) { return J(i.Name, i.Width, i.Height, i.Depth, i.LevelCount, i.Format, F(i.GammaValue), Convert.ToBase64String(i.Data)); }
    static string Describe(Model m) { return J(m.Name, m.Source, m.Visible, m.DrawingStyle, D(m.Transform)); }
    /// <summary>
    /// BoneIndices is turned into a Vector4 so it can use the same V formatting.
    /// </summary>
    static string Describe(Vertex v) { return J(V(v.Position), V(v.Normal), F(v.TextureCoordinate.x), F(v.TextureCoordinate.y), V(v.BoneIndices.ToVector4()), V(v.BoneWeights)); }
    static string Describe(Bone b) { return J(b.Names.Default, b.Names.Alternative, b.ParentIndex, D(b.Transform), D(b.InverseBindPose), D(b.LocalBindPose), b.InverseKinematicsUsage); }
    static string Describe(Mesh m)
    {
        var t = m.Material;
        // Reads Material fields without a null check, so every mesh described needs a material.
        // Hull layers are joined with ";".
        return J(m.Name, m.IndexStart, m.IndexCount, m.VertexStart, m.VertexCount, m.ReceiveShadowEnabled,
                 F(t.Alpha), V(t.DiffuseColor), V(t.AmbientColor), V(t.EmissiveColor), V(t.SpecularColor), F(t.SpecularPower), t.DoubleSided, t.Texture, t.Normal,
                 string.Join(";", m.HullLayers.Select(l => J(l.Name, l.Level, l.Components))));
    }
    /// <summary>
    /// Each morph vertex is written as its index followed by its position, for example
    /// "1(0.25,0.5,0.5)".
    /// </summary>
    static string Describe(Morph m) { return J(m.Names.Default, m.Names.Alternative, m.Style, string.Join(";", m.Vertices.Select(v => v.Index + V(v.Position)))); }
    static string Describe(InverseKinematicsGroup g)
    {
        // Constraints are separated by ";" and each constraint's links by ",", so each nesting
        // level keeps its own separator.
        return J(g.Name, g.Enabled, g.Usage, g.LoopCount, string.Join(";", g.Constraints.Select(c =>
            J(c.GoalBone, c.TargetBone, c.TwistGoalBone, c.TwistTargetBone, F(c.AngleChangeLimitPerStep),
              string.Join(",", c.Links.Select(l => J(l.LinkBone, l.AngleLimiterEnabled, V(l.MinimumAngles), V(l.MaximumAngles))))))));
    }
    static string Describe(Camera c) { return J(c.Name, c.Source, c.Visible, D(c.Transform), V(c.Target), V(c.Up), V(c.AmbientLightColor), V(c.BackgroundColor), c.BackgroundTexture, c.DrawingStyle, V(c.GammaValue), c.FresnelEnabled); }
    static string Describe(Light l) { return J(l.Name, l.Source, l.Visible, D(l.Transform), V(l.Color), l.ProjectionShadowEnabled); }
    static string Describe(Animation a)
    {
        // Lists bone timelines, then morph timelines, then position timelines. Each is written as
        // "Name:" followed by its keys, and a bone key adds its curves only when it has some.
        return J(a.Name, a.UseInverseKinematics, a.InverseKinematicsUsage, F(a.Duration), F(a.RepeatStart), F(a.RepeatEnd), a.MoveContext,
                 string.Join(";", a.Items.Select(t => t.Name + ":" + string.Join(",", t.Items.Select(k => F(k.Time) + D(k.Spatial) +
                     (k.CurveQuad == null ? "" : J(C(k.CurveQuad.XTranslation), C(k.CurveQuad.YTranslation), C(k.CurveQuad.ZTranslation), C(k.CurveQuad.Rotation))))))),
                 string.Join(";", a.MorphItems.Select(t => t.Name + ":" + string.Join(",", t.Items.Select(k => F(k.Time) + "=" + F(k.Weight))))),
                 string.Join(";", a.PositionItems.Select(t => t.Name + ":" + string.Join(",", t.Items.Select(k => F(k.Time) + V(k.Position))))));
    }
    static string Describe(AnimationSequence s)
    {
        // Each note includes its fade's duration and blend, so every note needs a non-null Fade.
        return J(s.Name, F(s.Duration), F(s.RepeatStart), F(s.RepeatEnd), string.Join(";", s.Notes.Select(n =>
            J(n.Name, F(n.Duration), F(n.Start), F(n.Offset), n.AngleIndex, n.MoveContext, D(n.Transform), F(n.Fade.Duration), n.Fade.Blend))));
    }
    static string Describe(Avatar a)
    {
        // Each aspect lists its model links with "," and then its settings with ",", and aspects
        // are separated by ";".
        return J(a.Name, a.Id, a.Gender, a.LastUpdated.Ticks, string.Join(";", a.Aspects.Select(x =>
            J(x.Name, x.Id, x.Semantic, x.Gender,
              string.Join(",", x.Models.Select(l => J(l.Id, l.Name, l.Keywords, l.Gender, l.Version, l.Order))),
              string.Join(",", x.Settings.Select(s => J(s.Method, s.Target, s.Source)))))));
    }
}
