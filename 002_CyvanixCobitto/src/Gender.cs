/*
 * Byte-sized gender enum; Both is 3, equal to Male and Female's values combined.
 */
using System;

namespace Cyvanix.Cobitto
{
	[Serializable]
	public enum Gender : byte
	{
		None,
		Male,
		Female,
		Both,
	}
}
