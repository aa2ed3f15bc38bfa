/*
 * Returns every row of the AuditStoreScope table, for all audit stores, with no filter or
 * parameters, which is why Input and Variables are empty. AuditStoreScopeSet enumerates these rows
 * as Output values and filters them by store id itself.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
	public class AuditStoreScopeList : ReportingStoredProcedure<AuditStoreScopeList, AuditStoreScopeList.Input, AuditStoreScopeList.Output, AuditStoreScopeList.Variables>
	{
	    public struct Input { }
	    public enum Variables { }
		public struct Output
		{
			/// <summary>
			/// Column indices 0 and 1 give the order in which AuditStoreId and Name are read from
			/// each result row.
			/// </summary>
			[ColumnMapping(typeof(AuditStoreScope), 0)]
			public int AuditStoreId;
			[ColumnMapping(typeof(AuditStoreScope), 1)]
			public string Name;
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
		public static void StoredProcedure(string clientVersion)
		{
			CheckVersion(clientVersion);

			string command = Build("SELECT", AllColumns, "FROM", typeof(AuditStoreScope));

			using (SqlCommand comm = CreateCommand(command))
				SqlContext.Pipe.ExecuteAndSend(comm);
		}
	}
}
