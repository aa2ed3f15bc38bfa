namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;
    using Zalmevik.DirectAudit.AuditDatabase;
    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// DeleteDuplicatedSessions
    /// </summary>
    public class DeleteDuplicatedSessions : AuditDatabaseStoredProcedure<
      DeleteDuplicatedSessions, DeleteDuplicatedSessions.Input, DeleteDuplicatedSessions.Output, DeleteDuplicatedSessions.Variables>
    {
        /// <summary>
        /// The parameters to use with the Stored Procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// IsActive
            /// </summary>
            [InputMapping(0)]
            public bool IsActive;

            /// <summary>
            /// Initializes a new instance of the Input structure
            /// </summary>
            /// <param name="isActive">The isActive parameter</param>
            public Input(bool isActive)
            {
                this.IsActive = isActive;
            }
        }

        /// <summary>
        /// The enumerated variables to use with the Stored Procedure
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// IsActive
            /// </summary>
            [Variable(Direction.Input)]
            IsActive,
        }

        /// <summary>
        /// Deletes sessions that were marked as duplicated.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, bool isActive)
        {
            CheckVersion(clientVersion);

            string sqlCommand = string.Empty;
            // When the caller is not active, the deletion scope depends on whether any collector
            // reported recently enough.
            if (!isActive)
            {
                // Deletes Galadriel sessions when Collector active.
                sqlCommand = @"IF EXISTS( SELECT 1 FROM [Collector] WHERE DATEDIFF(second, [Collector].[LastUpdateTime] , GETUTCDATE()) <= [Collector].[UpdateInterval] * 2 )
    DELETE FROM [Session] WHERE [Session].[IsDuplicated] = 1 AND ( [Session].[State] = 1 OR [Session].[State] = 3 )
ELSE
    DELETE FROM [Session] WHERE [Session].[IsDuplicated] = 1";
            }
            else
            {
                sqlCommand = @" DELETE FROM [Session] WHERE [Session].[IsDuplicated] = 1 AND ( [Session].[State] = 1 OR [Session].[State] = 3 ) ";
            }

            using (SqlCommand command = CreateCommand(sqlCommand))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
