/*
 * Two-valued channel enum, with Public as the zero default.
 */
namespace Cyvanix.Cobitto.Net
{
	public enum Channel
	{
		Public,
		Private
	}
}
