using System.Collections.Generic;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// A clip: bone timelines (Items), morph weight timelines (MorphItems) and position timelines
    /// (PositionItems), each matched to its bone, morph or point by Name.
    /// </summary>
    public class Animation
    {
        public string Name { get; set; }
        public bool UseInverseKinematics { get; set; }
        public InverseKinematicsUsage InverseKinematicsUsage { get; set; }
        public float Duration { get; set; }
        public float RepeatStart { get; set; }
        public float RepeatEnd { get; set; }
        public MoveContext MoveContext { get; set; }
        public List<AnimationTimeline<AnimationKey>> Items { get; set; }
        public List<AnimationTimeline<MorphKey>> MorphItems { get; set; }
        public List<AnimationTimeline<PositionAnimationKey>> PositionItems { get; set; }

        /// <summary>
        /// Length of the repeated part.
        /// </summary>
        public float RepeatDuration
        {
            get { return this.RepeatEnd - this.RepeatStart; }
        }

        public Animation()
        {
            this.UseInverseKinematics = true;
            this.InverseKinematicsUsage = InverseKinematicsUsage.Nui;
            this.MoveContext = MoveContext.Move;
            this.Items = new List<AnimationTimeline<AnimationKey>>();
            this.MorphItems = new List<AnimationTimeline<MorphKey>>();
            this.PositionItems = new List<AnimationTimeline<PositionAnimationKey>>();
        }
    }

    /// <summary>
    /// Keys of one named bone, morph or point, sorted by Time.
    /// </summary>
    public class AnimationTimeline<T> where T : TimeKey
    {
        public string Name { get; set; }
        public List<T> Items { get; set; }

        public AnimationTimeline()
        {
            this.Items = new List<T>();
        }

        /// <summary>
        /// Index of the last key whose Time is at or before time; -1 when time precedes every key
        /// or there are none.
        /// </summary>
        public int FindIndex(float time)
        {
            int low = 0, high = this.Items.Count - 1, result = -1;
            while (low <= high)
            {
                var middle = (low + high) / 2;
                if (this.Items[middle].Time <= time)
                {
                    result = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return result;
        }

        /// <summary>
        /// The keys around time and how far time lies from the first toward the second (0 to 1).
        /// Before the first key or after the last, both are that key and amount is 0. False when
        /// there are no keys.
        /// </summary>
        public bool Find(float time, out T before, out T after, out float amount)
        {
            before = default(T);
            after = default(T);
            amount = 0f;
            if (this.Items == null || this.Items.Count == 0)
            {
                return false;
            }
            var index = this.FindIndex(time);
            if (index < 0)
            {
                before = after = this.Items[0];
                return true;
            }
            before = this.Items[index];
            if (index == this.Items.Count - 1)
            {
                after = before;
                return true;
            }
            after = this.Items[index + 1];
            var span = after.Time - before.Time;
            amount = span > 0f ? (time - before.Time) / span : 0f;
            return true;
        }
    }

    /// <summary>
    /// A bone's transform relative to its parent at Time. CurveQuad, where present, eases the
    /// interval from the key before up to this one.
    /// </summary>
    public class AnimationKey : TimeKey
    {
        public float Time { get; set; }
        public CbtxDualQuaternion Spatial { get; set; }
        public CurveQuad CurveQuad { get; set; }
    }

    public class MorphKey : TimeKey
    {
        public float Time { get; set; }
        public float Weight { get; set; }
    }

    public class PositionAnimationKey : TimeKey
    {
        public float Time { get; set; }
        public CbtxVector3 Position { get; set; }
    }

    /// <summary>
    /// Easing curves for the x, y and z translation and the rotation of one key interval.
    /// </summary>
    public class CurveQuad
    {
        public SingleCurve XTranslation { get; set; }
        public SingleCurve YTranslation { get; set; }
        public SingleCurve ZTranslation { get; set; }
        public SingleCurve Rotation { get; set; }
    }

    /// <summary>
    /// A cubic Bézier easing from (0, 0) to (1, 1) with the control points (X0, Y0) and (X1, Y1),
    /// each coordinate stored as a byte where 127 stands for 1.
    /// </summary>
    public class SingleCurve
    {
        public byte X0;
        public byte Y0;
        public byte X1;
        public byte Y1;

        public SingleCurve(byte x0, byte y0, byte x1, byte y1)
        {
            this.X0 = x0;
            this.Y0 = y0;
            this.X1 = x1;
            this.Y1 = y1;
        }

        /// <summary>
        /// The eased amount for a linear amount from 0 to 1: finds the curve parameter whose x is
        /// amount, then returns y there. Control points on the diagonal give amount unchanged.
        /// </summary>
        public float Evaluate(float amount)
        {
            if (this.X0 == this.Y0 && this.X1 == this.Y1)
            {
                return amount;
            }
            // Worked in double: where the curve's x is nearly flat, float precision would leave t,
            // and so y, visibly off.
            double x0 = this.X0 / 127.0, y0 = this.Y0 / 127.0, x1 = this.X1 / 127.0, y1 = this.Y1 / 127.0;
            // x(t) rises from 0 to 1 while the control x values stay within [0, 1], so halving
            // the interval finds t.
            double low = 0, high = 1, t = amount;
            for (var i = 0; i < 48; i++)
            {
                t = (low + high) * 0.5;
                if (Bezier(x0, x1, t) < amount)
                {
                    low = t;
                }
                else
                {
                    high = t;
                }
            }
            return (float)Bezier(y0, y1, t);
        }

        static double Bezier(double p1, double p2, double t)
        {
            var s = 1 - t;
            return 3 * s * s * t * p1 + 3 * s * t * t * p2 + t * t * t;
        }
    }
}
