/*
 * Describes one clip placement in a sequence: which clip to play (by Name, bound to Animation
 * elsewhere), the clip time it starts at, how long it plays, and its fade. Offset and Index are
 * filled in when the sequence compiles, and Transform by the sequencer's Spine chaining. GetWeight
 * turns a sequence time into the note's blend weight during its closing fade.
 */
using System;
using System.Linq;


namespace Cyvanix.Cobitto
{
    /// <summary>
    /// AnimationClipを連続して配置するための情報
    /// </summary>
    public class AnimationNote
    {
        public MoveContext MoveContext { get; set; }

        public CbtxDualQuaternion Transform { get; set; }

        /// <summary>
        /// 参照するAnimationClipの開始秒。
        /// 通常は０。途中を参照するような場合は、設定する
        /// </summary>
        public float Start { get; set; }

        /// <summary>
        /// AnimationClipの再生秒。
        /// Durationが設定されていない場合はAnimationClipのDurationが参照される。
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// ブレンドされる時のウエイト変化方法の情報
        /// </summary>
        public AnimationFade Fade { get; set; }

        /// <summary>
        /// 参照するAnimationClipを選択するための情報
        /// </summary>
        public string Name { get; set; }

        public float Offset { get; set; }

        public int Index { get; set; }

        public Animation Animation { get; set; }

        /// <summary>
        /// Returns null outside [Offset, Offset + Duration] and 1 with no fade. Otherwise the
        /// weight stays 1 until the fade starts and falls linearly to 0 at the note's end; e.g.
        /// Duration 2 and Fade 0.5 give 1 at local time 1.5, 0.5 at 1.75 and 0 at 2.
        /// </summary>
        public float? GetWeight(float time)
        {
            var localTime = time - Offset;
            if (localTime < 0 || localTime > Duration)
            {
                return null;
            }
            // Guards the division below; a zero fade means full weight for the whole note.
            if (Fade.Duration == 0)
            {
                return 1;
            }
            return Helper.Clamp(1 - ((localTime - (Duration - Fade.Duration)) / Fade.Duration), 0, 1);
        }

        /// <summary>
        /// Fade is cloned rather than shared, so later changes to Fade.Duration, such as the
        /// capping done on compile, don't reach the source note.
        /// </summary>
        public AnimationNote Clone()
        {
            return new AnimationNote()
            {
                Transform = this.Transform.Value,
                Animation = this.Animation,
                Fade = this.Fade.Clone(),
                Duration = this.Duration,
                Start = this.Start,
                Offset = this.Offset,
                Index = this.Index,
                Name = this.Name,
                AngleIndex = this.AngleIndex,
            };
        }

        public override string ToString()
        {
            return string.Format("Name:{0} Offset:{1} Start:{2} Duration:{3} Fade:{4}", this.Name, this.Offset, this.Start, this.Duration, this.Fade);
        }

        /// <summary>
        /// Time the note plays before its fade, with the fade capped at half the duration: Duration
        /// 2 and Fade 1.5 give 2 - 1 = 1.
        /// </summary>
        public float MainDuration
        {
            get
            {
                var fadeDuration = Helper.Clamp(Fade.Duration, 0, this.Duration * 0.5f);
                return this.Duration - fadeDuration;
            }
        }

        public int AngleIndex { get; set; }
    }
}
