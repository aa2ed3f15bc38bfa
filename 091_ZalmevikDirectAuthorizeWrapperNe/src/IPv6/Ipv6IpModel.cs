using Zalmevik.DirectAuthorize.Wrapper.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6
{
    /// <summary>
    /// One row of the IP list. It can only be created through Create, so IpObject is set from the
    /// start. Create itself accepts null.
    /// </summary>
    public class Ipv6IpModel : BaseModel
    {
        private Ipv6IpModel()
        {
        }

        public static Ipv6IpModel Create(Ipv6Object ipObject)
        {
            Ipv6IpModel ipv4IpModel = new Ipv6IpModel();
            ipv4IpModel.IpObject = ipObject;
            return ipv4IpModel;
        }

        // The object this Model represents
        public Ipv6Object IpObject
        {
            get;
            private set;
        }

        // A property only for the ListView, has attribute
        [ListViewColumn(Name = "IP address", Width = 165)]
        public string IP
        {
            get
            {
                return IpObject.IP;
            }
        }

        /// <summary>
        /// With automatic configuration the prefix is empty.
        /// </summary>
        [ListViewColumn(Name = "Subnet prefix length", Width = 165)]
        public string Prefix
        {
            get
            {
                return IpObject.Prefix;
            }
        }
    }
}
