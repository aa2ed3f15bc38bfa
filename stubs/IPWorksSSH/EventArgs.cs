// Stand-in for nsoftware IP*Works! SSH (the licensed SSH daemon and exec client the server suite
// hosts): the event arguments the callers read, and set where the handler answers (Accept,
// Success, AvailableMethods).
using System;

namespace nsoftware.IPWorksSSH
{
    public class SexecSSHServerAuthenticationEventArgs : EventArgs
    {
        public bool Accept { get; set; }
    }

    public class SexecStderrEventArgs : EventArgs
    {
        public string Text { get; internal set; }
    }

    public class SexecStdoutEventArgs : EventArgs
    {
        public string Text { get; internal set; }
    }

    public class SshdaemonConnectedEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public int StatusCode { get; internal set; }
        public string Description { get; internal set; }
    }

    public class SshdaemonConnectionRequestEventArgs : EventArgs
    {
        public string Address { get; internal set; }
        public int Port { get; internal set; }
        public bool Accept { get; set; }
    }

    public class SshdaemonDisconnectedEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public int StatusCode { get; internal set; }
        public string Description { get; internal set; }
    }

    public class SshdaemonErrorEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public int ErrorCode { get; internal set; }
        public string Description { get; internal set; }
    }

    public class SshdaemonSSHChannelClosedEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string ChannelId { get; internal set; }
    }

    public class SshdaemonSSHChannelDataInEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string ChannelId { get; internal set; }
        public byte[] DataB { get; internal set; }
    }

    public class SshdaemonSSHChannelEOFEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string ChannelId { get; internal set; }
    }

    public class SshdaemonSSHChannelOpenRequestEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string ChannelId { get; internal set; }
        public string Service { get; internal set; }
        public string Parameters { get; internal set; }
        public bool Accept { get; set; }
    }

    public class SshdaemonSSHChannelOpenedEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string ChannelId { get; internal set; }
    }

    public class SshdaemonSSHChannelReadyToSendEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string ChannelId { get; internal set; }
    }

    public class SshdaemonSSHChannelRequestEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string ChannelId { get; internal set; }
        public string RequestType { get; internal set; }
        public string Packet { get; internal set; }
        public byte[] PacketB { get; internal set; }
        public bool Success { get; set; }
    }

    public class SshdaemonSSHChannelRequestedEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string ChannelId { get; internal set; }
        public string RequestType { get; internal set; }
        public string Packet { get; internal set; }
    }

    public class SshdaemonSSHServiceRequestEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string Service { get; internal set; }
        public bool Accept { get; set; }
    }

    public class SshdaemonSSHStatusEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string Message { get; internal set; }
    }

    public class SshdaemonSSHUserAuthRequestEventArgs : EventArgs
    {
        public string ConnectionId { get; internal set; }
        public string User { get; internal set; }
        public string Service { get; internal set; }
        public string AuthMethod { get; internal set; }
        public string AuthParam { get; internal set; }
        public bool Accept { get; set; }
        public bool PartialSuccess { get; set; }
        public string AvailableMethods { get; set; }
    }

}
