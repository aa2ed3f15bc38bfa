/*
 * Callbacks from a server-side RDP peer: credentials after connect, activation, keyboard and mouse
 * input, screen refresh and output suppression.
 */
namespace FreeRDP
{
	public interface IRdpPeerListener : IClipboardServerListener, ILogger
	{
		bool PostConnect(string userName, string domain, string password);
		void Activate();
		void KeyboardEvent(ushort flags, ushort scanCode);
		void MouseEvent(ushort flags, ushort x, ushort y);
		void RefreshRect(byte count, nint areas);
		void SuppressOutput(byte allow, nint area);
	}
}
