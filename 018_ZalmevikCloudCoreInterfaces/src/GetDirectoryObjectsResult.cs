using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// The base parameter for GetDirectoryObjects operation 
    /// </summary>
    [System.Serializable]
    public class GetDirectoryObjectsParam
    {
        /// <summary>
        /// Request Id used to track request from cloud service
        /// </summary>
        public string RequestId;

        /// <summary>
        /// Object key type
        /// </summary>
        public ObjectKeyType KeyType;
       
        /// <summary>
        /// Whether to expland foreign security principles 
        /// </summary>
        public bool ExpandForeignSecurityPrincipal;

        /// <summary>
        /// Object keys
        /// </summary>
        public List<string> ObjectKeys;
    }

    /// <summary>
    ///  Result of get directory objects  operation
    /// </summary>
    [System.Serializable]
    public class GetDirectoryObjectsResult : GetDirectoryObjectsParam
    {
        /// <summary>
        /// Mapping of guids/ sids to serialized directory entry
        /// </summary>
        public Dictionary<string, SerializedDirectoryEntry> Map;

        /// <summary>
        /// Mapping of error information
        /// </summary>
        public Dictionary<string, GetDirectoryObjectErrorInfo> Errors;
    }
    
    /// <summary>
    /// Error info scheme for get directory objects operation
    /// </summary>
    [System.Serializable]
    public class GetDirectoryObjectErrorInfo
    {
        /// <summary>
        /// Error code
        /// </summary>
        public GetDirectoryObjectErrorCode ErrorCode;

        /// <summary>
        /// Error details feed by worker
        /// </summary>
        public string ErrorDetails;
    }
}
