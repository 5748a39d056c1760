/*
 * Holds shared read-only Vector3 constants: the three unit axes, zero, all ones, and up.
 */
using UnityEngine;

namespace Cyvanix.Cobitto
{
    public class Vector3Helper
    {
        public static readonly Vector3 UnitX = new Vector3(1, 0, 0);
        public static readonly Vector3 UnitY = new Vector3(0, 1, 0);
        public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);
        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 One = new Vector3(1, 1, 1);
        /// <summary>
        /// Up has the same value as UnitY.
        /// </summary>
        public static readonly Vector3 Up = new Vector3(0, 1, 0);
    }
}
