/*
 * Interface for network objects identified by a settable Guid Id.
 */
using System;

namespace Cyvanix.Cobitto.Net
{
	public interface Entity
	{
		Guid Id { get; set; }
	}
}
