using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using JetBrains.Annotations;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// Gets the service-account of the user delegated to the database's stored procedures.
	/// </summary>
	public class ExecuteAsServiceAccountGet : AuditDatabaseStoredProcedure<ExecuteAsServiceAccountGet, ExecuteAsServiceAccountGet.Input, ExecuteAsServiceAccountGet.Output, ExecuteAsServiceAccountGet.Variables>
	{
	    public struct Input { }
		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Variables for use in the command.
		/// </summary>
		public enum Variables
		{
			/// <summary>
			/// Execute-as account.
			/// </summary>
			[Variable(Direction.Output)]
			ExecuteAs
		}
		// ReSharper restore PartialTypeWithSinglePart

		/// <summary>
		/// Gets the service-account of the user delegated to the database's stored procedures.
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user")]
		public new static void StoredProcedure([CanBeNull] out String executeAs)
		{
			// Need to do manually since we're checking the PRE-upgrade version of the object
			executeAs = null;
			// No CheckVersion here: the version stored in the database may still be the
			// pre-upgrade one during setup, which also explains why setup_user is allowed to
			// execute it.
			using (var connection = new SqlConnection("context connection=true"))
			{
				connection.Open();
				// The property name is a fixed literal, so the formatted SQL contains no caller
				// input.
				var sql = String.Format("SELECT CONVERT(NVARCHAR(128), value) FROM sys.extended_properties WHERE name = '{0}'", "Zalmevik.Database.StoredProcedures.ServiceAccount");
				using (var command = CreateCommand(connection, sql))
				{
					// No matching property, or a NULL value, gives null rather than an exception.
					executeAs = command.ExecuteScalar() as String;
				}
			}
		}

		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Output parameters returned from stored procedure.
		/// </summary>
		public struct Output
		{
			/// <summary>
			/// Gets or sets the execute-as account.
			/// </summary>
			[OutputMapping(0, SqlDbType.NVarChar, 128)]
			public String ExecuteAs;
		}
		// ReSharper restore PartialTypeWithSinglePart
	}
}
