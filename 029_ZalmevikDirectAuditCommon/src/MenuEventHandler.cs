/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace Zalmevik.DirectAudit.Common
{
	public delegate void MenuEventHandler();
}
