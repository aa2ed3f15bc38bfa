/*
 * Two kinds of file content: plain text or binary.
 */
namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
	public enum FileType
	{
		PlainText,
		Binary
	}
}
