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
    /// Provides management database additional connection parameters update stored procedure
    /// </summary>
    public class ManagementDatabaseAdditionalConnectionParametersUpdate : GatewayStoredProcedure<ManagementDatabaseAdditionalConnectionParametersUpdate, ManagementDatabaseAdditionalConnectionParametersUpdate.Input, ManagementDatabaseAdditionalConnectionParametersUpdate.Output, ManagementDatabaseAdditionalConnectionParametersUpdate.Variables>
    {
        /// <summary>
        /// The ManagementDatabaseAdditionalConnectionParametersUpdate input description
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The management database Id supplied
            /// </summary>
            [InputMapping(0)]
            public int Id;
            
            /// <summary>
            /// The management database's new additional connection parameters 
            /// </summary>
            [InputMapping(1)]
            public string AdditionalConnectionParameters;

            /// <summary>
            /// Instantiates an instance of ManagementDatabaseAdditionalConnectionParametersUpdate.Input
            /// </summary>
            /// <param name="id">The management database id</param>
            /// <param name="additionalConnectionParameters">The management database's new additional connection parameters</param>
            public Input(int id, string additionalConnectionParameters)
            {
                // Both fields must be assigned, because a struct constructor has to set every
                // field before it returns.
                this.Id = id;
                this.AdditionalConnectionParameters = additionalConnectionParameters;
            }
        }
                
        /// <summary>
        /// The ManagementDatabaseAdditionalConnectionParametersUpdate output description
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The count of matching records. (1 if exists, and 0 otherwise)
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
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
            /// The new additional connection parameters 
            /// </summary>
            [Variable(Direction.Input)]
            AdditionalConnectionParameters,

            /// <summary>
            /// The returning count of matching records
            /// </summary>
            [Variable(Direction.Output)]
            Count
        }

        /// <summary>
        /// The ManagementDatabaseAdditionalConnectionParametersUpdate main stored procedure entry
        /// </summary>
        /// <param name="clientVersion">The client version</param>
        /// <param name="id">The management database id</param>
        /// <param name="additionalConnectionParameters">The management database's new additional connection parameters</param>
        /// <param name="count">The count of matching records ( 0 if failed, otherwise 1 )</param>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 id, String additionalConnectionParameters, out Int32 count)
        {
            // Check the client version first, then permissions, so both checks come before any
            // update is attempted.
            CheckVersion(clientVersion);

            // now check the authorization table
            if (!CanChangeManagementDatabaseProperties())
            {
                // Raising here is expected to end the call, so a caller without the right to
                // change management database properties never reaches the UPDATE.
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseAdditionalConnectionParametersUpdate stored procedure.");
            }

            // Count starts at 0, so a call that updates nothing reports failure rather than an
            // unset value.
            count = 0;

            // @@ROWCOUNT is read right after the UPDATE, giving 1 when the id exists and 0 when it
            // does not; an unknown id is not treated as an error.
            var commandText = Build("UPDATE", typeof(ManagementDatabase),
                "SET", ManagementDatabase.AdditionalConnectionParameters, "=", Variables.AdditionalConnectionParameters,
                "WHERE", ManagementDatabase.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");

            // The command exists only for this block and is disposed once the update has run and
            // Count has been read.
            using (var command = CreateCommand(commandText))
            {
                // The text parameter is typed from the AdditionalConnectionParameters column,
                // which ties its declared type and size to the column instead of the raw string
                // length.
                command.Parameters.AddRange(
                    Parameters(new Input(id, additionalConnectionParameters)).DefineReferenceTableColumn(Variables.AdditionalConnectionParameters,
                    ManagementDatabase.AdditionalConnectionParameters));

                // then run the sql
                SqlContext.Pipe.ExecuteAndSend(command);

                // then get the output
                command.GetValue(Variables.Count, ref count);
            }
        }
    }
}
