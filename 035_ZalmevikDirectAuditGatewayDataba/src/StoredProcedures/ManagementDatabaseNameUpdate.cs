/*
 * Sets the installation's display name, held as a system property, to a given value. It first
 * checks the client version and the caller's right to change the name. The statement comes from
 * BuildSetSystemProperty, given DisplayName, the Name input variable and the Count output
 * variable. After the statement runs, Count is read back, and when it is above zero the
 * installation's last-update value is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /*
     * Procedure: [ManagementDatabaseNameUpdate]
     */
    public class ManagementDatabaseNameUpdate : GatewayStoredProcedure<ManagementDatabaseNameUpdate, ManagementDatabaseNameUpdate.Input, ManagementDatabaseNameUpdate.Output, ManagementDatabaseNameUpdate.Variables>
    {
        /* [ManagementDatabaseNameUpdate] */
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user"
            )
        ]
        public static void StoredProcedure(
            String clientVersion,
			String name,
            out Int32 count)
        {
            CheckVersion(clientVersion);
		    // The permission check runs after the version check and before any SQL is built.
		    if (!CanModifyDatabaseName())
		    {
			    /* error */
			    RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseNameUpdate stored procedure.");
		    }

		    count = 0;
            var sql = BuildSetSystemProperty(SystemPropertyItem.DisplayName, Variables.Name, Variables.Count);
			using (var command = CreateCommand(sql))
			{
				command.Parameters.AddRange(Parameters(new Input(name)));
				SqlContext.Pipe.ExecuteAndSend(command);
				SqlHelper.GetValue(command, Variables.Count, ref count);
				// A count of 0 means nothing changed, so the last-update step is skipped.
				if (count > 0)
				{
					// update last update
					SetInstallationLastUpdate();
				}
			}
        }

        public struct Input
        {
			[InputMapping(0)]
            public String Name;
			public Input(String name)
			{
				Name = name;
			}
        }

		public struct Output
		{
			/// <summary>
			/// Index 1 follows Name at 0, matching the out parameter's position after name.
			/// </summary>
			[OutputMapping(1, SqlDbType.Int)]
			public Int32 Count;
        }

		public enum Variables
		{
			[Variable(Direction.Input)]
			Name,
			[Variable(Direction.Output)]
			Count
		}
    }
}
