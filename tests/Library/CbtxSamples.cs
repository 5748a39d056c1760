/*
 * Builds the shared fixtures for the library tests: bones placed by translation alone, skinned
 * vertices, a three-bone model with two meshes and two morphs, and a short animation, plus helpers
 * that compare vectors and rotations within a tolerance. Model runs ValidateBones and
 * ValidateMorph only after every bone and morph is added. Animation builds its bone keys with Key,
 * which pairs a time with a rotation about z and a position.
 */
using System;
using System.Collections.Generic;
using Cyvanix.Cobitto;
using Xunit;
using Quaternion = UnityEngine.Quaternion;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Tests.Library;

/// <summary>
/// Small models and animations the library tests share.
/// </summary>
static class CbtxSamples
{
    /// <summary>
    /// Transform and LocalBindPose both come from the local offset, and InverseBindPose from ~ of
    /// the world position. The caller must therefore pass a world position that agrees with the
    /// parent chain: Hand, at local (0,1,0) under Arm at (0,1,0), is at world (0,2,0). The
    /// alternative name is the default name plus ".en".
    /// </summary>
    public static Bone Bone(string name, short parent, Vector3 local, Vector3 world)
    {
        return new Bone
        {
            Names = new Names { Default = name, Alternative = name + ".en" },
            ParentIndex = parent,
            Transform = DualQuaternion.CreateFromPosition(local),
            LocalBindPose = DualQuaternion.CreateFromPosition(local),
            InverseBindPose = ~DualQuaternion.CreateFromPosition(world),
        };
    }

    /// <summary>
    /// z is always 0.5 and the texture coordinate repeats x and y. The given bone fills the first
    /// index slot and bone 0 the others, and the weights are 0.75 and 0.25. For example,
    /// Vertex(0.5, 1, 2) is at (0.5,1,0.5) with UV (0.5,1) on bones 2 and 0.
    /// </summary>
    public static Vertex Vertex(float x, float y, short bone)
    {
        return new Vertex
        {
            Position = new Vector3(x, y, 0.5f),
            Normal = new Vector3(0, 0, 1),
            TextureCoordinate = new Vector2(x, y),
            BoneIndices = new Short4(bone, 0, 0, 0),
            BoneWeights = new Vector3(0.75f, 0.25f, 0),
        };
    }

    /// <summary>
    /// Bones Root (origin), Arm (y = 1) and Hand (y = 2) in a chain; meshes "Body" and "Hair01" of
    /// one triangle each; morphs "Base" (absolute positions of vertices 0 and 1) and "Smile"
    /// (moves the base's first entry by +1 in z).
    /// </summary>
    public static Model Model()
    {
        var model = Cyvanix.Cobitto.Model.CreateEmpty();
        model.Name = "Body";
        model.Bones.Add(Bone("Root", -1, new Vector3(0, 0, 0), new Vector3(0, 0, 0)));
        model.Bones.Add(Bone("Arm", 0, new Vector3(0, 1, 0), new Vector3(0, 1, 0)));
        model.Bones.Add(Bone("Hand", 1, new Vector3(0, 1, 0), new Vector3(0, 2, 0)));
        // Six vertices on a line, with the bone index cycling 0, 1, 2. For example, i = 3 gives
        // position (0.75,1.5,0.5) on bone 0.
        for (var i = 0; i < 6; i++)
        {
            model.Vertices.Add(Vertex(i * 0.25f, i * 0.5f, (short)(i % 3)));
        }
        // Indices run in order, so the first three belong to Body and the last three to Hair01,
        // matching the IndexStart and IndexCount of each mesh.
        model.Indices.AddRange(new[] { 0, 1, 2, 3, 4, 5 });
        // Only Body gets a material, with Texture "skin"; Hair01 has none unless a caller sets it.
        model.Meshes.Add(new Mesh { Name = "Body", IndexStart = 0, IndexCount = 3, VertexStart = 0, VertexCount = 3, Material = new Material { Texture = "skin" } });
        model.Meshes.Add(new Mesh { Name = "Hair01", IndexStart = 3, IndexCount = 3, VertexStart = 3, VertexCount = 3 });
        model.Morphs.Add(new Morph
        {
            Names = new Names { Default = "Base", Alternative = "base" },
            Style = MorphStyle.Absolute,
            Vertices = new List<MorphVertex>
            {
                new MorphVertex { Index = 0, Position = new Vector3(0, 0, 0.5f) },
                new MorphVertex { Index = 1, Position = new Vector3(0.25f, 0.5f, 0.5f) },
            },
        });
        model.Morphs.Add(new Morph
        {
            Names = new Names { Default = "Smile", Alternative = "smile" },
            Vertices = new List<MorphVertex> { new MorphVertex { Index = 0, Position = new Vector3(0, 0, 1) } },
        });
        // Both validations run after all bones and morphs are in place.
        model.ValidateBones();
        model.ValidateMorph();
        return model;
    }

