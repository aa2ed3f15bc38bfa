using System;
using System.Collections.Generic;
using System.ServiceModel;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Interface for the core service.
    /// </summary>
    public interface ICoreService
    {
        /// <summary>
        /// Tells the proxy to ping us, the end result is a
        /// request for master.
        /// </summary>
        /// <param name="customerId">The customer making the request.</param>
        /// <param name="proxyId">The proxy ID of the proxy to ping.</param>
        void RequestPing(string customerId, string proxyId);

        /// <summary>
        /// Gets the master for a particular customer.
        /// </summary>
        /// <param name="customerId">Customer to get master for.</param>
        /// <returns></returns>
        string GetMaster(string customerId);

        /// <summary>
        /// Gets the master for a particular customer and
        /// feature.
        /// </summary>
        /// <param name="customerId">CustomerId to get master for.</param>
        /// <param name="feature">Feature to get master for.</param>
        /// <returns></returns>
        string GetMaster(string customerId, string feature);

        /// <summary>
        /// Informs us that we need to re-resolve parent masters.
        /// </summary>
        /// <param name="checkMasterParam"></param>
        ConnectorNotificationCheckMasterResult ConnectorNotificationCheckMaster(ConnectorNotificationCheckMasterParam checkMasterParam);

        /// <summary>
        /// Retrieves settings from the server.
        /// </summary>
        /// <param name="customerId">Customer to Get Settings For.</param>
        /// <param name="keys">Keys to lookup</param>
        /// <returns>Map of settings</returns>
        Dictionary<string, string> GetSettings(string customerId, List<string> keys);

        /// <summary>
        /// Sets some settings on the server.
        /// </summary>
        /// <param name="customerId">Customer to set settings for.</param>
        /// <param name="data">Data to set.</param>
        /// <returns></returns>
        bool SetSettings(string customerId, Dictionary<string, SettingsData> data);

        /// <summary>
        /// Sync the setting (actually set_key -> get_key)
        /// </summary>
        /// <param name="dataToUpload">Data to set.</param>
        /// <param name="keysForDownload">Keys to lookup</param>
        /// <returns>Map of settings</returns>
        Dictionary<string, string> SyncSettings(Dictionary<string, SettingsData> dataToUpload,
            List<string> keysForDownload);

        /// <summary>
        /// Informs the caller of the current version of the interface.
        /// </summary>
        /// <returns></returns>
        string InterfaceVersion();

        /// <summary>
        /// Informs TRM of the current version of the interface.
        /// </summary>
        /// <returns></returns>
        void ProxyHello();

        /// <summary>
        /// Friendly version of ProxyHello that accepts an argument
        /// </summary>
        /// <param name="proxyVersion"></param>
        void ProxyHello(string proxyVersion);

        /// <summary>
        /// Send extra information about proxy during hello
        /// </summary>
        /// <param name="helloArg"></param>
        void ProxyHello_v2(ProxyHelloArgument helloArg);

        /// <summary>
        /// Informs TRM that the proxy being used to answer the
        /// request is going down.
        /// </summary>
        void ProxyGoodbye();

        /// <summary>
        /// For storing an audit event in TRM across a service bus
        /// channel.
        /// </summary>
        /// <param name="eventType">The type of audit event.</param>
        /// <param name="jsonEvent">The json attribute encoded event.</param>
        void StoreAuditEvent(string eventType, string jsonEvent);

        /// <summary>
        /// Parameters:
        /// CustomerID
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        string GetSoftwareUpdateLocation(Dictionary<string, string> parameters);

        /// <summary>
        /// Used by the PingUnreachableProxy service to determine if a proxy is
        /// unavailable.
        /// </summary>
        /// <returns></returns>
        PingResult PingProxyIfNotOnline();

        /// <summary>
        /// This returns an EncryptActionResult instead of throwing.
        /// </summary>
        EncryptActionResult EncryptString(string value);

        /// <summary>
        /// This is the reverse of EncryptString and uses the same result type.
        /// </summary>
        EncryptActionResult DecryptString(string value);

        /// <summary>
        /// This sends to a single recipient; the overload below takes a list. text and html are
        /// passed separately.
        /// </summary>
        bool SendMail(string from, string to, string subject, string text, string html);

        /// <summary>
        /// This overload sends to a list of recipients.
        /// </summary>
        bool SendMail(string from, List<string> to, string subject, string text, string html);

        /// <summary>
        /// methodName selects the method to call; its arguments are passed as JSON strings.
        /// </summary>
        string ExecuteRedirectedMethod(string methodName, string rpcInfoJson, string argumentJson, string username);

        /// <summary>
        /// The result is a map of string keys to string values.
        /// </summary>
        Dictionary<string, string> IndicateIwaCompatibility();

        /// <summary>
        /// Called by CoreProxy, do not call.
        /// </summary>
        /// <returns></returns>
        string GetOneTimePassword();

        /// <summary>
        /// This service forwards the given stringified event nodes to the log pipe on the CPS belonging to the customer for which this user logged in.
        /// </summary>
        /// <param name="jsonEvent">The stringified event.</param>
        /// <returns></returns>
        string ForwardedWriteEvent(string jsonEvent);

        /// <summary>
        /// Log data arrives in blocks; state marks whether more blocks follow, the transfer is
        /// complete, or it was canceled.
        /// </summary>
        void PullLogData(Guid proxyId, string directory, PullLogState state, byte[] data);

        /// <summary>
        /// This sends three separate lists: removed, added and changed entries.
        /// </summary>
        void NotifyUsersChanged(List<SerializedDirectoryEntry> removed, List<SerializedDirectoryEntry> added,
            List<SerializedDirectoryEntry> changed);

        /// <summary>
        /// This is the same as NotifyUsersChanged but covers all entity types.
        /// </summary>
        void NotifyEntitiesChanged(List<SerializedDirectoryEntry> removed, List<SerializedDirectoryEntry> added, List<SerializedDirectoryEntry> changed);
        /// <summary>
        /// Each changed item is a pair of entries, so both the old and the new state are sent.
        /// </summary>
        void NotifyEntitiesChanged2(List<SerializedDirectoryEntry> removed, List<SerializedDirectoryEntry> added,
            List<Tuple<SerializedDirectoryEntry, SerializedDirectoryEntry>> changed);

        /// <summary>
        /// DCAMINT-2029 Connector: Send the domain information
        /// </summary>
        /// <param name="proxyDomainInfoList">A list of domain entity object with domain FQDN, User Parameter List and Entity OU</param>
        [Obsolete]
        void NotifyDomains_v2(List<ProxyDomainInfo> proxyDomainInfoList, DataEntity domainTopology);

        /// <summary>
        /// Service to send proxy's domain and trust information to TRM.
        /// </summary>
        /// <param name="proxyDomainInfoList">A list of domain entity object with domain FQDN, User Parameter List and Entity OU</param>
        /// <param name="environmentInfo">Environment Related Information</param>
        /// <returns>Domain Change</returns>
        [Obsolete]
        bool NotifyDomains_v3(List<ProxyDomainInfo> proxyDomainInfoList, EnvironmentInfo environmentInfo);

        /// <summary>
        /// This takes only the domain list, without topology or environment data.
        /// </summary>
        void NotifyDomains(List<ProxyDomainInfo> proxyDomainInfoList);

        /// <summary>
        /// This sends environment data separately from the domain list.
        /// </summary>
        void NotifyEnvironmentInfo(EnvironmentInfo environmentInfo);

        /// <summary>
        /// This sends the forests as plain strings.
        /// </summary>
        void NotifyForests(List<string> forestInfoList);

        /// <summary>
        /// Fetches a list of Proxy entities for a customer.  
        /// </summary>
        /// <returns>A List of Proxy Entities.</returns>
        List<SerializedProxy> GetProxies();

        /// <summary>
        /// DCAMINT-2237: Service to retrieve the Azure Service Bus 'Send' and 'Listen' connection strings from TRM.
        /// </summary>
        /// <returns>Cloud Pipe return values</returns>
        CloudPipeData GetCloudPipeInfo();

        /// <summary>
        /// DCAMINT-2244: This service returns the Azure Service Bus 'Send' and 'Listen' connection strings from TRM
        /// along with the customer reference Id of the customer has who invoked this service. 
        /// </summary>
        /// <returns>Cloud Pipe return values and a reference Id representing the target tenant</returns>
        CloudPipeData GetCloudPipeInfo_v2(DataEntity args);

        /// <summary>
        /// For TMIT-711: Check pipe queue for unprocessed messages.
        /// </summary>
        /// <returns>message or DataEntity with "none" boolean set to True.</returns>
        DataEntity GetNextDeadLetterMessage();

        /// <summary>
        /// For TMIT-711: Send messages to the pipe queue.
        /// </summary>
        void ReplyToDeadLetterMessage(string messageId, string reply);

        /// <summary>
        /// This returns the certificate as a string.
        /// </summary>
        string GetDeadLetterCert();

        /// <summary>
        /// Update the state of the pipe queue to the cloud.
        /// </summary>
        /// <param name="entity"></param>
        void UpdateConnectorSignalRConnectionInfo(DataEntity entity);

        /// <summary>
        /// This accepts a batch of events in one call.
        /// </summary>
        void PostEvent(List<DataEntity> eventList);
    }
}
