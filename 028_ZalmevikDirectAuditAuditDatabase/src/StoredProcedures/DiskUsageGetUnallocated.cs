using System;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using JetBrains.Annotations;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// Gets the unallocated disk usage for the audit-database.
	/// </summary>
	public class DiskUsageGetUnallocated : AuditDatabaseStoredProcedure<DiskUsageGetUnallocated, DiskUsageGetUnallocated.Input, DiskUsageGetUnallocated.Output, DiskUsageGetUnallocated.Variables>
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
		/// Gets the unallocated disk usage for the audit-database.
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public new static void StoredProcedure([NotNull] String clientVersion, out Int32 size)
		{
			// The version check runs first, so a mismatch fails before any query.
			CheckVersion(clientVersion);

			// NOTE : To get unused size, we need to subtract the bytes in reserved pages from the allocated file portions 
			const String sql = 
				"SELECT  @Size  =  CASE WHEN dbsize >= reservedpages THEN  (dbsize - reservedpages) ELSE 0 END FROM ( SELECT dbsize = sum(convert(BIGINT, CASE WHEN STATUS & 64 = 0 THEN size ELSE 0 END)) FROM dbo.sysfiles ) as files, ( SELECT reservedpages = sum(a.total_pages) FROM sys.partitions p INNER JOIN sys.allocation_units a ON p.partition_id = a.container_id LEFT JOIN sys.internal_tables it ON p.object_id = it.object_id ) as partitions ";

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
