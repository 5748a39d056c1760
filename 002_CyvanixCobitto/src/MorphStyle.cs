/*
 * Declares a morph style enum whose only value is Absolute, plus a position-only runtime morph
 * vertex.
 */
namespace Cyvanix.Cobitto
{
	public enum MorphStyle : byte
	{
		Absolute,
	}

	public struct RuntimeMorphVertex
	{
		public UnityEngine.Vector3 Position;
	}
}
