using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// A set of IK constraints run together (cyclic coordinate descent). Model.UpdateInverseKinematics
    /// runs the groups whose Usage it is asked for.
    /// </summary>
    public class InverseKinematicsGroup
    {
        /// <summary>
        /// Steps run when LoopCount is negative, which the reader gives when the attribute is
        /// absent.
        /// </summary>
        public const int DefaultLoopCount = 40;

        public string Name { get; set; }
        public bool Enabled { get; set; }
        public InverseKinematicsUsage Usage { get; set; }
        public int LoopCount { get; set; }
        public List<InverseKinematicsConstraint> Constraints { get; set; }

        /// <summary>
        /// Link bone transforms as they were before the last UpdateInverseKinematics, by bone index.
        /// </summary>
        private readonly Dictionary<int, DualQuaternion> previousTransforms = new Dictionary<int, DualQuaternion>();

        public InverseKinematicsGroup()
        {
            this.Enabled = true;
            this.Usage = InverseKinematicsUsage.Nui;
            this.LoopCount = -1;
            this.Constraints = new List<InverseKinematicsConstraint>();
        }

        /// <summary>
        /// Puts the link bones back to the transforms they had before the last
        /// UpdateInverseKinematics.
        /// </summary>
        public void ResetInverseKinematics(Model model)
        {
            foreach (var item in this.previousTransforms)
            {
                if (Helper.HasInRange(model.Bones, item.Key))
                {
                    model.Bones[item.Key].Transform.Value = item.Value;
                    model.Bones[item.Key].ValidWorldTransform = false;
                }
            }
            this.previousTransforms.Clear();
            model.UpdateBones();
        }

        /// <summary>
        /// Does nothing while disabled. Otherwise runs every constraint LoopCount times, or until no
        /// link turns any more; needs Model.ValidateBones to have run.
        /// </summary>
        public void UpdateInverseKinematics(Model model)
        {
            if (this.Enabled == false || this.Constraints == null)
            {
                return;
            }

            this.previousTransforms.Clear();
            foreach (var constraint in this.Constraints)
            {
                if (constraint.Links == null)
                {
                    continue;
                }
                foreach (var link in constraint.Links)
                {
                    if (Helper.HasInRange(model.Bones, link.LinkBone) && this.previousTransforms.ContainsKey(link.LinkBone) == false)
                    {
                        this.previousTransforms.Add(link.LinkBone, model.Bones[link.LinkBone].Transform.Value);
                    }
                }
            }

            model.UpdateBones();
            var loopCount = this.LoopCount < 0 ? DefaultLoopCount : this.LoopCount;
            for (var i = 0; i < loopCount; i++)
            {
                var moved = false;
                foreach (var constraint in this.Constraints)
                {
                    moved |= Solve(model, constraint);
                }
                if (moved == false)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// One step: each link in turn is rotated about its own origin so that the direction to
        /// the target bone turns toward the goal bone, by at most AngleChangeLimitPerStep radians
        /// (0 means no limit), and kept within its angle limits. Returns whether any link turned.
        /// </summary>
        static bool Solve(Model model, InverseKinematicsConstraint constraint)
        {
            var bones = model.Bones;
            if (constraint.Links == null || Helper.HasInRange(bones, constraint.GoalBone) == false || Helper.HasInRange(bones, constraint.TargetBone) == false)
            {
                return false;
            }

            var moved = false;
            var goal = GetWorldPosition(bones[constraint.GoalBone]);
            foreach (var link in constraint.Links)
            {
                if (Helper.HasInRange(bones, link.LinkBone) == false)
                {
                    continue;
                }
                var bone = bones[link.LinkBone];
                var origin = GetWorldPosition(bone);
                var toTarget = GetWorldPosition(bones[constraint.TargetBone]) - origin;
                var toGoal = goal - origin;
                if (Helper.LengthSquared(toTarget) == 0f || Helper.LengthSquared(toGoal) == 0f)
                {
                    continue;
                }
                toTarget.Normalize();
                toGoal.Normalize();

                var angle = Helper.Angle(toTarget, toGoal);
                if (constraint.AngleChangeLimitPerStep > 0f)
                {
                    angle = Math.Min(angle, constraint.AngleChangeLimitPerStep);
                }
                Vector3 axis;
                Helper.Cross(ref toTarget, ref toGoal, out axis);
                if (Helper.LengthSquared(axis) == 0f)
                {
                    continue;
                }
                axis.Normalize();

                // The world axis is turned into the bone's own frame, where the step follows the
                // bone's current local rotation.
                Quaternion inverseWorldRotation;
                bone.GetInverseWorldRotation(out inverseWorldRotation);
                axis = Rotate(ref inverseWorldRotation, axis);
                var transform = bone.Transform.Value * DualQuaternion.CreateFromRotation(QuaternionHelper.CreateFromAxisAngle(axis, angle));

                if (link.AngleLimiterEnabled)
                {
                    // The limits apply to the rotation away from the bone's local bind pose.
                    var bind = DualQuaternion.CreateFromRotation(Helper.LocalBindPose(bones, bone).Real);
                    var relative = (~bind * transform).Real;
                    var minimum = link.MinimumAngles;
                    var maximum = link.MaximumAngles;
                    Helper.Clamp(ref relative, ref minimum, ref maximum, out relative);
                    transform = DualQuaternion.CreateFromRotationPosition((bind * DualQuaternion.CreateFromRotation(relative)).Real, Helper.Translation(bone.Transform.Value.AsMatrix));
                }

                if (Helper.Equals(ref transform.Real, ref bone.Transform.Value.Real))
                {
                    continue;
                }
                bone.Transform.Value = transform;
                bone.ValidWorldTransform = false;
                model.UpdateBones();
                moved = true;
            }
            return moved;
        }

        static Vector3 GetWorldPosition(Bone bone)
        {
            return Helper.Translation(bone.WorldTransform.Value.AsMatrix);
        }

        static Vector3 Rotate(ref Quaternion rotation, Vector3 value)
        {
            // The matrix takes row vectors (translation in the fourth row), so the vector
            // multiplies it from the left.
            var m = DualQuaternion.CreateFromRotation(rotation).AsMatrix;
            return new Vector3(
                value.x * m.m00 + value.y * m.m10 + value.z * m.m20,
                value.x * m.m01 + value.y * m.m11 + value.z * m.m21,
                value.x * m.m02 + value.y * m.m12 + value.z * m.m22);
        }
    }

    /// <summary>
    /// Bends the Links so that TargetBone reaches GoalBone. Bones are given by index; -1 is none.
    /// </summary>
    public class InverseKinematicsConstraint
    {
        public int GoalBone { get; set; }
        public int TargetBone { get; set; }
        public int TwistGoalBone { get; set; }
        public int TwistTargetBone { get; set; }

        /// <summary>
        /// Largest turn of a link in one step, in radians; 0 leaves it unlimited.
        /// </summary>
        public float AngleChangeLimitPerStep { get; set; }

        /// <summary>
        /// Turned in list order, usually from the target outward.
        /// </summary>
        public List<InverseKinematicsLink> Links { get; set; }

        public InverseKinematicsConstraint()
        {
            this.GoalBone = -1;
            this.TargetBone = -1;
            this.TwistGoalBone = -1;
            this.TwistTargetBone = -1;
            this.Links = new List<InverseKinematicsLink>();
        }
    }

    public class InverseKinematicsLink
    {
        public int LinkBone { get; set; }

        /// <summary>
        /// When set, the link's rotation from its bind pose stays within MinimumAngles and
        /// MaximumAngles, per axis in radians (see Helper.Clamp).
        /// </summary>
        public bool AngleLimiterEnabled { get; set; }
        public Vector3 MinimumAngles { get; set; }
        public Vector3 MaximumAngles { get; set; }

        public InverseKinematicsLink()
        {
            this.LinkBone = -1;
        }
    }
}
