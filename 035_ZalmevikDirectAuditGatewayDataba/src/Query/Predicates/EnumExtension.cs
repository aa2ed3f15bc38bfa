/*
 * Converts between enum member names and their integer values for query predicates and turns any
 * conversion failure into an AqlBadFormatException, so callers only need to handle one error type.
 * Before it throws, the cause is written to the SQL trace, but only when the code is running
 * inside a SQL Server context.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.Log;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    internal static class EnumExtension
    {
        /// <summary>
        /// Parse the String to Enum
        /// </summary>
        public static int Parse(Type type, string value)
        {
            // Enum.Parse throws ArgumentException for a null, empty or unknown name, and
            // OverflowException for a numeric string outside the underlying type's range. Both
            // cases fall through to the throw below.
            try
            {
                return (int)Enum.Parse(type, value);
            }
            catch (OverflowException e)
            {
                Trace(string.Format("Unable to parse {0}", value), e);
            }
            catch (ArgumentException e)
            {
                Trace(string.Format("Unable to parse {0}", value), e);
            }

            var message = string.Format("invalid enum '{0}'", value);
            throw new AqlBadFormatException(new AqlBadFormatError(0, message));
        }

        /// <summary>
        /// Convert the Enum item to string
        /// </summary>
        public static string GetName(Type type, int value)
        {
            try
            {
                // Enum.GetName returns null for an undefined value instead of throwing, so only a
                // type that is not an enum reaches the catch.
                return Enum.GetName(type, value);
            }
            catch (ArgumentException e)
            {
                Trace(string.Format("Unable to parse value {0}", value), e);
            }

            var message = string.Format("invalid enum value '{0}'", value);
            throw new AqlBadFormatException(new AqlBadFormatError(0, message));
        }

        /// <summary>
        /// Trace the stack if sql context exist
        /// </summary>
        private static void Trace(string message, Exception e)
        {
            // The context connection exists only inside SQL Server, so the trace is skipped
            // anywhere else.
            if (SqlContext.IsAvailable)
            {
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    SqlTrace.Trace(connection, "{0}\nReason: {1}", message, e.Message);
                }
            }
        }
    }
}
