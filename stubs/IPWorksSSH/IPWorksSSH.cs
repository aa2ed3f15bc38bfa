// Stand-in for nsoftware IP*Works! SSH (the licensed SSH daemon and exec client the server suite
// hosts), which no registry serves: the classes, members and events the callers use. The product
// runs only under a runtime licence, and this stand-in has none: starting the daemon or logging the
// client on fails with the licence error, as the product does without a licence.
using System;

namespace nsoftware.IPWorksSSH
{
    public class IPWorksSSHException : Exception
    {
        public IPWorksSSHException(int code, string message) : base(message)
        {
            Code = code;
        }

        public int Code { get; }
    }

    internal static class License
    {
        /// <summary>
        /// The runtime licence check: no licence is installed with this stand-in, so it always
        /// refuses.
        /// </summary>
        internal static void Check(string runtimeLicense)
        {
            throw new IPWorksSSHException(1, "No valid runtime license was found for IPWorks SSH.");
        }
    }

    public class Sshdaemon : IDisposable
    {
        public string RuntimeLicense { get; set; }

        public void Dispose()
        {
        }
    }

    public class SSHConnection
    {
    }

    public class Sexec : IDisposable
    {
        public string RuntimeLicense { get; set; }

        public void Dispose()
        {
        }
    }
}
