using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the Collector table.
	/// </summary>
	[Table("Collector")]
	[PrimaryConstraint((int)Collector.CollectorSid)]
	public enum Collector : int
	{
		/// <summary>
		/// Unique security identifier for the collector.
		/// </summary>
		[Column(SqlDbType.VarBinary, AuditConstants.MaxCcpSidLength)]
		CollectorSid = 0,

		/// <summary>
		/// Collector name.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength)]
		CollectorName,

		/// <summary>
		/// IP address hosting the collector.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxIPAddressLength)]
		IPAddress,

		/// <summary>
		/// Port number the collector listens to.
		/// </summary>
		[Column(SqlDbType.Int)]
		PortNumber,

		/// <summary>
		/// Time interval between two consecutive status updates in seconds.
		/// </summary>
		[Column(SqlDbType.Int)]
		UpdateInterval,

		/// <summary>
		/// Last start-up time of the collector.
		/// </summary>
		[Column(SqlDbType.DateTime)]
		StartupTime,

		/// <summary>
		/// Date and time when the last status update was received. Same values as in the
		/// UpdateInterval column are derived by the collector for updating this column.
		/// </summary>
		[Column(SqlDbType.DateTime)]
		LastUpdateTime,

		/// <summary>
		/// Collector state, represented in numeric value. The value is mapped to: <see cref="CollectorStatus"/>.
		/// </summary>
		[Column(SqlDbType.TinyInt)]
		State,

		/// <summary>
		/// Collector state description.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxStateDescriptionLength)]
		StateDescription,

		/// <summary>
		/// The version of the Row. Database logic uses this value to determine
		/// if the Row value has been updated during the database operation. This
		/// value is automatically maintained by SQL Server.
		/// </summary>
		[Column(SqlDbType.Timestamp)]
		RowVersion,

		/// <summary>
		/// The collector version.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComponentVersionLength, true)]
		CollectorVersion,

		/// <summary>
		/// The audit store database version.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComponentVersionLength, true)]
		AuditStoreDBVersion
	}
}
