/*
 * Runs duplicate-session cleanup across the audit databases listed in a store's activation
 * history. It first reads those database ids in activation order through the context connection,
 * then reads which one is active now. It then opens each database in turn and calls that
 * database's DeleteDuplicatedSessions procedure, telling it whether it is the active one. A
 * database that cannot be opened is skipped, while a SQL error from any query or procedure call
 * ends the whole run through the shared error handler.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class DeleteDuplicatedSessions : GatewayStoredProcedure<DeleteDuplicatedSessions, DeleteDuplicatedSessions.Input, DeleteDuplicatedSessions.Output, DeleteDuplicatedSessions.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditStoreId;

            public Input(Int32 auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 auditStoreId)
        {
            CheckVersion(clientVersion);
            // Only SqlException is caught here. A failure to open a single database is caught
            // inside the loop, so it never reaches this handler.
            try
            {
                // Get all available audit database ids ordered by active time
                List<Int32> auditDatabaseIds = new List<int>();
                string commandText = @"SELECT db.[Id] FROM [AuditStoreActiveDatabaseHistory] ah 
INNER JOIN [AuditStoreDatabase] db ON ah.[Guid] = db.[Guid]
WHERE ah.[AuditStoreId] = @AuditStoreId ORDER BY ah.[ActiveTime]";
                using (SqlConnection connMain = new SqlConnection("context connection=true"))
                {
                    connMain.Open();
                    using (SqlCommand cmdMain = CreateCommand(connMain, commandText))
                    {
                        cmdMain.Parameters.Add(new SqlParameter("@AuditStoreId", auditStoreId));
                        using (SqlDataReader reader = cmdMain.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                auditDatabaseIds.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }

                // The value -1 stays when the store row is missing or its ActiveDatabaseId is
                // NULL, because ExecuteScalar then returns null or DBNull and the Int32 test below
                // fails. For example, ids 3, 5 and 7 with active database 7 give @IsActive false,
                // false, true; with -1, all three get false.
                int activeDatabaseId = -1;
                commandText = @"SELECT [AuditStore].[ActiveDatabaseId] FROM [AuditStore]
WHERE [Id] = @AuditStoreId";
                using (SqlConnection connSource = new SqlConnection("context connection=true"))
                {
                    connSource.Open();
                    using (SqlCommand cmdSource = CreateCommand(connSource, commandText))
                    {
                        cmdSource.Parameters.Add(new SqlParameter("@AuditStoreId", auditStoreId));
                        object id = cmdSource.ExecuteScalar();
                        if (id is Int32)
                        {
                            activeDatabaseId = (int)id;
                        }
                    }
                }

                commandText = "DeleteDuplicatedSessions";
                foreach (Int32 id in auditDatabaseIds)
                {
                    string dbConnString = GetAuditStoreDatabaseConnectionString(id);
                    using (SqlConnection connDB = new SqlConnection(dbConnString))
                    {
                        try
                        {
                            connDB.Open();
                        }
                        catch (SqlException)
                        {
                            // A database that refuses the connection is left out and the loop
                            // moves on. A failure in the procedure call itself is not caught here,
                            // so it stops the databases that remain.
                            continue;
                        }

                        // The third argument true is the form this code uses when it calls a
                        // procedure by name instead of sending SQL text.
                        using (SqlCommand cmdDB = CreateCommand(connDB, commandText, true))
                        {
                            cmdDB.Parameters.Add(new SqlParameter("@IsActive", activeDatabaseId == id));
                            cmdDB.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
