/*
 * Turns the events of one SSH channel into two readable AsyncStreams. Normal data goes to Stream
 * and to the optional terminal callback, and extended data goes to ExtendedStream. Two
 * manual-reset events let callers block until the channel is ready, as Scp does before its first
 * acknowledgement, or closed, as Shell.Close does. Channel EOF and close both mark the two streams
 * at end, so a blocked reader returns instead of waiting on.
 */
using System;
using System.Text;
using System.IO;
using Zalmevik.Garratia;

using Granados.SSHC;
using Zalmevik.Util;
using System.Threading;

namespace Zalmevik.NetIO.Ssh
{
	class ShellChannelHandler : ISSHChannelEventReceiver
	{
        private TerminalCallback m_terminalCallback;

        private SSHChannel m_channel;
        private AsyncStream m_stream;
        private TextWriter m_log;
        private AsyncStream m_extendedStream;
        private int m_status;
        /// <summary>
        /// Manual reset keeps each event signaled once set, so every later wait returns at once.
        /// </summary>
        private EventWaitHandle m_ready = new EventWaitHandle(false, EventResetMode.ManualReset);
        private EventWaitHandle m_closed = new EventWaitHandle(false, EventResetMode.ManualReset);

        internal ShellChannelHandler(TextWriter log, TerminalCallback callback)
        {
            m_log = log;
            m_stream = new AsyncStream();
            m_terminalCallback = callback;
            m_extendedStream = new AsyncStream();
        }

        /// <summary>
        /// The timeout is handed to both streams; Shell passes its caller's value and the
        /// password-aware Scp calls pass 10000.
        /// </summary>
        internal ShellChannelHandler(TextWriter log, int timeout, TerminalCallback callback)
        {
            m_log = log;
            m_stream = new AsyncStream(timeout);
            m_terminalCallback = callback;
            m_extendedStream = new AsyncStream(timeout);
        }

        public void WaitReady(int to)
        {
            // The wait result is discarded, so after to milliseconds the caller continues whether
            // or not the channel became ready.
            m_ready.WaitOne(to, false);
        }

        public void WaitClosed(int to)
        {
            m_closed.WaitOne(to, false);
        }

        public AsyncStream Stream
        {
            get { return m_stream; }
        }

        public AsyncStream ExtendedStream
        {
            get { return m_extendedStream; }
        }

        public void Connect(SSHChannel ch)
        {
            m_channel = ch;
        }

        public void OnChannelCreated(SSHChannel channel)
        {
            m_channel = channel;
        }

        public void OnData(byte[] data, int offset, int length)
        {
            Log.Trace("Incoming data...\n" + Encoding.ASCII.GetString(data, offset, length));
            // Data is buffered before the callback runs, so expect matching sees it even when no
            // callback was given.
            m_stream.Write(data, offset, length);
            if (m_terminalCallback != null)
            {
                m_terminalCallback(m_channel, Encoding.ASCII.GetString(data, offset, length));
            }
        }

        public void OnChannelClosed()
        {
            Log.Information("Channel closed");
            m_closed.Set();
            m_stream.SetEof();
            m_extendedStream.SetEof();
        }

        public void OnChannelEOF()
        {
            Log.Information("Channel EOF");
            m_stream.SetEof();
            m_extendedStream.SetEof();
        }

        /// <summary>
        /// The type is ignored, and all extended data, where Scp looks for its password prompt,
        /// lands in one stream.
        /// </summary>
        public void OnExtendedData(int type, byte[] data)
        {
            Log.Information("EXTENDED DATA: " + Encoding.ASCII.GetString(data));
            m_extendedStream.Write(data, 0, data.Length);
        }

        public void OnChannelReady()
        {
            m_ready.Set();
        }

        public void OnChannelError(Exception error, string msg)
        {
            Log.Information("Channel ERROR: " + msg);
        }

        public void OnMiscPacket(byte type, byte[] data, int offset, int length)
        {
            Log.Information("Misc: " + type);
        }

        public void OnExitStatus(int status)
        {
            m_status = status;
        }
    }
}
