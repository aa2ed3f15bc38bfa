/*
 * Makes one database of an audit store its active database and records the switch. After the
 * version and CanManageAuditStore checks, a transaction on the context connection updates
 * AuditStore.ActiveDatabaseId and captures the affected row count. The update is guarded so the
 * database must belong to that store. Only when a row changed does it insert a history row with
 * the database's store id, Guid and the current UTC time, which is what the history lookups read.
 * SetInstallationLastUpdate runs after the scope, again only when a row changed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Transactions;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Set audit store active database
    /// </summary>
    public class AuditStoreActiveDatabaseSet : GatewayStoredProcedure<AuditStoreActiveDatabaseSet, AuditStoreActiveDatabaseSet.Input, AuditStoreActiveDatabaseSet.Output, AuditStoreActiveDatabaseSet.Variables>
    {
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 auditStoreId, Int32 activeDatabaseId, out Int32 count)
        {
            CheckVersion(clientVersion);

            // The permission check runs before any transaction or connection is opened. On
            // refusal, RaiseUnauthorizedException is called with this procedure's name in the
            // message.
            if (!CanManageAuditStore(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreActiveDatabaseSet stored procedure.");
            }


            // TransactionScopeOption.Required joins an ambient transaction if one exists and
            // otherwise starts one, so the update and the history insert commit or roll back
            // together.
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required))
            {
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();
                    count = 0;
                    // update ActiveDatabaseId field into AuditStore table
                    string sql = Build("UPDATE", typeof(AuditStore),
                        "SET", AuditStore.ActiveDatabaseId, "=", Variables.ActiveDatabaseId,
                        "WHERE", AuditStore.Id, "=", Variables.AuditStoreId,
                        "AND EXISTS (SELECT 1 FROM", typeof(AuditStoreDatabase), "WHERE", AuditStoreDatabase.Id, "=", Variables.ActiveDatabaseId,
                        "AND", AuditStoreDatabase.AuditStoreId, "=", Variables.AuditStoreId, ")",
                        "SET", Variables.Count, "=@@ROWCOUNT");
                    
                    using (var cmd = CreateCommand(connection, sql))
                    {
                        cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, activeDatabaseId)));

                        cmd.ExecuteNonQuery();
                        // Example: with auditStoreId 3 and activeDatabaseId 7, count becomes 1 if
                        // store 3 exists and database 7 belongs to it. If database 7 belongs to
                        // store 4, the EXISTS clause fails, count stays 0 and nothing else is
                        // written.
                        SqlHelper.GetValue(cmd, Variables.Count, ref count);
                    }

                    if (count > 0)
                    {
                        // insert into ActiveDatabaseHistory table
                        sql = Build("INSERT INTO ", typeof(AuditStoreActiveDatabaseHistory),
                            "(", List(AuditStoreActiveDatabaseHistory.AuditStoreId, AuditStoreActiveDatabaseHistory.Guid, AuditStoreActiveDatabaseHistory.ActiveTime), ")",
                            "SELECT", List(AuditStoreDatabase.AuditStoreId, AuditStoreDatabase.Guid, "getutcdate()"),
                            "FROM", typeof(AuditStoreDatabase), "WHERE", AuditStoreDatabase.Id, "=", Variables.ActiveDatabaseId);

                        using (var cmd = CreateCommand(connection, sql))
                        {
                            cmd.Parameters.AddRange(Parameters(new Input(auditStoreId, activeDatabaseId)));

                            cmd.ExecuteNonQuery();
                        }
                    } // end if (count > 0)

                    // Complete marks the scope to commit when it is disposed; an exception before
                    // this line leaves it incomplete, and the update is rolled back.
                    ts.Complete();
                }
            } // end using

            if (count > 0)
            {
                // Runs after the scope is disposed and only when a row was updated; with count 0
                // nothing changed, so no last update is recorded.
                SetInstallationLastUpdate();
            }
        }

        /// <summary>
        /// Input definition
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditStoreId;
            [InputMapping(1)]
            public Int32 ActiveDatabaseId;

            /// <summary>
            /// Input definition constructor
            /// </summary>
            /// <param name="auditStoreId"></param>
            /// <param name="activeDatabaseId"></param>
            public Input(Int32 auditStoreId, Int32 activeDatabaseId)
            {
                this.AuditStoreId = auditStoreId;
                this.ActiveDatabaseId = activeDatabaseId;
            }
        }        

        /// <summary>
        /// Output definition
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public Int32 Count;           
        }

        public enum Variables
        {
            [Variable]
            AuditStoreId,
            [Variable]
            ActiveDatabaseId,
            [Variable(Direction = Direction.Output)]
            Count,
        }
    }
}
