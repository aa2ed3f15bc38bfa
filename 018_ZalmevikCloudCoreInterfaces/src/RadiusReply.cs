using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// This holds the field keys and reply kinds for RADIUS replies.
    /// </summary>
    public static class RadiusReply
    {
        /// <summary>
        /// Extra fields that are expected on replies to the Tenant for remote authentication.
        /// For now, we use our existing RadiusReply and extend it.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// This is field 0.
            /// </summary>
            ReplyCommand = 0,
            /// <summary>
            /// This holds the text of the message.
            /// </summary>
            ReplyMsg = 1,
            /// <summary>
            /// This holds the challenge state.
            /// </summary>
            ChallengeState = 2,
            /// <summary>
            /// This holds the challenge timeout.
            /// </summary>
            ChallengeTimeout = 3,
            /// <summary>
            /// This holds the out-of-band answer.
            /// </summary>
            AnswerOob = 4
        }

        /// <summary>
        /// Reject is 0, so a default value means reject.
        /// </summary>
        public enum ReplyType
        {
            /// <summary>
            /// Reject is the default.
            /// </summary>
            Reject = 0,
            /// <summary>
            /// This value is 1.
            /// </summary>
            Accept = 1,
            /// <summary>
            /// This value is 2.
            /// </summary>
            Challenge = 2
        }
    }
}
