/*
 * RPC contract for a RADIUS server. It accepts server configuration and authenticates a user by
 * passcode through a named RADIUS server; V2 also passes a session entity.
 */
using Zalmevik.Dravonex.Data;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IRadiusServerRpc
    {

        void SetServerConfig(DataEntity config);

        DataEntity AuthenticateUserByPasscode(string radiusName, string username, string passcode);

        DataEntity AuthenticateUserByPasscodeV2(string radiusName, string username, string passcode, DataEntity session);
    }
}
