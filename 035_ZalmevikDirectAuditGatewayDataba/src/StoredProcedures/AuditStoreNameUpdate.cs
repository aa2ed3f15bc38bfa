/*
 * Renames one audit store, identified by its Id, and returns how many rows changed. Permission is
 * checked for that specific store before the UPDATE runs. The UPDATE batch captures @@ROWCOUNT
 * into Count. When a row changed, the store's databases are listed through AuditStoreDatabaseList
 * on the context connection. If that list is not empty, SetInstallationLastUpdate is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreNameUpdate : GatewayStoredProcedure<AuditStoreNameUpdate, AuditStoreNameUpdate.Input, AuditStoreNameUpdate.Output, AuditStoreNameUpdate.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Int32 Id;

            [InputMapping(1)]
            public String Name;

            public Input(Int32 id, String name)
            {
                this.Id = id;
                this.Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id = 0,

            [Variable(Direction.Input)]
            Name,

            [Variable(Direction.Output)]
            Count,
        }
        
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, Int32 id, String name, out Int32 count)
        {
            CheckVersion(clientVersion);

            // The right to rename is checked for this particular store id, not for the audit store
            // list as a whole.
            if (!CanModifyAuditStoreName(id))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreNameUpdate stored procedure.");
            }

            count = 0;

            // Count is set right after the UPDATE, so it is 0 when no store has the Id and 1 when
            // the one row with that Id is renamed.
            String command = Build
            (
                "UPDATE", typeof(AuditStore),
                "SET",
                AuditStore.Name, "=", Variables.Name,
                "WHERE", AuditStore.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT"
            );

            using (var sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(id, name)), Variables.Name, AuditStore.Name));
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                SqlHelper.GetValue(sqlCommand, Variables.Count, ref count);
            }

            // This step runs after the command above is disposed. An Id that matched no row skips
            // it entirely.
            if (count > 0)
            {
                // "context connection=true" runs the list query on the calling session's own
                // connection. The results are copied into a List only to count them.
                List<AuditStoreDatabaseList.Output> list = new List<AuditStoreDatabaseList.Output>(AuditStoreDatabaseList.Execute("context connection=true", new AuditStoreDatabaseList.Input(id)));
                Boolean internalCollectionEnabled = 0 < list.Count;

                // The installation's last update is marked only when the renamed store has at
                // least one database entry; a store with an empty list changes its name without
                // that call.
                if (internalCollectionEnabled)
                {
                    SetInstallationLastUpdate();
                }
            }
        }
    }
}
