/*
 * Holds one shared Vector2 constant, left at its default (0, 0).
 */
using UnityEngine;

namespace Cyvanix.Cobitto
{
    public class Vector2Helper
    {
        public static readonly Vector2 Zero;
    }
}
