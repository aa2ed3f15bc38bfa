using System.Net;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.RadiusServer
{
    /// <summary>
    /// What the RADIUS server asks of the connector: the configured client (NAS) behind an
    /// address, and the cloud's decision on an Access-Request (first try or challenge answer).
    /// </summary>
    internal interface IRadiusEngine
    {
        DataEntity GetClient(IPAddress address);

        DataEntity Authenticate(IPAddress address, string user, string password, ulong requestHash);

        DataEntity Challenge(IPAddress address, string stateId, string user, string password, ulong requestHash);
    }

    /// <summary>
    /// RADIUS attribute types (RFC 2865 section 5).
    /// </summary>
    internal enum AvpId : byte
    {
        UserName = 1,
        UserPassword = 2,
        CHAPPassword = 3,
        NASIPAddress = 4,
        NASPort = 5,
        ServiceType = 6,
        FramedProtocol = 7,
        FramedRouting = 10,
        FramedIPXNetwork = 23,
        ReplyMessage = 18,
        State = 24,
        Class = 25,
        VendorSpecific = 26,
        SessionTimeout = 27,
        CallingStationId = 31,
        ProxyState = 33,
        NASIdentifier = 32,
        NASPortType = 61,
        MessageAuthenticator = 80
    }
}
