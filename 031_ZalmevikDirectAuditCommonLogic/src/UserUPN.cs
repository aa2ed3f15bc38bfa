namespace Zalmevik.DirectAudit.Common.Logic
{
    #region using
    using System;
    using System.Collections.Generic;
    using Zalmevik.Garratia;
    using Cfw = Zalmevik.Garratia;
    #endregion

    /// <summary>
    /// Helper class to deserialize the message returned by LRPC2
    /// </summary>
    public class UserUPN
    {
        #region object members

        /// <summary>
        /// True if the call succeeded, false otherwise. 
        /// </summary>
        public bool Success;

        /// <summary>
        /// The UPN of the specified user, if the call is successful. 
        /// </summary>
        public string UPN;

        #endregion

        #region constructor
        /// <summary>
        /// Creates an instance of the class based on a list of
        /// message elements returned by LRPC2.
        /// </summary>
        /// <param name="payload">The list of message elments returned by LRPC2</param>
        public UserUPN(IEnumerable<object> payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("UserUPN.payload");
            }

            // The order is positional: element 0 is the success flag and element 1 is the UPN. An
            // empty payload leaves Success false and UPN null.
            int position = 0;
            foreach (var value in payload)
            {
                switch (position)
                {
                    case 0:
                        Success = Cfw.LRPC2Client.Parse<bool>(value, position);
                        break;

                    case 1:
                        // Unlike the other replies, failure does not throw here; callers must
                        // check Success before using UPN.
                        UPN = Cfw.LRPC2Client.Parse<string>(value, position);
                        break;

                    default:
                        // Elements beyond the second are logged and ignored.
                        Log.Warning(
                            "UserUPN received unexpected token at " +
                            "Index: {0} Received Type: {1} Data: {2}",
                            position,
                            value != null ? value.GetType().ToString() : "<NULL>",
                            value ?? "<NULL>");
                        break;
                }
                position++;
            }
        }
        #endregion      
    }
}
