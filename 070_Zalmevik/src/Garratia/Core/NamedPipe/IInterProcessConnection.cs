using System;

namespace Zalmevik.Garratia.Core.NamedPipe
{
    // This is the interface between socket connection and the connection wrapper structure
    //   1. The first layer is to include the I/O streams to distinguish kinds of socket connection.
    //   2. The second layer is to manage the socket connection in order to Connect, Close, Read and Write.
    public interface IInterProcessConnection : IDisposable
    {
        /// <summary>
        /// The connection state moves from creation, through connect and read/write, to close.
        /// Error can be entered from any step.
        /// </summary>
        int NativeHandle { get; }

        void Connect();

        void Close();

        string Read();

        byte[] ReadBytes();

        void Write(string text);

        void WriteBytes(byte[] bytes);

        InterProcessConnectionState GetState();
    }

    /// <summary>
    /// Covers both ends of the connection: client states (ConnectingToServer, ConnectedToServer)
    /// and server states (WaitingForClient, ConnectedToClient).
    /// </summary>
    public enum InterProcessConnectionState
    {
        NotSet,
        Error,
        Creating,
        Created,
        WaitingForClient,
        ConnectedToClient,
        ConnectingToServer,
        ConnectedToServer,
        Reading,
        ReadData,
        Writing,
        WroteData,
        Flushing,
        FlushedData,
        Disconnecting,
        Disconnected,
        Closing,
        Closed,
    }
}
