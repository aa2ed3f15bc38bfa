namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Maps a domain name to its object id; IsUpn marks a UPN suffix.
    /// </summary>
    public class ProxyDomainInfo
    {
        public string DomainName
        {
            get;
            set;
        }

        public string DomainObjectId
        {
            get;
            set;
        }

        public bool IsUpn
        {
            get;
            set;
        }

        public ProxyDomainInfo() { }
    }

    /// <summary>
    /// Pipe name with its configuration.
    /// </summary>
    [System.Serializable]
    public class CloudPipeData
    {
        public string PipeName;
        public Zalmevik.Dravonex.Data.DataEntity PipeConfig;
    }

    //These classes are used to relay service provider activities.
    [System.Serializable]
    public class ConnectorNotificationCheckMasterParam
    {
        /// <summary>
        /// Identifies the feature and the connector whose master status is asked for.
        /// </summary>
        public string Feature;
        public string ProxyGuid;
    }

    [System.Serializable]
    public class ConnectorNotificationCheckMasterResult
    {
        // This field is new to indicate the server master or not.  Previously is it was defined by
        // HasFailure which is a list and may or may not contain any result.
        public bool IsMaster;
        /// <summary>
        /// Flags returned with the master decision.
        /// </summary>
        public bool ClearStore;
        public bool IsFirstMaster;
        public bool ShouldSearchComputerAccount;
        public bool ShouldSearchDistributionGroup;
        public bool ShouldSearchDomainLocalGroup;
        public bool ShouldSearchNotifiablePerson;
        public bool Done;
        public bool IsConnectorStartup;
    }
}
