using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.Cloud.Mobile.Model
{
    /// <summary>
    /// A connector machine of the tenant, as a trustee of the device container rights: its name
    /// and its computer account's SID.
    /// </summary>
    class Proxy
    {
        public Proxy(SerializedProxy proxy)
            : this(proxy.MachineName, proxy.MachineSid)
        {
        }

        public Proxy(string machineName, string machineSid)
        {
            MachineName = machineName;
            MachineSid = machineSid;
        }

        public string MachineName { get; private set; }

        public string MachineSid { get; private set; }

        public Sid SecurityIdentifier
        {
            get { return Sid.Get(MachineSid); }
        }

        public override string ToString()
        {
            return MachineName + " (" + MachineSid + ")";
        }
    }
}
