/*
 * Shared Vector4 constants; Zero keeps its default, all components 0.
 */
using UnityEngine;

namespace Cyvanix.Cobitto
{  
    public class Vector4Helper
    {
        public static readonly Vector4 Zero;
        public static readonly Vector4 One = new Vector4(1, 1, 1, 1);
    }
}
