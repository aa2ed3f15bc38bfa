/*
 * Pairs one address, held as a long, with the list of credential entities to try on it. IpAddress
 * converts the long on each read, and ToString renders both for logging.
 */
using System.Collections.Generic;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using System.Net;
using Zalmevik.Garratia;

namespace Zalmevik.Server.Discovery
{
    public class IpInfo
    {
        public long Ip { get; set; }
        public List<DataEntity> Credentials { get; set; }

        public IPAddress IpAddress => NetworkUtils.LongToIpAddress(Ip);

        public override string ToString()
        {
            return $"(IpAddress={IpAddress}, Credentials={Credentials.ListToString(c => c.Dump("Password"))})";
        }
    }
}
