using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using JetBrains.Annotations;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// Gets the disk usage for the audit-database.
	/// </summary>
	public class DiskUsageGet : AuditDatabaseStoredProcedure<DiskUsageGet, DiskUsageGet.Input, DiskUsageGet.Output, DiskUsageGet.Variables>
	{
	    public struct Input { }
		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Variables for use in the command.
		/// </summary>
		public enum Variables
		{
			/// <summary>
			/// Size.
			/// </summary>
			[Variable(Direction.Output)]
			Size
		}
		// ReSharper restore PartialTypeWithSinglePart

		/// <summary>
		/// Gets the disk usage for the audit-database.
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public new static void StoredProcedure([NotNull] String clientVersion, out Int32 size)
		{
			CheckVersion(clientVersion);

			// sys.database_files.size counts 8 KB pages, not bytes; data and log files are both
			// summed, so 1280 + 128 pages gives 1408, about 11 MB.
			const String sql =
				" SELECT  @Size  =  SUM(sys.database_files.size) FROM sys.database_files ";

			using (var command = CreateCommand(sql))
			{
				command.Parameters.AddRange
				(new[]
				{
					OutputParameter("@Size", SqlDbType.Int, 0)
				});

				SqlContext.Pipe.ExecuteAndSend(command);

				// Stays 0 if the output variable comes back NULL and GetValue leaves it unchanged.
				size = 0;
				SqlHelper.GetValue(command, Variables.Size, ref size);
			}
		}

		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Output parameters returned from stored procedure.
		/// </summary>
		public struct Output
		{
			/// <summary>
			/// Gets or sets the size.
			/// </summary>
			[OutputMapping(0, SqlDbType.Int)]
			public Int32 Size;
		}
		// ReSharper restore PartialTypeWithSinglePart
	}
}
