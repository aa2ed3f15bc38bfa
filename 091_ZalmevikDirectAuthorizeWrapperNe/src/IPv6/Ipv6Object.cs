using Zalmevik.DirectAuthorize.Wrapper.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6
{
    /// <summary>
    /// A plain pair of strings. The values are not parsed or checked here.
    /// </summary>
    public class Ipv6Object
    {
        public Ipv6Object(string ip, string prefix)
        {
            IP = ip;
            Prefix = prefix;
        }

        public string IP
        {
            get;
            set;
        }
        public string Prefix
        {
            get;
            set;
        }
    }
}
