namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Used to indicate the type of object being searched for in a GetDirectoryObjects
    /// call.  ObjectDN and ObjectGUID are case-insensitive.
    /// </summary>
    public enum ObjectKeyType
    {
        /// <summary>
        /// ObjectName contains DN.
        /// </summary>
        ObjectDn = 0,

        /// <summary>
        /// ObjectName Contains GUID in Microsoft byte order.
        /// </summary>
        ObjectGuid = 1,

        /// <summary>
        /// ObjectName contains SID
        /// </summary>
        ObjectSid = 2
    }
}
