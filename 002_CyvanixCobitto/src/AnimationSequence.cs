/*
 * Holds an ordered list of notes that play one after another, and owns the compiled form that lays
 * them out in time. Most members call Compile first, so note offsets, indices and the sequence
 * Duration are current before they are read.
 */
using System.Linq;

using Cyvanix.Cobitto;

namespace Cyvanix.Cobitto
{
    public class AnimationSequence
    {
        #region Properties
        public string Name { get; set; }

        public ObservableCollection<AnimationNote> Notes { get; set; }

        /// <summary>
        /// Poses the model at the last note's start offset and returns the world transform of the
        /// first bone whose default name is Spine; Notes must not be empty, since Last throws on an
        /// empty list.
        /// </summary>
        public DualQuaternion GetSpineLastWorldTransform(AnimationPlayer player)
        {
            this.Compile();
            this.Compiled.ApplyPose(player, this.Notes.Last().Offset);
            player.Model.UpdateBones();

            var spineBone = player.Model.Bones.Find(item => item.Names.Default == "Spine");
            return spineBone.WorldTransform;
        }
        #endregion

        public void Compile()
        {
            if (this.Compiled == null)
            {
                this.Compiled = new AnimationCompiledSequence();
            }
            this.Compiled.Compile(this);
        }

        public AnimationCompiledSequence Compiled { get; set; }

        /// <summary>
        /// シーケンス全体の再生秒。Compile時に設定される。
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// The notes are copied through Helper.Clone and then compiled, which gives the copy its
        /// own compiled layout and recomputes its Duration.
        /// </summary>
        public AnimationSequence Clone()
        {
            var c = new AnimationSequence()
            {
                Name = this.Name,
                Duration = this.Duration,
                Notes = Helper.Clone(this.Notes),
            };

            c.Compile();

            return c;
        }

        /// <summary>
        /// 繰り返し再生開始時刻。
        /// </summary>
        public float RepeatStart { get; set; }

        /// <summary>
        /// 繰り返し再生終了時刻。
        /// </summary>
        public float RepeatEnd { get; set; }

        /// <summary>
        /// 最後に配置されているAnimationNoteの繰り返し設定を参照して、
        /// 配置上のRepeatEndとRepeatStartに変換する。
        /// </summary>
        public void SetRepeatFromLastNote()
        {
            // Compile sets lastNote.Offset, which the conversion below needs.
            this.Compile();

            var lastNote = this.Notes.Last();

            // Maps the clip's repeat start into sequence time: Offset 3, clip RepeatStart 1.5 and
            // Start 0.5 give 3 + 1.5 - 0.5 = 4; a RepeatDuration of 2 then gives RepeatEnd 6.
            this.RepeatStart = lastNote.Offset + (lastNote.Animation.RepeatStart) - lastNote.Start;
            this.RepeatEnd = this.RepeatStart + lastNote.Animation.RepeatDuration;
        }
    }
}
