using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// Poses a model's bones from an animation's bone timelines.
    /// </summary>
    public class AnimationSampler
    {
        public Animation Animation { get; set; }

        /// <summary>
        /// Each timeline sets the local Transform of the bone with its Name (Names.Default) to its
        /// keys interpolated at time: rotation by slerp, translation linearly, each channel eased
        /// by the later key's CurveQuad where it has one. Before the first key or after the last,
        /// that key holds. Bones without a timeline are left as they are, so callers reset them
        /// first. The animation's IK settings are handed to the model.
        /// </summary>
        public void ApplyPose(Model model, float time)
        {
            if (this.Animation == null)
            {
                return;
            }
            model.UseInverseKinematics = this.Animation.UseInverseKinematics;
            model.InverseKinematicsUsage = this.Animation.InverseKinematicsUsage;
            if (this.Animation.Items == null)
            {
                return;
            }

            foreach (var timeline in this.Animation.Items)
            {
                var bone = Helper.FindBone(model.Bones, timeline.Name);
                AnimationKey before, after;
                float amount;
                if (bone == null || timeline.Find(time, out before, out after, out amount) == false)
                {
                    continue;
                }
                bone.Transform.Value = Interpolate(before.Spatial.Value, after.Spatial.Value, amount, after.CurveQuad);
                bone.ValidWorldTransform = false;
            }
        }

        static DualQuaternion Interpolate(DualQuaternion a, DualQuaternion b, float amount, CurveQuad curve)
        {
            float x = amount, y = amount, z = amount, r = amount;
            if (curve != null)
            {
                x = Evaluate(curve.XTranslation, amount);
                y = Evaluate(curve.YTranslation, amount);
                z = Evaluate(curve.ZTranslation, amount);
                r = Evaluate(curve.Rotation, amount);
            }

            // The shorter arc is taken, as in DualQuaternion.Slerp.
            float dot;
            Helper.Dot(ref a.Real, ref b.Real, out dot);
            var target = b.Real;
            if (dot < 0f)
            {
                Helper.Negate(ref b.Real, out target);
            }
            Quaternion rotation;
            Helper.Slerp(ref a.Real, ref target, r, out rotation);

            var from = Helper.Translation(a.AsMatrix);
            var to = Helper.Translation(b.AsMatrix);
            var position = new Vector3(
                Helper.Lerp(from.x, to.x, x),
                Helper.Lerp(from.y, to.y, y),
                Helper.Lerp(from.z, to.z, z));
            return DualQuaternion.CreateFromRotationPosition(rotation, position);
        }

        static float Evaluate(SingleCurve curve, float amount)
        {
            return curve == null ? amount : curve.Evaluate(amount);
        }
    }

    /// <summary>
    /// Sets a model's morph weights from an animation's morph timelines.
    /// </summary>
    public class MorphSampler
    {
        public Animation Animation { get; set; }

        /// <summary>
        /// Each timeline sets the Weight of the morphs whose Names.Default is its Name to its
        /// keys interpolated linearly at time. Model.UpdateMorphs then moves the vertices.
        /// </summary>
        public void ApplyWeights(Model model, float time)
        {
            if (this.Animation == null || this.Animation.MorphItems == null)
            {
                return;
            }
            foreach (var timeline in this.Animation.MorphItems)
            {
                MorphKey before, after;
                float amount;
                if (timeline.Find(time, out before, out after, out amount) == false)
                {
                    continue;
                }
                var weight = Helper.Lerp(before.Weight, after.Weight, amount);
                foreach (var morph in model.Morphs)
                {
                    if (morph.Names.Default == timeline.Name)
                    {
                        morph.Weight = weight;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Samples an animation's position timelines, for IPositionAnimationBuilder.
    /// </summary>
    public class PositionAnimationSampler
    {
        public Animation Animation { get; set; }

        /// <summary>
        /// The position of the named timeline at time, on a Catmull-Rom curve through its keys
        /// (the end keys repeat at the ends). False when there is no such timeline or it has no
        /// keys.
        /// </summary>
        public bool TryGetPosition(string name, float time, out Vector3 position)
        {
            position = Vector3Helper.Zero;
            if (this.Animation == null || this.Animation.PositionItems == null)
            {
                return false;
            }
            var timeline = this.Animation.PositionItems.Find(item => item.Name == name);
            PositionAnimationKey before, after;
            float amount;
            if (timeline == null || timeline.Find(time, out before, out after, out amount) == false)
            {
                return false;
            }
            var keys = timeline.Items;
            var index = keys.IndexOf(before);
            var a = keys[System.Math.Max(0, index - 1)].Position.Value;
            var b = before.Position.Value;
            var c = after.Position.Value;
            var d = keys[System.Math.Min(keys.Count - 1, index + 2)].Position.Value;
            Helper.CatmullRom(ref a, ref b, ref c, ref d, amount, out position);
            return true;
        }
    }
}
