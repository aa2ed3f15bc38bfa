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
    public class MachineCertificate
    {
        #region object members

        /// <summary>
        /// Returned status code.  0 = success.
        /// </summary>
        public int Status;

        /// <summary>
        /// A human readable error string, only useful if the status is non-zero.
        /// </summary>
        public string Error;

        /// <summary>
        /// The associated PKCS12 certificate associated with the channel.
        /// </summary>
        public string PKCS12;
        #endregion

        #region constructor
        /// <summary>
        /// Creates an instance of the class based on a list of
        /// message elements returned by LRPC2.
        /// </summary>
        /// <param name="payload">The list of message elments returned by LRPC2</param>
        public MachineCertificate(IEnumerable<object> payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("MachineCertificate.payload");
            }

            // Fields are matched by their index: status first, then error, then the certificate
            // string.
            int position = 0;
            foreach (var value in payload)
            {
                switch (position)
                {
                    case 0:
                        Status = Cfw.LRPC2Client.Parse<int>(value, position);
                        break;

                    case 1:
                        Error = Cfw.LRPC2Client.Parse<string>(value, position);
                        // A non-zero status throws right after the error text is read, so PKCS12
                        // stays null on failure.
                        if (Status != 0)
                        {
                            throw new ZalmevikException(
                                string.Format(
                                    "LRPC2 data returned unexpected status. " +
                                    "Received value: {0}. " +
                                    "Error: {1}",
                                    Status,
                                    Error ?? "<N/A>"));
                        }
                        break;

                    case 2:
                        PKCS12 = Cfw.LRPC2Client.Parse<string>(value, position);
                        break;

                    default:
                        // Extra elements are only logged, so appending fields on the sending side
                        // is tolerated.
                        Log.Warning(
                            "MachineCertificate received unexpected token at " +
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
