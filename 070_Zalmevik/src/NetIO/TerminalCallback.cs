/*
 * Receives terminal message text together with the object that raised it.
 */
namespace Zalmevik.NetIO
{
	public delegate void TerminalCallback(object sender, string message);
}
