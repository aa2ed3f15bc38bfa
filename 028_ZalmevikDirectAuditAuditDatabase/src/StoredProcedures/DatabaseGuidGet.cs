/*
 * Reads the audit store's GUID from a database extended property and returns it through an out
 * parameter. The statement casts the property value to UNIQUEIDENTIFIER into the @Guid output
 * parameter, which SqlHelper.GetValue then copies out by its Variables index.
 */
using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{

    public class DatabaseGuidGet : AuditDatabaseStoredProcedure<DatabaseGuidGet, DatabaseGuidGet.Input, DatabaseGuidGet.Output, DatabaseGuidGet.Variables>
    {
        public struct Input { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(out Guid guid)
        {
            String stmt =
                String.Format(" SELECT  @Guid  = CAST(value AS UNIQUEIDENTIFIER) FROM sys.extended_properties WHERE name =  {0} ", QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Guid"));
            using (var command = CreateCommand(stmt))
            {
                // Index 0 matches Variables.Guid and the OutputMapping on Output.Guid.
                command.Parameters.AddRange(new[]
                {
                    OutputParameter("@Guid", SqlDbType.UniqueIdentifier, 0),
                });
                SqlContext.Pipe.ExecuteAndSend(command);
                // Guid.Empty is assigned first because guid is passed by ref. It remains the
                // result if GetValue does not overwrite it.
                guid = Guid.Empty;
                SqlHelper.GetValue(command, Variables.Guid, ref guid);
            }
        }

        public struct Output
        {
            [OutputMapping(0, SqlDbType.UniqueIdentifier)]
            public Guid Guid;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Guid = 0,
        }
    }
}
