/*
 * Holds a friend list; CreateEmpty starts Items as an empty list rather than null.
 */
using System.Collections.Generic;

namespace Cyvanix.Cobitto.Net
{
	#region Friends

	public class Friends
	{
		public	List<Friend>	Items;

		public static Friends	CreateEmpty()
		{
			return new Friends(){
				Items = new List<Friend>()
			};
		}
	}

	#endregion
}
