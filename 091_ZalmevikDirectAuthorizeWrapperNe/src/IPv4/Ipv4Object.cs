/*
 * Holds one IPv4 address and subnet mask as plain strings, with no format check.
 */
using Zalmevik.DirectAuthorize.Wrapper.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv4
{
    public class Ipv4Object
    {
        public Ipv4Object(string ip, string mask)
        {
            IP = ip;
            Mask = mask;
        }

        public string IP
        {
            get;
            set;
        }
        public string Mask
        {
            get;
            set;
        }
    }
}
