/*
 * Wraps one Ipv4Object as a list row whose IP and Mask properties feed the two ListView columns
 * through their attributes.
 */
using Zalmevik.DirectAuthorize.Wrapper.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv4
{
    public class Ipv4IpModel : BaseModel
    {
        private Ipv4IpModel()
        {
        }

        /// <summary>
        /// The private constructor makes this the only way to build a row, and IpObject is set once
        /// here.
        /// </summary>
        public static Ipv4IpModel Create(Ipv4Object ipObject)
        {
            Ipv4IpModel ipv4IpModel = new Ipv4IpModel();
            ipv4IpModel.IpObject = ipObject;
            return ipv4IpModel;
        }

        // The object this Model represents
        public Ipv4Object IpObject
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
                // A row created with a null object throws when the view reads this column.
                return IpObject.IP;
            }
        }

        [ListViewColumn(Name = "Subnet mask", Width = 165)]
        public string Mask
        {
            get
            {
                return IpObject.Mask;
            }
        }
    }
}
