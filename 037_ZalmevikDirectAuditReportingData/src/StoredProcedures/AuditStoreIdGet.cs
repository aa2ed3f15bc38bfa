/*
 * Returns the identity of the AuditStore row whose Guid matches the argument, as a SQL CLR stored
 * procedure. After the version check it builds one SELECT that assigns the Id output variable. It
 * then binds the Guid through an Input struct, runs the query on the context pipe and reads Id
 * back through GetValue.
 */
namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using ReportingDatabase.Tables;

    public class AuditStoreIdGet :
        ReportingStoredProcedure
        <
            AuditStoreIdGet,
            AuditStoreIdGet.Input,
            AuditStoreIdGet.Output,
            AuditStoreIdGet.Variables
        >
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]

        public new static void StoredProcedure(string clientVersion, Guid guid, out int id)
        {
            AuditStoreIdGet.CheckVersion(clientVersion);

            // id needs a value before it is passed by ref. No row count is returned, so Id is read
            // whether or not a row matched.
            id = -1;
            // When no row has this Guid, the assignment does not run and Id keeps the value it had
            // before execution.
            string sql = StoredProcedure<AuditStoreIdGet, Input, Output, Variables>.Build
            (
                "SELECT",
                Variables.Id,
                "=",
                AuditStore.Id,
                "FROM",
                typeof(AuditStore),
                "WHERE",
                AuditStore.Guid,
                "=",
                Variables.Guid
            );

            using (SqlCommand command = StoredProcedure<AuditStoreIdGet, Input, Output, Variables>.CreateCommand(sql))
            {
                // add parameters
                command.Parameters.AddRange
                    (StoredProcedure<AuditStoreIdGet, Input, Output, Variables>.Parameters(new Input(guid)));

                SqlContext.Pipe.ExecuteAndSend(command);

                // get values
                SqlHelper.GetValue(command, AuditStoreIdGet.Variables.Id, ref id);
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Guid,
            [Variable(Direction.Output)]
            Id
        }

        /// <summary>
        /// The single field maps to Variables.Guid through its integer value.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Guid)]
            public Guid Guid;

            public Input(Guid guid)
            {
                Guid = guid;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Id, SqlDbType.Int)]
            public int Id;
        }
    }
}
