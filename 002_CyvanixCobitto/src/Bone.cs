using UnityEngine;

namespace Cyvanix.Cobitto
{
    /// <summary>
    /// One bone of a model's skeleton. Transform is the bone's pose relative to its parent;
    /// WorldTransform and SkinTransform are worked out from it by Model.UpdateBones.
    /// </summary>
    public class Bone
    {
        public Names Names { get; set; }

        /// <summary>
        /// Index of the parent in the model's bone list; -1 marks a root.
        /// </summary>
        public short ParentIndex { get; set; }

        /// <summary>
        /// Position in the model's bone list, set by Model.ValidateBones.
        /// </summary>
        public int Index { get; set; }

        public CbtxDualQuaternion Transform { get; set; }
        public CbtxDualQuaternion InverseBindPose { get; set; }
        public CbtxDualQuaternion LocalBindPose { get; set; }

        public CbtxDualQuaternion PreviousTransform { get; set; }
        public CbtxDualQuaternion WorldTransform { get; set; }
        public CbtxDualQuaternion SkinTransform { get; set; }

        /// <summary>
        /// False makes the next Model.UpdateBones recompute this bone and its children.
        /// </summary>
        public bool ValidWorldTransform { get; set; }

        public InverseKinematicsUsage InverseKinematicsUsage { get; set; }

        /// <summary>
        /// The reader sets only the stored transforms, so the runtime ones are made here, all at
        /// the identity.
        /// </summary>
        public Bone()
        {
            this.Names = new Names();
            this.ParentIndex = -1;
            this.Transform = DualQuaternion.Identity;
            this.InverseBindPose = DualQuaternion.Identity;
            this.LocalBindPose = DualQuaternion.Identity;
            this.PreviousTransform = DualQuaternion.Identity;
            this.WorldTransform = DualQuaternion.Identity;
            this.SkinTransform = DualQuaternion.Identity;
            this.InverseKinematicsUsage = InverseKinematicsUsage.Nui;
        }

        /// <summary>
        /// The bone's world transform in the bind pose: the inverse of InverseBindPose.
        /// </summary>
        public DualQuaternion BindPose
        {
            get { return ~this.InverseBindPose.Value; }
        }

        /// <summary>
        /// Called by Model.ValidateBones once the bone list is final. The current Transform becomes
        /// the previous one, so Model.LimitBonesMovement measures the first frame from it, and the
        /// world transform is marked for recomputation.
        /// </summary>
        public void Validate()
        {
            this.PreviousTransform.Value = this.Transform.Value;
            this.ValidWorldTransform = false;
        }

        /// <summary>
        /// Inverse of the rotation part of WorldTransform, which must be current.
        /// </summary>
        public void GetInverseWorldRotation(out Quaternion result)
        {
            Helper.Inverse(ref this.WorldTransform.Value.Real, out result);
        }
    }
}
