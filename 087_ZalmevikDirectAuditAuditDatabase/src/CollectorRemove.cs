/*
 * Deletes the Collector rows matching a binary security identifier through a CLR stored procedure
 * and reports how many were removed in Count. The sid goes in through the Input struct's mapping,
 * and Count comes back as the only output variable. It is filled from @@ROWCOUNT taken right after
 * the DELETE, and is 0 when no collector matched.
 */
using System;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	public class CollectorRemove : AuditDatabaseStoredProcedure <CollectorRemove, CollectorRemove.Input, CollectorRemove.Output, CollectorRemove.Variables>
	{
		/// <summary>Inputs and Outputs</summary>
		public struct Input
		{
			/// <summary>CollectorSid</summary>
			[InputMapping((int)Variables.CollectorSid)]
			public byte[] CollectorSid;

			/// <summary>Constructor</summary>
			public Input(byte[] collectorSid)
			{
				CollectorSid = collectorSid;
			}
		}

		/// <summary>Inputs and Outputs</summary>
		public struct Output
		{
			/// <summary>Count</summary>
			[OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
			public int Count;
		}

		/// <summary>Inputs and Outputs</summary>
		public enum Variables
		{
			/// <summary>CollectorSid</summary>
			[Variable(Direction.Input)]
			CollectorSid,

			/// <summary>Count</summary>
			[Variable(Direction.Output)]
			Count,
		}

		/// <summary>Build the Stored Procedure</summary>
		[StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy="managementdb")]
		public static void StoredProcedure(
			string clientVersion,
			byte[] collectorSid,
			out int count)
		{
			// The client version is checked before the DELETE is built or run.
			CheckVersion(clientVersion);
			// The SET reads @@ROWCOUNT straight after the DELETE, so Count is the number of rows
			// it removed, for example 1 for one matching collector and 0 for an unknown sid.
			string sql = Build(
				"DELETE", "FROM", typeof(Collector),
				"WHERE", Collector.CollectorSid, "=", Variables.CollectorSid,
				"SET", Variables.Count, "=@@ROWCOUNT"
				);

				using (SqlCommand command = CreateCommand(sql))
				{
					command.Parameters.AddRange(Parameters(new Input(collectorSid)));
					// Count can only be read after this call runs the command; it is set to 0
					// first because the out parameter must be assigned on every path.
					Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);

					// Set output parameters to proper defaults
					count = 0;

					// Get the values returned by the procedure
					SqlHelper.GetValue(command, Variables.Count, ref count);
				}
		}

	}
}
