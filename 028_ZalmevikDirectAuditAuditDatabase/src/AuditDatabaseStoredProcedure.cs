using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase
{
    /// <summary>
    /// Base class of the audit database procedures: the client version check and the errors the
    /// procedures raise to the client (RAISERROR with the ErrorState as state).
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public class AuditDatabaseStoredProcedure<T, TInput, TOutput, TVariables> :
        Common.SqlClr.StoredProcedure<T, TInput, TOutput, TVariables>
        where TInput : struct
        where TOutput : struct
        where TVariables : struct
    {
        /// <summary>
        /// SQL Server error number of a FOREIGN KEY violation: the session row the data refers to
        /// is missing.
        /// </summary>
        private const int ForeignKeyViolation = 547;

        protected static bool IsDatabaseOwner
        {
            get
            {
                var acl = new Common.SqlClr.AccessRight(SqlHelper.ContextConnectionString);
                return acl.IsDatabaseOwner;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static void CheckVersion(string clientVersion)
        {
            if (!string.IsNullOrEmpty(clientVersion))
            {
                var client = new Version(clientVersion);
                var server = new Version(SqlHelper.GetDatabaseVersion());
                var compare = client.CompareTo(server);
                if (compare > 0)
                {
                    //Client is newer than server
                    if (client.Major > server.Major)
                    {
                        RaiseError(ErrorState.IncompatibleMajorNewerClientVersion,
                            string.Format("Client version '{0}' is major newer than the database version '{1}'",
                            client, server));
                    }
                    else
                    {
                        RaiseError(ErrorState.IncompatibleMinorNewerClientVersion,
                            string.Format("Client version '{0}' is minor newer than the database version '{1}'",
                            client, server));
                    }
                }
                else if (compare < 0)
                {
                    //Client is older than server
                    if (client.Major < server.Major)
                    {
                        RaiseError(ErrorState.IncompatibleMajorOlderClientVersion,
                            string.Format("Client version '{0}' is older than the database version '{1}'",
                            client, server));
                    }
                }
            }
        }

        /// <summary>
        /// A write for a session whose row does not exist fails on the foreign key: that is
        /// reported as a missing session record. Any other error goes on to the caller.
        /// </summary>
        protected static void HandleSessionOperationException(SqlException exception, Guid sessionId, SessionType sessionType)
        {
            if (exception.Number == ForeignKeyViolation)
            {
                RaiseError(ErrorState.MissingSessionRecord,
                    string.Format("The {0} session '{1}' does not exist", sessionType, sessionId));
                return;
            }

            ExceptionDispatchInfo.Capture(exception).Throw();
        }

        protected static void RaiseMissingSessionRecordException()
        {
            RaiseError(ErrorState.MissingSessionRecord, "The session record does not exist");
        }

        protected static void RaiseInvalidDatabaseOwnerRemoveException()
        {
            RaiseError(ErrorState.InvalidManagerRemove, "The database owner cannot be removed");
        }

        protected static void RaiseUnsupportedProductException()
        {
            RaiseError(ErrorState.UnsupportedProductCategory, "The product or category is not supported");
        }

        protected static void RaiseRequireProductSpecificationException()
        {
            RaiseError(ErrorState.ProductSpecificationRequired, "A product must be specified with a category");
        }

        private static void RaiseError(ErrorState error, string msg)
        {
            string sError;
            string sMessage;
            string sCommand;

            sError = ((byte)error).ToString();
            sMessage = string.Format("'{0}'", msg.Replace("'", "''"));
            sCommand = SqlHelper.Build("RAISERROR (", sMessage, ",16,", sError, ")");

            using (var cmd = SqlHelper.CreateCommand(sCommand))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
