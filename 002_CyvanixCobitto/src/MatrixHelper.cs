using UnityEngine;

namespace Cyvanix.Cobitto
{
    public class MatrixHelper
    {
        /// <summary>
        /// Pure rotation: translation is zero and scale is one. The layout takes row vectors, as the
        /// library's other matrices (Helper.CreateMatrixFromDualQuaternion) and the Euler angle
        /// extraction in Helper expect, so it is the transpose of Unity's Matrix4x4.TRS.
        /// </summary>
        public static void CreateFromQuaternion(ref Quaternion rotation, out Matrix4x4 result)
        {
            result = DualQuaternion.CreateFromRotation(rotation).AsMatrix;
        }
    }
}
