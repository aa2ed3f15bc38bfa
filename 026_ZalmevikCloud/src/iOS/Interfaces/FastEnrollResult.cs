/*
 * Serializable outcome of a fast enrollment, exposed as public fields.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class FastEnrollResult
    {
        /// <summary>
        /// Starts false, so a result counts as unauthenticated until this is set.
        /// </summary>
        public bool AuthenicateOk = false;

        public string OU;
        public SerializedDirectoryEntry UserDirEnt;
        public AuthorizedActionResult AAR;
        public string CanonicalUserName;
        public string UserUuid;
        public int ErrorCode;
    }
}
