/*
 * Reads the Audit Management Server name, stored as a system property, and returns it through two
 * output parameters. BuildGetSystemProperty produces SQL that fills the Name and Count variables.
 * The command runs through the SQL CLR pipe, and both outputs are read back from the command once
 * it has executed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Security.Permissions;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    //*******************************************************************
    //
    // Stored procedure for retrieving the Audit Management Server name from the system properties.
    //
    //*******************************************************************

    public partial class AuditManagementServerGetViaSystemProperty : GatewayStoredProcedure<AuditManagementServerGetViaSystemProperty, AuditManagementServerGetViaSystemProperty.Input, AuditManagementServerGetViaSystemProperty.Output, AuditManagementServerGetViaSystemProperty.Variables>
    {
        /// <summary>
        /// Holds the values returned after the call; Name is sized as NVarChar(255).
        /// </summary>
        public struct Output
        {
            [OutputMapping(Variables.Name, SqlDbType.NVarChar, 255)]
            public String Name;
            [OutputMapping(Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        public enum Variables : int
        {
            [Variable(Direction.Output)]
            Name,
            [Variable(Direction.Output)]
            Count,
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            System.String clientVersion,
            out System.String name,
            out System.Int32 count)
        {
            // The version check runs before any SQL is built or executed.
            CheckVersion(clientVersion);

            string commandText = BuildGetSystemProperty(SystemPropertyItem.AuditManagementServer, Variables.Name, Variables.Count);

            using (SqlCommand command = CreateCommand(commandText))
            {
                command.Parameters.AddRange(Parameters(new Input()));
                // Output parameter values can be read from the command only after ExecuteAndSend
                // has run it.
                SqlContext.Pipe.ExecuteAndSend(command);

                // get output aruments
                count = 0;
                // These defaults leave both outputs assigned even when the property is not found.
                name = string.Empty;
                SqlHelper.GetValue<Int32>(command, Variables.Count, ref count);
                // Name is read only when Count is positive, so a Count of 0 leaves name as
                // string.Empty.
                if (count > 0)
                    SqlHelper.GetValue<String>(command, Variables.Name, ref name);
            }
        }
    }
}
