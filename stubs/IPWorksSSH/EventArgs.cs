// Stand-in for nsoftware IP*Works! SSH (the licensed SSH daemon and exec client the server suite
// hosts), which no registry serves: the classes, members and events the callers use. The product
// runs only under a runtime licence, and this stand-in has none: starting the daemon or logging the
// client on fails with the licence error, as the product does without a licence.
using System;

namespace nsoftware.IPWorksSSH
{
    public class SexecSSHServerAuthenticationEventArgs : EventArgs
    {
    }

    public class SexecStderrEventArgs : EventArgs
    {
    }

    public class SexecStdoutEventArgs : EventArgs
    {
    }

    public class SshdaemonConnectedEventArgs : EventArgs
    {
    }

    public class SshdaemonConnectionRequestEventArgs : EventArgs
    {
    }

    public class SshdaemonDisconnectedEventArgs : EventArgs
    {
    }

    public class SshdaemonErrorEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHChannelClosedEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHChannelDataInEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHChannelEOFEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHChannelOpenRequestEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHChannelOpenedEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHChannelReadyToSendEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHChannelRequestEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHChannelRequestedEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHServiceRequestEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHStatusEventArgs : EventArgs
    {
    }

    public class SshdaemonSSHUserAuthRequestEventArgs : EventArgs
    {
    }

}
