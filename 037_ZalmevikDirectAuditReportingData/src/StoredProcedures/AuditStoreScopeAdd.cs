/*
 * Inserts one scope row, an audit store id paired with a name, into the AuditStoreScope table and
 * reports how many rows the insert touched. The procedure checks the client version and builds
 * parameterized INSERT text from table and variable tokens. It then binds the Input values to
 * those variables, runs the command through the SQL CLR pipe, and reads the Count variable back
 * into the out parameter. AuditStoreScopeSet calls it once for each scope name that must be added.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.ReportingDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
	public class AuditStoreScopeAdd : ReportingStoredProcedure<AuditStoreScopeAdd, AuditStoreScopeAdd.Input, AuditStoreScopeAdd.Output, AuditStoreScopeAdd.Variables>
	{
		/// <summary>
		/// Mapping indices 0 and 1 match the positions of AuditStoreId and Name in Variables, and
		/// Count takes index 2 as the third member there.
		/// </summary>
		public struct Input
		{
			[InputMapping(0)]
			public int AuditStoreId;
			[InputMapping(1)]
			public string Name;

			public Input(int auditStoreId, string name)
			{
				AuditStoreId = auditStoreId;
				Name = name;
			}
		}

		public struct Output
		{
			[OutputMapping(2, SqlDbType.Int)]
			public int Count;
		}

		public enum Variables
		{
			[Variable(Direction.Input)]
			AuditStoreId,
			[Variable(Direction.Input)]
			Name,

			[Variable(Direction.Output)]
			Count,
			
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
		public static void StoredProcedure(string clientVersion, int auditStoreId, string name, out int count)
		{
			CheckVersion(clientVersion);

			// @@ROWCOUNT is read right after the single-row INSERT, so a successful insert leaves
			// 1 in Count.
			string command = Build(
						"INSERT INTO", typeof(AuditStoreScope), "(",
						List(AuditStoreScope.AuditStoreId, AuditStoreScope.Name)
							, ")",
						"VALUES", "(",
						List(Variables.AuditStoreId, Variables.Name)
							, ")",
						"SET", Variables.Count, "=@@ROWCOUNT");

			using (SqlCommand comm = CreateCommand(command))
			{
				// The inner call ties the AuditStoreId variable to its column and passes its
				// result to the outer call, which ties Name; AddRange receives the outer result.
				comm.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(
											SqlHelper.DefineReferenceTableColumn(
												Parameters(new Input(auditStoreId, name)), 
												Variables.AuditStoreId, AuditStoreScope.AuditStoreId), 
												Variables.Name, AuditStoreScope.Name));

				SqlContext.Pipe.ExecuteAndSend(comm);

				// Starting at 0 keeps the out parameter assigned even if GetValue leaves the
				// reference unchanged.
				count = 0;

				SqlHelper.GetValue(comm, Variables.Count, ref count);
			}
		}
	}
}
