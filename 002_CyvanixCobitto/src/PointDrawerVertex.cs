/*
 * Per-point vertex with a position, a size and a nullable Color, so a point may carry no color.
 */
using UnityEngine;

namespace Cyvanix.Cobitto
{
	public struct PointDrawerVertex
	{
		public Vector3 Position;
		public Color32? Color;
		public float Size;
	}
}
