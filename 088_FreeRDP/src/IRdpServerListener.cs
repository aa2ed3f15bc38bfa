/*
 * Receives newly accepted server connections; logging comes through the inherited ILogger.
 */
namespace FreeRDP
{
	public interface IRdpServerListener : ILogger
	{
		void ConnectionAccepted(RdpServerConnection rdpServerConnection);
	}
}
