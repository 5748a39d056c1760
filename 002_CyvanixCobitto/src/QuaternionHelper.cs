using System;
using System.Linq;
using UnityEngine;

namespace Cyvanix.Cobitto
{
    public static class QuaternionHelper
    {
        public static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// The angle is in radians, as every caller passes it; Quaternion.AngleAxis takes degrees, so
        /// it is converted.
        /// </summary>
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            Quaternion result;
            QuaternionHelper.CreateFromAxisAngle(ref axis, angle, out result);
            return result;
        }

        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Quaternion result)
        {
            result = Quaternion.AngleAxis(Helper.ToDegrees(angle), axis);
        }

        public static void CreateFromRotationMatrix(ref Matrix4x4 matrix, out Quaternion result)
        {
            // Only the upper-left 3x3 block is read, so any translation in the matrix is ignored.
            float lM11 = matrix.m00;
            float lM12 = matrix.m01;
            float lM13 = matrix.m02;
            float lM21 = matrix.m10;
            float lM22 = matrix.m11;
            float lM23 = matrix.m12;
            float lM31 = matrix.m20;
            float lM32 = matrix.m21;
            float lM33 = matrix.m22;

            float val1 = 1f + lM11;
            float val2 = 1f - lM11;
            float val3 = lM22 + lM33;
            float val4 = lM22 - lM33;
            // Max(0, ...) keeps float rounding from giving Sqrt a negative argument, which would
            // return NaN.
            result.w = Mathf.Sqrt(Mathf.Max(0, val1 + val3)) * 0.5f;
            // Each magnitude gets its sign from an off-diagonal difference. A difference of
            // exactly 0 makes that component 0.
            result.x = Mathf.Sqrt(Mathf.Max(0, val1 - val3)) * 0.5f * Math.Sign(lM23 - lM32);
            result.y = Mathf.Sqrt(Mathf.Max(0, val2 + val4)) * 0.5f * Math.Sign(lM31 - lM13);
            result.z = Mathf.Sqrt(Mathf.Max(0, val2 - val4)) * 0.5f * Math.Sign(lM12 - lM21);
            // A half turn's matrix is symmetric, so every difference is 0: its signs come from the
            // sums instead, relative to the first component that is not 0.
            if (lM23 == lM32 && lM31 == lM13 && lM12 == lM21)
            {
                result.x = Mathf.Sqrt(Mathf.Max(0, val1 - val3)) * 0.5f;
                result.y = Mathf.Sqrt(Mathf.Max(0, val2 + val4)) * 0.5f * (result.x > 0f ? Math.Sign(lM12 + lM21) : 1);
                result.z = Mathf.Sqrt(Mathf.Max(0, val2 - val4)) * 0.5f * (result.x > 0f ? Math.Sign(lM13 + lM31) : result.y > 0f ? Math.Sign(lM23 + lM32) : 1);
            }
        }
    }
}
