/*
 * Plays a note sequence: SetAnimationSequence compiles it and chains each note's Transform from
 * its predecessor, and ApplyPose poses the player's model at Time from the compiled tracks.
 * ResolveAnimations should bind the clips first, since a note without an Animation leaves the
 * bones reset.
 */
namespace Cyvanix.Cobitto
{
    /// <summary>
    /// 複数のAnimationClipを組み合わせてアニメーションを再生するクラス
    /// </summary>
    public class AnimationSequencer
    {
        public AnimationSequencer()
        {
            this.Sequence = new AnimationCompiledSequence();
        }

        public AnimationCompiledSequence Sequence { get; protected set; }

        public AnimationSequence SourceSequence { get; protected set; }

        public void SetAnimationSequence(AnimationSequence sequence, AnimationPlayer player)
        {
            this.SourceSequence = sequence;
            this.Sequence.Compile(sequence);
            // Compile must run first, because the transform pass samples each note at the Offset
            // that Compile sets.
            AnimationCompiledSequence.UpdateTransform(player, sequence);
        }

        /// <summary>
        /// Binds each note to the first animation in the document whose Name equals the note's
        /// Name; with no animation list, or no match, the note's Animation becomes null.
        /// </summary>
        public static void ResolveAnimations(Cbtx document, AnimationSequence sequence)
        {
            if (document.Animations == null)
            {
                foreach (var note in sequence.Notes)
                {
                    note.Animation = null;
                }
                return;
            }
            foreach (var note in sequence.Notes)
            {
                note.Animation = document.Animations.Find(item => item.Name == note.Name);
            }
        }

        #region Frame
        public float Time { get; set; }

        public void ApplyPose(AnimationPlayer player)
        {
            if (this.Sequence == null)
            {
                return;
            }
            this.Sequence.ApplyPose(player, this.Time);
        }
        #endregion

        public bool Enabled { get; set; }
    }
}
