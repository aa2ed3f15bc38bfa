/*
 * Reports whether any audit store already has the given name. One batch sets the Exists output
 * variable to 1 or 0 with IF EXISTS, and the procedure reads it back into the out parameter.
 */
using System;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreNameExists : GatewayStoredProcedure<AuditStoreNameExists, AuditStoreNameExists.Input, AuditStoreNameExists.Output, AuditStoreNameExists.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public String Name;

            public Input(String name)
            {
                this.Name = name;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.Bit)]
            public Boolean Exists;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Name = 0,

            [Variable(Direction.Output)]
            Exists
        }
        
        [StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(String clientVersion, String name, out Boolean exists)
        {
            CheckVersion(clientVersion);

            // Both branches set Exists, so after the batch runs it is 1 when at least one row
            // matches the name and 0 otherwise.
            String command = Build
            (
                "IF EXISTS(SELECT", AuditStore.Name,
                "FROM", typeof(AuditStore),
                "WHERE", AuditStore.Name, "=", Variables.Name, ")",
                "SET", Variables.Exists, "=", "1",
                "ELSE",
                "SET", Variables.Exists, "=", "0"
            );

            using (var sqlCommand = CreateCommand(command))
            {
                sqlCommand.Parameters.AddRange(Parameters(new Input(name)));
                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                // exists must be assigned before it is passed by ref, and it stays false if no
                // value is read.
                exists = false;
                SqlHelper.GetValue(sqlCommand, Variables.Exists, ref exists);
            }
        }
    }
}
