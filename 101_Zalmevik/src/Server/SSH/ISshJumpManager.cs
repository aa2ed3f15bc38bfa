using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Interface;
using System.Collections.Generic;

namespace Zalmevik.Server.SSH
{
    /// <summary>
    /// The lookups and session events the SSH jump server hands to the cloud (SshJumpManager does it
    /// over IPVToCloud).
    /// </summary>
    public interface ISshJumpManager
    {
        JumpSessionDescription GetDescFromToken(string token);

        List<ResourceInfo> GetResourcesByHostName(string userName, string hostName);

        List<AccountInfo> GetResourceAccountsByName(string userName, string hostName, string accountName, JumpType? jumpType);

        string GetResourceChallenge(string userName, string resourceId);

        JumpSessionDescription GetDescFromParams(string userName, string resourceId, string accountName, JumpType? jumpType);

        void LogSessionEvent(DataEntity eventData);

        void LogSessionDisconnectEvent(DataEntity eventData);
    }
}
