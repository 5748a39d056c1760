/*
 * Describes how a note's weight fades out when blended with the next note: the fade length in
 * seconds and the blend mode, with a copying Clone.
 */
namespace Cyvanix.Cobitto
{
    public class AnimationFade
    {
        public float Duration { get; set; }
        public AnimationBlend Blend { get; set; }

        public AnimationFade Clone()
        {
            return new AnimationFade()
            {
                Duration = this.Duration,
                Blend = this.Blend,
            };
        }

        public override string ToString()
        {
            return string.Format("Duration:{0}, Blend:{1}", Duration, Blend);
        }
    }
}
