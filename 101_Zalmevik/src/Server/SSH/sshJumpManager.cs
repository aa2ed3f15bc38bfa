/*
 * Forwards SSH jump lookups and session event logging to the cloud over RPC. Each method opens an
 * IPVToCloud call through ServiceCallHelper.ExecuteCloudRpc, passes its arguments through
 * unchanged, and copies the reply out of the delegate into a local variable that it then returns.
 * The class keeps no state of its own, so its calls are independent and can be made in any order.
 */
using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Interface;
using System.Collections.Generic;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Server.SSH
{
    public class SshJumpManager : ISshJumpManager
    {

        public JumpSessionDescription GetDescFromToken(string token)
        {
            // Starts as null and is only replaced inside the delegate, so the method returns null
            // whenever the delegate never assigns it.
            JumpSessionDescription desc = null;
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
            {
                desc = channel.GetDescFromToken(token);
            });
            return desc;
        }

        public List<ResourceInfo> GetResourcesByHostName(string userName, string hostName)
        {
            List<ResourceInfo> resources = null;
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
            {
                resources = channel.GetResourcesByHostName(userName, hostName);
            });
            return resources;
        }

        /// <summary>
        /// The nullable jump type is passed on as given, so a null filter reaches the cloud call
        /// unchanged.
        /// </summary>
        public List<AccountInfo> GetResourceAccountsByName(string userName, string hostName, string accountName, JumpType? jumpType)
        {
            List<AccountInfo> resources = null;
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
            {
                resources = channel.GetResourceAccountsByName(userName, hostName, accountName, jumpType);
            });
            return resources;
        }

        /// <summary>
        /// Returns the challenge id the cloud hands back, or null if the delegate never assigned
        /// one.
        /// </summary>
        public string GetResourceChallenge(string userName, string resourceId)
        {
            string challengeId = null;
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
            {
                challengeId = channel.GetResourceChallenge(userName, resourceId);
            });
            return challengeId;
        }

        public JumpSessionDescription GetDescFromParams(string userName, string resourceId, string accountName, JumpType? jumpType)
        {
            JumpSessionDescription desc = null;
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
            {
                desc = channel.GetDescFromParams(userName, resourceId, accountName, jumpType);
            });
            return desc;
        }

        public void LogSessionEvent(DataEntity eventData)
        {
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
            {
                channel.LogSessionEvent(eventData);
            });

        }

        /// <summary>
        /// Goes to the cloud's LogDisconnectSessionEvent; the remote method name differs in word
        /// order from this one.
        /// </summary>
        public void LogSessionDisconnectEvent(DataEntity eventData)
        {
            ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
            {
                channel.LogDisconnectSessionEvent(eventData);
            });

        }  
    }
}
