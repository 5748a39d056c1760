/*
 * Shared network enums for message codes, topics, groups, membership, direction and sign actions,
 * plus a result callback delegate.
 */
using System;

namespace Cyvanix.Cobitto.Net
{
	[Serializable]
	public enum MessageCode
	{
		Unknown,
		Error,
		Success,
		GroupNameExists
	}

	[Serializable]
	public enum TopicStyle
	{
		Default,
		Important
	}

	[Serializable]
	public enum GroupType
	{
		Mine,
		Invited,
		Joined,
	}

	[Serializable]
	public enum GroupPermission
	{
		Private,
		Public,
		Pair,
		Forum
	}

	[Serializable]
	[Flags]
	public enum MemberStatus
	{
		/// <summary>
		/// Membership flags start at bit 0, so default(MemberStatus), which is zero, matches no
		/// named member.
		/// </summary>
		NotJoined = 1 << 0,
		Joined = 1 << 1,
		Waiting = 1 << 2,
		Blocked = 1 << 3,
	}

	[Serializable]
	public enum Direction : int
	{
		/// <summary>
		/// Values are set explicitly from 0 to 3, with None as zero.
		/// </summary>
		None = 0,
		Previous = 1,
		Current = 2,
		Next = 3
	}

	[Serializable]
	public enum SignAction
	{
		SignIn,
		SignUp,
	}

	/// <summary>
	/// Callback that receives a Result of T together with an Exception.
	/// </summary>
	public delegate void React<T>(Result<T> react, Exception ex);
}
