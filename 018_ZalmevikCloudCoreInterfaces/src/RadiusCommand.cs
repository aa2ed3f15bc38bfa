using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// NoResponse is -1, below Unknown, so a check such as "value &gt; 0" leaves out both of them.
    /// </summary>
    public enum RadiusCommand
    {
        /// <summary>
        /// Client has sent a reply without need of a response.
        /// </summary>
        NoResponse = -1,

        /// <summary>
        /// Internal error condition.  Should never arise.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Indicates the client is replying to an AccessRequest=1 command.
        /// </summary>
        AccessRequest = 1,

        /// <summary>
        /// Indicates the client is replying to an AccessAccept=2 command.
        /// </summary>
        AccessAccept = 2,

        /// <summary>
        /// Indicates the client is replying to an AccessReject=3 command.
        /// </summary>
        AccessReject = 3,

        /// <summary>
        /// Indicates the client is replying to an AccountingRequest=4 command.
        /// </summary>
        AccountingRequest = 4,

        /// <summary>
        /// Indicates the client is replying to an AccountingResponse=5 command.
        /// </summary>
        AccountingResponse = 5,

        /// <summary>
        /// Indicates the client is replying to an AccessChallenge=11 command.
        /// </summary>
        AccessChallenge = 11
    }
}
