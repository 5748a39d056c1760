/*
 * Interface for keys that carry a settable float Time.
 */
using UnityEngine;

namespace Cyvanix.Cobitto
{
	public interface TimeKey
	{
		float Time { get; set; }
	}
}
