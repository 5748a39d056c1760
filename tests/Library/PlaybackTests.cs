using System;
using System.Collections.Generic;
using Cyvanix.Cobitto;
using Xunit;
using Vector3 = UnityEngine.Vector3;

namespace Tests.Library;

public class PlaybackTests
{
    [Fact]
    public void PlayerPosesBonesAndMorphsOverTime()
    {
        var model = CbtxSamples.Model();
        var animation = CbtxSamples.Animation();
        var player = new AnimationPlayer { Model = model, AnimationSampler = new AnimationSampler(), MorphSampler = new MorphSampler(), IsPlaying = true };
        player.AnimationSampler.Animation = animation;
        player.MorphSampler.Animation = animation;

        player.Update(0.5f, 0.5f);
        Assert.Equal(0.5f, player.Time);
        // Arm halfway through its quarter turn; Hand halfway along its slide from y 1 to 2.
        CbtxSamples.Near(CbtxSamples.AboutZ((float)Math.PI / 4), model.Bones[1].Transform.Value.Real);
        var s = (float)Math.Sqrt(0.5);
        CbtxSamples.Near(new Vector3(-1.5f * s, 1 + 1.5f * s, 0), CbtxSamples.WorldPosition(model.Bones[2]));
        Assert.Equal(0.5f, model.Morphs[1].Weight, 5);

        player.Update(0.25f, 0.25f);
        CbtxSamples.Near(CbtxSamples.AboutZ((float)Math.PI * 3 / 8), model.Bones[1].Transform.Value.Real);
        Assert.Equal(0.75f, model.Morphs[1].Weight, 5);
        model.UpdateMorphs();
        CbtxSamples.Near(new Vector3(0, 0, 0.5f + 0.75f), model.MorphVertices[0].Position);
        CbtxSamples.Near(new Vector3(0.25f, 0.5f, 0.5f), model.MorphVertices[1].Position);

        // Stopped, the time stays and the pose with it; past the last key, that key holds.
        player.IsPlaying = false;
        player.Update(1, 1);
        Assert.Equal(0.75f, player.Time);
        player.IsPlaying = true;
        player.Update(1, 1);
        CbtxSamples.Near(new Vector3(-2, 1, 0), CbtxSamples.WorldPosition(model.Bones[2]));
        Assert.Equal(1f, model.Morphs[1].Weight);
    }

    /// <summary>
    /// Hip at the origin, Knee one below it, Ankle one below that; Goal is a separate root bone
    /// in front, within reach. The group bends Knee, then Hip, to bring Ankle to Goal.
    /// </summary>
    internal static Model Leg(Vector3 goal, InverseKinematicsLink knee = null)
    {
        var model = Model.CreateEmpty();
        model.Bones.Add(CbtxSamples.Bone("Hip", -1, new Vector3(0, 0, 0), new Vector3(0, 0, 0)));
        model.Bones.Add(CbtxSamples.Bone("Knee", 0, new Vector3(0, -1, 0), new Vector3(0, -1, 0)));
        model.Bones.Add(CbtxSamples.Bone("Ankle", 1, new Vector3(0, -1, 0), new Vector3(0, -2, 0)));
        model.Bones.Add(CbtxSamples.Bone("Goal", -1, goal, goal));
        model.InverseKinematicsGroups.Add(new InverseKinematicsGroup
        {
            Name = "Leg",
            LoopCount = 20,
            Constraints =
            {
                new InverseKinematicsConstraint { GoalBone = 3, TargetBone = 2, Links = { knee ?? new InverseKinematicsLink { LinkBone = 1 }, new InverseKinematicsLink { LinkBone = 0 } } },
            },
        });
        model.ValidateBones();
        model.ResetBones();
        return model;
    }

    [Fact]
    public void InverseKinematicsBringsTheTargetToTheGoal()
    {
        var goal = new Vector3(0, -1.2f, 0.8f);
        var model = Leg(goal);

        model.UpdateInverseKinematics(InverseKinematicsUsage.Nui);

        Assert.True((CbtxSamples.WorldPosition(model.Bones[2]) - goal).magnitude < 0.01f);
        // The bones keep their lengths.
        Assert.Equal(1f, (CbtxSamples.WorldPosition(model.Bones[2]) - CbtxSamples.WorldPosition(model.Bones[1])).magnitude, 4);
        Assert.Equal(1f, CbtxSamples.WorldPosition(model.Bones[1]).magnitude, 4);

        model.ResetInverseKinematics();
        CbtxSamples.Near(new Vector3(0, -2, 0), CbtxSamples.WorldPosition(model.Bones[2]));
    }

    [Fact]
    public void SequencerCrossfadesTwoNotes()
    {
        // "Wave" turns Arm to 90 degrees over a second, "Back" to -90; each note lasts 2 s and
        // fades over its last 0.5 s, so "Back" starts at 1.5 and the fade runs to 2.
        var document = Cbtx.CreateEmpty();
        document.Animations.Add(CbtxSamples.Animation("Wave"));
        document.Animations.Add(CbtxSamples.Animation("Back", -(float)Math.PI / 2));
        var sequence = new AnimationSequence
        {
            Name = "Both",
            Notes = new ObservableCollection<AnimationNote>
            {
                new AnimationNote { Name = "Wave", Duration = 2, Transform = DualQuaternion.Identity, Fade = new AnimationFade { Duration = 0.5f } },
                new AnimationNote { Name = "Back", Duration = 2, Transform = DualQuaternion.Identity, Fade = new AnimationFade { Duration = 0.5f } },
            },
        };
        AnimationSequencer.ResolveAnimations(document, sequence);
        var model = CbtxSamples.Model();
        var sequencer = new AnimationSequencer { Enabled = true };
        var player = new AnimationPlayer { Model = model, Sequencer = sequencer, IsPlaying = true };
        sequencer.SetAnimationSequence(sequence, player);
        Assert.Equal(1.5f, sequence.Notes[1].Offset);
        Assert.Equal(3.5f, sequence.Duration);

        // At 1 only "Wave" plays: 90 degrees (past its last key).
        player.Update(1, 1);
        CbtxSamples.Near(CbtxSamples.AboutZ((float)Math.PI / 2), model.Bones[1].Transform.Value.Real);

        // At 1.6 "Wave" still weighs 0.8 (at 90 degrees) against "Back" at 0.1 s (-9 degrees).
        player.Update(0.6f, 0.6f);
        CbtxSamples.Near(CbtxSamples.AboutZ((float)Math.PI * (0.8f * 0.5f - 0.2f * 0.05f)), model.Bones[1].Transform.Value.Real, 1e-3f);

        // At 2 the fade has ended: only "Back", half way through its turn, -45 degrees.
        player.Update(0.4f, 0.4f);
        CbtxSamples.Near(CbtxSamples.AboutZ(-(float)Math.PI / 4), model.Bones[1].Transform.Value.Real);
    }
}
