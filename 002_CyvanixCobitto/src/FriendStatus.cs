/*
 * Bit flags for friend relationship states, which can combine in one value.
 */
using System;

namespace Cyvanix.Cobitto
{
	[Serializable]
	[Flags]
	public enum FriendStatus : int
	{
		/// <summary>
		/// None is bit 0 rather than zero, so it is a real flag.
		/// </summary>
		None = 1 << 0,
		Me = 1 << 1,
		Connected = 1 << 2,
		Sent = 1 << 3,
		Received = 1 << 4,
		Blocking = 1 << 5,
		Blocked = 1 << 6,

		/// <summary>
		/// Default combines five flags and leaves out Blocking and Blocked.
		/// </summary>
		Default = Me | Connected | Sent | Received | None,
	}
}
