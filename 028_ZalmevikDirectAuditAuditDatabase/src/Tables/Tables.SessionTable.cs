using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
	/// <summary>
	/// Declares the definition of the Session table.
	/// </summary>
	[Table("Session")]
	[PrimaryConstraint((int)Session.Id)]
	[UniqueConstraint((int)Session.SessionId)]
	[Index(new int[] { (int)Session.MachinePrincipal, (int)Session.State }, new int[] {(int)Session.SessionId})]
	[Index(new int [] { (int)Session.SessionType, (int)Session.StartTime }, new int[] { (int)Session.SessionId})]
	[Index(new int [] { (int)Session.UserName, (int)Session.MachineName }, new int[] { (int)Session.SessionId})]
	[Index(new int [] { (int)Session.DisplayName }, new int[] { (int)Session.SessionId})]
	[Index(new int [] { (int)Session.IsDuplicated }, new int[] { (int)Session.SessionId})]
	public enum Session : int
	{
      /// <summary>
      /// Unique 64bit integer identifier for the session.
      /// </summary>
		[Column(SqlDbType.BigInt, false, true)]
		Id	= 0,

		/// <summary>
		/// Zone identifier where the session occurred. References a row in the CPS_Zone table.
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier)]
		Zone,

		/// <summary>
		/// Name of the machine where the session occurred.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength)]
		MachineName,

		/// <summary>
		/// IP Address of the machine where the session occurred.
		/// </summary>
		[Column(SqlDbType.BigInt)]
		MachineAddress,

		/// <summary>
		/// The Kerberos principal of the machine that the session occurred on.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength)]
		MachinePrincipal,

		/// <summary>
		/// Represents the unique Session identifier
		/// </summary>
		[Column(SqlDbType.UniqueIdentifier)]
		SessionId,

		/// <summary>
		/// Flag in the cache to indicate if it is head record.
		/// </summary>
      [Column(SqlDbType.Bit)]
      IsHeadRecord,

      /// <summary>
      /// Security identifier of the agent that audited the session.
      /// </summary>
      [Column(SqlDbType.VarBinary, AuditConstants.MaxCcpSidLength)]
      AgentSid,

		/// <summary>
		/// String represenation of timezone
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxTimezoneLength, true)]
		TimeZone,

		/// <summary>
		/// Start time of session
		/// </summary>
		[Column(SqlDbType.DateTime)]
		StartTime,

		/// <summary>
		/// Integer value reflecting the tick value of the local time on the machine.
		/// </summary>
		[Column(SqlDbType.BigInt)]
		TimeStampOffset,

		/// <summary>
		/// Username of user that the session occurred under.
		/// </summary>
		[Column(SqlDbType.NVarChar, 511)]
		UserName,

		/// <summary>
		/// Username for user that the session occurred under.
		///  (from unix userid)
		/// </summary>
		[Column(SqlDbType.NVarChar, 50)]
		UnixName,

		/// <summary>
		/// "Fullname" for the user that the session occurred under.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxDisplayNameLength)]
		DisplayName,

		/// <summary>
		/// Flag indicating if user is an AD user.
		/// </summary>
		[Column(SqlDbType.Bit)]
		IsAdUser,

		/// <summary>
		/// User OR Computer Account Security Identifier.
		/// </summary>
		[Column(SqlDbType.VarBinary, AuditConstants.MaxCcpSidLength)]
		AdUserSid,

		/// <summary>
		/// Name of the terminal that the session occurred on.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxTtyLength)]
		Tty,

		/// <summary>
		/// Name of the client machine that connected to the machine that the session occurred on.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxComputerNameLength)]
		ClientName,

		/// <summary>
		/// IP Address of the client that connected to the machine that the session occurred on.
		/// </summary>
		[Column(SqlDbType.BigInt)]
		ClientAddress,

		/// <summary>
		/// State of checkout for the session.
		/// </summary>
		[Column(SqlDbType.SmallInt)]
		State,

		/// <summary>
		/// Date the session finished.
		/// </summary>
		[Column(SqlDbType.DateTime, true)]
		EndTime,

		/// <summary>
		/// Type of the session.
		/// </summary>
		[Column(SqlDbType.TinyInt, false)]
		SessionType,

		/// <summary>
		/// Indicates that the session details should not be saved into the database.
		/// </summary>
		[Column(SqlDbType.Bit, true)]
		DiscardMode,

		/// <summary>
		/// Total size of the session data.
		/// </summary>
		[Column(SqlDbType.BigInt, true)]
		Size,
		/// <summary>
		/// Thumbprint of the session data.
		/// </summary>
		[Column(SqlDbType.NVarChar, AuditConstants.MaxThumbprintLength, true)]
		Thumbprint,

        /// <summary>
        /// Signature to verify that the session is not tampered.
        /// </summary>
        [Column(SqlDbType.NVarChar, AuditConstants.MaxSignatureLength, true)]
        Signature,

        /// <summary>
        /// The version of the Row. 
        /// </summary>
        [Column(SqlDbType.Timestamp)]
        RowVersion,

        /// <summary>
        /// Flags whether the session is duplicated session. Duplicated session will be filtered during uploading the session.
        /// </summary>
        [Column(SqlDbType.Bit, true)]
        IsDuplicated,
    }
}
