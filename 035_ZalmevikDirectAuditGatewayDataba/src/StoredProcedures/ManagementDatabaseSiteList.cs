/*
 * Returns the Name column of every management database site row whose Type equals the given type,
 * streaming the rows straight to the caller through the SQL pipe. The query is assembled from the
 * ManagementDatabaseSite table and column references plus the Type variable, and Input supplies
 * the single parameter value. Output describes the one column of each returned row.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class ManagementDatabaseSiteList : GatewayStoredProcedure<ManagementDatabaseSiteList, ManagementDatabaseSiteList.Input, ManagementDatabaseSiteList.Output, ManagementDatabaseSiteList.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, int type)
		{
			CheckVersion(clientVersion);

			// The WHERE clause compares against Variables.Type, which is also the variable the
			// Input field below is mapped to, so the parameter built from Input binds to this
			// placeholder.
			var commandText = Build("SELECT", List(ManagementDatabaseSite.Name), "FROM", typeof(ManagementDatabaseSite), "WHERE", ManagementDatabaseSite.Type, "=", Variables.Type);
			using (var command = CreateCommand(commandText))
			{
				// The parameter is built from an Input value rather than added by hand.
				command.Parameters.AddRange(Parameters(new Input(type)));
				SqlContext.Pipe.ExecuteAndSend(command);
			}
		}
		// ReSharper disable ClassNeverInstantiated.Local
		public struct Input
		{
			[InputMapping((int) Variables.Type)]
			public int Type;

			public Input(int type)
			{
				Type = type;
			}
		}

		public struct Output
		{
			/// <summary>
			/// Column index 0 matches Name being the only column in the SELECT list.
			/// </summary>
			[ColumnMapping(typeof(ManagementDatabaseSite), 0)]
			public string Name;
		}
		// ReSharper restore ClassNeverInstantiated.Local

		public enum Variables
		{
			[Variable(Direction.Input)]
			Type,
		}
	}
}
