using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the Agent table.
	/// </summary>
	[Table("Agent")]
	[PrimaryConstraint(0)]
	public enum Agent : int
	{
		/// <summary>
		/// Unique security identifier for the agent.
		/// </summary>
		[Column(SqlDbType.VarBinary, AuditConstants.MaxCcpSidLength)]
		AgentSid = 0,

		/// <summary>
		/// Security identifier of the collector managing the agent.
		/// </summary>
		[Column(SqlDbType.VarBinary, AuditConstants.MaxCcpSidLength, false, false, typeof(Collector), 0)]
		CollectorSid,

		/// <summary>
		/// Machine name where the component is currently running.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength)]
		AuditMachineName,

		/// <summary>
		/// IP address hosting the agent.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxIPAddressLength)]
		IPAddress,

		/// <summary>
		/// Time interval between two consecutive status updates in seconds.
		/// </summary>
		[Column(SqlDbType.Int)]
		UpdateInterval,

		/// <summary>
		/// Last start-up time of the agent.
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
		/// Agent state, represented in numeric value. The value is mapped to: <see cref="AgentStatus"/>.
		/// </summary>
		[Column(SqlDbType.TinyInt)]
		State,

		/// <summary>
		/// Agent state description.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxStateDescriptionLength)]
		StateDescription,

		/// <summary>
		/// Agent type, represented in numeric value. The value is mapped to: <see cref="AgentType"/>.
		/// </summary>
		[Column(SqlDbType.TinyInt)]
		AgentType,

		/// <summary>
		/// The version of the Row. Database logic uses this value to determine
		/// if the Row value has been updated during the database operation. This
		/// value is automatically maintained by SQL Server.
		/// </summary>
		[Column(SqlDbType.Timestamp)]
		RowVersion,

		/// <summary>
		/// The agent version.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComponentVersionLength, true)]
		AgentVersion,

		/// <summary>
		/// Flag indicating whether the agent is Gateway Based (true) or for 
		/// Auditing and Monitoring (false).
		/// </summary>
		[Column(SqlDbType.Bit, false, "0", false)]
		IsGatewayBased,

		/// <summary>
		/// The site of the agent.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength, true)]
		Site,

		/// <summary>
		/// The maximum size of the session offline store.
		/// </summary>
		[Column(SqlDbType.BigInt, true)]
		SessionOfflineStoreSize,

		/// <summary>
		/// The maximum size of the audit trail offline store.
		/// </summary>
		[Column(SqlDbType.BigInt, true)]
		AuditTrailOfflineStoreSize,

		/// <summary>
		/// The maximum size of the FastBridge log file offline store.
		/// </summary>
		[Column(SqlDbType.BigInt, true)]
		FbSessionOfflineStoreSize,

		/// <summary>
		/// The percent of free system disk space.
		/// </summary>
		[Column(SqlDbType.TinyInt, true)]
		FreeDiskSpace,

		/// <summary>
		/// The simultaneous sessions number audited.
		/// </summary>
		[Column(SqlDbType.TinyInt, true)]
		SessionAuditing,

		/// <summary>
		/// The deployment type mode.
		/// </summary>
		[Column(SqlDbType.TinyInt, true)]
		DeploymentType,

		/// <summary>
		/// The advanced monitoring mode.
		/// </summary>
		[Column(SqlDbType.TinyInt, true)]
		AdvancedMonitoring,

		/// <summary>
		/// The despool rate mode.
		/// </summary>
		[Column(SqlDbType.Int, true)]
		DespoolRate
	}
}
