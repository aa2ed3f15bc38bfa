using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// This extends the RadiusReply fields for replies from an external RADIUS server.
    /// </summary>
    public static class ExternalRadiusReply
    {
        /// <summary>
        /// Extra fields that are expected on replies to the Tenant for remote authentication.
        /// For now, we use our existing RadiusReply and extend it.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// This holds an ExternalRadiusResult value.
            /// </summary>
            ReplyResult = 0, // Will be set from ExternalRadiusResult below.
            ReplyMessage = 1, // Optionally set by the customer's server.
            ReplyId = 2, // The ID the Tenant set in the request.
            ResponseToken = 3 // The server's State of a challenge, to send back with the answer.
        }
    }
}
