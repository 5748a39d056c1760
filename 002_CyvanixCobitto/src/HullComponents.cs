/*
 * Byte enum naming each subset of x, y, z and w, with x=1, y=2, z=4 and w=8, so xyzw is 15.
 */
using UnityEngine;

namespace Cyvanix.Cobitto
{
	[System.Serializable]
	public enum HullComponents : byte
	{
		None,
		x,
		y,
		xy,
		z,
		xz,
		yz,
		xyz,
		w,
		xw,
		yw,
		xyw,
		zw,
		xzw,
		yzw,
		xyzw,
	}
}
