/*
 * Uint bit flags for move contexts, where None is zero and eleven flags take bits 0 through 10.
 */
using System;

namespace Cyvanix.Cobitto
{
	[System.Serializable]
	[Flags]
	public enum MoveContext : uint
	{
		None = 0,
		Standby = 1 << 0,
		Prepare = 1 << 1,
		Open = 1 << 2,
		Close = 1 << 3,
		Quiet = 1 << 4,
		Move = 1 << 5,
		Rage = 1 << 6,
		Step = 1 << 7,
		Translate = 1 << 8,
		Mistake = 1 << 9,
		Dress = 1 << 10,
	}
}
