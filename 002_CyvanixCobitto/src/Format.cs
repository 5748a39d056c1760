/*
 * Lists the element formats a value can take, with None as the zero default.
 */
using System;
using UnityEngine;

namespace Cyvanix.Cobitto
{
	[System.Serializable]
	public enum Format
	{
		None,
		Single,
		Vector2,
		Vector3,
		Vector4,
		DualQuaternion,
		Short,
		Short4,
		Int32,
		Rgb24,
		Rgba32,
		Prgba32,
		Palette8Rgba32,
		SByte4,
	}
}
