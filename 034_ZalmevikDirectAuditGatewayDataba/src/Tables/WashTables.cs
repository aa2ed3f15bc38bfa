namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	using System.Data;
	using Zalmevik.DirectAudit.Common.SqlClr;

	[ViewAttribute("WashEvent")]
	public enum WashEvent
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
		[Column(SqlDbType.TinyInt)]
			Event = 5,
		[Column(SqlDbType.Int)]
			Pid = 6,
		[Column(SqlDbType.BigInt)]
			WindowId = 7,
		[Column(SqlDbType.NVarChar, 512, true)]
			Module = 8,
		[Column(SqlDbType.NVarChar, -1, true)]
			Text = 9,
		[Column(SqlDbType.Int)]
			X = 10,
		[Column(SqlDbType.Int)]
			Y = 11,
		[Column(SqlDbType.Int)]
			Width = 12,
		[Column(SqlDbType.Int)]
			Height = 13,
		[Column(SqlDbType.UniqueIdentifier)]
			DesktopGuid = 14,
		[Column(SqlDbType.Bit)]
			IsAudit = 15
	}

	[ViewAttribute("WashSession")]
	public enum WashSession
	{
		[Column(SqlDbType.BigInt)]
			Id = 0,
		[Column(SqlDbType.UniqueIdentifier)]
			SessionId = 1,
		[Column(SqlDbType.SmallInt)]
			PixelFormat = 2,
		/// <summary>
		/// ColorMap is limited to 2048 bytes and may be null.
		/// </summary>
		[Column(SqlDbType.VarBinary, 2048, true)]
			ColorMap = 3
	}
}
