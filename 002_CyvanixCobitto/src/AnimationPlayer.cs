namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Plays animations on a model, either through a Sequencer (when it is Enabled) or through the
    /// AnimationSampler and MorphSampler at Time.
    /// </summary>
    public class AnimationPlayer
    {
        public Model Model { get; set; }
        public AnimationSampler AnimationSampler { get; set; }
        public MorphSampler MorphSampler { get; set; }
        public AnimationSequencer Sequencer { get; set; }
        public bool IsPlaying { get; set; }

        /// <summary>
        /// Playing time of the samplers, in seconds.
        /// </summary>
        public float Time { get; set; }

        public AnimationPlayer()
        {
            this.AnimationSampler = new AnimationSampler();
            this.MorphSampler = new MorphSampler();
        }

        /// <summary>
        /// While playing, advances Time by elapsedTime and the sequencer's time by
        /// sequencerElapsedTime. Then poses the model: through the sequencer when it is Enabled,
        /// otherwise from the bind pose through the AnimationSampler at Time, with the morph
        /// weights from the MorphSampler. Does nothing without a Model.
        /// </summary>
        public void Update(float elapsedTime, float sequencerElapsedTime)
        {
            if (this.IsPlaying)
            {
                this.Time += elapsedTime;
                if (this.Sequencer != null)
                {
                    this.Sequencer.Time += sequencerElapsedTime;
                }
            }
            if (this.Model == null)
            {
                return;
            }

            if (this.Sequencer != null && this.Sequencer.Enabled)
            {
                this.Sequencer.ApplyPose(this);
                return;
            }

            if (this.AnimationSampler != null && this.AnimationSampler.Animation != null)
            {
                this.Model.ResetBones();
                this.AnimationSampler.ApplyPose(this.Model, this.Time);
                this.Model.UpdateBones();
            }
            if (this.MorphSampler != null)
            {
                this.MorphSampler.ApplyWeights(this.Model, this.Time);
            }
        }
    }
}
