/*
 * Asks an audit store database to process up to a given number of sessions and returns how many it
 * handled. The store is chosen by auditDatabaseId through its connection string, and a command
 * named SessionSizeCalculate is run there with the maximum and an Int output parameter. The output
 * is copied into count. SQL failures go through RaiseError.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Security.Principal;
	using Common.SqlClr;

	public class SessionSizeCalculate : GatewayStoredProcedure<SessionSizeCalculate, SessionSizeCalculate.Input, SessionSizeCalculate.Output, SessionSizeCalculate.Variables>
	{
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(string clientVersion, int auditDatabaseId, short maximumSessionsToProcess, out int count)
		{
			// Only the version check precedes the work; no session-level permission check is made
			// here.
			CheckVersion(clientVersion);

			// Set before the try block so count stays 0 if the store call fails before the output
			// parameter is read.
			count = 0;

			try
			{
				var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				using (var connection = new SqlConnection(connectionString))
				{
					connection.Open();
					using (var command = SqlHelper.CreateCommand(connection, typeof(SessionSizeCalculate).Name))
					{
						// maximumSessionsToProcess is a short, so it is sent as a smallint and is
						// limited to 32767.
						command.Parameters.Add(new SqlParameter("@" + Variables.MaximumSessionsToProcess, maximumSessionsToProcess));
						command.Parameters.Add(new SqlParameter("@" + Variables.Count, SqlDbType.Int) { Direction = ParameterDirection.Output });
						command.ExecuteNonQuery();
						// Copies the store's reported count into the out parameter.
						SqlHelper.GetValue(command, Variables.Count, ref count);
					}
				}
			}
			catch (SqlException exception)
			{
				// Only SqlException is handled; other exceptions propagate.
				RaiseError(exception);
			}
		}

		// ReSharper disable UnusedMember.Global
		// ReSharper disable ClassNeverInstantiated.Local
		public struct Input
		{
			/// <summary>
			/// AuditDatabaseId is part of Input but reaches the store only through the choice of
			/// connection.
			/// </summary>
			[InputMapping((int)Variables.AuditDatabaseId)]
			public int AuditDatabaseId;
			[InputMapping((int)Variables.MaximumSessionsToProcess)]
			public short MaximumSessionsToProcess;

			public Input(int auditDatabaseId, short maximumSessionsToProcess)
			{
				AuditDatabaseId = auditDatabaseId;
				MaximumSessionsToProcess = maximumSessionsToProcess;
			}
		}

		public struct Output
		{
			[OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;
		}
		// ReSharper restore ClassNeverInstantiated.Local
		// ReSharper restore UnusedMember.Global

		public enum Variables
		{
			[Variable(Direction.Input)]
			AuditDatabaseId,
			[Variable(Direction.Input)]
			MaximumSessionsToProcess,
			[Variable(Direction.Output)]
			Count,
		}

	}
}
