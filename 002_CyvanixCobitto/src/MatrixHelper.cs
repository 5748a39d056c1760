using UnityEngine;

namespace Cyvanix.Cobitto
{
    public class MatrixHelper
    {
        /// <summary>
        /// Pure rotation: translation is zero and scale is one.
        /// </summary>
        public static void CreateFromQuaternion(ref Quaternion rotation, out Matrix4x4 result)
        {
            result = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
        }
    }
}
