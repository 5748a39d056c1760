/*
 * A plain data entity with four string fields, a last-update time and a settable Guid Id.
 */
using System;

namespace Cyvanix.Cobitto.Net
{
	#region Notification

	public class	Notification : Entity
	{
		public String	Type;
		public String	Name;
		public String	Body;
		public String	Scene;
		public DateTime	LastUpdated;

		public	Guid Id {get; set;}
	}

	#endregion
}
