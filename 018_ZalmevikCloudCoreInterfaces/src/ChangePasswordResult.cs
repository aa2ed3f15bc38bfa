using Zalmevik.Cloud.Core.Interfaces.DirectoryServices;
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Results of the PasswordChange operation
    /// </summary>
    [Serializable]
    public class ChangePasswordResult
    {
        /// <summary>
        /// See PasswordChange
        /// </summary>
        public PasswordChangeErrorCode ErrorCode;
    }
}
