/*
 * Stores a GUID as the database extended property that DatabaseGuidGet reads, after checking the
 * client version. sp_addextendedproperty only adds a property, so it raises an error if the
 * property already exists.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{

    public class DatabaseGuidSet : AuditDatabaseStoredProcedure<DatabaseGuidSet, DatabaseGuidSet.Input, DatabaseGuidSet.Output, DatabaseGuidSet.Variables>
    {
        public struct Output { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
        public static void StoredProcedure(string clientVersion, Guid guid)
        {
            CheckVersion(clientVersion);
            // The Guid variable becomes the @value argument and is bound from Input at index 0
            // through Parameters. The GUID is therefore never formatted into the statement text.
            String stmt =
                Build("EXEC sp_addextendedproperty @name=",
                      QuoteCharUnicode("Zalmevik.AuditStoreDatabase.Guid"), ", @value=", Variables.Guid);
            using (var command = CreateCommand(stmt))
            {
                command.Parameters.AddRange(Parameters(new Input(guid)));
                Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            public Input(Guid guid)
            {
                Guid = guid;
            }

            [InputMapping(0)]
            public Guid Guid;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Guid = 0,
        }
    }
}
