/*
 * Length helpers for Unity vectors and quaternions; the vector ones wrap Vector3's magnitude
 * properties.
 */
using UnityEngine;

namespace Cyvanix.Cobitto
{
    public static partial class Helper
    {
        public static float Length(this Vector3 a)
        {
            return a.magnitude;
        }

        public static float LengthSquared(this Vector3 a)
        {
            return a.sqrMagnitude;
        }

        /// <summary>
        /// Sum of the four squared components, with no square root taken.
        /// </summary>
        public static float LengthSquared(this Quaternion a)
        {
            return a.x * a.x + a.y * a.y + a.z * a.z + a.w * a.w;
        }
    }
}
