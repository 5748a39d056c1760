/*
 * Plain mutable holder for offset, stride, format, semantic name and index, with no validation.
 */
using Cyvanix.Cobitto;

namespace Cyvanix.Cobitto
{
	public class Layout
	{
		public int				Offset;
		public int				Stride;
		public Format			Format;
		public string			Semantic;
		public int				SemanticIndex;

		public Layout ()
		{
		}
	}
}
