using System.Collections.Generic;
using System.Linq;
using Cyvanix.Cobitto;
using Xunit;
using Vector3 = UnityEngine.Vector3;

namespace Tests.Library;

public class ModelAssemblyTests
{
    static Cbtx Part(Model model)
    {
        var document = Cbtx.CreateEmpty();
        document.Models.Add(model);
        return document;
    }

    /// <summary>
    /// A hair part on the same skeleton: three vertices, one mesh on the "Head" hull and its own
    /// entry of the shared "Base" morph.
    /// </summary>
    static Model Hair()
    {
        var model = CbtxSamples.Model();
        model.Vertices.RemoveRange(3, 3);
        model.Indices.RemoveRange(3, 3);
        model.Meshes.Clear();
        model.Meshes.Add(new Mesh { Name = "Hair01", IndexStart = 0, IndexCount = 3, VertexStart = 0, VertexCount = 3, HullLayers = { new HullLayer { Name = "Head", Level = 1, Components = HullComponents.xyzw } } });
        model.Morphs.RemoveAt(1);
        model.Morphs[0].Vertices = new List<MorphVertex> { new MorphVertex { Index = 2, Position = new Vector3(9, 9, 9) } };
        return model;
    }

    [Fact]
    public void JoinAppendsPartsAndMergesTheBaseMorph()
    {
        var document = Cbtx.CreateEmpty();
        var body = Part(CbtxSamples.Model());
        var hair = Part(Hair());

        // As the avatar builder does: the first part is copied, later ones joined to it.
        var model = Model.CreateEmpty();
        document.Models.Add(model);
        model.Copy(document, body.Models[0]);
        model.Join(document, hair.Models[0]);

        Assert.Equal(9, model.Vertices.Count);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, model.Indices);
        Assert.Equal(new[] { "Body 0 3 0 3", "Hair01 3 3 3 3", "Hair01 6 3 6 3" },
                     model.Meshes.Select(m => string.Join(" ", m.Name, m.IndexStart, m.IndexCount, m.VertexStart, m.VertexCount)));
        // The parts share one skeleton, so the bones stay those of the first part.
        Assert.Equal(new[] { "Root", "Arm", "Hand" }, model.Bones.Select(b => b.Names.Default));
        // "Base" is merged by name: the hair's entry points at its vertex in the joined buffer.
        Assert.Equal(new[] { "Base", "Smile" }, model.Morphs.Select(m => m.Names.Default));
        Assert.Equal(new[] { 0, 1, 8 }, model.Morphs[0].Vertices.Select(v => v.Index));
        // The hair's hull layer now refers to a "Head" hull of the target document.
        var layer = model.Meshes[2].HullLayers.Single();
        Assert.Same(document.Hulls.Single(h => h.Name == "Head"), layer.Hull);
        Assert.Equal("Head", layer.Name);

        // Joining documents appends their models as they are.
        document.IsValid = true;
        document.Join(hair);
        Assert.False(document.IsValid);
        Assert.Same(hair.Models[0], document.Models[1]);
    }

    static Mesh Clothing(string name, HullComponents components, byte level, bool visible = true)
    {
        return new Mesh { Name = name, Visible = visible, HullLayers = { new HullLayer { Name = "Torso", Level = level, Components = components } } };
    }

    [Fact]
    public void AHigherHullLayerHidesTheMeshItCovers()
    {
        var document = Cbtx.CreateEmpty();
        var model = Model.CreateEmpty();
        document.Models.Add(model);
        model.Meshes.Add(Clothing("Body", HullComponents.xyzw, 0));
        model.Meshes.Add(Clothing("Shirt", HullComponents.xyzw, 1));
        model.Meshes.Add(new Mesh { Name = "Eyes" });

        document.ValidateHullVisibles();
        Assert.Equal(new[] { false, true, true }, model.Meshes.Select(m => m.VisibleHull));

        model.Meshes.RemoveAt(1);
        document.ValidateHullVisibles();
        Assert.Equal(new[] { true, true }, model.Meshes.Select(m => m.VisibleHull));
    }

    [Theory]
    [InlineData(HullComponents.xy, 1, true, true)]     // covers only part of the body
    [InlineData(HullComponents.xyzw, 0, true, true)]   // same level does not cover
    [InlineData(HullComponents.xyzw, 1, false, true)]  // a hidden mesh covers nothing
    [InlineData(HullComponents.xyzw, 2, true, false)]
    public void HullCoverRules(HullComponents shirtComponents, byte shirtLevel, bool shirtVisible, bool bodyShown)
    {
        var model = Model.CreateEmpty();
        model.Meshes.Add(Clothing("Body", HullComponents.xyzw, 0));
        model.Meshes.Add(Clothing("Shirt", shirtComponents, shirtLevel, shirtVisible));

        model.ValidateHullVisibles();

        Assert.Equal(bodyShown, model.Meshes[0].VisibleHull);
    }

    [Fact]
    public void AvatarSettingsChangeTheMeshesAndMorphsTheirTargetStartsWith()
    {
        var document = Part(CbtxSamples.Model());
        var model = document.Models[0];
        model.Meshes.Add(new Mesh { Name = "Hair02" });
        model.Meshes.Add(new Mesh { Name = "Eye01" });
        model.Morphs.Add(new Morph { Names = new Names { Default = "SmileWide" }, Vertices = new List<MorphVertex>() });
        model.ValidateMeshes(new RenderingContext());
        var source = Cbtx.CreateEmpty();
        source.Images.Add(new Image { Name = "eye_blue" });

        new AvatarSetting { Method = "SetMaterialDiffuseColor", Target = "Hair0", Source = "1,0.5,0.25" }.Apply(document, source);
        new AvatarSetting { Method = "SetMaterialTexture", Target = "Eye", Source = "eye_blue" }.Apply(document, source);
        new AvatarSetting { Method = "SetMorphAmount", Target = "Smile", Source = "0.75" }.Apply(document, source);

        var meshes = model.Meshes.ToDictionary(m => m.Name);
        CbtxSamples.Near(new Vector3(1, 0.5f, 0.25f), meshes["Hair01"].Material.DiffuseColor);
        CbtxSamples.Near(new Vector3(1, 0.5f, 0.25f), meshes["Hair02"].Material.DiffuseColor);
        CbtxSamples.Near(Vector3Helper.One, meshes["Body"].Material.DiffuseColor);
        Assert.Equal("eye_blue", meshes["Eye01"].Material.Texture);
        Assert.Same(source.Images[0], meshes["Eye01"].Material.TextureImage);
        // Changed materials are marked for the renderer; the others stay valid.
        Assert.Equal(new[] { true, false, false, false }, new[] { "Body", "Hair01", "Hair02", "Eye01" }.Select(n => meshes[n].Material.IsValid));
        Assert.Equal(new[] { 0f, 0.75f, 0.75f }, model.Morphs.Select(m => m.Weight));
    }
}
