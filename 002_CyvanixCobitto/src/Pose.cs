/*
 * Turns a compiled note sequence into model poses. Compile gives each note its Index and Offset
 * and deals the notes alternately onto two tracks, so neighbours that overlap during a fade sit on
 * different tracks. At playback each track's indexer finds the note that has started, and
 * ApplyPose either samples one note or, inside the earlier note's fade, samples both into the Pose
 * buffers and slerps them. The static UpdateTransform pass chains the note transforms through the
 * Spine bone.
 */
using System;
using System.Collections.Generic;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Snapshot of every bone's local transform, used as one input of a blend.
    /// </summary>
    public class Pose
    {
        public DualQuaternion[] Transforms = new DualQuaternion[0];

        /// <summary>
        /// Resizes the array only when the bone count changes, so the same Pose can be refilled
        /// each frame, then copies each bone's Transform by index.
        /// </summary>
        public void ReadFrom(Model model)
        {
            if (this.Transforms.Length != model.Bones.Count)
            {
                Array.Resize(ref this.Transforms, model.Bones.Count);
            }
            for (int i = 0; i < model.Bones.Count; i++)
            {
                this.Transforms[i] = model.Bones[i].Transform;
            }
        }
        /// <summary>
        /// Both poses must have as many transforms as result has bones, or
        /// InvalidOperationException is thrown; each bone's transform is set to the slerp of the
        /// matching pair.
        /// </summary>
        public static void Lerp(Pose a, Pose b, float amount, Model result)
        {
            if (a.Transforms.Length != b.Transforms.Length)
            {
                throw new InvalidOperationException();
            }
            if (a.Transforms.Length != result.Bones.Count)
            {
                throw new InvalidOperationException();
            }
            for (var i = 0; i < result.Bones.Count; i++)
            {
                DualQuaternion.Slerp(ref a.Transforms[i], ref b.Transforms[i], amount, out result.Bones[i].Transform.Value);
            }
        }
    }

    public class AnimationCompiledSequence
    {
        /// <summary>
        /// Reusable buffers for the earlier and the later note's pose during a blend.
        /// </summary>
        private Pose pose0 = new Pose();
        private Pose pose1 = new Pose();

        /// <summary>
        /// Two tracks; Compile alternates the notes between them.
        /// </summary>
        private readonly List<AnimationCompiledTrack> Tracks = new List<AnimationCompiledTrack>()
        {
            new AnimationCompiledTrack(),
            new AnimationCompiledTrack(),
        };

        /// <summary>
        /// Changes the source notes as it lays them out: negative durations become 0, each fade is
        /// capped at half its note's duration, and each note starts where the previous note's fade
        /// begins. Example: durations 2 and 3 with fades 0.5 and 4 give offsets 0 and 1.5, fades
        /// 0.5 and 1.5, and a sequence Duration of 4.5, the end of the last note.
        /// </summary>
        public void Compile(AnimationSequence source)
        {
            foreach (var track in Tracks)
            {
                // Both tracks are emptied first, so recompiling keeps no notes from an earlier
                // layout.
                track.Notes.Clear();
            }
            for (var i = 0; i < source.Notes.Count; i++)
            {
                // Index records list order, which ApplyPose uses to tell the earlier of two
                // overlapping notes.
                source.Notes[i].Index = i;
            }

            float offset = 0f;
            var trackIndex = 0;
            for (var i = 0; i < source.Notes.Count; i++)
            {
                var note = source.Notes[i];
                note.Offset = offset;
                // Notes alternate tracks: even positions go to track 0 and odd ones to track 1.
                Tracks[trackIndex].Notes.Add(note);
                note.Duration = Math.Max(0f, note.Duration);
                note.Fade.Duration = Helper.Clamp(note.Duration * 0.5f, 0f, note.Fade.Duration);
                trackIndex = 1 - trackIndex;
                // Advances by duration minus the capped fade, so the next note overlaps this one
                // for exactly that fade.
                offset += Math.Max(0f, note.Duration) - Math.Min(note.Duration * 0.5f, note.Fade.Duration);
            }
            if (source.Notes.Count > 0)
            {
                // The last note has no follower, so its fade is added back to reach its end.
                offset += source.Notes[source.Notes.Count - 1].Fade.Duration;
            }
            source.Duration = offset;
        }

        /// <summary>
        /// Walks consecutive pairs in list order, so each note's Transform is computed from its
        /// predecessor's already updated Transform; the first note's Transform is left as it is.
        /// </summary>
        public static void UpdateTransform(AnimationPlayer player, AnimationSequence source)
        {
            AnimationNote prevNote = null;
            AnimationNote currentNote = null;
            for (int i = 0; i < source.Notes.Count; i++)
            {
                currentNote = source.Notes[i];
                UpdateTransform(player, prevNote, currentNote);
                prevNote = currentNote;
            }
        }

        /// <summary>
        /// Maps a horizontal direction to 0..15: the heading atan2(x, -z) in degrees is divided by
        /// 22, offset by 16 and masked to four bits. Example: (0, 0, -1) gives 0 degrees, then 16,
        /// index 0; (1, 0, 0) gives 90 degrees, then 20.09, index 4.
        /// </summary>
        public static int GetAngleIndex(UnityEngine.Vector3 translation)
        {
            var angle = (float)Math.Atan2(translation.x, -translation.z);
            return ((int)(Helper.ToDegrees(angle) / 22.0f + 16)) & 0xF;
        }

        public static UnityEngine.Quaternion CreateRotationFromAngleIndex(int angleIndex)
        {
            // Indices step by 45 degrees about the up axis in pairs: 0 gives 0, 1 and 2 give -45,
            // 3 and 4 give -90, and 15 gives -360.
            return QuaternionHelper.CreateFromAxisAngle(Vector3Helper.Up, Helper.ToRadians(((angleIndex + 1) >> 1) * -45));
        }

        /// <summary>
        /// Samples the previous note at its end and the current note at its start, both without
        /// note transforms, reads the Spine world position after each, and builds the current
        /// note's Transform from those two positions, the previous note's position and a rotation
        /// from the current AngleIndex.
        /// </summary>
        private static void UpdateTransform(AnimationPlayer player, AnimationNote previous, AnimationNote current)
        {
            if (previous == null)
            {
                return;
            }
            // With no bone whose default name is Spine there is nothing to align to, so the note
            // gets the identity.
            var spineBone = player.Model.Bones.Find(item => item.Names.Default == "Spine");
            if (spineBone == null)
            {
                current.Transform.Value = DualQuaternion.Identity;
                return;
            }

            // The previous note is sampled at its end, Offset + Duration; UpdateBones then
            // refreshes world transforms so the Spine's WorldTransform reflects this pose.
            ApplyPoseWithoutNoteTransform(player, previous.Duration + previous.Offset, previous);
            player.Model.UpdateBones();

            var yesterday = spineBone.WorldTransform.Value;

            // The current note at its own Offset, which is clip time Start.
            ApplyPoseWithoutNoteTransform(player, current.Offset, current);
            player.Model.UpdateBones();

            var today = spineBone.WorldTransform.Value;

            var yesterdayPosition = Helper.Translation(yesterday.AsMatrix);
            var toDayPosition = Helper.Translation(today.AsMatrix);

            // y軸の移動は遺棄するため、0クリア。
            yesterdayPosition.y = 0;
            toDayPosition.y = 0;

            // 前日と本日の回転をゼロにして移動量だけを用いて
            // 前日から本日への移動を計算する。
            yesterday = DualQuaternion.CreateFromRotationPosition(CreateRotationFromAngleIndex(0), yesterdayPosition);
            today = DualQuaternion.CreateFromRotationPosition(CreateRotationFromAngleIndex(0), toDayPosition);

            DualQuaternion converter;

            // world = inverse(today) * yesterday, combining the two heading-free Spine positions.
            DualQuaternion.Invert(ref today, out converter);
            DualQuaternion world;

            DualQuaternion.Multiply(ref converter, ref yesterday, out world);

            // The previous note's Transform is already final here because of the pair loop's
            // order; only its position carries over, while the heading comes from this note's
            // AngleIndex.
            current.Transform.Value =
                  DualQuaternion.CreateFromPosition(previous.Transform.Position)
                * DualQuaternion.CreateFromRotation(CreateRotationFromAngleIndex(current.AngleIndex))
                * world;
        }

        /// <summary>
        /// Resets the bones and, if the note has a clip, points both samplers at it but samples
        /// only the skeletal one, at clip time time - Offset + Start: Offset 3, Start 0.5 and time
        /// 4 give 1.5. A note without a clip leaves the model reset.
        /// </summary>
        private static void ApplyPoseWithoutNoteTransform(AnimationPlayer player, float time, AnimationNote note)
        {
            player.Model.ResetBones();
            if (note.Animation != null)
            {
                player.AnimationSampler.Animation = note.Animation;
                player.MorphSampler.Animation = note.Animation;
                player.AnimationSampler.ApplyPose(player.Model, time - note.Offset + note.Start);
            }
        }

        /// <summary>
        /// Lays the note's Transform over the sampled pose by premultiplying it into each root
        /// bone, those with ParentIndex below 0, and clears ValidWorldTransform so UpdateBones
        /// recomputes their world transforms.
        /// </summary>
        private static void ApplyPose(AnimationPlayer player, float time, AnimationNote note)
        {
            ApplyPoseWithoutNoteTransform(player, time, note);

            foreach (var bone in player.Model.Bones)
            {
                if (bone.ParentIndex < 0)
                {
                    DualQuaternion.Multiply(ref note.Transform.Value, ref bone.Transform.Value, out bone.Transform.Value);
                    bone.ValidWorldTransform = false;
                }
            }
            player.Model.UpdateBones();
        }

        public void ApplyPose(AnimationPlayer player, float time)
        {
            // Each track gives its last note that has started by time; the two are then ordered so
            // note1 is the earlier by Index.
            var note1 = this.Tracks[0][time];
            var note2 = this.Tracks[1][time];
            if (note1 == null)
            {
                note1 = note2;
            }
            if (note1 == null)
            {
                return;
            }
            if (note2 != null && note1.Index > note2.Index)
            {
                Helper.Swap(ref note1, ref note2);
            }

            // note1's weight is non-null only while time lies within its span, so null means note1
            // has ended and note2 plays alone.
            var weight = note1.GetWeight(time);
            if (weight == null && note2 != null)
            {
                // blend ではない
                ApplyPose(player, time, note2);
                return;
            }
            if (note2 == null)
            {
                ApplyPose(player, time, note1);
                return;
            }

            // Only Lerp blends; any other blend value returns without posing the model.
            var blend = note1.Fade.Blend;
            switch (blend)
            {
                case AnimationBlend.Lerp:
                    break;
                default: return;
            }

            // The notes are posed one after the other on the same model and each pose is
            // snapshotted, because every ApplyPose call resets the bones.
            ApplyPose(player, time, note1);
            this.pose0.ReadFrom(player.Model);
            ApplyPose(player, time, note2);
            this.pose1.ReadFrom(player.Model);

            // pose1 (note2) is passed first and pose0 (note1) second, with note1's fade weight as
            // the amount; that weight stays 1 until note1's fade begins and reaches 0 at note1's
            // end.
            Pose.Lerp(this.pose1, this.pose0, weight.Value, player.Model);
        }
    }

    /// <summary>
    /// Holds one track's notes in offset order and looks up the note playing at a given time.
    /// </summary>
    public class AnimationCompiledTrack
    {
        /// <summary>
        /// Position of the last lookup, where the next search starts, so nearby times need few
        /// steps.
        /// </summary>
        private int index;

        public List<AnimationNote> Notes = new List<AnimationNote>();

        public AnimationNote this[float time]
        {
            get
            {
                if (this.Notes == null)
                {
                    return null;
                }

                // The first scan moves back to a note that starts before time; the second moves
                // forward past every note starting at or before it and steps back one, giving the
                // last note with Offset at most time. Offsets 0, 3.5 and 7 give the note at 3.5
                // for time 5, and also for time 3.5.
                index = Math.Min(this.index, this.Notes.Count - 1);

                while (index >= 0)
                {
                    if (this.Notes[index].Offset < time)
                    {
                        break;
                    }
                    index--;
                }

                // The cache is saved before the forward scan and kept non-negative.
                this.index = Math.Max(0, index);

                while (index < this.Notes.Count)
                {
                    if (this.Notes[index].Offset > time)
                    {
                        break;
                    }
                    index++;
                }
                index--;

                if (index < 0 || index >= this.Notes.Count)
                {
                    return null;
                }

                return this.Notes[index];
            }
        }
    }
}
