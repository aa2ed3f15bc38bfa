using Zalmevik.Garratia.Vegas.Common;

namespace Zalmevik.Garratia.Vegas.Client
{
    /// <summary>
    /// Interface for passing requests to the broker for configuration access
    /// and for service access.
    /// </summary>
    public interface IClientChannel
    {
        /// <summary>
        /// Begin a request packet.
        /// </summary>
        /// <param name="reply">true if the caller expects response to this packet</param>
        /// <returns>A memory writer for the caller to fill in</returns>
        MemoryWriter StartPacket(bool reply);

        /// <summary>
        /// Send the request packet to the vcm.
        /// </summary>
        /// <param name="memoryWriter">The packet to send</param>
        void Write(MemoryWriter memoryWriter);

        /// <summary>
        /// Close the sync channel.
        /// Wrap it in a try/finally.
        /// </summary>
        void Close();
    }
}
