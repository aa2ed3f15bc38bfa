/*
 * Wraps a BITS error in an exception: the error's description becomes the exception message, and
 * the error stays reachable through Error so callers can read its code, context, file and
 * protocol.
 */
using SharpBits.Base;
using System;
using System.Text;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class BackgroundIntelligentTransferServiceException : Exception
    {
        public BackgroundIntelligentTransferServiceException(BitsError error) : base(error.Description)
        {
            Error = error;
        }

        public BitsError Error { get; private set; }

        /// <summary>
        /// Builds a multi-line report of the type name and the BitsError fields; the base output,
        /// such as the stack trace, is not included.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine(GetType().FullName);
            builder.AppendLine("Description: " + Error.Description);
            builder.AppendLine("Error code: " + Error.ErrorCode);
            builder.AppendLine("Context description: " + Error.ContextDescription);
            builder.AppendLine("Error context: " + Error.ErrorContext);
            builder.AppendLine("File: " + Error.File.RemoteName + " -> " + Error.File.LocalName);
            builder.AppendLine("Protocol: " + Error.Protocol);

            return builder.ToString();
        }
    }
}
