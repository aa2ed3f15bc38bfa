/*
 * Connects the RADIUS server to the cloud. Client lookup searches the server's configured client
 * list. Authentication and challenge calls pack the request fields into a DataEntity and send them
 * over an IRadiusToCloud RPC channel. The cloud's DataEntity reply is returned unchanged, and
 * Request turns it into a RADIUS reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Core;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Dravonex.Core.Extensions;
using System.Linq;

namespace Zalmevik.Cloud.Core.RadiusServer
{
    public class Engine : IRadiusEngine
    {
        private Server m_server;

        internal Engine(Server server)
        {
            InternalContract.IsNotNull(server, nameof(Server));
            m_server = server;
        }

        #region IRadiusEngine

        public DataEntity GetClient(IPAddress address)
        {
            return m_server.Clients.Where(c => address.ToString().Equals(c.Get(RadiusConfig.Fields.ClientAddress, string.Empty)))
                                   .FirstOrDefault();
        }

        public DataEntity Authenticate(IPAddress address, string user, string password, ulong requestHash)
        {
            DataEntity result = null;
            // The reply is captured inside the RPC delegate, so result stays null unless the
            // delegate runs and assigns it. Request treats null as no reply from the cloud.
            ServiceCallHelper.ExecuteCloudRpc<IRadiusToCloud>(channel => 
            {
                var arg = new DataEntity()
                                .Set("ClientAddress", address.ToString())
                                .Set("User", user)
                                .Set("ChallengeAnswer", password)
                                .Set("Hash", requestHash);
                result = channel.AuthenticateV2(arg);                
            }); 

            return result;
        }

        public DataEntity Challenge(IPAddress address, string stateId, string user, string password, ulong requestHash)
        {
            DataEntity result = null;
            ServiceCallHelper.ExecuteCloudRpc<IRadiusToCloud>(channel => 
            {
                // Sends the same fields as Authenticate plus StateId, which carries the State text
                // from the client's earlier challenge.
                var arg = new DataEntity()
                                    .Set("ClientAddress", address.ToString())
                                    .Set("StateId", stateId)
                                    .Set("User", user)
                                    .Set("ChallengeAnswer", password)
                                    .Set("Hash", requestHash);
                result = channel.ChallengeV2(arg);
            }); 

            return result;
        }
        #endregion
    }
}
