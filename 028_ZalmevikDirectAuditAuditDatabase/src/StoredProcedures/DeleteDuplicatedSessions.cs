using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Delete data from Session where IsDuplicated = 1 and State is 1 or 3.
    /// When not active and no collector is up to date, all duplicated sessions are deleted.
    /// </summary>
    public partial class DeleteDuplicatedSessions : AuditDatabaseStoredProcedure<DeleteDuplicatedSessions, DeleteDuplicatedSessions.Input, DeleteDuplicatedSessions.Output, DeleteDuplicatedSessions.Variables>
    {
        public struct Output { }
        /// <summary>
        /// Delete data from Session where IsDuplicated = 1 and State is 1 or 3
        /// </summary>
        [Common.SqlClr.StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, bool isActive)
        {
            CheckVersion(clientVersion);

            string sqlCommand = string.Empty;

            // When not active and no collector is up to date, every duplicated session is deleted
            // whatever its State.
            if (!isActive)
            {
                // A collector counts as up to date when its last update is no older than twice its
                // UpdateInterval, for example within 120 seconds when the interval is 60.
                sqlCommand = @"IF EXISTS( SELECT 1 FROM [Collector] WHERE DATEDIFF(second, [Collector].[LastUpdateTime] , GETUTCDATE()) <= [Collector].[UpdateInterval] * 2 )
    DELETE FROM [Session] WHERE [Session].[IsDuplicated] = 1 AND ( [Session].[State] = 1 OR [Session].[State] = 3 )
ELSE
    DELETE FROM [Session] WHERE [Session].[IsDuplicated] = 1";
            }
            else
            {
                // When active, duplicated sessions in any state other than 1 or 3 are kept.
                sqlCommand = @" DELETE FROM [Session] WHERE [Session].[IsDuplicated] = 1 AND ( [Session].[State] = 1 OR [Session].[State] = 3 ) ";
            }

            using (SqlCommand command = CreateCommand(sqlCommand))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Input struct.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// If set, only duplicated sessions in state 1 or 3 are deleted. Otherwise all duplicated sessions are deleted when no collector is up to date.
            /// </summary>
            [InputMapping(0)]
            public bool IsActive;

            /// <summary>
            /// Constructor.
            /// </summary>
            public Input(bool isActive)
            {
                IsActive = isActive;
            }
        }

        /// <summary>
        /// Variables enum.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            IsActive = 0
        }
    }
}
