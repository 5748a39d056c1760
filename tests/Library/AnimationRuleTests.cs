/*
 * Checks rules of the animation library: how a timeline finds the two keys around a time and the
 * fraction between them, how four-byte easing curves bend that fraction, how a sampler poses a
 * bone from per-channel curves, how position keys are sampled along a curve, per-axis rotation
 * clamping, reading rotations back from matrices, inverse kinematics limits and switches, vertex
 * ranges worked out from indices, and the values the reader gives when XML attributes are absent.
 * Sample models, animations and comparison helpers come from CbtxSamples and PlaybackTests. Each
 * test builds its own data, so the tests can run in any order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Cyvanix.Cobitto;
using Xunit;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

namespace Tests.Library;

public class AnimationRuleTests
{
    [Theory]
    [InlineData(-1f, 0f, 0f, 0f)]    // before the first key: the first key holds
    [InlineData(0f, 0f, 2f, 0f)]     // at a key: that key, not yet moving on
    [InlineData(1f, 0f, 2f, 0.5f)]
    [InlineData(2f, 2f, 3f, 0f)]
    [InlineData(2.75f, 2f, 3f, 0.75f)]
    [InlineData(5f, 3f, 3f, 0f)]     // after the last key: the last key holds
    public void KeysAreFoundByTime(float time, float before, float after, float amount)
    {
        // The keys are at times 0, 2 and 3. At time 2.75 the keys found are 2 and 3, and the
        // amount is (2.75 - 2) / (3 - 2) = 0.75. At time 1 the amount is 1 / 2 = 0.5.
        var timeline = new AnimationTimeline<MorphKey>();
        foreach (var t in new[] { 0f, 2f, 3f })
        {
            timeline.Items.Add(new MorphKey { Time = t });
        }
        MorphKey a, b;
        float found;

        Assert.True(timeline.Find(time, out a, out b, out found));

        Assert.Equal(new[] { before, after, amount }, new[] { a.Time, b.Time, found });
        // A timeline with no keys reports that nothing was found, at every time in the data.
        Assert.False(new AnimationTimeline<MorphKey>().Find(time, out a, out b, out found));
    }

    [Theory]
    [InlineData(20, 20, 107, 107, 0.25f, 0.25f)]    // control points on the diagonal: linear
    [InlineData(127, 0, 0, 127, 0.25f, 0.0297f)]    // slow at both ends
    [InlineData(127, 0, 0, 127, 0.5f, 0.5f)]
    [InlineData(127, 0, 127, 127, 0.5f, 0.1101f)]   // slow start
    [InlineData(0, 0, 0, 127, 0.75f, 0.9764f)]      // fast start
    public void CurvesEaseTheAmount(byte x0, byte y0, byte x1, byte y1, float amount, float eased)
    {
        // The control point bytes run from 0 to 127; the eased amount has to match to three
        // decimal places.
        Assert.Equal(eased, new SingleCurve(x0, y0, x1, y1).Evaluate(amount), 3);
    }

    [Fact]
    public void TheLaterKeysCurvesEaseEachChannel()
    {
        // Arm turns 90 degrees and moves from x 0 to 1 over a second; the rotation and y curves
        // start slowly, x and z stay linear.
        var model = CbtxSamples.Model();
        // The first key's rotation curve would give a fast start. The result matches the slow
        // start of the later key's curve, which shows that the curve of the key being moved
        // towards is used.
        var animation = new Animation();
        animation.Items.Add(new AnimationTimeline<AnimationKey>
        {
            Name = "Arm",
            Items =
            {
                CbtxSamples.Key(0, 0, new Vector3(0, 0, 0), new CurveQuad { Rotation = new SingleCurve(0, 0, 0, 127) }),
                CbtxSamples.Key(1, (float)Math.PI / 2, new Vector3(1, 1, 0), new CurveQuad
                {
                    XTranslation = new SingleCurve(20, 20, 107, 107), YTranslation = new SingleCurve(127, 0, 127, 127),
                    ZTranslation = null, Rotation = new SingleCurve(127, 0, 127, 127),
                }),
            },
        });

        // At 0.5 s, the slow-start curve gives 0.1101, as in CurvesEaseTheAmount. The expected
        // angle is then 0.1101 · π/2 and y is 0.1101 · 1. X is linear, so it is 0.5. Z has no
        // curve but is 0 at both keys.
        new AnimationSampler { Animation = animation }.ApplyPose(model, 0.5f);

        var transform = model.Bones[1].Transform.Value;
        CbtxSamples.Near(CbtxSamples.AboutZ(0.1101f * (float)Math.PI / 2), transform.Real, 1e-3f);
        CbtxSamples.Near(new Vector3(0.5f, 0.1101f, 0), Helper.Translation(transform.AsMatrix), 1e-3f);
        // After a new pose is applied, the bone's world transform must be marked as invalid.
        Assert.False(model.Bones[1].ValidWorldTransform);
    }

    [Theory]
    [InlineData(1f, 1f)]         // at a key
    [InlineData(1.5f, 1.5f)]     // between evenly spaced keys on a line, the curve stays on it
    [InlineData(0.5f, 0.4375f)]  // the first key stands in for the one before it
    [InlineData(3.5f, 3f)]       // past the end, the last key
    public void PositionKeysAreSampledAlongACurve(float time, float x)
    {
        // "Ball" has keys at x 0, 1, 2 and 3 at times 0 to 3.
        var sampler = new PositionAnimationSampler { Animation = CbtxSamples.Animation() };
        Vector3 position;

        // At 1.5 s the neighbouring keys 0 and 3 are evenly spaced around 1 and 2, so the sample
        // stays at 1.5. At 0.5 s the first key has no key before it, and the result bends to
        // 0.4375.
        Assert.True(sampler.TryGetPosition("Ball", time, out position));

        CbtxSamples.Near(new Vector3(x, 0, 0), position);
        // A timeline name that does not exist gives false.
        Assert.False(sampler.TryGetPosition("None", time, out position));
    }

    static Quaternion Compose(float x, float y, float z)
    {
        // In Unity's quaternion product the rightmost factor acts first, so a vector is turned
        // about x, then y, then z.
        return QuaternionHelper.CreateFromAxisAngle(new Vector3(0, 0, 1), z) * QuaternionHelper.CreateFromAxisAngle(new Vector3(0, 1, 0), y) * QuaternionHelper.CreateFromAxisAngle(new Vector3(1, 0, 0), x);
    }

    // Angles in radians, composed z * y * x; limits as IK links give them.
    [Theory]
    [InlineData(1.0f, 0f, 0f, -0.5f, 0f, 0f, 0.5f, 0f, 0f, 0.5f, 0f, 0f)]        // twist only (y and z fixed at 0)
    [InlineData(0.1f, 0.2f, 0.3f, -3f, -0.7f, -3f, 3f, 0.7f, 3f, 0.1f, 0.2f, 0.3f)] // x and z wide: inside stays
    [InlineData(0f, 1.0f, 0f, -3f, -0.7f, -3f, 3f, 0.7f, 3f, 0f, 0.7f, 0f)]
    [InlineData(0f, 0f, 0.5f, -0.1f, -3f, -0.2f, 0.1f, 3f, 0.2f, 0f, 0f, 0.2f)]   // narrow x: the other order
    [InlineData(0f, 0f, -0.15f, -0.1f, -3f, -0.2f, 0.1f, 3f, 0.2f, 0f, 0f, -0.15f)]
    public void RotationsAreClampedPerAxis(float x, float y, float z, float minX, float minY, float minZ, float maxX, float maxY, float maxZ, float ex, float ey, float ez)
    {
        var rotation = Compose(x, y, z);
        var minimum = new Vector3(minX, minY, minZ);
        var maximum = new Vector3(maxX, maxY, maxZ);
        Quaternion result;

        // In each row, only an angle outside its limit is expected to move, and it moves to that
        // limit. For example, x 1.0 with limits of ±0.5 gives 0.5, y 1.0 with limits of ±0.7 gives
        // 0.7, and z 0.5 with limits of ±0.2 gives 0.2.
        Helper.Clamp(ref rotation, ref minimum, ref maximum, out result);

        CbtxSamples.Near(Compose(ex, ey, ez), result);
    }

    // A rotation's matrix, in the library's row-vector layout, comes back as the rotation.
    [Theory]
    [InlineData(0.6f, 0f, 0f, 0.8f)]
    [InlineData(0.6f, -0.8f, 0f, 0f)]  // half turns: every off-diagonal difference is 0
    [InlineData(0f, 0.6f, -0.8f, 0f)]  // x is 0, so z's sign is taken relative to y
    public void MatricesGiveBackTheirRotation(float x, float y, float z, float w)
    {
        // Each row is a unit quaternion, since 0.6² + 0.8² = 1.
        var rotation = new Quaternion(x, y, z, w);

        var read = DualQuaternion.CreateFromMatrix(DualQuaternion.CreateFromRotation(rotation).AsMatrix);

        CbtxSamples.Near(rotation, read.Real);
    }

    [Fact]
    public void InverseKinematicsKeepsALimitedLinkWithinItsAngles()
    {
        var goal = new Vector3(0, -1.2f, 0.8f);
        // Bone 1, the knee, may turn only about x, between -0.3 and 0.3 radians.
        var model = PlaybackTests.Leg(goal, new InverseKinematicsLink { LinkBone = 1, AngleLimiterEnabled = true, MinimumAngles = new Vector3(-0.3f, 0, 0), MaximumAngles = new Vector3(0.3f, 0, 0) });

        model.UpdateInverseKinematics(InverseKinematicsUsage.Nui);

        // The knee bends about x up to its 0.3 limit, too little to reach the goal, so the hip
        // points the leg at it.
        var knee = model.Bones[1].Transform.Value.Real;
        // The y and z components are near zero, so the knee's rotation is about x alone.
        Assert.True(Math.Abs(knee.y) < 1e-4f && Math.Abs(knee.z) < 1e-4f);
        // A quaternion's x component is sin(θ/2), so 2·asin|x| gives back the knee angle, which
        // must equal the 0.3 limit.
        Assert.Equal(0.3, 2 * Math.Asin(Math.Abs(knee.x)), 3);
        // The direction to bone 2 must line up with the direction to the goal to within 1e-3.
        Assert.True(Helper.Angle(CbtxSamples.WorldPosition(model.Bones[2]).normalized, goal.normalized) < 1e-3f);
    }

    [Theory]
    [InlineData(true, InverseKinematicsUsage.Nui, true, true)]
    [InlineData(false, InverseKinematicsUsage.Nui, true, false)]      // a disabled group stays
    [InlineData(true, InverseKinematicsUsage.Basic, true, false)]     // only the usage asked for runs
    [InlineData(true, InverseKinematicsUsage.Nui, false, false)]      // the model turned IK off
    public void InverseKinematicsRunsOnlyWhenEnabledForTheUsage(bool enabled, InverseKinematicsUsage usage, bool modelUses, bool moves)
    {
        var model = PlaybackTests.Leg(new Vector3(0, -1.2f, 0.8f));
        model.InverseKinematicsGroups[0].Enabled = enabled;
        model.InverseKinematicsGroups[0].Usage = usage;
        model.UseInverseKinematics = modelUses;

        model.UpdateInverseKinematics(InverseKinematicsUsage.Nui);

        // Bone 2 counts as moved when it ends more than 0.1 from (0, -2, 0). Only the first row
        // moves: there the group is enabled, its usage matches the Nui usage that is asked for,
        // and the model uses inverse kinematics.
        Assert.Equal(moves, (CbtxSamples.WorldPosition(model.Bones[2]) - new Vector3(0, -2, 0)).magnitude > 0.1f);
    }

    [Fact]
    public void ValidatingMeshesSetsTheirVertexRangesFromTheIndices()
    {
        var model = CbtxSamples.Model();
        model.Indices.Clear();
        // The six indices are 4, 2, 3, 1, 5 and 5. For the first mesh, the expected start 2 and
        // count 3 cover vertices 2 to 4.
        model.Indices.AddRange(new[] { 4, 2, 3, 1, 5, 5 });
        model.Meshes[0].VertexCount = 0;
        // The added mesh starts at index 6, past all six indices. The test expects it to keep
        // VertexStart 7 while its vertex count becomes 0.
        model.Meshes.Add(new Mesh { Name = "Empty", IndexStart = 6, VertexStart = 7, VertexCount = 2 });

        model.ValidateMeshes(new RenderingContext());

        Assert.Equal(new[] { "2 3", "1 5", "7 0" }, model.Meshes.Select(m => m.VertexStart + " " + m.VertexCount));
        // After validation, every mesh, including the added one, must have a valid material.
        Assert.True(model.Meshes.All(m => m.Material.IsValid));
    }

    [Fact]
    public void TheReaderFillsInAbsentAttributes()
    {
        // One bone record whose parent index (at byte 96) is -1, in Base64 with its layout inline.
        var bone = new byte[100];
        // -1 is written as four bytes at offset 96, so the parent index is the only field of the
        // 100-byte record that is not zero.
        BitConverter.GetBytes(-1).CopyTo(bone, 96);
        // Apart from the bone data, each element is empty. The layout tells the reader to take an
        // Int32 at offset 96 of every 100-byte record as the ParentIndex.
        var xml = "<Cobitto><Models><Model><Meshes><Mesh/></Meshes>" +
                  "<Bones Count='1' Encoding='Base64'>" + Convert.ToBase64String(bone) +
                  "<Layouts><Layout Offset='96' Stride='100' Format='Int32' Semantic='ParentIndex'/></Layouts></Bones>" +
                  "<InverseKinematicsGroups><InverseKinematicsGroup><InverseKinematicsConstraints><InverseKinematicsConstraint>" +
                  "<InverseKinematicsLinks><InverseKinematicsLink/></InverseKinematicsLinks></InverseKinematicsConstraint>" +
                  "</InverseKinematicsConstraints></InverseKinematicsGroup></InverseKinematicsGroups></Model></Models>" +
                  "<Cameras><Camera/></Cameras><Lights><Light/></Lights><Images><Image Encoding='Base64'></Image></Images>" +
                  "<Animations><Animation/></Animations></Cobitto>";

        Cbtx document;
        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
        {
            document = new CbtxReader().Read(stream, null, "root/");
        }

        Assert.Equal(new object[] { Guid.Empty, new Version(), true, 0, Gender.None },
                     new object[] { document.Id, document.Version, document.NameVisible, document.Order, document.Tag.Gender });
        var model = document.Models.Single();
        Assert.Equal(new object[] { true, DrawingStyle.Inherit }, new object[] { model.Visible, model.DrawingStyle });
        Assert.Equal(DualQuaternion.Identity, model.Transform.Value);
        var mesh = model.Meshes.Single();
        var m = mesh.Material;
        Assert.Equal(new object[] { 0, 0, 0, 0, true, 1f, 1f, true, null, null },
                     new object[] { mesh.IndexStart, mesh.IndexCount, mesh.VertexStart, mesh.VertexCount, mesh.ReceiveShadowEnabled, m.Alpha, m.SpecularPower, m.DoubleSided, m.Texture, m.Normal });
        Assert.Equal(new[] { Vector3Helper.One, Vector3Helper.Zero, Vector3Helper.Zero, Vector3Helper.One }, new[] { m.DiffuseColor, m.AmbientColor, m.EmissiveColor, m.SpecularColor });
        Assert.Empty(mesh.HullLayers);
        var b = model.Bones.Single();
        // The parent index comes back as a short holding -1, and the bone has no default name.
        Assert.Equal(new object[] { (short)-1, null, InverseKinematicsUsage.Nui }, new object[] { b.ParentIndex, b.Names.Default, b.InverseKinematicsUsage });
        var group = model.InverseKinematicsGroups.Single();
        var constraint = group.Constraints.Single();
        var link = constraint.Links.Single();
        // With the attributes absent, the loop count and the four constraint bone fields default
        // to -1, as does the link bone. The angle change limit defaults to 0 and the link limits
        // to zero vectors.
        Assert.Equal(new object[] { null, true, InverseKinematicsUsage.Nui, -1, -1, -1, -1, -1, 0f, -1, false, Vector3Helper.Zero, Vector3Helper.Zero },
                     new object[] { group.Name, group.Enabled, group.Usage, group.LoopCount, constraint.GoalBone, constraint.TargetBone, constraint.TwistGoalBone, constraint.TwistTargetBone,
                                    constraint.AngleChangeLimitPerStep, link.LinkBone, link.AngleLimiterEnabled, link.MinimumAngles, link.MaximumAngles });
        var camera = document.Cameras.Single();
        Assert.Equal(new object[] { true, Vector3Helper.Zero, Vector3Helper.Up, Vector3Helper.One, new UnityEngine.Vector4(0.5f, 0.5f, 0.5f, 0), null, DrawingStyle.Default, Vector4Helper.One, true },
                     new object[] { camera.Visible, camera.Target, camera.Up, camera.AmbientLightColor, camera.BackgroundColor, camera.BackgroundTexture, camera.DrawingStyle, camera.GammaValue, camera.FresnelEnabled });
        var light = document.Lights.Single();
        Assert.Equal(new object[] { Vector4Helper.One, false }, new object[] { light.Color, light.ProjectionShadowEnabled });
        var image = document.Images.Single();
        // An empty Base64 body gives zero bytes of image data, and the gamma value defaults to
        // 2.2.
        Assert.Equal(new object[] { 0, Format.None, 2.2f, 0 }, new object[] { image.Width, image.Format, image.GammaValue, image.Data.Length });
        var animation = document.Animations.Single();
        Assert.Equal(new object[] { true, InverseKinematicsUsage.Nui, MoveContext.Move, 0f, 0 },
                     new object[] { animation.UseInverseKinematics, animation.InverseKinematicsUsage, animation.MoveContext, animation.Duration, animation.Items.Count });
    }
}
