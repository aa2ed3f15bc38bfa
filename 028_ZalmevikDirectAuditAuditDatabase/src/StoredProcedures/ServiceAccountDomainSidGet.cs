using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using JetBrains.Annotations;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// Gets the local SQL Server instance's service-account's Domain SID.
	/// </summary>
	public class ServiceAccountDomainSidGet : AuditDatabaseStoredProcedure<ServiceAccountDomainSidGet, ServiceAccountDomainSidGet.Input, ServiceAccountDomainSidGet.Output, ServiceAccountDomainSidGet.Variables>
	{
	    public struct Input { }
		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Variables for use in the command.
		/// </summary>
		public enum Variables
		{
			/// <summary>
			/// SID.
			/// </summary>
			[Variable(Direction.Output)]
			Sid
		}
		// ReSharper restore PartialTypeWithSinglePart

		/// <summary>
		/// Gets the local SQL Server instance's service-account's Domain SID.
		/// </summary>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public new static void StoredProcedure([NotNull] string clientVersion, [NotNull, ItemNotNull] out byte[] sid)
		{
			// The check runs before the SID is read, so a version mismatch returns nothing.
			CheckVersion(clientVersion);

			// The output is declared VARBINARY(85), so the SID byte array must fit in 85 bytes.
			sid = SqlInstance.Current.ServiceAccountDomainSid;
		}

		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Output parameters returned from stored procedure.
		/// </summary>
		public struct Output
		{
			/// <summary>
			/// Gets or sets the SID.
			/// </summary>
			[OutputMapping(0, SqlDbType.VarBinary, 85)]
			public byte[] Sid;
		}
		// ReSharper restore PartialTypeWithSinglePart
	}
}