    public static Quaternion AboutZ(float radians)
    {
        return QuaternionHelper.CreateFromAxisAngle(new Vector3(0, 0, 1), radians);
    }

    public static AnimationKey Key(float time, float radiansAboutZ, Vector3 position, CurveQuad curve = null)
    {
        return new AnimationKey
        {
            Time = time,
            Spatial = DualQuaternion.CreateFromRotationPosition(AboutZ(radiansAboutZ), position),
            CurveQuad = curve,
        };
    }

    /// <summary>
    /// Over one second, Arm turns from 0 to 90 degrees about z and Hand slides from y = 1 to
    /// y = 2; "Smile" goes from 0 to 1; the point "Ball" moves along x.
    /// </summary>
    public static Animation Animation(string name = "Wave", float armEnd = (float)Math.PI / 2)
    {
        // RepeatStart and RepeatEnd mark the middle half of the one-second animation.
        var animation = new Animation { Name = name, Duration = 1, RepeatStart = 0.25f, RepeatEnd = 0.75f };
        animation.Items.Add(new AnimationTimeline<AnimationKey>
        {
            Name = "Arm",
            Items = { Key(0, 0, new Vector3(0, 1, 0)), Key(1, armEnd, new Vector3(0, 1, 0)) },
        });
        animation.Items.Add(new AnimationTimeline<AnimationKey>
        {
            Name = "Hand",
            Items = { Key(0, 0, new Vector3(0, 1, 0)), Key(1, 0, new Vector3(0, 2, 0)) },
        });
        animation.MorphItems.Add(new AnimationTimeline<MorphKey>
        {
            Name = "Smile",
            Items = { new MorphKey { Time = 0, Weight = 0 }, new MorphKey { Time = 1, Weight = 1 } },
        });
        // Ball's keys run to time 3, past the animation's Duration of 1.
        animation.PositionItems.Add(new AnimationTimeline<PositionAnimationKey>
        {
            Name = "Ball",
            Items =
            {
                new PositionAnimationKey { Time = 0, Position = new Vector3(0, 0, 0) },
                new PositionAnimationKey { Time = 1, Position = new Vector3(1, 0, 0) },
                new PositionAnimationKey { Time = 2, Position = new Vector3(2, 0, 0) },
                new PositionAnimationKey { Time = 3, Position = new Vector3(3, 0, 0) },
            },
        });
        return animation;
    }

    public static Vector3 WorldPosition(Bone bone)
    {
        return Helper.Translation(bone.WorldTransform.Value.AsMatrix);
    }

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f)
    {
        // Passes when the length of the difference vector is below the tolerance, and reports both
        // vectors with round-trip formatting when it fails.
        Assert.True((expected - actual).magnitude < tolerance, string.Format("expected {0:R},{1:R},{2:R} got {3:R},{4:R},{5:R}", expected.x, expected.y, expected.z, actual.x, actual.y, actual.z));
    }

    /// <summary>
    /// Same rotation, allowing for q and -q.
    /// </summary>
    public static void Near(Quaternion expected, Quaternion actual, float tolerance = 1e-4f)
    {
        // q and -q give a dot product of -1, so taking the absolute value makes both count as
        // equal. For example, identity against (0,0,0,-1) gives |-1| - 1 = 0.
        Assert.True(Math.Abs(Math.Abs(Quaternion.Dot(expected, actual)) - 1f) < tolerance, string.Format("expected {0},{1},{2},{3} got {4},{5},{6},{7}", expected.x, expected.y, expected.z, expected.w, actual.x, actual.y, actual.z, actual.w));
    }
}
