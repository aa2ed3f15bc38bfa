/*
 * Describes the gateway database's views and one table as enums. Each member is a column or
 * property ordinal, tagged with an attribute that carries a SqlDbType and, where given, a size and
 * a boolean flag. The ViewAttribute or TableAttribute on each enum names the database object it
 * describes. Member values run contiguously from zero in declaration order, so inserting or
 * reordering a member shifts every later value. Session and USession describe the same view with
 * different column sets and types, and so do Status and UStatus.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	using System.Data;
	using Zalmevik.DirectAudit.Common.SqlClr;

	/// <summary>
	/// Here Id is a BigInt row key and SessionId is the GUID, whereas USession names the GUID Id.
	/// This enum also adds TimeZone, TimeStampOffset, RowVersion and DiscardMode, and has no
	/// Comment.
	/// </summary>
	[ViewAttribute("Session")]
	public enum Session
	{
		[Column(SqlDbType.BigInt)]
			Id = 0,
		[Column(SqlDbType.UniqueIdentifier)]
			Zone = 1,
		[Column(SqlDbType.NVarChar, 255)]
			MachineName = 2,
		[Column(SqlDbType.BigInt)]
			MachineAddress = 3,
		[Column(SqlDbType.NVarChar, 255)]
			MachinePrincipal = 4,
		[Column(SqlDbType.UniqueIdentifier)]
			SessionId = 5,
		[Column(SqlDbType.Bit)]
			IsHeadRecord = 6,
		[Column(SqlDbType.VarBinary, 85)]
			AgentSid = 7,
		[Column(SqlDbType.NVarChar, 64, true)]
			TimeZone = 8,
		[Column(SqlDbType.DateTime)]
			StartTime = 9,
		[Column(SqlDbType.BigInt)]
			TimeStampOffset = 10,
		[Column(SqlDbType.NVarChar, 511)]
			UserName = 11,
		[Column(SqlDbType.NVarChar, 50)]
			UnixName = 12,
		[Column(SqlDbType.NVarChar, 255)]
			DisplayName = 13,
		[Column(SqlDbType.Bit)]
			IsAdUser = 14,
		/// <summary>
		/// AdUserSid is binary here but declared NVarChar 255 in USession, so the two enums give
		/// the same view column different types.
		/// </summary>
		[Column(SqlDbType.VarBinary, 85)]
			AdUserSid = 15,
		[Column(SqlDbType.NVarChar, 128)]
			Tty = 16,
		[Column(SqlDbType.NVarChar, 255)]
			ClientName = 17,
		[Column(SqlDbType.BigInt)]
			ClientAddress = 18,
		[Column(SqlDbType.Int)]
			State = 19,
		[Column(SqlDbType.DateTime, true)]
			EndTime = 20,
		[Column(SqlDbType.Int)]
			AuditStoreId = 21,
		[Column(SqlDbType.NVarChar, 64)]
			AuditStoreName = 22,
		[Column(SqlDbType.Int)]
			AuditDatabaseId = 23,
		[Column(SqlDbType.Bit)]
			AgentConnected = 24,
		[Column(SqlDbType.TinyInt, false)]
			SessionType = 25,
		/// <summary>
		/// SqlDbType.Timestamp is SQL Server's rowversion, a binary value the server generates and
		/// changes on every update of the row.
		/// </summary>
		[Column(SqlDbType.Timestamp)]
			RowVersion = 26,
		[Column(SqlDbType.Bit)]
			VideoAvailable = 27,
		[Column(SqlDbType.Bit, true)]
			DiscardMode = 28
	}

	[ViewAttribute("SessionDetail")]
	public enum SessionDetail
	{
		[Column(SqlDbType.BigInt)]
			Id = 0,
		[Column(SqlDbType.UniqueIdentifier)]
			SessionId = 1,
		/// <summary>
		/// A size of -1 with NVarChar or VarBinary denotes the MAX length types, so Comment has no
		/// fixed length limit.
		/// </summary>
		[Column(SqlDbType.NVarChar, -1)]
			Comment = 2,
		[Column(SqlDbType.Timestamp)]
			RowVersion = 3
	}

	[ViewAttribute("Snapshot")]
	public enum Snapshot
	{
		[Column(SqlDbType.UniqueIdentifier)]
			SessionId = 0,
		[Column(SqlDbType.Int)]
			Sequence = 1,
		[Column(SqlDbType.DateTime)]
			CapturedTime = 2,
		[Column(SqlDbType.BigInt)]
			TimeStamp = 3,
		/// <summary>
		/// Terminal output is kept as VarBinary(max), the only column here given the true flag.
		/// </summary>
		[Column(SqlDbType.VarBinary, -1, true)]
			TerminalData = 4
	}

	[ViewAttribute("Status")]
	public enum Status
	{
		[Column(SqlDbType.UniqueIdentifier)]
			SessionId = 0,
		[Column(SqlDbType.NVarChar, 255)]
			Auditor = 1,
		/// <summary>
		/// State is TinyInt here, while UStatus.State on the same view is Int.
		/// </summary>
		[Column(SqlDbType.TinyInt)]
			State = 2,
		[Column(SqlDbType.DateTime)]
			Time = 3,
		[Column(SqlDbType.NVarChar, -1, true)]
			Comment = 4,
		[Column(SqlDbType.Timestamp)]
			RowVersion = 5
	}

	/// <summary>
	/// The primary constraint lists its key columns as int ordinals, so the cast of
	/// SystemProperty.Name gives a single key column, 0.
	/// </summary>
	[TableAttribute("SystemProperty")]
	[PrimaryConstraintAttribute(new int[] { (int)SystemProperty.Name })]
	public enum SystemProperty
	{
		// Value below is sql_variant, so rows can hold differently typed values. Hugevalue is a
		// separate NVarChar(max) column.
		[Column(SqlDbType.NVarChar, 128)]
			Name = 0,
		[Column(SqlDbType.Variant, true)]
			Value = 1,
		[Column(SqlDbType.NVarChar, -1, true)]
			Hugevalue = 2
	}

	/// <summary>
	/// Has no view or table attribute. Its members use Property rather than Column attributes, each
	/// giving a SqlDbType and, for strings and binaries, a size.
	/// </summary>
	public enum SystemPropertyItem
	{
		[Property(SqlDbType.UniqueIdentifier)]
			SystemId = 0,
		[Property(SqlDbType.NVarChar, 64)]
			SystemName = 1,
		[Property(SqlDbType.NVarChar, 64)]
			SystemVersion = 2,
		[Property(SqlDbType.DateTime)]
			LastUpdateTime = 3,
		[Property(SqlDbType.NVarChar, 128)]
			UserName = 4,
		[Property(SqlDbType.NVarChar, 128)]
			Password = 5,
		[Property(SqlDbType.Bit)]
			IsWindowsAuthentication = 6,
		[Property(SqlDbType.NVarChar, 128)]
			DisplayName = 7,
		[Property(SqlDbType.VarBinary, 85)]
			Administrator = 8,
		[Property(SqlDbType.NVarChar, 255)]
			ReportingDatabaseServer = 9,
		[Property(SqlDbType.NVarChar, 255)]
			ReportingDatabaseName = 10,
		[Property(SqlDbType.NVarChar, 255)]
			ReportingEngine = 11,
		[Property(SqlDbType.Int)]
			AlertProcessingInterval = 12,
		[Property(SqlDbType.Int)]
			AlertProcessingIntervalUnit = 13,
		[Property(SqlDbType.Int)]
			ReportingSyncInterval = 14,
		[Property(SqlDbType.Int)]
			ReportingSyncIntervalUnit = 15,
		[Property(SqlDbType.Int)]
			ReportingSyncSchedule = 16,
		[Property(SqlDbType.NVarChar, -1)]
			PopupMessage = 17,
		[Property(SqlDbType.NVarChar, 512)]
			PopupMessageFile = 18,
		[Property(SqlDbType.NVarChar, 512)]
			PopupImageFile = 19,
		[Property(SqlDbType.NVarChar, -1)]
			PopupImage = 20,
		[Property(SqlDbType.Bit)]
			PopupEnabled = 21,
		[Property(SqlDbType.Bit)]
			DisableVideoAudit = 22,
		[Property(SqlDbType.Bit)]
			DisableReviewingOwnSession = 23,
		[Property(SqlDbType.Bit)]
			DisableDeletingOwnSession = 24,
		[Property(SqlDbType.NVarChar, 255)]
			AuditManagementServer = 25
	}

	/// <summary>
	/// UCommand, URawData and UStatus name the session GUID Session_Id, unlike SessionId in
	/// Session, Snapshot and Status.
	/// </summary>
	[ViewAttribute("Command")]
	public enum UCommand
	{
		[Column(SqlDbType.UniqueIdentifier)]
			Session_Id = 0,
		[Column(SqlDbType.NVarChar, 128)]
			Command = 1,
		[Column(SqlDbType.Int)]
			Sequence = 2,
		[Column(SqlDbType.DateTime)]
			Time = 3,
		[Column(SqlDbType.Int)]
			Id = 4
	}

	[ViewAttribute("RawData")]
	public enum URawData
	{
		[Column(SqlDbType.UniqueIdentifier)]
			Session_Id = 0,
		[Column(SqlDbType.Int)]
			Sequence = 1,
		[Column(SqlDbType.DateTime)]
			CapturedTime = 2,
		[Column(SqlDbType.Int)]
			Type = 3,
		/// <summary>
		/// The screen and pixel dimensions, TerminalData, Tag and CommandSequence carry the true
		/// flag. The identifying Session_Id, Sequence, CapturedTime, Type and Id columns do not.
		/// </summary>
		[Column(SqlDbType.Int, true)]
			ScreenWidth = 4,
		[Column(SqlDbType.Int, true)]
			ScreenHeight = 5,
		[Column(SqlDbType.Int, true)]
			PixelsWidth = 6,
		[Column(SqlDbType.Int, true)]
			PixelsHeight = 7,
		[Column(SqlDbType.VarBinary, -1, true)]
			TerminalData = 8,
		[Column(SqlDbType.NVarChar, -1, true)]
			Tag = 9,
		[Column(SqlDbType.Int, true)]
			CommandSequence = 10,
		[Column(SqlDbType.Int)]
			Id = 11
	}

	/// <summary>
	/// Comment, absent from Session, appears here as NVarChar(max), while RowVersion and the BigInt
	/// row key are left out.
	/// </summary>
	[ViewAttribute("Session")]
	public enum USession
	{
		[Column(SqlDbType.UniqueIdentifier)]
			Zone = 0,
		[Column(SqlDbType.NVarChar, 255)]
			MachineName = 1,
		[Column(SqlDbType.BigInt)]
			MachineAddress = 2,
		[Column(SqlDbType.NVarChar, 255)]
			MachinePrincipal = 3,
		[Column(SqlDbType.UniqueIdentifier)]
			Id = 4,
		[Column(SqlDbType.Bit)]
			IsHeadRecord = 5,
		[Column(SqlDbType.VarBinary, 85)]
			AgentSid = 6,
		[Column(SqlDbType.DateTime)]
			StartTime = 7,
		[Column(SqlDbType.NVarChar, 511)]
			UserName = 8,
		[Column(SqlDbType.NVarChar, 50)]
			UnixName = 9,
		[Column(SqlDbType.NVarChar, 255)]
			DisplayName = 10,
		[Column(SqlDbType.Bit)]
			IsAdUser = 11,
		[Column(SqlDbType.NVarChar, 255)]
			AdUserSid = 12,
		[Column(SqlDbType.NVarChar, 128)]
			Tty = 13,
		[Column(SqlDbType.NVarChar, 255)]
			ClientName = 14,
		[Column(SqlDbType.BigInt)]
			ClientAddress = 15,
		[Column(SqlDbType.Int)]
			State = 16,
		[Column(SqlDbType.DateTime, true)]
			EndTime = 17,
		[Column(SqlDbType.NVarChar, -1)]
			Comment = 18,
		[Column(SqlDbType.Int)]
			AuditStoreId = 19,
		[Column(SqlDbType.NVarChar, 64)]
			AuditStoreName = 20,
		[Column(SqlDbType.Int)]
			AuditDatabaseId = 21,
		[Column(SqlDbType.Bit)]
			AgentConnected = 22,
		[Column(SqlDbType.TinyInt, false)]
			SessionType = 23,
		[Column(SqlDbType.Bit)]
			VideoAvailable = 24
	}

	[ViewAttribute("Status")]
	public enum UStatus
	{
		[Column(SqlDbType.UniqueIdentifier)]
			Session_Id = 0,
		[Column(SqlDbType.NVarChar, 255)]
			Auditor = 1,
		[Column(SqlDbType.Int)]
			State = 2,
		[Column(SqlDbType.DateTime)]
			Time = 3
	}

	/// <summary>
	/// SystemTime and TimeStamp are both BigInt, unlike Snapshot's DateTime CapturedTime. Data is
	/// VarBinary(max), and DesktopGuid is a second GUID besides SessionId.
	/// </summary>
	[ViewAttribute("WashData")]
	public enum WashData
	{
		[Column(SqlDbType.BigInt)]
			Id = 0,
		[Column(SqlDbType.UniqueIdentifier)]
			SessionId = 1,
		[Column(SqlDbType.Int)]
			SequenceNumber = 2,
		[Column(SqlDbType.BigInt)]
			SystemTime = 3,
		[Column(SqlDbType.BigInt)]
			TimeStamp = 4,
		[Column(SqlDbType.VarBinary, -1)]
			Data = 5,
		[Column(SqlDbType.UniqueIdentifier)]
			DesktopGuid = 6
	}

}
