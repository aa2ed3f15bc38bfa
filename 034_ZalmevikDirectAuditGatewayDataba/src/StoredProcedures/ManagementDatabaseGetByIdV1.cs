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
    /// Provides management database get by id stored procedure
    /// </summary>
    public class ManagementDatabaseGetByIdV1 : GatewayStoredProcedure<ManagementDatabaseGetByIdV1, ManagementDatabaseGetByIdV1.Input, ManagementDatabaseGetByIdV1.Output, ManagementDatabaseGetByIdV1.Variables>
    {
        /// <summary>
        /// The ManagementDatabaseGetByIdV1 input description
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The management database Id supplied
            /// </summary>
            [InputMapping(0)]
            public int Id;

            /// <summary>
            /// Create a new management database get by id instance
            /// </summary>
            public Input(int id)
            {
                this.Id = id;
            }
        }

        /// <summary>
        /// The ManagementDatabaseGetByIdV1 output description
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The matching management database Guid
            /// </summary>
            [OutputMapping (1, SqlDbType.UniqueIdentifier)]
            public Guid Guid;

            /// <summary>
            /// The matching management database server
            /// </summary>
            [OutputMapping(2, SqlDbType.NVarChar, 255)]
            public String Server;

            /// <summary>
            /// The matching management database
            /// </summary>
            [OutputMapping(3, SqlDbType.NVarChar, 255)]
            public String Database;

            /// <summary>
            /// REST API Additional Connection Parameters
            /// </summary>
            [OutputMapping(4, SqlDbType.NVarChar, 1024)]
            public String AdditionalConnectionParameters;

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
            /// The management database Id
            /// </summary>
            [Variable(Direction.Input)]
            Id = 0,

            /// <summary>
            /// The returning matching management database Guid
            /// </summary>
            [Variable(Direction.Output)]
            Guid,

            /// <summary>
            /// The returning matching management database server
            /// </summary>
            [Variable(Direction.Output)]
            Server,

            /// <summary>
            /// The returning matching management database 
            /// </summary>
            [Variable(Direction.Output)]
            Database,

            /// <summary>
            /// The returning REST API Additional Connection Parameters
            /// </summary>
            [Variable(Direction.Output)]
            AdditionalConnectionParameters,

            /// <summary>
            /// The returning count of matching records
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// The ManagementDatabaseGetByIdV1 main stored procedure entry
        /// </summary>
        /// <param name="clientVersion">The client version</param>
        /// <param name="id">The management database Id to find</param>
        /// <param name="guid">The matching management database Guid</param>
        /// <param name="server">The matching management database server</param>
        /// <param name="database">The matching management database</param>
        /// <param name="additionalConnectionParameters">REST API Additional Connection Parameters</param>
        /// <param name="count">The count of matching records ( 1 if exists, otherwise 0 )</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 id, out Guid guid, out string server,
             out string database, out String additionalConnectionParameters, out Int32 count)
        {
            // A rejected version stops the procedure here, before any out parameter is assigned or
            // any SQL runs.
            CheckVersion(clientVersion);

            // Every out parameter gets a defined value up front, so a missing id still returns
            // Count 0, an empty Guid and empty strings rather than unset values.
            count = 0;
            guid = Guid.Empty;
            server = String.Empty;
            database = String.Empty;

            additionalConnectionParameters = String.Empty;

            // The SELECT assigns the row's columns into output variables, and @@ROWCOUNT then
            // records whether the WHERE on Id matched. Id is the key being looked up, so the
            // result is 1 when found and 0 otherwise.
            var commandText = Build("SELECT",
                List(
                    ToSql(Variables.Guid, "=", ManagementDatabase.Guid),
                    ToSql(Variables.Server, "=", ManagementDatabase.Server),
                    ToSql(Variables.Database, "=", ManagementDatabase.Database),
                    ToSql(Variables.AdditionalConnectionParameters, "=", ManagementDatabase.AdditionalConnectionParameters)),
                "FROM", typeof (ManagementDatabase), "WHERE", ManagementDatabase.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");

            // The Input struct supplies the Id parameter at position 0; output positions 1 to 5 in
            // Output must match the order of the Variables enum, Guid through Count.
            using (var command = CreateCommand(commandText))
            {
                // add the input parameter 
                command.Parameters.AddRange(Parameters(new Input(id)));

                // then run the sql
                SqlContext.Pipe.ExecuteAndSend(command);

                // then get the output
                command.GetValue(Variables.Count, ref count);

                // if we have answer
                if (count > 0)
                {
                    // retrieve the management database Guid
                    command.GetValue(Variables.Guid, ref guid);

                    // retrieve the management database server
                    command.GetValue(Variables.Server, ref server);

                    // retrieve the management database
                    command.GetValue(Variables.Database, ref database);

                    // retrieve the management database additional connection parameters
                    command.GetValue(Variables.AdditionalConnectionParameters, ref additionalConnectionParameters);
                }
            }
        }
    }
}
