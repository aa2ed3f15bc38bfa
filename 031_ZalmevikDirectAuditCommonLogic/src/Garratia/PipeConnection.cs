// Zalmevik.Garratia (070) named pipe connections that 002 and 033 call and 070 does not hold yet
// (070 holds only their interface, IInterProcessConnection).
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Zalmevik.Garratia.Core.NamedPipe
{
    /// <summary>
    /// A named pipe failure (creation, connection, transfer).
    /// </summary>
    [Serializable]
    public class NamedPipeIOException : IOException
    {
        public NamedPipeIOException(string message, Exception inner) : base(message, inner) { }

        protected NamedPipeIOException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// One end of a named pipe that carries text in fixed-size UTF-8 blocks (each block one
    /// message, padded with zero bytes).
    /// </summary>
    public abstract class PipeConnection : IInterProcessConnection
    {
        private readonly int m_blockSize;
        private InterProcessConnectionState m_state = InterProcessConnectionState.NotSet;

        protected PipeConnection(int blockSize)
        {
            m_blockSize = blockSize;
        }

        protected abstract PipeStream Stream { get; }

        public int NativeHandle
        {
            get { return Stream.SafePipeHandle.DangerousGetHandle().ToInt32(); }
        }

        public abstract void Connect();

        public InterProcessConnectionState GetState()
        {
            return m_state;
        }

        protected void SetState(InterProcessConnectionState state)
        {
            m_state = state;
        }

        /// <summary>
        /// The next block as text, or null when the other end closed the pipe.
        /// </summary>
        public string Read()
        {
            byte[] block = ReadBytes();
            if (block == null)
            {
                return null;
            }
            int length = Array.IndexOf(block, (byte)0);
            return Encoding.UTF8.GetString(block, 0, length < 0 ? block.Length : length);
        }

        public byte[] ReadBytes()
        {
            byte[] block = new byte[m_blockSize];
            int read = 0;
            try
            {
                SetState(InterProcessConnectionState.Reading);
                while (read < block.Length)
                {
                    int n = Stream.Read(block, read, block.Length - read);
                    if (n == 0)
                    {
                        break;
                    }
                    read += n;
                }
            }
            catch (IOException e)
            {
                throw new NamedPipeIOException("Failed to read from the pipe", e);
            }
            SetState(InterProcessConnectionState.ReadData);
            return read == 0 ? null : block;
        }

        public void Write(string text)
        {
            byte[] block = new byte[m_blockSize];
            Encoding.UTF8.GetBytes(text, 0, text.Length, block, 0);
            WriteBytes(block);
        }

        public void WriteBytes(byte[] bytes)
        {
            try
            {
                SetState(InterProcessConnectionState.Writing);
                Stream.Write(bytes, 0, bytes.Length);
                Stream.Flush();
                SetState(InterProcessConnectionState.WroteData);
            }
            catch (IOException e)
            {
                throw new NamedPipeIOException("Failed to write to the pipe", e);
            }
        }

        public void Close()
        {
            SetState(InterProcessConnectionState.Closing);
            Stream.Dispose();
            SetState(InterProcessConnectionState.Closed);
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// The server end: one instance of the pipe (a second server of the same name fails to be
    /// created), waiting for its one client.
    /// </summary>
    public class ServerPipeConnection : PipeConnection
    {
        private readonly NamedPipeServerStream m_stream;

        public ServerPipeConnection(string name, uint outBuffer, uint inBuffer, int maxReadBytes, bool secure)
            : base(maxReadBytes)
        {
            try
            {
                SetState(InterProcessConnectionState.Creating);
                m_stream = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, (int)inBuffer, (int)outBuffer);
                SetState(InterProcessConnectionState.Created);
            }
            catch (IOException e)
            {
                throw new NamedPipeIOException("Failed to create pipe " + name, e);
            }
        }

        protected override PipeStream Stream
        {
            get { return m_stream; }
        }

        public override void Connect()
        {
            SetState(InterProcessConnectionState.WaitingForClient);
            m_stream.WaitForConnection();
            SetState(InterProcessConnectionState.ConnectedToClient);
        }
    }

    /// <summary>
    /// The client end, on this machine.
    /// </summary>
    public class ClientPipeConnection : PipeConnection
    {
        private const int BlockSize = 4096;
        private const int ConnectTimeout = 30000;
        private readonly NamedPipeClientStream m_stream;

        public ClientPipeConnection(string name)
            : base(BlockSize)
        {
            m_stream = new NamedPipeClientStream(".", name, PipeDirection.InOut);
        }

        protected override PipeStream Stream
        {
            get { return m_stream; }
        }

        public override void Connect()
        {
            SetState(InterProcessConnectionState.ConnectingToServer);
            try
            {
                m_stream.Connect(ConnectTimeout);
            }
            catch (IOException e)
            {
                throw new NamedPipeIOException("Failed to connect to the pipe", e);
            }
            SetState(InterProcessConnectionState.ConnectedToServer);
        }
    }
}
