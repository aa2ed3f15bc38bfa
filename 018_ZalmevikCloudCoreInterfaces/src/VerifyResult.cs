using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Results of the PasswordVerify operation
    /// </summary>
    [Serializable]
    public class VerifyResult
    {
        /// <summary>
        /// Actual data from the directory entry for the user
        /// </summary>
        public SerializedDirectoryEntry UserObect;

        /// <summary>
        /// The reason code for FailedLogin
        /// </summary>
        public int ErrorCode;
    }

    /// <summary>
    /// Results of verification of AD user groupmembership for Azure MFA
    /// </summary>
    [Serializable]
    public class ADUserDescriptor
    {
        /// <summary>
        /// userprincipalname
        /// </summary>
        public string UserPrincipalName;
        /// <summary>
        /// objectGUID
        /// </summary>
        public Guid ObjectGuid;
        /// <summary>
        /// objectSid
        /// </summary>
        public string ObjectSid;
        /// <summary>
        /// distinguishedName
        /// </summary>
        public string DistinguishedName;
    }

    /// <summary>
    /// Results of verification of AD user groupmembership for Azure MFA
    /// </summary>
    [Serializable]
    public class GroupDescriptor
    {
        /// <summary>
        /// userPrincipalName
        /// </summary>
        public string UserPrincipalName;
        /// <summary>
        /// objectGUID
        /// </summary>
        public Guid ObjectGuid;
        /// <summary>
        /// objectSid
        /// </summary>
        public string ObjectSid;
    }   
}
