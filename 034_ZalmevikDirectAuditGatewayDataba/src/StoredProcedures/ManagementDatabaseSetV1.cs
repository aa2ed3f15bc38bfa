using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;

using Microsoft.SqlServer.Server;
using System.Data;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Provides management database set stored procedure
    /// </summary>
    public class ManagementDatabaseSetV1 : GatewayStoredProcedure<ManagementDatabaseSetV1, ManagementDatabaseSetV1.Input, ManagementDatabaseSetV1.Output, ManagementDatabaseSetV1.Variables>
    {
        /// <summary>
        /// The ManagementDatabaseSetV1 input description
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The Guid of the management database
            /// </summary>
            [InputMapping(0)]
            public Guid Guid;

            /// <summary>
            /// The management database server to find
            /// </summary>
            [InputMapping(1)]
            public string Server;

            /// <summary>
            /// The management database to find
            /// </summary>
            [InputMapping(2)]
            public string Database;

            /// <summary>
            /// REST API additional connection parameters
            /// </summary>
            [InputMapping(3)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// Create a new management database set by guid instance
            /// </summary>
            public Input(Guid guid, String server, String database, String additionalConnectionParameters)
            {
                this.Guid = guid;
                this.Server = server;
                this.Database = database;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }

        /// <summary>
        /// The ManagementDatabaseSetV1 output description
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The matching management database Id
            /// </summary>
            [OutputMapping(4, SqlDbType.Int)]
            public Int32 Id;

            /// <summary>
            /// The count of matching records. (1 if exists, and 0 otherwise)
            /// </summary>
            [OutputMapping(5, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// The internal intermediate variable declaration
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// The sought for management database guid
            /// </summary>
            [Variable(Direction.Input)]
            Guid = 0,

            /// <summary>
            /// The sought for management database server
            /// </summary>
            [Variable(Direction.Input)]
            Server,

            /// <summary>
            /// The sought for management database 
            /// </summary>
            [Variable(Direction.Input)]
            Database,

            /// <summary>
            /// The REST API additional connection parameters
            /// </summary>
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,

            /// <summary>
            /// The returning management database Id of the new insert
            /// </summary>
            [Variable(Direction.Output)]
            Id,

            /// <summary>
            /// The returning count of matching records
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// The ManagementDatabaseSetV1 main stored procedure entry
        /// </summary>
        /// <param name="clientVersion">The client version</param>
        /// <param name="guid">The management database Guid to change to</param>
        /// <param name="server">The management database server to change to</param>
        /// <param name="database">The management database to change to</param>
        /// <param name="additionalConnectionParameters">The REST API additional connection parameters</param>
        /// <param name="id">The new management database id ( if newly added )</param>
        /// <param name="count">The count of matching records ( 1 if exists, otherwise 0 )</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid guid, string server, string database, string additionalConnectionParameters, out Int32 id, out Int32 count)
        {
            // The version check runs before the permission check, so an unsupported client fails
            // the same way whatever its rights.
            CheckVersion(clientVersion);

            // now check the authorization table
            if (!IsManagementDatabaseAdministrator)
            {
                // Registering a database needs administrator rights, a stricter test than the one
                // the parameters update uses.
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseSetV1 stored procedure.");
            }

            // set the invalid id
            id = -1;
            // Count starts at 0 and Id at -1, so a call that neither inserts nor finds a row
            // returns -1 and 0.
            count = 0;

            // Lookup is by Server plus Database, not by Guid. If that pair already exists, its Id
            // is returned and the supplied Guid and parameters are ignored, so the existing row is
            // never overwritten. On insert, Count is read before SCOPE_IDENTITY() because SET
            // resets @@ROWCOUNT.
            var commandText = Build(
                "IF NOT EXISTS(SELECT 1 FROM", typeof(ManagementDatabase), "WHERE", ManagementDatabase.Server, "=", Variables.Server, "AND", ManagementDatabase.Database, "=", Variables.Database, ")",
                "BEGIN",
                "INSERT INTO", typeof(ManagementDatabase), "(", List(ManagementDatabase.Guid, ManagementDatabase.Server, ManagementDatabase.Database, ManagementDatabase.AdditionalConnectionParameters), ")",
                "VALUES", "(", List(Variables.Guid, Variables.Server, Variables.Database, Variables.AdditionalConnectionParameters), ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()",
                "END ELSE",
                "BEGIN",
                "SELECT", Variables.Id, "=", ManagementDatabase.Id, "FROM", typeof(ManagementDatabase), "WHERE", ManagementDatabase.Server, "=", Variables.Server, "AND", ManagementDatabase.Database, "=", Variables.Database,
                "SET", Variables.Count, "=@@ROWCOUNT",
                "END"
                );

            // Server, Database and the parameters are typed from their table columns, so the
            // values compared in the existence check have the same types as the stored ones.
            using (var command = CreateCommand(commandText))
            {
                // add the input parameter 
                command.Parameters.AddRange(
                    Parameters(
                        new Input(guid, server, database, additionalConnectionParameters)).
                        DefineReferenceTableColumn(Variables.Server, ManagementDatabase.Server).
                        DefineReferenceTableColumn(Variables.Database, ManagementDatabase.Database).
                        DefineReferenceTableColumn(Variables.AdditionalConnectionParameters, ManagementDatabase.AdditionalConnectionParameters));

                // then run the sql
                SqlContext.Pipe.ExecuteAndSend(command);

                // then get the output
                command.GetValue(Variables.Count, ref count);
                
                // if we have answer
                if (count > 0)
                {
                    // Id is read only when Count is above 0; otherwise the -1 set earlier is
                    // returned.
                    command.GetValue(Variables.Id, ref id);
                }
            }

            // Count is also 1 when an existing row was found, so the installation's last update
            // time is touched for a plain lookup as well as for a new insert.
            if (count > 0)
            {
                // This runs after the command has been disposed, so the insert or lookup is
                // finished before the timestamp changes.
                SetInstallationLastUpdate();
            }
        }
    }
}
